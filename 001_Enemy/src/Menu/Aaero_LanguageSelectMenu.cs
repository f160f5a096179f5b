using UnityEngine;
using UnityEngine.UI;		//For UI Components

namespace Menu
{
	//Used to control all user interface aspects of the language select menu of the game
	public class Aaero_LanguageSelectMenu : BaseMenu
	{
		/*
		 * Editor interface
		 */
		//Definitions
		[Header("Selection icon images")]
		[Tooltip("The 10 selection 'ticks' used to indicate the current language")]
		public Image[] selectedIcons = null;

		//Footer items
		[Header("Footer items")]
		[Tooltip("Username of player currently signed in")]
		public Text footerUsernameText;
		[Tooltip("Difficulty star image for footer")]
		public Image footerDifficultyStarImage;
		[Tooltip("Stars totals for user field")]
		public Text footerStarsTotalText;
		
		/*
		 * System functionality
		 */
		//Public programming interface
		public void SetLanguage(string languageCode)
		{
			ZenraVik.Platform.SetLanguage(languageCode);
		}

		private void UpdateSelectionTicks()
		{
			//Get current language settings
			int languageID = ZenraVik.Platform.GetLanguageIDFromCode(ZenraVik.Platform.GetCurrentLanguage());
			// A language ID with no tick image falls back to 0 and sets the platform language to
			// "default"; a negative ID is not handled.
			if (languageID >= selectedIcons.Length)
			{
				languageID = 0;
				ZenraVik.Platform.SetLanguage("default");
			}
			
			for (int index = 0; index < selectedIcons.Length; index++)
			{
				selectedIcons [index].gameObject.SetActive (languageID == index);
			}
		}

		//Apply the chosen language when leaving the menu
		public void OnDisable()
		{
			// The language change is only applied when this menu is disabled.
			ZenraVik.Platform.UpdateLanguage();
		}

		//Main start of menu process
		public override void OnEnable()
		{
			base.OnEnable();

			//Inform the platform we are on the settings menu
			ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.settingsMenu);
		}

		//Open another menu from this one
		public void StartAnotherMenu(BaseMenu otherMenu)
		{
			BaseMenu.StartNewMenu(otherMenu, null);
		}

		//Update the footer details
		private void UpdateDetails()
		{
			//Show the name of the signed in user
			if (footerUsernameText != null)
			{
				footerUsernameText.text = ZenraVik.Platform.GetPlayer1User().GetName();
			}

			//Update the current difficulty for the footer
			GameDifficulty currentDifficulty = ZenraVik.Platform.GetCurrentDifficulty();
			if (footerDifficultyStarImage != null)
			{
				footerDifficultyStarImage.sprite = ZenraVik.Platform.GetStarType(currentDifficulty);
			}
			if (footerStarsTotalText != null)
			{
				if (currentDifficulty != GameDifficulty.chilloutDifficulty)
				{
					int starsAvailableNow = ZenraVik.Platform.GetTotalStarsForDifficulty(currentDifficulty);
					int overallAvailable = 5 * ZenraVik.Platform.GetTotalAllTracks();
					footerStarsTotalText.text = starsAvailableNow.ToString() + " / " + overallAvailable.ToString();
				}
				else
				{
					footerStarsTotalText.text = string.Empty;
				}
			}
		}

		//Start is called before the first frame
		public override void Start()
		{
			base.Start();
		}

		//Main updating code that is called once per frame
		public override void Update()
		{
			base.Update();

			// Update keeps the settingsMenu phase that OnEnable set.
			if (ZenraVik.Platform.GetCurrentPhase() != ZenraVik.GamePhase.settingsMenu)
			{
				ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.settingsMenu);
			}

			UpdateDetails();
			UpdateSelectionTicks();
		}
	}
}
