using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Menu
{
	/// <summary>
	/// Results screen for tutorial stage 1: shows average ribbon accuracy as a rating and pulls the
	/// selection onto retry when accuracy is below 50%.
	/// </summary>
	public class Aaero_TutorialStage1_ResultsMenu : BaseMenu
	{
		enum Selections
		{
			nothing,
			quit
		};
		
		public Text		accuracyText;
		public Text		summaryText;
		public GameObject retryOption;

		private bool retryOptionSet = false;
		
		/// <summary>
		/// Remembers which action asked for confirmation, so OnEnable knows what a "yes" from the
		/// yes/no menu applies to.
		/// </summary>
		private Selections optionSelected = Selections.nothing;
		
		[Tooltip("The yes/no menu")]
		public Aaero_YesNoMenu	confirmMenu;
		
		/// <summary>
		/// Will only action when supplied by a special "matched" menu.
		/// </summary>
		public void RespondToQuitRequest()
		{
			// May want to ask the 'are you sure' question!
			optionSelected = Selections.quit;
			// The yes/no menu reads ConfirmString in its Start, so it must be set before the menu
			// is started.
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
		
		public void RespondToRetryRequest()
		{
			ReloadScene();
		}
		
		public override void OnEnable()
		{
			base.OnEnable();
			
			ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.tutorial_results);
			
			// The suggested 'retry' option relvavnt for lower skills
			retryOptionSet = false;
			
			EventSystem eventSystem = GetComponent<EventSystem>();
			if( eventSystem != null )	eventSystem.UpdateModules();
			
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
			
			int accuracyPercentage = ZenraVik.Platform.RibbonAverageAccuracyPercentage;

			if( accuracyText )	accuracyText.text = string.Format("{0}%", accuracyPercentage);
			
			if( summaryText )
			{
				// Bands: below 20 fail, 20-49 ok, 50-74 good, 75-84 great, 85 and over perfect;
				// e.g. 62% shows IDS_GOOD.
				if( accuracyPercentage < 20 )
					summaryText.text = ZenraVik.Platform.GetTranslation("FAIL");
				else if( accuracyPercentage < 50 )
					summaryText.text = ZenraVik.Platform.GetTranslation("IDS_OK");
				else if( accuracyPercentage < 75 )
					summaryText.text = ZenraVik.Platform.GetTranslation("IDS_GOOD");
				else if( accuracyPercentage < 85 )
					summaryText.text = ZenraVik.Platform.GetTranslation("IDS_GREAT");
				else
					summaryText.text = ZenraVik.Platform.GetTranslation("IDS_PERFECT");
			}
		}
		
		public override void Start ()
		{
			base.Start();	
		}
		
		// Update is called once per frame
		public override void Update () 
		{
			// Ensure to turn off any HUD elements in track... useful for pausing to check results etc...
			GameTrack track = GameTrack.Get();
			if( track )	track.HideHUD();
			
			base.Update();
			
			// Ensure we're keeping the phase up-to-date when let through from the confirm menu
			if( ZenraVik.Platform.GetCurrentPhase() != ZenraVik.GamePhase.tutorial_results )
				ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.tutorial_results);
			
			int accuracyPercentage = ZenraVik.Platform.RibbonAverageAccuracyPercentage;
			
			// Determine if the 'retry' option should be put on the best start point!
			EventSystem eventSystem = GetComponent<EventSystem>();
			// Same 50% threshold as the "ok" band: weaker runs get retry preselected.
			if( eventSystem != null && accuracyPercentage < 50 
			 && retryOption != null && retryOptionSet == false )
			{
				// Make sure the current selected is not the retry button
				if( eventSystem.currentSelectedGameObject != retryOption )
				{
					// The event system is switched off around the selection change, and
					// defaultMenuOption is updated so the base menu keeps retry as the start
					// point.
					eventSystem.enabled = false;
					eventSystem.SetSelectedGameObject(retryOption);
					defaultMenuOption = retryOption;
					eventSystem.enabled = true;
				}
				else
					retryOptionSet = true;
			}
		}
	}
}
