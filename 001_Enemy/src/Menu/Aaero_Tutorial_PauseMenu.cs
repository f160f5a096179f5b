using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Menu
{
	/// <summary>
	/// Pause overlay for tutorials: pauses and freezes the track while shown, and confirms before
	/// quitting.
	/// </summary>
	public class Aaero_Tutorial_PauseMenu : BaseMenu
	{
		enum Selections
		{
			nothing,
			quit
		};
		
		ZenraVik.Controller controller;
		
		private Selections optionSelected = Selections.nothing;
		
		[Tooltip("The yes/no menu")]
		public Aaero_YesNoMenu	confirmMenu;
		
		private bool updateSelection = false;
		
		public override void OnEnable()
		{
			base.OnEnable();
			
			// Defers selecting the first button to Update, after the menu's children are active.
			updateSelection = true;
			
			GameTrack track = GameTrack.Get();
			if( track != null )
			{
				track.PauseTrack(true);
				controller = ZenraVik.Platform.GetPlayer1Controller();
			}
			
			ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.tutorial_pause);
			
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
					HandleQuitRequest();
					break;
				}
			}
			else
				optionSelected = Selections.nothing;
			
			// Freezing here pairs with UnfreezeGame in OnDisable, so the game is held for exactly
			// as long as this menu is enabled.
			ZenraVik.Platform.FreezeGame(true);
		}
		
		private void OnDisable()
		{
			// Allow game to continue and processor to catch up
			ZenraVik.Platform.UnfreezeGame();
		}
		
		public void HandleResume()
		{
			if( MENU_CanGoBack() )
				MENU_BackToPrevious();
			else
			{
				Dismiss();
				
				GameTrack track = GameTrack.Get();
				// The track is not resumed while reloading or once a quit is chosen, because the
				// scene is about to change.
				if( track != null && !track.IsReloading && optionSelected == Selections.nothing )	// Pausing doesn't stop track if reloading!!!
					track.ResumeTrack(true);
			}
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
		
		private void HandleQuitRequest()
		{
			if (ZenraVik.Platform.IsDemoMode())
				ZenraVik.Platform.SetMenuPhase(ZenraVik.GamePhase.trackSelect);
			else
				ZenraVik.Platform.SetMenuPhase(ZenraVik.GamePhase.mainMenu);
			SelectScene(ZenraVik.Platform.GetFrontendSceneName());
		}
		
		public override void Start ()
		{
			base.Start();
		}
		
		// Update is called once per frame
		public override void Update () 
		{
			base.Update();
			
			if( updateSelection )
			{
				// Ensure the default menu item is selected...
				EventSystem eventSystem = transform.root.GetComponentInChildren<EventSystem>();
				// Only active buttons count, so the first visible button gets the selection.
				Button[] buttons = GetComponentsInChildren<Button>(false);	// false == only active ones!
				if( eventSystem != null && buttons != null && buttons.Length > 0 )
				{
					eventSystem.enabled = false;
					eventSystem.SetSelectedGameObject(buttons[0].gameObject);
					eventSystem.enabled = true;
				}
				updateSelection = false;
			}
		
			// controller is only set when a track existed in OnEnable; with no track, the resume
			// keys do nothing.
			if( controller != null )
			{
				if( controller.MenuPressed || Input.GetKeyUp(KeyCode.P) || Input.GetKeyUp(KeyCode.Escape) )
					HandleResume();
			}
		}
	}
}
