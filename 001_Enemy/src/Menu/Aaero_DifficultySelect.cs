using UnityEngine;
using UnityEngine.UI;		//For UI Components
using UnityEngine.EventSystems;		//For assigning selected gameobject therefore changing current button

namespace Menu
{
	//Used to control all user interface aspects of the difficulty select menu of the game
	public class Aaero_DifficultySelect : BaseMenu
	{
		#region fields
		//Main menu items
		[Header("Locakble buttons")]
		[Tooltip("The normal mode button, can be redirected to chillout if neither advanced nor master are available")]
		public Button normalOption;
		[Tooltip("The button that can be disabled to prevent access to the advanced difficulty")]
		public Button advancedOption;
		[Tooltip("The button that can be disabled to prevent access to the master difficulty")]
		public Button masterOption;
		[Tooltip("The chillout mode button, can be redirected to advanced or normal if neither master or advanced are unavailable")]
		public Button chilloutOption;

		//Track percentage completions
		[Header("Completion levels")]
		[Tooltip("Text that is changed to reflect the completion of the normal mode.")]
		public Text normalCompletionText;
		[Tooltip("Text that is changed to reflect the completion of the advanced mode.")]
		public Text advancedCompletionText;
		[Tooltip("Text that is changed to reflect the completion of the master mode.")]
		public Text masterCompletionText;
		[Tooltip("Text that is changed to reflect the completion of the chillout mode.")]
		public Text chilloutCompletionText;

		//Locked tips when in lockable mode
		[Header("Mode locked requirements")]
		[Tooltip("Advanced mode stars required in normal icon.")]
		public Image advancedRequiredNormalStarsIcon;
		public Text advancedHundredPercentText;
		public Text advancedToCompleteText;
		public Image advancedPadlock;
		public Image masterPadlock;
		public Text master75PercentNormalText;
		public Text master75PercentAdvancedText;
		[Tooltip("Master mode stars required in normal icon.")]
		public Image masterRequiredNormalStarsIcon;
		public Text masterStarPlusStarText;
		[Tooltip("Master mode stars required in advanced icon.")]
		public Image masterRequiredAdvancedStarsIcon;
		public Text masterToCompleteText;

		//Stars achieved so far
		[Header("Mode achievements so far")]
		[Tooltip("")]
		public Image normalStarsGainedIcon;
		[Tooltip("")]
		public Text normalStarsGainedText;
		[Tooltip("")]
		public Image advancedStarsGainedIcon;
		[Tooltip("")]
		public Text advancedStarsGainedText;
		[Tooltip("")]
		public Image masterStarsGainedIcon;
		[Tooltip("")]
		public Text masterStarsGainedText;

		//Footer items
		[Header("Footer items")]
		[Tooltip("Username of player currently signed in")]
		public Text footerUsernameText;
		[Tooltip("Difficulty star image for footer")]
		public Image footerDifficultyStarImage;
		[Tooltip("Stars totals for user field")]
		public Text footerStarsTotalText;

		//Percentage of the normal stars needed to unlock advanced
		[Range(0.0f, 100.0f)]
		public int advancedUnlockPercentage = 90;

		//Track changes to selections (initial call fix)
		private GameDifficulty lastDifficulty;
		private bool updateSelection = false;
		#endregion

		#region checks
		//Determine if we have enough completions to display advanced
		private bool IsAdvancedLocked()
		{
			//Get stars available
			int starsMax = ZenraVik.Platform.GetTotalBaseTracks() * 5;	//100%
			int starsAchievedNormal = ZenraVik.Platform.GetTotalStarsForDifficulty(GameDifficulty.normalDifficulty);

			return IsAdvancedLocked(starsMax, starsAchievedNormal);
		}

		//Advanced stays locked until enough of the normal stars are gained
		private bool IsAdvancedLocked(int starsMax, int starsAchievedNormal)
		{
			// This uses integer division, so 44 out of 50 stars gives 88 and still locks at 90; a
			// base-track count of zero divides by zero.
			int percentageAchieved = (starsAchievedNormal * 100) / starsMax;
			return (percentageAchieved < advancedUnlockPercentage);
		}

		//Determine if we have enough completions to display master
		private bool IsMasterLocked(int starsRequired, int starsAchievedNormal, int starsAchievedAdvanced)
		{
			// Master needs every base-track star in both normal and advanced; for example, 10
			// tracks need 50 and 50.
			return ((starsAchievedNormal < starsRequired) || (starsAchievedAdvanced < starsRequired));
		}

		private bool IsMasterLocked()
		{
			//Get stars available
			int starsRequired = ZenraVik.Platform.GetTotalBaseTracks() * 5;	//100%
			int starsAchievedNormal = ZenraVik.Platform.GetTotalStarsForDifficulty(GameDifficulty.normalDifficulty);
			int starsAchievedAdvanced = ZenraVik.Platform.GetTotalStarsForDifficulty(GameDifficulty.advancedDifficulty);
			
			return IsMasterLocked(starsRequired, starsAchievedNormal, starsAchievedAdvanced);
		}
		#endregion

		#region selection
		//Inform the platform of the chosen difficulty and open the track menu
		private void SelectDifficulty(GameDifficulty theDifficulty)
		{
			//Check we haven't selected an option that is locked
			if (theDifficulty == GameDifficulty.advancedDifficulty && IsAdvancedLocked() == true) {
				return;
			}
			if (theDifficulty == GameDifficulty.masterDifficulty && IsMasterLocked() == true) {
				return;
			}

			//Inform the platform of the users selection
			ZenraVik.Platform.SetCurrentDifficulty(theDifficulty);

			//Get first track select menu
			Aaero_TrackSelect[] parentOfTrackObjects = transform.root.GetComponentsInChildren<Aaero_TrackSelect>(true);
			if (parentOfTrackObjects != null && parentOfTrackObjects.Length > 0)
			{
				//Remember the selection for when we come back
				lastDifficulty = theDifficulty;

				//Open the track menu
				BaseMenu.StartNewMenu(parentOfTrackObjects[0], null);
			}
		}

		//Get the difficulty button pressed
		public void SelectNormalDifficulty()
		{
			SelectDifficulty(GameDifficulty.normalDifficulty);
		}

		//Get the difficulty button pressed
		public void SelectAdvancedDifficulty()
		{
			SelectDifficulty(GameDifficulty.advancedDifficulty);
		}

		//Get the difficulty button pressed
		public void SelectMasterDifficulty()
		{
			SelectDifficulty(GameDifficulty.masterDifficulty);
		}

		//Get the difficulty button pressed
		public void SelectChillloutDifficulty()
		{
			SelectDifficulty(GameDifficulty.chilloutDifficulty);
		}
		#endregion

		//Inter-menu menu connection
		#region inherited
		//Main start of menu process
		public override void OnEnable()
		{
			//This is handled in the base menu class
			base.OnEnable ();

			//Inform the platform we are on the difficulty menu
			ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.difficultySelect);

			//Get the last selection for the next one up
			EventSystem theEventSys = transform.root.GetComponentInChildren<EventSystem>();
			Button[] theButtonArray = GetComponentsInChildren<Button>(false);
			if (theEventSys != null && theButtonArray != null && theButtonArray.Length > 0)
			{
				foreach (Button aButton in theButtonArray)
				{
					//Has this been pressed on the track menu earlier?
					if (aButton.name.Contains(lastDifficulty.ToString()) == true)
					{
						//Clear out the selected object
						theEventSys.SetSelectedGameObject(null);
						
						//Highlight the correct category
						updateSelection = true;
						break;
					}
				}
			}

			//Continue on to the menu the platform expects
			ZenraVik.GamePhase menuPhase = ZenraVik.Platform.GetMenuPhase();
			switch (menuPhase)
			{
				case ZenraVik.GamePhase.trackSelect:
					{
						//Goto the track menu
						Aaero_TrackSelect[] parentOfTrackObjects = transform.root.GetComponentsInChildren<Aaero_TrackSelect>(true);
						if (parentOfTrackObjects != null && parentOfTrackObjects.Length > 0)
						{
							//We probably haven't loaded track list here so tell the platform how processing is going
							ZenraVik.Platform.SetMenuPhase(ZenraVik.GamePhase.loadingScreen);

							//Open the track selection menu
							BaseMenu.StartNewMenu(parentOfTrackObjects[0], null);
						}
					}
					break;
				case ZenraVik.GamePhase.difficultySelect:
				default:
					break;
			}
		}
		#endregion

		#region details
		/*
		 * Fine details
		 */
		//Locks and hides UI elements from the user
		private void HideUnnecessaryDetails(bool advancedLocked, bool masterLocked)
		{	
			//Update text if locked
			bool isAdvancedButWithSpecialDetail = (GetCurrentSelection() == GameDifficulty.advancedDifficulty && advancedLocked == true);
			// Unity's boolean operator on the object skips references that are unassigned or
			// destroyed.
			if (advancedCompletionText) { advancedCompletionText.enabled = !advancedLocked; }
			if (advancedStarsGainedText) { advancedStarsGainedText.enabled = !advancedLocked; }
			if (advancedStarsGainedIcon) { advancedStarsGainedIcon.enabled = !advancedLocked; }

			//Update text with different texts when advanced selected
			if (advancedHundredPercentText) { advancedHundredPercentText.enabled = isAdvancedButWithSpecialDetail; }
			if (advancedRequiredNormalStarsIcon) { advancedRequiredNormalStarsIcon.enabled = isAdvancedButWithSpecialDetail; }
			if (advancedToCompleteText) { advancedToCompleteText.enabled = isAdvancedButWithSpecialDetail; }

			//Update padlock status
			if (advancedPadlock) { advancedPadlock.enabled = advancedLocked; }
			
			//Update text if locked
			bool isMasterWithSpecialDetail = (GetCurrentSelection() == GameDifficulty.masterDifficulty && masterLocked == true);
			if (masterCompletionText) { masterCompletionText.enabled = !masterLocked; }
			if (masterStarsGainedText) { masterStarsGainedText.enabled = !masterLocked; }
			if (masterStarsGainedIcon) { masterStarsGainedIcon.enabled = !masterLocked; }

			//Update text with different texts when master selected
			if (master75PercentNormalText) { master75PercentNormalText.enabled = isMasterWithSpecialDetail; }
			if (master75PercentAdvancedText) { master75PercentAdvancedText.enabled = isMasterWithSpecialDetail; }
			if (masterRequiredNormalStarsIcon) { masterRequiredNormalStarsIcon.enabled = isMasterWithSpecialDetail; }
			if (masterStarPlusStarText) { masterStarPlusStarText.enabled = isMasterWithSpecialDetail; }
			if (masterRequiredAdvancedStarsIcon) { masterRequiredAdvancedStarsIcon.enabled = isMasterWithSpecialDetail; }
			if (masterToCompleteText) { masterToCompleteText.enabled = isMasterWithSpecialDetail; }
			if (masterPadlock) { masterPadlock.enabled = masterLocked; }

			//Update footer stuff
			bool hideFooterIcons = (isAdvancedButWithSpecialDetail == true || isMasterWithSpecialDetail == true);
			if (footerStarsTotalText) { footerStarsTotalText.enabled = !hideFooterIcons; }
			if (footerDifficultyStarImage) { footerDifficultyStarImage.enabled = !hideFooterIcons; }
		}

		//Get a new navigation passed on parameters
		private Navigation GetNav(Selectable onUp, Selectable onDown)
		{
			return new Navigation() { mode = Navigation.Mode.Explicit, selectOnUp = onUp, selectOnDown = onDown };
		}

		//Link the buttons up and down in order
		private void SetMenuNavigationOptions(bool advancedLocked, bool masterLocked)
		{
			//Set options on buttons to already allow locking
			normalOption.navigation = GetNav(null, advancedOption);
			advancedOption.navigation = GetNav(normalOption, masterOption);
			masterOption.navigation = GetNav(advancedOption, chilloutOption);
			chilloutOption.navigation = GetNav(masterOption, null);
		}

		//Determine which difficulty button is currently selected
		private GameDifficulty GetCurrentSelection()
		{
			// If nothing or some other object is selected, normal is reported; this reads the
			// EventSystem without a null check.
			GameDifficulty theCurrentDifficulty = GameDifficulty.normalDifficulty;

			EventSystem theEventSys = transform.root.GetComponentInChildren<EventSystem>();
			if (theEventSys.currentSelectedGameObject == normalOption.gameObject)
			{
				theCurrentDifficulty = GameDifficulty.normalDifficulty;
			}
			else if (theEventSys.currentSelectedGameObject == advancedOption.gameObject)
			{
				theCurrentDifficulty = GameDifficulty.advancedDifficulty;
			}
			else if (theEventSys.currentSelectedGameObject == masterOption.gameObject)
			{
				theCurrentDifficulty = GameDifficulty.masterDifficulty;
			}
			else if (theEventSys.currentSelectedGameObject == chilloutOption.gameObject)
			{
				theCurrentDifficulty = GameDifficulty.chilloutDifficulty;
			}

			return theCurrentDifficulty;
		}

		//Colour the buttons by selection and availability
		private void SetMenuColours(bool advancedLocked, bool masterLocked)
		{
			//Get the current selection that is shown for which game object
			GameDifficulty currentDifficulty = GetCurrentSelection();

			//Get settings for various coloured aspects of the GUI
			Settings settings = Settings.Get();
			if (settings)
			{
				Button[] allButtons = GetComponentsInChildren<Button>();
				foreach (Button someButton in allButtons)
				{
					//Get texts of the common child components
					Text[] textItems = someButton.gameObject.GetComponentsInChildren<Text>();
					Image[] iconItems = someButton.gameObject.GetComponentsInChildren<Image>();

					//Assume default
					Color backColour = settings.menuSettings.menuItemBackground_Available;
					Color textColour = settings.menuSettings.menuItemForeground_Available;

					//Update footer colours
					if (footerUsernameText) { footerUsernameText.color = textColour; }
					if (footerDifficultyStarImage) { footerDifficultyStarImage.color = textColour; }
					if (footerStarsTotalText) { footerStarsTotalText.color = textColour; }

					//Select if hovered
					if ((someButton == normalOption && currentDifficulty == GameDifficulty.normalDifficulty) ||
						(someButton == advancedOption && currentDifficulty == GameDifficulty.advancedDifficulty) ||
						(someButton == masterOption && currentDifficulty == GameDifficulty.masterDifficulty) ||
						(someButton == chilloutOption && currentDifficulty == GameDifficulty.chilloutDifficulty))
					{
						backColour = settings.menuSettings.menuItemBackground_Selected;
						textColour = settings.menuSettings.menuItemForeground_Selected;
					}

					//Unavailable colours when not selected
					else if ((someButton == advancedOption && advancedLocked == true) ||
							 (someButton == masterOption && masterLocked == true))
					{
						backColour = settings.menuSettings.menuItemBackground_Unavailable;
						textColour = settings.menuSettings.menuItemForeground_Unavailable;
					}

					//Get colour settings to modify
					ColorBlock theBlock = someButton.colors;
					// Using the same colour for every state stops Unity's own tint from showing,
					// and the text colour then marks selection.
					theBlock.normalColor = backColour;
					theBlock.highlightedColor = backColour;
					theBlock.pressedColor = backColour;

					//Assign back
					someButton.colors = theBlock;

					//Update text colour for all child texts
					foreach(Text aTextItem in textItems)
					{
						aTextItem.color = textColour;
					}

					//Update icon colour for all child icons
					foreach(Image aIconItem in iconItems)
					{
						// GetComponentsInChildren also includes the button's own Image, which is
						// its background and must not be given the text colour.
						if (aIconItem.gameObject != someButton.gameObject)
						{
							aIconItem.color = textColour;
						}
					}
				}
			}
		}

		//Refresh texts, locks, navigation and colours
		private void UpdateDetails()
		{
			//Get stats for each level
			int starsForUnlock = ZenraVik.Platform.GetTotalBaseTracks () * 5;
			// Completion percentages are worked out against all tracks, while unlocking uses only
			// base tracks, so added tracks lower the shown percentage.
			int starsAvailable = ZenraVik.Platform.GetTotalAllTracks() * 5;
			int starsAchievedNormal = ZenraVik.Platform.GetTotalStarsForDifficulty (GameDifficulty.normalDifficulty);
			int starsAchievedAdvanced = ZenraVik.Platform.GetTotalStarsForDifficulty (GameDifficulty.advancedDifficulty);
			int starsAchievedMaster = ZenraVik.Platform.GetTotalStarsForDifficulty (GameDifficulty.masterDifficulty);
			bool isAdvancedLocked = IsAdvancedLocked(starsForUnlock, starsAchievedNormal);
			bool isMasterLocked = IsMasterLocked(starsForUnlock, starsAchievedNormal, starsAchievedAdvanced);

			//Change normal mode texts
			if (normalCompletionText) { normalCompletionText.text = string.Format("{0}% {1}", (starsAchievedNormal * 100) / starsAvailable, ZenraVik.Platform.GetTranslation("IDS_COMPLETE")); }
			if (normalStarsGainedText) { normalStarsGainedText.text = starsAchievedNormal.ToString() + " / " + starsAvailable.ToString(); }

			//Change advanced mode texts
			if (advancedCompletionText) { advancedCompletionText.text = string.Format("{0}% {1}", (starsAchievedAdvanced * 100) / starsAvailable, ZenraVik.Platform.GetTranslation("IDS_COMPLETE")); }
			if (advancedStarsGainedText) { advancedStarsGainedText.text = starsAchievedAdvanced.ToString() + " / " + starsAvailable.ToString(); }
			// The number of normal stars needed, rounded up; for example, 90% of 50 gives 45 and
			// 90% of 52 gives 47.
			if (advancedHundredPercentText) { advancedHundredPercentText.text = string.Format("{0}", Mathf.CeilToInt(advancedUnlockPercentage * (float)starsForUnlock / 100f)); }

			//Change master mode texts
			if (masterCompletionText) { masterCompletionText.text = string.Format("{0}% {1}", (starsAchievedMaster * 100) / starsAvailable, ZenraVik.Platform.GetTranslation("IDS_COMPLETE")); }
			if (masterStarsGainedText) { masterStarsGainedText.text = starsAchievedMaster.ToString() + " / " + starsAvailable.ToString(); }
			
			//Apply navigation options
			SetMenuNavigationOptions (isAdvancedLocked, isMasterLocked);
			
			//Hide or show the lock details
			HideUnnecessaryDetails (isAdvancedLocked, isMasterLocked);

			//Apply colours to menu items
			SetMenuColours(isAdvancedLocked, isMasterLocked);
			
			//Show the name of the signed in user
			if (footerUsernameText != null)
			{
				// Unlike the credits menu, this has no null check on the signed-in user.
				footerUsernameText.text = ZenraVik.Platform.GetPlayer1User().GetName();
			}

			//Update the current difficulty for the footer
			GameDifficulty currentDifficulty = GetCurrentSelection();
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
					// Chillout has no stars, so its total is left blank.
					footerStarsTotalText.text = string.Empty;
				}
			}
		}
		#endregion

		#region inherited
		//Main start of menu process
		public override void Start()
		{
			//This is handled in the base menu class
			base.Start ();

			//Scan for track DLC
			ZenraVik.Platform.ScanForTrackDLC();
		}

		//Main updating code that is called once per frame
		public override void Update()
		{
			//Update inherited
			base.Update();

			//Workaround for multiple users
			if (ZenraVik.Platform.GetCurrentPhase() != ZenraVik.GamePhase.difficultySelect)
			{
				ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.difficultySelect);
			}

			//Restore the selection after returning from another menu
			if (updateSelection == true)
			{
				EventSystem theEventSys = transform.root.GetComponentInChildren<EventSystem>();
				Button[] theButtonArray = GetComponentsInChildren<Button>(false);
				if (theEventSys != null && theButtonArray != null && theButtonArray.Length > 0)
				{
					//Find the available difficulty
					foreach (Button aButton in theButtonArray)
					{
						//Has this been pressed on the track menu earlier?
						if (aButton.name.Contains(lastDifficulty.ToString()) == true)
						{
							//Highlight the correct category
							theEventSys.SetSelectedGameObject(aButton.gameObject);
							// Setting firstSelectedGameObject as well makes the same button the
							// default the next time the menu gets focus.
							theEventSys.firstSelectedGameObject = aButton.gameObject;
							break;
						}
					}
				}
				
				//Turn off for another go
				updateSelection = false;
			}

			//Update all the details on this menu that may have been changed as a result of inputs
			UpdateDetails();
		}
		#endregion
	}
}
