using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Menu
{
	/// <summary>
	/// Results screen for tutorial stage 2: scores enemies and projectiles destroyed against those
	/// encountered, and can continue on to a following scene.
	/// </summary>
	public class Aaero_TutorialStage2_ResultsMenu : BaseMenu
	{
		enum Selections
		{
			nothing,
			quit
		};
		
		public Text		enemyTallyText;
		public Text		summaryText;
		public GameObject retryOption;
		public BaseMenu  continueOption;
		public string    followingSceneName = "T000_Example";
		
		private bool retryOptionSet = false;
		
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
		
		/// <summary>
		/// An empty or null followingSceneName falls back to the frontend scene.
		/// </summary>
		public void HandleContinueRequest()
		{
			ZenraVik.Platform.SetMenuPhase(ZenraVik.GamePhase.trackSelect);
			if( followingSceneName != null && followingSceneName.Length > 0 )
				SelectScene(followingSceneName);
			else
				SelectScene(ZenraVik.Platform.GetFrontendSceneName());
			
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
			
			int enemiesDestroyed = ZenraVik.Platform.EnemiesDestroyed + ZenraVik.Platform.ProjectilesDestroyed;
			int enemiesEncountered = ZenraVik.Platform.EnemiesEncountered + ZenraVik.Platform.ProjectilesEncountered;
			// With nothing encountered accuracy counts as 100, which avoids dividing by zero; e.g.
			// 7 of 10 gives 70.
			int percentageAccuracy = enemiesEncountered > 0 ? (enemiesDestroyed * 100) /enemiesEncountered : 100;

			if( enemyTallyText )	enemyTallyText.text = string.Format("{0}/{1}", enemiesDestroyed, enemiesEncountered);
			
			if( summaryText )
			{
				// Checked before the percentage bands, so destroying everything is always perfect,
				// including when nothing was encountered.
				if( enemiesDestroyed >= enemiesEncountered )
					summaryText.text = ZenraVik.Platform.GetTranslation("IDS_PERFECT");
				else if( percentageAccuracy < 20 )
					summaryText.text = ZenraVik.Platform.GetTranslation("FAIL");
				else if( percentageAccuracy < 50 )
					summaryText.text = ZenraVik.Platform.GetTranslation("IDS_OK");
				else if( percentageAccuracy < 75 )
					summaryText.text = ZenraVik.Platform.GetTranslation("IDS_GOOD");
				else
					summaryText.text = ZenraVik.Platform.GetTranslation("IDS_GREAT");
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
			
			// Unlike OnEnable, this counts enemies only, without projectiles, so the retry test
			// can differ from the shown tally.
			int enemiesDestroyed = ZenraVik.Platform.EnemiesDestroyed;
			int enemiesEncountered = ZenraVik.Platform.EnemiesEncountered;
			int percentageAccuracy = enemiesEncountered > 0 ? (enemiesDestroyed * 100) /enemiesEncountered : 100;
			
			// Determine if the 'retry' option should be put on the best start point!
			EventSystem eventSystem = GetComponent<EventSystem>();
			// Below 50% accuracy the retry button is preselected, held until a frame confirms it
			// is selected.
			if( eventSystem != null && percentageAccuracy < 50 
			 && retryOption != null && retryOptionSet == false )
			{
				// Make sure the current selected is not the retry button
				if( eventSystem.currentSelectedGameObject != retryOption )
				{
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
