using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Menu
{
	/// <summary>
	/// Waiting-to-start screen for a tutorial, with play, replay of the intro video and a confirmed
	/// quit.
	/// </summary>
	public class Aaero_Tutorial_StartMenu : BaseMenu
	{
		enum Selections
		{
			nothing,
			quit
		};

		
		private Selections optionSelected = Selections.nothing;
		
		[Tooltip("The yes/no menu")]
		public Aaero_YesNoMenu	confirmMenu;
		
		public GameObject playOption;
		
		public override void OnEnable()
		{
			base.OnEnable();
			
			// Any return to this menu puts the phase back to waiting-to-start, including after the
			// yes/no menu.
			ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.tutorial_waitingToStart);
			
			// Specify that we're in the track - used if user goes into player profile for details
			ZenraVik.Platform.PRESENCE_SetString("STRInTutorial");
			
			// Just returned from 'Are you sure?'
			if( ZenraVik.Platform.ConfirmResponse )
			{
				ZenraVik.Platform.ConfirmResponse = false;
				switch( optionSelected )
				{
				case Selections.nothing:
				default:
					// Nothing special is required...
					break;
				case Selections.quit:
					ActionQuitRequest();
					break;
				}
			}
			else
				optionSelected = Selections.nothing;
		}	
		
		/// <summary>
		/// Will only action when supplied by a special "matched" menu.
		/// </summary>
		public void RespondToQuitRequest()
		{
			// May want to ask the 'are you sure' question!
			optionSelected = Selections.quit;
			ZenraVik.Platform.ConfirmString = ZenraVik.Platform.GetTranslation("IDS_QUIT");
			StartNewMenu(confirmMenu);
		}
		
		/// <summary>
		/// Will only action when supplied by a special "matched" menu.
		/// </summary>
		public void ActionQuitRequest()
		{
			if (ZenraVik.Platform.IsDemoMode())
				ZenraVik.Platform.SetMenuPhase(ZenraVik.GamePhase.trackSelect);
			else
				ZenraVik.Platform.SetMenuPhase(ZenraVik.GamePhase.mainMenu);
			SelectScene(ZenraVik.Platform.GetFrontendSceneName());
		}
		
		public void StartPressed()
		{
			// Direct to the "In Track" phase
			GameTrack track = GameTrack.Get();
			
			// Expects a GameTrack in the scene; with none, this call throws.
			track.StartTrack();
			
			// Remove all menus! (make sure we're in tutorial mode)
			BaseMenu.MENU_RemoveAll();
		}
		
		public override void Start ()
		{
			base.Start();
		}
		
		public void RespondToReplayVideoRequest()
		{
			// Going back returns to the previous menu, which replays the intro video.
			MENU_BackToPrevious();
		}
		
		// Update is called once per frame
		public override void Update () 
		{
			base.Update();
			
			// Ensure we're keeping the phase up-to-date when let through from the confirm menu
			if( ZenraVik.Platform.GetCurrentPhase() != ZenraVik.GamePhase.tutorial_waitingToStart )
				ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.tutorial_waitingToStart);
		}
	}
}
