/*
 * DESCRIPTION:
 * The main hub for selecting which
 * track you want to play.
 */


//////////////////////////////////////////////////////////////////////////

using UnityEngine;													// need this for almost any Unity script, it has the base definition of MonoBehaviours


using UnityEngine.UI;												// needed for using Unity graphical interface items
using UnityEngine.EventSystems;                                     // for EventSystem

/////////////////////////////////////////////////////////////////////
// 

using ZenraVik;							// wrapper methods for accessing the Platform/game state

using System.Collections.Generic;
using System;


/////////////////////////////////////////////////////////////////////

namespace Menu{

	/// <summary>
	/// Track select hub. It builds one row per base and DLC track, plus an optional store row. Each
	/// frame it scrolls the list to the selection, colours the rows by state and refreshes the
	/// preview panel and footer.
	/// </summary>
	public class Aaero_TrackSelect : BaseMenu {
        
        #region Inspector Properties

        // all of these things are hooked up in the inspector
        [Header("Prefabs and systems")]
        [Tooltip("Prefab of the button template to use")]
		public GameObject buttonPrefab;                 // link to the prefab used to generate the list items

        [Tooltip("Prefab of the new DLC button template to use")]
        public GameObject newDLCPrefab;                 // This is the button which tells us about NEW DLC available

        [Tooltip("The panel to add the buttons to")]
		public GameObject panelToAddButtonsTo;          // link to the GameObject to add the buttons to

        [Tooltip("The EventSystem driving the menu")]
        public EventSystem eventSystem;                 // need access to eventSystem


        [Header("Difficulty panel items")]
        [Tooltip("Difficulty description text item")]
        public Text previewPanelDifficultyText;                 // Text item for displaying the current difficutly level

        [Tooltip("Difficulty star image for preview panel")]
        public Image previewPanelDifficultyStarImage;           // the image for the star of the different difficulty ranges



        [Tooltip("Total stars gained for this difficulty level on preview panel")]
        public Text previewPanelTotalStarsGainedText;           // stars gained for this difficulty level (as int)


        [Header("Preview panel items")]
        [Tooltip("image that receives the track preview image")]
        public Image previewPanelTrackImage;                    // We need a UI Image to put the track preview image on
        
        [Tooltip("Material to set image to when locked (UI_Greyscale)")]
        public Material previewPanelInactiveMaterial;			// Need a material to make Track images greyscale

        [Tooltip("Padlock image for preview pane when locked")]
        public Image previewPanelPadlockImage;           // the locked image to overlay when track is locked  | usually next to the track name text


        [Tooltip("Star image for preview pane when locked")]
        public Image previewPanelUnlockStarImage;           // the unlock star image to overlay when track is locked



        [Tooltip("Text for number of stars required to unlock")]
        public Text previewPanelUnlockStarRequriement;			// OPTIONAL - We need a Text item to output the number of stars required to unlock this track


        [Tooltip("Text that reads: 'Unlocks at'")]
        public Text previewPanelUnlocksAtText;


        [Header("Footer items")]
        [Tooltip("Username of player currently signed in")]
        public Text footerUsernameText;                     // gets the name of the player currently


        [Tooltip("Difficulty star image for footer")]
        public Image footerDifficultyStarImage;              // the image for the star of the current difficulty


        [Tooltip("Stars totals for user field")]
        public Text footerStarsTotalText;                   // Text item for showing total stars for player on this difficulity.  '# of 150'


        [Tooltip("Secrets totals for user field")]
        public Text footerSecretsTotalText;                 // Text item for showing how many secrets this player has found. '# of 300'

      
        


        [Tooltip("Text for 'Filter: xxxxx'")]
        public Text filterText;

        [Tooltip("Text that receives the track's current best score under the preview image")]
        public Text trackPreviewScore;

        #endregion





        // used to keep track of when the triggers update state
        private bool dlcIsLoading;
        private Int32 dlcLoadingTrackID;
        private Leaderboard.Filter currentFilter;


        //////////////////////////////////////////////////////////////////////////

        private List<ButtonData> buttonDataList;            // buttondata is associated data for each button created dynamically
		private float originalHorizontalPosition = 0.0f;    // we will store the designed x,y position of the prefab, then apply offsets from there
		private TrackDatabase trackDatabase;				// collection of track entries

		private LeaderboardDisplay leaderboardDisplay;		// cached reference to the Leaderboard display - when track preview highlighted the leaderboard may change, so knowing that the preview image changed is a good sign

		private Boolean initialised = false;				// we mark this as true when done

        // This section is for highlight animations on the menu
        #region Highlight Animation Settings

        [Header("Option highlight animation")]
        [Tooltip("Bar pulsing frequency")]
        public MIDITools.EBarFraction highlightBarPulse = MIDITools.EBarFraction.quarter;

        [Tooltip("Text pulsing frequency")]
        public MIDITools.EBarFraction highlightTextPulse = MIDITools.EBarFraction.eighth;

        [Tooltip("Play icon pulsing frequency")]
        public MIDITools.EBarFraction highlightIconPulse = MIDITools.EBarFraction.sixteenth;


        private float highlighBarPulseAmplitude = 1.0f;		            // controls smothstep pulsing for menu element
        private float highlighTextPulseAmplitude = 1.0f;		        // controls smothstep pulsing for menu element
        private float highlighIconPulseAmplitude = 1.0f;		        // controls smothstep pulsing for menu element

        [Header("Layout settings")]
        [Tooltip("Vertical offset of entire list")]
        public float verticalOffset = -50.0f;						    // ALL the buttons will shift by this amount


        [Tooltip("Horizontal offset of entire list")]
        public float horizontalOffset = 70.0f;

        [Tooltip("")]
        public float animTime = 0.1f;					                // if we change the vertical offset of the chart (while selecting between two banks) then we want quick animation

        [Tooltip("")]
        public float buttonGapSmall = 10.0f;                            // we want a small gap between standard rows

        [Tooltip("")]
        public float buttonGapLarge = 20.0f;							// and a larger gap between 'packs' / groups

        [Tooltip("")]
        public int largeButtonGapCycle = 5;								// used to describe the frequency of when to insert larger gaps (eg every 5 songs)

        [Tooltip("Screenspace clipping for top elements")]
        public float clipTop = 0.2f;

        [Tooltip("Screenspace clipping for bottom elements")]
        public float clipBottom = 0.8f;
        
        private int lastSelected = 3;					        // we cache which button is currently selected (just for the purpose of noticing a change)
		private float animateEntryTimer = 0.0f;			        // if we notice a change in the button selected then we animate over abunch of 
		private float lastVerticalOffset;						// and animating from the lastSelection to the new one

		private float buttonHeight;							    // this is used in calculating where to place anchor points on rows

		private bool pulsing = false;

        // actual highlight animation code
        // These functions need to be paired as Install/Uninstall handler methods
        void OnHighlightBarPulse()
        {
            highlighBarPulseAmplitude = 1.0f;
        }

        void OnHighlightTextPulse()
        {
            highlighTextPulseAmplitude = 1.0f;
        }

        void OnHighlightIconPulse()
        {
            highlighIconPulseAmplitude = 1.0f;
        }


        #endregion


        //////////////////////////////////////////////////////////////////////////

        // Calculates the gap between button's individually, and determines the screen offset based on this gap
        float CalculateButtonOffset(int button) {
            // every 5 tracks we insert a larger gap 
            int largeGapCount = Mathf.Min(15, button) / largeButtonGapCycle;
            int smallGapCount = button - largeGapCount;
			float offset = (button * buttonHeight) + (largeGapCount * buttonGapLarge ) + (smallGapCount * buttonGapSmall);

			// Layout values are authored for a 1080-pixel-high screen, so the offset scales with
			// the real height. For example, 500 becomes 1000 on a 2160-pixel screen.
			return offset * Screen.height / 1080.0f;
		}


		// obtain track name attributes
		string GetTrackName(int trackID) {
			return trackDatabase.GetTrackName (trackID);
		}

		string GetArtistName(int trackID) {
			return trackDatabase.GetTrackArtist (trackID);
		}

        Sprite GetTrackPreviewImage(int trackID)
        {
            return trackDatabase.GetTrackPreviewImage(trackID);
        }


        // obtain track stat attributes
        Int32 GetTrackBestScore(Int32 trackID)
        {
            GameDifficulty currentDifficulty = Platform.GetCurrentDifficulty();
            return Platform.GetTrackBestScore(trackID, currentDifficulty);
        }

        string GetTrackSceneName(Int32 trackID)
        {
            return trackDatabase.GetTrackSceneName(trackID);
        }



        //////////////////////////////////////////////////////////////////////////
        // each track item has different things listed, which require changes when setting colour
        // other things are 'special graphics' - eg an image that can rotate
        // so changing colour for these objects is void of any value

        void SetTrackButtonDemoAvailable(ButtonData buttonData, Color col, Boolean isSelected) {

            if (buttonData.dlcAvailableButton)
            {
                // do nothing, this isn't a trackbutton this is a DLC button
                return;
            }

            // we just set it to the colour
            Int32 trackSecretsFound = Platform.GetSecretsFound(buttonData.trackID);

            Int32 trackSecretsTotal = Platform.GetTotalSecrets(buttonData.trackID);

            // split it up into sections
            Text[] texts = buttonData.buttonObject.GetComponentsInChildren<Text> (true);

			// actually we need to track individual entry types
			foreach (Text text in texts) {
				if (text.name == "Requirement") {
					// turn it off
					text.text = string.Empty;
					text.enabled = false;
				} else if (text.name == "NewlyAvailable") {
					// turn it off
					text.text = string.Empty;
					text.enabled = false;
				} else if (text.name == "Found") {
					text.color = col;
					text.text = string.Format("{0}/{1}", trackSecretsFound, trackSecretsTotal);
					text.enabled = trackSecretsFound > 0;       // turn off if none found, turn on otherwise
				}
			}

			Image[] images = buttonData.buttonObject.GetComponentsInChildren<Image> (true);

            // GetTrackBestStars
            Int32 trackBestStars = Platform.GetTrackBestStars(buttonData.trackID, Platform.GetCurrentDifficulty());

            Sprite currentDifficultyStarType = Platform.GetCurrentStarType();


            // actually we need to track individual entry types
            foreach (Image image in images) {
				// we don't actually want to also turn off the root item graphics (as it's displaying the background colour!)
				if (image.gameObject == buttonData.buttonObject) {
					// The root Image is the row's background, which SetButtonColors colours, so it
					// is skipped here.
					continue;
				}
					
				if (image.name == "Star1") {
					image.color = col;
                    image.sprite = currentDifficultyStarType;
                    // turn it on if we've done 1, off otherwise
                    image.enabled = trackBestStars >= 1;
                }
                else if (image.name == "Star2")
                {
                    image.color = col;
                    image.sprite = currentDifficultyStarType;
                    // turn it on if we've done 2, off otherwise
                    image.enabled = trackBestStars >= 2;
                }
                else if (image.name == "Star3")
                {
                    image.color = col;
                    image.sprite = currentDifficultyStarType;
                    // turn it on if we've done 3, off otherwise
                    image.enabled = trackBestStars >= 3;
                }
                else if (image.name == "Star4")
                {
                    image.color = col;
                    image.sprite = currentDifficultyStarType;
                    // turn it on if we've done 4, off otherwise
                    image.enabled = trackBestStars >= 4;
                }
                else if (image.name == "Star5")
                {
                    image.color = col;
                    image.sprite = currentDifficultyStarType;
                    // turn it on if we've done 5, off otherwise
                    image.enabled = trackBestStars >= 5;
                }
                else if (image.name == "Secret") {
					// turn it on if we've found any, off otherwise
					image.enabled = trackSecretsFound > 0;
				} else if (image.name == "PlayIcon") {

                    if (isSelected == true)
                    {
                        Settings settings = Settings.Get();
                        // turn it on if we've found any, off otherwise
                        image.color = Color.Lerp(settings.menuSettings.menuItemForeground_Unavailable,
                            col,
                            (1.0f + Mathf.SmoothStep(0.0f, 1.0f, highlighIconPulseAmplitude)) / 2.0f);
                        image.enabled = true;
                    }
                    else
                    {
                        image.color = col;
                        image.enabled = false;
                    }
				} else {
					// something else - track art?
					// so just colour it
					image.color = col;
					// and turn off visible
					image.enabled = false;
				}

			}
		}

        void SetTrackButtonDemoLocked(ButtonData buttonData, Color col, Boolean isSelected)
        {
            if (buttonData.dlcAvailableButton)
            {
                // do nothing, this isn't a trackbutton this is a DLC button
                return;
            }

            // split it up into sections
            Text[] texts = buttonData.buttonObject.GetComponentsInChildren<Text>(true);

            // actually we need to track individual entry types
            foreach (Text text in texts)
            {
                if (text.name == "Requirement")
                {
                    text.color = col;
                    text.text = "not in demo";
                    text.enabled = true;
                }
                else if (text.name == "NewlyAvailable")
                {
                    text.color = col;
                    text.text = string.Empty;
                    text.enabled = false;
                }
                else if (text.name == "Found")
                {
                    text.color = col;
                    text.text = string.Empty;
                    text.enabled = false;
                }
                
            }

            Image[] images = buttonData.buttonObject.GetComponentsInChildren<Image>(true);

            // actually we need to track individual entry types
            foreach (Image image in images)
            {
                // we don't actually want to also turn off the root item graphics (as it's displaying the background colour!)
                if (image.gameObject == buttonData.buttonObject)
                {
                    continue;
                }

                if (image.name == "Padlock")
                {
                    image.color = col;
                    image.enabled = true;
                }
                else if (image.name == "Star")
                {
                    image.sprite = Platform.GetCurrentStarType();
                    image.color = col;
                    image.enabled = false;
                }
                else if (image.name == "PlayIcon")
                {
                    if (isSelected == true)
                    {
                        Settings settings = Settings.Get();
                        // turn it on  
                        Color col2 = settings.menuSettings.menuItemForeground_Unavailable;
                        // A quarter of the unavailable colour's alpha marks the play icon as not
                        // playable.
                        col2.a = col2.a / 4.0f;
                        image.color = col2;
                        image.enabled = true;
                    }
                    else
                    {
                        image.enabled = false;
                    }
                }
                else
                {
                    // something else - track art?
                    // so just clear on or off
                    image.enabled = false;
                }
            }


        }

        void SetTrackButtonLocked(ButtonData buttonData, Color col, Boolean isSelected) {

            if (buttonData.dlcAvailableButton)
            {
                // do nothing, this isn't a trackbutton this is a DLC button
                return;
            }
            
            // split it up into sections
            Text[] texts = buttonData.buttonObject.GetComponentsInChildren<Text> (true);

			// actually we need to track individual entry types
			foreach (Text text in texts) {
				if (text.name == "Requirement") {
					text.color = col;
                    text.text = Platform.GetTrackRequiredStars(buttonData.trackID, Platform.GetCurrentDifficulty()).ToString();
                    text.enabled = true;
				}
                else if (text.name == "NewlyAvailable")
                {
                    text.color = col;
                    text.text = string.Empty;
                    text.enabled = false;
                }
                else if (text.name == "Found")
                {
                    text.color = col;
                    text.text = string.Empty;
                    text.enabled = false;
                }
                
            }

			Image[] images = buttonData.buttonObject.GetComponentsInChildren<Image> (true);

			// actually we need to track individual entry types
			foreach (Image image in images) {
				// we don't actually want to also turn off the root item graphics (as it's displaying the background colour!)
				if (image.gameObject == buttonData.buttonObject) {
					continue;
				}

                if (image.name == "Padlock")
                {
                    image.color = col;
                    image.enabled = true;
                }
				else if (image.name == "Star") {
                    image.sprite = Platform.GetCurrentStarType();
					image.color = col;
					image.enabled = true;
				}
				else if (image.name == "PlayIcon") {
                    if (isSelected == true)
                    {
                        Settings settings = Settings.Get();
                        // turn it on  
                        Color col2 = settings.menuSettings.menuItemForeground_Unavailable;
                        col2.a = col2.a / 4.0f;
                        image.color = col2;
                        image.enabled = true;
                    }
                    else
                    {
                        image.enabled = false;
                    }
				} else {
					// something else - track art?
					// so just clear on or off
					image.enabled = false;
				}
			}
			
		}

		void SetTrackButtonNew(ButtonData buttonData, Color col, Boolean isSelected) {

            if (buttonData.dlcAvailableButton)
            {
                // do nothing, this isn't a trackbutton this is a DLC button
                return;
            }
            
            // split it up into sections
            Text[] texts = buttonData.buttonObject.GetComponentsInChildren<Text> (true);

			// actually we need to track individual entry types
			foreach (Text text in texts) {
				if (text.name == "Requirement") {
					text.text = string.Empty;
					text.enabled = false;
				}
				else if (text.name == "NewlyAvailable")
				{
					if (dlcIsLoading == true)
					{
						// this flags whether an DLC asset is still loading.
						// we get the ID, then compare with ID in the button data
						// IF these match (which there is a method for) then
						// we put the percentage here for parse loading
						if (buttonData.trackID == dlcLoadingTrackID)
						{
							text.text = string.Format("{0}%", Platform.GetTrackAssetLoadedPercentage(dlcLoadingTrackID));
							text.enabled = true;
						}
					}
					else
					{
						text.text = Platform.GetTranslation("IDS_NEW");
						text.enabled = true;
					}
				}
				else if (text.name == "Found") {
					text.color = col;
					text.text = string.Empty;
					text.enabled = false;
				}
			}

			Image[] images = buttonData.buttonObject.GetComponentsInChildren<Image> (true);

			// actually we need to track individual entry types
			foreach (Image image in images) {
				// we don't actually want to also turn off the root item graphics (as it's displaying the background colour!)
				if (image.gameObject == buttonData.buttonObject) {
					continue;
				}

				if (image.name == "PlayIcon") {
                    if (isSelected == true)
                    {
                        image.color = col;
                        image.enabled = true;
                    }
                    else
                    {
                        image.enabled = false;
                    }
                }
                else if (image.name == "Buffering")
				{
                    if (isSelected == true)
                    {
                        // we can rotate this continuously
                        image.enabled = false;

                        // this flags whether an DLC asset is still loading.
                        // we get the ID, then compare with ID in the button data
                        // IF these match (which there is a method for) then
                        // we put the percentage here for parse loading
                        if (dlcIsLoading == true)
                        {
                            if (buttonData.trackID == dlcLoadingTrackID)
                            {
                                // https://answers.unity.com/questions/136220/rotating-a-ui-element-continuously.html

                                // need to rotate at 1Hz
                                float t = Mathf.Repeat(Time.realtimeSinceStartup, 1.0f);

                                // now we have 0-1
                                // we round it to the numbers of frames / texture images (using 10) by converting to int and back
                                int t2 = ((Int32)(10 * t)) % 10;
                                // The wheel is snapped to 10 steps of 36 degrees. For example, t =
                                // 0.47 gives step 4, which is 144 degrees.
                                t = (float)(t2 * (360.0f / 10.0f));

                                Quaternion rotation = Quaternion.AngleAxis(t, Vector3.back);

                                image.gameObject.transform.rotation = rotation;

                                // Time.realtimeSinceStartup - is difference between now and when application started

                                // enable the buffering wheel
                                image.enabled = true;
                            }
                        }
                    }
                    else
                    {
                        image.enabled = false;
                    }

				}
				else {
					// something else - track art?
					// so just clear on or off
					image.enabled = false;
				}
			}
		}

		void SetTrackButtonNotInstalled(ButtonData buttonData, Color col, Boolean isSelected) {

            if (buttonData.dlcAvailableButton)
            {
                // do nothing, this isn't a trackbutton this is a DLC button
                return;
            }
            
            // split it up into sections
            Text[] texts = buttonData.buttonObject.GetComponentsInChildren<Text> (true);

			// actually we need to track individual entry types
			foreach (Text text in texts) {
				if (text.name == "Requirement") {
					text.text = string.Empty;
					text.enabled = false;
				}
				else if (text.name == "NewlyAvailable")
				{
                    text.text = Platform.GetTranslation("IDS_LOADING");
					text.enabled = true;
				}
				else if (text.name == "Found") {
					text.color = col;
					text.text = string.Empty;
					text.enabled = false;
				}
			}

			Image[] images = buttonData.buttonObject.GetComponentsInChildren<Image> (true);

			// actually we need to track individual entry types
			foreach (Image image in images) {
				// we don't actually want to also turn off the root item graphics (as it's displaying the background colour!)
				if (image.gameObject == buttonData.buttonObject) {
					continue;
				}

				if (image.name == "PlayIcon") 
				{
                    if (isSelected == true)
                    {
                        Settings settings = Settings.Get();
                        // turn it on
                        image.color = settings.menuSettings.menuItemForeground_Unavailable;
                        image.enabled = true;
                    }
                    else
                    {
                        image.enabled = false;
                    }
				}
				else {
					// something else - track art?
					// so just clear on or off
					image.enabled = false;
				}
			}
		}

		void SetTrackButtonPlayed(ButtonData buttonData, Color col, Boolean isSelected) {

            if (buttonData.dlcAvailableButton)
            {
                // do nothing, this isn't a trackbutton this is a DLC button
                return;
            }
            
            // we display the track preview score above the preview image
            // only when on a track-item
            trackPreviewScore.enabled = true;
            Int32 trackSecretsFound = 0;
            Int32 trackSecretsTotal = 0;

            // This is set when the track is selected
            if (buttonData.IsDLC())
            {
                // so just obtain the track-info for this from the DLC package. No preceeding logic check because this IS a DLC track
                trackSecretsFound = Platform.GetDLCSecretsFound(buttonData.trackID);

                trackSecretsTotal = Platform.GetTotalDLCSecrets(buttonData.trackID);
            }
            else
			{
                trackSecretsFound = Platform.GetSecretsFound(buttonData.trackID);

                trackSecretsTotal = Platform.GetTotalSecrets(buttonData.trackID);
            }




            // split it up into sections
            Text[] texts = buttonData.buttonObject.GetComponentsInChildren<Text> (true);

			// actually we need to track individual entry types
			foreach (Text text in texts) {
				if (text.name == "Requirement") {
					text.text = string.Empty;
					text.enabled = false;
				}
				else if (text.name == "NewlyAvailable")
				{
					if (dlcIsLoading == true)
					{
						// this flags whether an DLC asset is still loading.
						// we get the ID, then compare with ID in the button data
						// IF these match (which there is a method for) then
						// we put the percentage here for parse loading
						if (buttonData.trackID == dlcLoadingTrackID)
						{
							text.text = string.Format("{0}%", Platform.GetTrackAssetLoadedPercentage(dlcLoadingTrackID));
							text.enabled = true;
						}
					} else
					{
						text.text = string.Empty;
						text.enabled = false;
					}


				}
				else if (text.name == "Found") {
					text.color = col;
					text.text = string.Format("{0}/{1}",trackSecretsFound,trackSecretsTotal);
					text.enabled = trackSecretsFound > 0;       // turn off if none found, turn on otherwise
				}
			}

			Image[] images = buttonData.buttonObject.GetComponentsInChildren<Image> (true);

            Int32 trackBestStars = Platform.GetTrackBestStars(buttonData.trackID, Platform.GetCurrentDifficulty());

            Sprite currentDifficultyStarType = Platform.GetCurrentStarType();

            // This is false only while this row's own track bundle is loading. In that case its
            // stars are hidden and the buffering wheel is shown instead.
            bool loaded = !((dlcIsLoading == true) && (buttonData.trackID == dlcLoadingTrackID));

            // actually we need to track individual entry types
            foreach (Image image in images) {
				// we don't actually want to also turn off the root item graphics (as it's displaying the background colour!)
				if (image.gameObject == buttonData.buttonObject) {
					continue;
				}
				if (image.name == "Buffering" && isSelected == true) {
					// we can rotate this continuously
					image.enabled = false;

					// this flags whether an DLC asset is still loading.
					// we get the ID, then compare with ID in the button data
					// IF these match (which there is a method for) then
					// we put the percentage here for parse loading
					if (dlcIsLoading == true)
					{
						if (buttonData.trackID == dlcLoadingTrackID)
						{
							// https://answers.unity.com/questions/136220/rotating-a-ui-element-continuously.html

							// need to rotate at 1Hz
							float t = Mathf.Repeat(Time.realtimeSinceStartup, 1.0f);

							// now we have 0-1
							// we round it to the numbers of frames / texture images (using 10) by converting to int and back
							int t2 = ((Int32)(10 * t)) % 10;
							t = (float)(t2 * (360.0f / 10.0f));

							Quaternion rotation = Quaternion.AngleAxis(t, Vector3.back);

							image.gameObject.transform.rotation = rotation;

							// Time.realtimeSinceStartup - is difference between now and when application started

							// enable the buffering wheel
							image.enabled = true;
						}
					}
				}
				else if (image.name == "Star1") {
					image.color = col;
                    image.sprite = currentDifficultyStarType;
					// turn it on if we've done 1, off otherwise
					image.enabled = ((trackBestStars >= 1) ? loaded: false);
				}
				else if (image.name == "Star2") {
					image.color = col;
                    image.sprite = currentDifficultyStarType;
					// turn it on if we've done 2, off otherwise
					image.enabled = ((trackBestStars >= 2) ? loaded : false);
				}
				else if (image.name == "Star3") {
					image.color = col;
                    image.sprite = currentDifficultyStarType;
					// turn it on if we've done 3, off otherwise
					image.enabled = ((trackBestStars >= 3) ? loaded : false);
				}
				else if (image.name == "Star4") {
					image.color = col;
                    image.sprite = currentDifficultyStarType;
					// turn it on if we've done 4, off otherwise
					image.enabled = ((trackBestStars >= 4) ? loaded : false);
				}
				else if (image.name == "Star5") {
					image.color = col;
                    image.sprite = currentDifficultyStarType;
					// turn it on if we've done 5, off otherwise
					image.enabled = ((trackBestStars >= 5) ? loaded : false);
				}
				else if (image.name == "Secret") {
					// turn it on if we've found any, off otherwise
					image.enabled = trackSecretsFound > 0;
				}
				else if (image.name == "PlayIcon") {
                    if (isSelected == true)
                    {
                        image.color = col;
                        image.enabled = true;
                    }
                    else
                    {
                        image.enabled = false;
                    }
				}
				else {
					// something else - track art?
					// so just colour it
					image.color = col;
					// and turn off visible
					image.enabled = false;
				}
			}
		}


		/// <summary>
		/// Chooses which state renderer draws this row. The store button is ignored.
		/// </summary>
		void SetTrackButtonStats(ButtonData buttonData, Color col, Boolean isSelected) {

            if (buttonData.dlcAvailableButton)
            {
                // do nothing, this isn't a trackbutton this is a DLC button
                return;
            }
            
            GameDifficulty difficulty = Platform.GetCurrentDifficulty ();

			// first get the data and determine the state
			if (Platform.IsDemoMode() == true)
			{
				if (Platform.IsTrackAvailableForDemo(buttonData.trackID) == true)
				{
					SetTrackButtonDemoAvailable(buttonData, col, isSelected);
				}
				else
				{
					SetTrackButtonDemoLocked(buttonData, col, isSelected);
				}
			}
			else if (Platform.IsTrackInstalled (buttonData.trackID)) {
				if (Platform.IsTrackLocked (buttonData.trackID, difficulty)) {
					SetTrackButtonLocked (buttonData, col, isSelected);
				} else if (Platform.GetTrackNumAttempts (buttonData.trackID, difficulty) > 0) {
					SetTrackButtonPlayed (buttonData, col, isSelected);
				} else {
					SetTrackButtonNew (buttonData, col, isSelected);
				}
			} else {
				// track is not installed on computer
				SetTrackButtonNotInstalled (buttonData, col, isSelected);
			}
		}



		// Actually you can have several text items, so we need to embellish our object
		// and lookup and set the appropriate text. 
		// We also want to set the colour just the one time
		// So in here just set the colour for all text items - just the once
		// Then do another pass for all the image colours later
		void SetTrackButtonTrackDetails(ButtonData buttonData, Color col) {

            if (buttonData.dlcAvailableButton)
            {
                // do nothing, this isn't a trackbutton this is a DLC button
                return;
            }
            
            // split it up into sections
            Text[] texts = buttonData.buttonObject.GetComponentsInChildren<Text> ();

			// actually we need to track individual entry types
			foreach (Text text in texts) {
				// for all text compontents (they are all part of our common set of 'inertia while changing between tracks')
				// we set the colour from here
				text.color = col;
				if (text.gameObject.name == "TrackName") {
					text.text = GetTrackName (buttonData.trackID);
				} else if (text.name == "Artist") {
					text.text = GetArtistName (buttonData.trackID);
				}
			}
		}

		// this will recursively set visibility and colour for the menu element

		void SetButtonColors(int currentHighlight) {



            // OK - obtain details of which track is highlighted, get the appropriate image and set it for the preview image



            Settings settings = Settings.Get ();

            // loop all entries, set colours as needed
            if (buttonDataList != null) {
                for (Int32 i = 0; i < buttonDataList.Count; i++) {
                    Button button = buttonDataList[i].buttonObject.GetComponent<Button>();
                    Image buttonImage = buttonDataList[i].buttonObject.GetComponent<Image>();

                    ColorBlock cb = button.colors;

                    Color bkg = settings.menuSettings.menuItemBackground_Available;
                    Color fg = settings.menuSettings.menuItemForeground_Available;

                    Boolean highlight = (currentHighlight == i);

                    Int32 selectedTrackID = buttonDataList[i].trackID;


                    // highlight is only relevant for track-panel
                    if (highlight == true)
                    {
                        // display the score for this track above the preview image
                        if (trackPreviewScore != null)
                        {
                            Int32 trackBestScore = GetTrackBestScore(selectedTrackID);
                            
                            // if the score is 0 then display an empty string
                            trackPreviewScore.text = (trackBestScore > 0) ? string.Format("{0:n0}", GetTrackBestScore(selectedTrackID)) : string.Empty;
                        }

                        // This is shown when a track entry is selected
                        if (previewPanelTrackImage != null)
                        {
                            // this is common for all - get the image first
                            previewPanelTrackImage.sprite = GetTrackPreviewImage(selectedTrackID);

                            // now we want to check if any of this track is locked, or it's not installed
                            if ((Platform.IsTrackLocked (selectedTrackID, Platform.GetCurrentDifficulty ()) == true)
                                || (Platform.IsTrackInstalled (selectedTrackID) == false))
                            {
                                // it is - but we do a further check
                                if (Platform.IsDemoMode() == true)
                                {
                                    previewPanelTrackImage.material = previewPanelInactiveMaterial;

                                    // not allowed to play in demo-mode
                                    previewPanelPadlockImage.enabled = true;

                                    previewPanelUnlockStarImage.enabled = false;

                                    previewPanelUnlocksAtText.enabled = false;
                                    previewPanelUnlockStarRequriement.text = string.Empty;
                                    previewPanelUnlockStarRequriement.enabled = false;

                                    // Display some messaging on the preview image / track panel
                                    trackPreviewScore.text = "Not in demo";
                                    trackPreviewScore.enabled = true;
                                }
                                else if (!buttonDataList[i].dlcAvailableButton)
                                {
                                    previewPanelTrackImage.material = previewPanelInactiveMaterial;

                                    // we have stars but not enough to unlock
                                    previewPanelPadlockImage.enabled = true;

                                    previewPanelUnlockStarImage.sprite = Platform.GetCurrentStarType();
                                    previewPanelUnlockStarImage.enabled = true;

                                    previewPanelUnlocksAtText.enabled = true;
                                    previewPanelUnlockStarRequriement.text =
                                        Platform.GetTrackRequiredStars(selectedTrackID, Platform.GetCurrentDifficulty()).ToString();
                                    previewPanelUnlockStarRequriement.enabled = true;

                                    // The required-star text replaces the score line for locked
                                    // tracks.
                                    trackPreviewScore.enabled = false;
                                }
                                else
                                {
                                    // clear the overlay
                                    previewPanelTrackImage.material = null;

                                    // hide the entire track panel
                                    previewPanelPadlockImage.enabled = false;

                                    previewPanelUnlockStarImage.enabled = false;

                                    previewPanelUnlocksAtText.enabled = false;
                                    previewPanelUnlockStarRequriement.text = string.Empty;
                                    previewPanelUnlockStarRequriement.enabled = false;

                                    // Display some messaging on the preview image / track panel
                                    trackPreviewScore.enabled = false;
                                }                                
                            }
                            else
                            {
                                // clear everything
                                // clear the overlay
                                previewPanelTrackImage.material = null;

                                // hide the entire track panel
                                previewPanelPadlockImage.enabled = false;

                                // we don't have stars, so clear these out
                                previewPanelUnlockStarImage.enabled = false;

                                previewPanelUnlocksAtText.enabled = false;
                                previewPanelUnlockStarRequriement.text = string.Empty;
                                previewPanelUnlockStarRequriement.enabled = false;

                                trackPreviewScore.enabled = true;
                            }

                            // and make the Image component refresh
                            previewPanelTrackImage.SetMaterialDirty();
                        }

                        // the background bar image should be pulsing as well as the background highlight!
                        // Quick and easy evocation of selection event
                        bkg = Color.Lerp(
							settings.menuSettings.menuItemBackground_Available,
							settings.menuSettings.menuItemBackground_Selected,
							Mathf.SmoothStep(0.0f, 1.0f, (1.0f + highlighBarPulseAmplitude) / 2.0f)); // bar should fade less


                        // colour changes are affected by text highlight amplitude
                        fg = Color.Lerp(
							settings.menuSettings.menuItemForeground_Unavailable,
							settings.menuSettings.menuItemForeground_Selected,
							Mathf.SmoothStep(0.0f, 1.0f, highlighTextPulseAmplitude));

                    }
                    else if ((Platform.IsTrackLocked (selectedTrackID, Platform.GetCurrentDifficulty ()) == true)
                        || (Platform.IsTrackInstalled (selectedTrackID) == false))
                    {
                        // for unselected and locked App_commands
                        bkg = settings.menuSettings.menuItemBackground_Unavailable;
						fg = settings.menuSettings.menuItemForeground_Unavailable;
					}
                    else
                        {
						// for unselected and unlocked App_commands
						bkg = settings.menuSettings.menuItemBackground_Available;
						fg = settings.menuSettings.menuItemForeground_Available;
					}

					// colours are style elements - but because of the like, blending we need to keep changing them
					// ideally not blending, but we aren't using anims
					buttonImage.color = bkg;

					// we need to use the 'old' (ugly) way to store and retrieve them
					// these are structs so copying as opposed to storing references is the norm
					// and as such we have to readd them to the component to keep it tidy
					cb.normalColor = bkg;

					// ColorBlock is a struct. The modified copy must be assigned back to the
					// Button, or the new normal colour never takes effect.
					button.colors = cb;

                    // first we set text colours
                    SetTrackButtonTrackDetails(buttonDataList[i], fg);

                    SetTrackButtonStats(buttonDataList[i], fg, highlight);
                }
			}
		}


		// Rearranges the button visual positions in a displayed list
		// Also manages a tweening count so buttons animate from the
		// previous offset to their new offset
		//
		// The gap between individual tracks *and* the gatp between track groups is here
		void PositionButtons(Int32 currentHighlight) {

			// ok - actually we need to determine whether the lastselected and current are inside the same collection
			// if they are we can apply the "small gap" otherwise we apply the "large gap"
			if (buttonDataList != null) {

                // get the top and bottom limits for scroll limit
                // calculate CalculateButtonOffset(4) - this is the 'clip top' because typically only five are visible anyway
                float upperLimit = CalculateButtonOffset(4);

                // the bottom limit starts at the last few tracks, then the group gaps are added to it
                float lowerLimit = CalculateButtonOffset(Platform.GetTotalAllTracks() - 4);

                float tempOffset = 0.0f;
                // prevOffset starts at 0, so the first button whose packID is above zero is
                // counted as starting a new bank and gets a large gap.
                Int32 prevOffset = 0;

                Int32 offset = 0;

                // first go is just to calculate the total and work out the lower clipping limit
                for (Int32 i = 0; i < buttonDataList.Count; i++)
                {
                    prevOffset = offset;
					offset = buttonDataList [i].packID;

					// turns out it's quite lame that we don't have the sane number of items here
					RectTransform rt = buttonDataList [i].buttonObject.GetComponent<RectTransform> ();
					if (rt) {
						// This pass must apply the same gap rules as the positioning pass below,
						// otherwise lowerLimit would not match where the last rows actually end
						// up.
						if (prevOffset == offset) {
							// same bank
							// extra gap also for a DLC button
							if (buttonDataList[i].dlcAvailableButton == true)
							{
								// and make the gap bigger
								lowerLimit += 1.5f * buttonGapLarge;
							}
						} else {
							// different bank
							lowerLimit += buttonGapLarge;
						}
					}
				}







                // second run is the actual animation


                tempOffset = 0.0f;
                // The counters are reset so the positioning pass accumulates the group gaps from
                // the top again, exactly as the limit pass did.
                prevOffset = 0;
                offset = 0;


                for (Int32 i = 0; i < buttonDataList.Count; i++)
                {
                    prevOffset = offset;

					offset = buttonDataList [i].packID;



					// turns out it's quite lame that we don't have the sane number of items here
					RectTransform rt = buttonDataList [i].buttonObject.GetComponent<RectTransform> ();
					// The target eases from lastVerticalOffset toward the offset of the current
					// highlight. animateEntryTimer starts at animTime, giving t = 1 (the old
					// offset), and counts down to 0 (the new offset). Once the timer is zero, the
					// list sits exactly on the current highlight.
					if (rt) {
                        // target position is applied from calculated group gap (above), then we adjust so the current is at a standard point
                        
                        float target = Mathf.Lerp(CalculateButtonOffset(currentHighlight), lastVerticalOffset, Mathf.SmoothStep(0.0f, 1.0f, animateEntryTimer / animTime));


                        // make sure we don't run too high or too low
                        target = Mathf.Clamp(target, upperLimit, lowerLimit);
                        

                        if (prevOffset == offset) {
							// same bank
							// extra gap also for a DLC button
							if (buttonDataList[i].dlcAvailableButton == true)
							{
								// and make the gap bigger
								tempOffset += 1.5f * buttonGapLarge;
							}
						} else {
							// different bank
							
							tempOffset += buttonGapLarge;
						}


                        // The highlighted row is pinned at verticalOffset and every other row is
                        // placed relative to it. Rows further down the list get a smaller
                        // vertOffset, which is lower on screen.
                        float vertOffset = verticalOffset + (target - (CalculateButtonOffset(i) + tempOffset));

						rt.anchoredPosition = Vector3.zero;
						rt.localPosition = new Vector3 (originalHorizontalPosition * Screen.width / 1920.0f, vertOffset, 0.0f);

						// clip the button off if it's outside the screen area
						// the elements are positioned (localPosition) but the screen size (local size) is fixed
						// so we actually need to convert to local space to work with.
						// NOTE: Possible point of inefficient code
						if ((vertOffset < (clipTop * Screen.height)) || (vertOffset > (clipBottom * Screen.height))) {
							// Rows outside the clipTop..clipBottom band of the screen height are
							// deactivated. They are re-activated on the next pass once they scroll
							// back into range.
							buttonDataList [i].buttonObject.SetActive (false);
						} else {
							buttonDataList [i].buttonObject.SetActive (true);
						}

						// The anchored offsets are folded into the anchors, as fractions of the
						// parent rect, and the offsets are then zeroed. This keeps each row's
						// placement proportional to the parent's size.
						RectTransform parentRT = rt.transform.parent as RectTransform;
						if (parentRT) {
							// absolute space
							// see http://stackoverflow.com/questions/32478968/change-width-and-position-of-recttransform-from-script
							// need to scale into local space again
							Vector2 anchorMin = new Vector2( rt.anchorMin.x + rt.offsetMin.x / parentRT.rect.width, rt.anchorMin.y + rt.offsetMin.y / parentRT.rect.height);
							Vector2 anchorMax = new Vector2( rt.anchorMax.x + rt.offsetMax.x / parentRT.rect.width, rt.anchorMax.y + rt.offsetMax.y / parentRT.rect.height);

							rt.anchorMin = anchorMin;
							rt.anchorMax = anchorMax;

							rt.offsetMax = rt.offsetMin = new Vector2(0,0);
						}

					}
				}

				// The timer only counts down while it is running. When it expires,
				// lastVerticalOffset is cached at the current highlight so the next selection
				// change starts its ease from where the list now rests.
				if (animateEntryTimer > 0.0f) {
					animateEntryTimer -= Time.deltaTime;
					if (animateEntryTimer <= 0.0f) {
						// force clear out
						animateEntryTimer = 0.0f;
						// force cache -so we don't see the first tiny jump
						lastVerticalOffset = CalculateButtonOffset(currentHighlight);
					}
				}
			}
		}


        void OnTrackSelected(ButtonData buttonData) {

            if (buttonData.dlcAvailableButton)
            {
                // do nothing, this isn't a trackbutton this is a DLC button
                return;
            }

            // this selects the corresponding track as a new current track item
            if (Platform.IsTrackLocked (buttonData.trackID,Platform.GetCurrentDifficulty()) == false 
				&& Platform.IsTrackInstalled(buttonData.trackID) == true) {
				// next we get the track filename
				// obtain the data from the dictionary
				// select the scene using built-in unity methods
				String scene = GetTrackSceneName(buttonData.trackID);

                if (buttonData.IsDLC())
                {
                    if(eventSystem != null)
                    {
                        // turn off eventSystem, for now, then the track is going to load!
                        eventSystem.enabled = false;
                    }

                    // we weren't going to start playing this just yet
                    Platform.LoadDLCTrackAssetBundle_Async(buttonData.trackID);
                    
                    // we want to run this loop in our Update() function, basically checking the status to see is AssetLoading has completed yet
                    dlcIsLoading = true;
                    dlcLoadingTrackID = buttonData.trackID;
                }
                else
                {
                    // else we do 'as normal'
                    // update the attempts
                    Platform.UpdateAttempts(scene);
                    // log the event for Delivery Review
                    Platform.EVENT_TrackStarted(buttonData.trackID);

                    // now load the scene as defined
                    SelectScene(scene);
                }


            }
        }

        // this button is to go direct to the store page for access to DLC packs
        void OnDLCAvailableSelected(ButtonData buttonData)
        {
            Debug.Log("RENRIVO - DLC Available clicked... go to store page?");
            Platform.LaunchStorePageDLC();
            
            if (buttonData.dlcAvailableButton)
            {
                // do nothing, this isn't a trackbutton this is a DLC button
                return;
            }
        }
        

        // returns the button index of the given track, or 0 when it isn't in the list
        int GetIndexFromTrackID(int trackID) {

            // linear search.
            int trackIDResult = 0;


            // Returns 0 when the track is not in the list, so a missing last-played track falls
            // back to the first row.
            for (int i = 0; i < buttonDataList.Count; ++i)
            {
                if (buttonDataList[i].trackID == trackID)
                {
                    trackIDResult = i;
                    break;
                }
            }

            return trackIDResult;
		}


        // we need to refresh the titles when the purchase is completed
        public void OnStorePurchase()
        {
            Platform.Log(Color.yellow, "Store purchase triggered");

            // this effectively resets the menus and lets it initialise again
            initialised = false;
        }



        // 
        public override void OnEnable() {

            // we should do this elsewhere later - but forcing here
            lastSelected = 0;


            // reset out dlc loading flags!
            dlcIsLoading = false;
            dlcLoadingTrackID = 0;


            // we reset the controller in case of attract mode previously presenting (resulting in actual input being ignored)
            Controller c = Platform.GetPlayer1Controller();
            if (c != null) {
                c.ResetInactivityTimer();
            }


            if (eventSystem != null && buttonDataList != null) {
                // we read the last track played and select that as default, and all the items scroll into the correct position.

                lastSelected = GetIndexFromTrackID(Platform.GetLastTrackSelected());


                // Selecting the object here lets Update pick up the index and scroll the list on
                // the next frame.
                eventSystem.SetSelectedGameObject(buttonDataList[lastSelected].buttonObject);

			}


            // we need to refresh the titles when the purchase is completed
            Platform.InstallStorePurchaseHandler(OnStorePurchase);


            // when returning to the menu lets make sure we cleanup and assetbundle that was previously loaded
            Platform.PurgeAllLoadedDLCAssetBundles();


            // remove the buttons (or just recreate them when we go back into Track Select)
            if (Platform.ScanForTrackDLC() == true)
            {
                // this means some DLC is now available to be installed
                // So if we are switching to it - lets rebuild the buttons

                // clearing initialised makes the lazy initialiser reconstruct
                initialised = false;
            }






        }

        void OnDisable()
        {
            // disable board state if in use
            pulsing = false;

            // These must mirror the InstallEventHandler calls in Update. Clearing pulsing lets
            // them be installed again on the next enable.
            GameTrack.UninstallEventHandler(highlightBarPulse, OnHighlightBarPulse);
            GameTrack.UninstallEventHandler(highlightTextPulse, OnHighlightTextPulse);
            GameTrack.UninstallEventHandler(highlightIconPulse, OnHighlightIconPulse);
            
            // we need to refresh the titles when the purchase is completed
            Platform.UninstallStorePurchaseHandler(OnStorePurchase);
        }


        // this button represents the DLC Store item position (appended to the button list)

        ButtonData GenerateDLCStoreButton(ref int buttonIndex)
        {
            


            ButtonData entry = null;

            GameObject newItem = GameObject.Instantiate(newDLCPrefab) as GameObject;
            newItem.transform.SetParent(panelToAddButtonsTo.transform, true);

            RectTransform newItemRect = newItem.GetComponent<RectTransform>();
            if (newItemRect)
            {
                newItemRect.anchoredPosition = Vector3.zero;
                originalHorizontalPosition = newItemRect.localPosition.x + horizontalOffset;
                newItemRect.localPosition = new Vector3(originalHorizontalPosition, 0.0f, 0.0f);
                // Scaled against a 1920x1080 reference so rows keep their authored proportions at
                // any resolution.
                newItemRect.localScale = new Vector3((float)Screen.width / 1920.0f, (float)Screen.height / 1080.0f, 1.0f);
                newItemRect.localRotation = Quaternion.identity;
                
                buttonHeight = newItemRect.rect.height;
            }


            

            newItem.name = "DLC Available";

            // The store button shares packID 0 with base tracks, so IsDLC reports false for it.
            // Only dlcAvailableButton marks it as the store entry.
            int packID = 0;         // must always be zero so that it registers as the new DLC pack button
            // Track ID 0 also means "no track" for the leaderboard and the loading check.
            entry = new ButtonData(0, newItem, packID, true);
            buttonDataList.Add(entry);



            // we want to get the ID from this - so we store the track ID in 
            Button newItemButton = newItem.GetComponent<Button>();
            // The closure captures entry, which is assigned before the listener is added.
            newItemButton.onClick.AddListener(() => { OnDLCAvailableSelected(entry); });


            if (eventSystem != null && buttonIndex == lastSelected)
            {
                lastVerticalOffset = CalculateButtonOffset(lastSelected);
                eventSystem.SetSelectedGameObject(newItem);
            }




            return entry;
        }


        /// <summary>
        /// Destroys and rebuilds all rows. It is called from Start, and again whenever initialised
        /// has been cleared.
        /// </summary>
        public bool Initialise ()
		{
            // re-assess all known platform restrictions (because game can only start with menu)
            // so this basically forces age/patch restrictions to be re-assessed.
            Platform p = Platform.Get();
            if (p) {
                p.RetestAgeRestriction();
                p.RetestPatchRestriction();
            }


            currentFilter = Leaderboard.Filter.global;


            trackDatabase = FindObjectOfType<TrackDatabase>(); ;

            // delete all existing objects that were created previously!
            // if we go back into the menu any stats have updated/changed in the meantime, so rebuilding adds the new score stuff, or the new track that is now unlocked

            // this handles things when we come back off a run.
            if (buttonDataList != null && buttonDataList.Count > 0)
            {
                // Old rows are deactivated before Destroy because Destroy only takes effect at the
                // end of the frame. Without this they would still be drawn for the current frame.
                foreach (ButtonData dataItem in buttonDataList)
                {
                    if (dataItem != null)
                    {
                        dataItem.buttonObject.SetActive(false);
                        Destroy(dataItem.buttonObject);
                    }
                }
            }



            if (buttonPrefab != null && panelToAddButtonsTo != null && trackDatabase != null) {
                buttonDataList = new List<ButtonData>();
				
				// Entries are sorted first, so buttonDataList order (and so the packID banks)
				// follows the database order.
				trackDatabase.SortEntries ();

                // there's a seperate enumeration for base and DLC track databases
                // so once the base entries are done we carry on with the DLC entries
                bool bBaseEnumOver = false;

				TrackDatabase.TrackEntry trackEntry = trackDatabase.GetFirstBaseEntry ();
				int buttonIndex = 0;
				// A single loop walks the base entries, then switches to the DLC enumeration.
				// Index positions therefore continue across both sets.
				while (trackEntry != null) {
					// This creates / instantiates the item, but it's just a prefab
					GameObject newItem = GameObject.Instantiate (buttonPrefab) as GameObject;

                    // we need to call SetParent with worldPositionStays true
                    // to ensure that scaling is correctly retained
                    // see http://answers.unity3d.com/questions/1062714/ugui-keeps-resetting-scale-from-1-to-11-in-son-editor.html
                    // https://unity3d.com/learn/tutorials/topics/user-interface-ui/elevating-images
                    newItem.transform.SetParent (panelToAddButtonsTo.transform, true);


					// access the rect
					RectTransform newItemRect = newItem.GetComponent<RectTransform> ();
					if (newItemRect) {
						newItemRect.anchoredPosition = Vector3.zero;
						originalHorizontalPosition = newItemRect.localPosition.x + horizontalOffset;
						newItemRect.localPosition = new Vector3 (originalHorizontalPosition, 0.0f, 0.0f);
						newItemRect.localScale = new Vector3 ((float)Screen.width / 1920.0f, (float)Screen.height / 1080.0f, 1.0f);
						newItemRect.localRotation = Quaternion.identity;

						buttonHeight = newItemRect.rect.height;
					}

					// set the name of the item to the track
					newItem.name = trackEntry.trackName;

					// Actually stuff the info in the ButtonData
					ButtonData entry = new ButtonData (trackEntry.trackID, newItem, trackEntry.packNumber, false);
					buttonDataList.Add (entry);

					// we want to get the ID from this - so we store the track ID in 
					Button newItemButton = newItem.GetComponent<Button> ();
					// Each lambda captures its own entry, because entry is declared inside the
					// loop.
					newItemButton.onClick.AddListener (() => { OnTrackSelected (entry); });

					if (eventSystem != null && buttonIndex == lastSelected) {
						lastVerticalOffset = CalculateButtonOffset(lastSelected);
						eventSystem.SetSelectedGameObject (newItem);
					}
					// increment button index as we normally would
					buttonIndex++;

                    

                    // loop second time when we get to the end
                    if (bBaseEnumOver == false)
                    {
                        trackEntry = trackDatabase.GetNextBaseEntry();

                        if (trackEntry == null)
                        {
                            // exit this loop, enable DLC adding
                            bBaseEnumOver = true;

                            // enable the pack loops
                            trackEntry = trackDatabase.GetFirstDLCEntry();
                        }

                        // The continue skips the DLC-advance branch on the iteration where the
                        // enumeration has just switched over, so the first DLC entry is not
                        // skipped.
                        continue;
                    }
                    else
                    {
                        // add the DLC entries
                        trackEntry = trackDatabase.GetNextDLCEntry();
                    }
                }


                // if we don't get the recent track to put on highlight, then show the first in the list

                lastSelected = GetIndexFromTrackID(Platform.GetLastTrackSelected());

                // Reselects the last played track once every row exists. This overrides the
                // selection made during creation by index.
                if(buttonDataList[lastSelected].buttonObject != null)
                {
                    eventSystem.SetSelectedGameObject(buttonDataList[lastSelected].buttonObject);
                }



                // we also want to create one additional button representing a 'store item'
                if(Platform.IsDLCAvailableToInstall() == true)
                {
                    // this means there's at least 1 dlc pack avialable to install
                    // so create the button
                    ButtonData newButton = GenerateDLCStoreButton(ref buttonIndex);                    
                }
                



                // The rows are positioned and coloured once, before the first Update, so the list
                // does not appear unpositioned for a frame.
                PositionButtons(lastSelected);
				
				SetButtonColors(lastSelected);

                Button buttonBuffer = null;
                Button buttonBuffer2 = null;
                Button buttonBuffer3 = null;

                // set navigation behaviour
                for (Int32 i = 0; i < buttonDataList.Count; ++i)
                {

                    // keyed off the buttondata index
                    if (i > 0)
                    {
                        buttonBuffer = buttonDataList[i - 1].buttonObject.GetComponent<Button>();
                    }

                    // this is the current entry
                    buttonBuffer2 = buttonDataList[i].buttonObject.GetComponent<Button>();
                    
                    if(i+1 < buttonDataList.Count)
                    {
                        buttonBuffer3 = buttonDataList[i + 1].buttonObject.GetComponent<Button>();
                    }

                    // we only need to skip up and down through the list and link up accordingly
                    Navigation newNav = new Navigation();
                    // Explicit mode limits movement to the up/down links set here. The first row
                    // has no up target.
                    newNav.mode = Navigation.Mode.Explicit;
                    newNav.selectOnUp = buttonBuffer;
                    newNav.selectOnDown = buttonBuffer3;
                    buttonBuffer2.navigation = newNav;
                }

                



                // this is mostly to reset the LeaderboardDisplay when we return to this screen
                leaderboardDisplay = GetComponentInChildren<LeaderboardDisplay>();



                initialised = true;

                

            } // eof null-check

            

            

            // Returns false when the prefab, panel or track database is missing. Update then
            // retries every frame.
            return initialised;
		}





		public override void Start () {
			base.Start ();
			Initialise ();
		}


        /// <summary>
        /// if this returns true, we know we are still loading; false means we can proceed with the reset
        /// </summary>
        /// <returns></returns>
        Boolean CheckAllDLCLoaded()
        {
            // This always returns false.
            Boolean bDLCState = false;

            return bDLCState;
        }




        Int32 GetButtonIDFromTrackID(Int32 trackID)
        {


            Int32 buttonID = 0;


            if (buttonDataList != null)
            {
                for (Int32 i = 0; i < buttonDataList.Count; ++i)
                {
                    if (buttonDataList[i].trackID == trackID)
                    {
                        buttonID = i;
                        break;
                    }
                }
            }



            // Returns 0 when the track is not found, as GetIndexFromTrackID does.
            return buttonID;
        }

        /// <summary>
        /// The order each frame is: the DLC load check, the highlight pulses, lazy initialisation,
        /// then the selection, layout and footer updates.
        /// </summary>
        public override void Update ()
		{
			base.Update ();

            // we first check to see if we're loading an assetbundle
            if (dlcIsLoading == true && dlcLoadingTrackID != 0)
            {
                Int32 loadedPercentage = Platform.GetTrackAssetLoadedPercentage(dlcLoadingTrackID);
                String scene = GetTrackSceneName(dlcLoadingTrackID);

                // The scene is only selected once progress reads exactly 100.
                if (loadedPercentage == 100)
                {
                    // fully loaded, so start the track as normal
                    Platform.UpdateAttempts(scene);
                    Platform.EVENT_TrackStarted(dlcLoadingTrackID);
                    SelectScene(scene);
                }
                else
                {
                    Debug.Log(string.Format("Loading AssetBundle for scene '{0}'  {1}% complete", scene, loadedPercentage));

                    // keep the loading button refreshed
                    Int32 buttonID = GetButtonIDFromTrackID(dlcLoadingTrackID);
                    // Recolours the loading row each frame so its percentage text and buffering
                    // wheel update.
                    SetButtonColors(buttonID);
                }

            } else
            {
                // we odn't want to continuously trigger loadingchecks if we're already loading
                // (and not live yet)
                CheckAllDLCLoaded();



                // Update any highlight animations
                if (pulsing == false)
                {
                    // Only attempt to do a pulse if we have a valid gameplay board, set to play back properly
                    GameTrack board = GameTrack.Get();
                    if ((board != null) && (board.IsInitialised == true))
                    {
                        GameTrack.InstallEventHandler(highlightBarPulse, OnHighlightBarPulse);
                        GameTrack.InstallEventHandler(highlightTextPulse, OnHighlightTextPulse);
                        GameTrack.InstallEventHandler(highlightIconPulse, OnHighlightIconPulse);

                        pulsing = true;
                    }

                    // fire once to force bright highlight when entering screen
                    OnHighlightBarPulse();
                    OnHighlightTextPulse();
                    OnHighlightIconPulse();

                }
                else
                {
                    // Each amplitude decays by 1 per second after a beat resets it to 1, clamped
                    // at 0.
                    highlighBarPulseAmplitude = Mathf.Clamp01(highlighBarPulseAmplitude - Time.deltaTime);
                    highlighTextPulseAmplitude = Mathf.Clamp01(highlighTextPulseAmplitude - Time.deltaTime);
                    highlighIconPulseAmplitude = Mathf.Clamp01(highlighIconPulseAmplitude - Time.deltaTime);
                }




                // force the state to track select state
                if (Platform.GetCurrentPhase () != GamePhase.trackSelect) {
                    Platform.SetCurrentPhase (GamePhase.trackSelect);
                }

                // make sure its initialised
                // if not don't continue
                if (initialised == false) {

                    // Returning skips selection and footer updates until a rebuild succeeds.
                    if (Initialise () == false) {
                        return;
                    }
                }

                // get the current selected item - it's an object at this point
                if (buttonDataList != null && eventSystem != null) {
                    GameObject selected = eventSystem.currentSelectedGameObject;

                    int i = 0;
                    for (i = 0; i < buttonDataList.Count; i++) {
                        if (selected == buttonDataList [i].buttonObject) {

                            // apply display of (optionally non-existent) leaderboard!
                            if (leaderboardDisplay != null && buttonDataList[i].dlcAvailableButton == false)
                            {
                                // Track ID 0 is passed for the store button.
                                leaderboardDisplay.SetTrackID(buttonDataList[i].trackID);
                            }
                            else if (leaderboardDisplay != null)
                            {
                                leaderboardDisplay.SetTrackID(0);
                            }



                            // we've got the index i as the currently selected track
                            if (i != lastSelected) {
                                // clear the transitional value & set timer to adjust it
                                lastVerticalOffset = CalculateButtonOffset (lastSelected);
                                animateEntryTimer = animTime;
                                lastSelected = i;
                            }
                            // reposition
                            PositionButtons(i);
                            // recolor/highlight
                            SetButtonColors (i);

                            // done, so leave
                            break;
                        }
                    }                    



                    // This is everything in the footer and preview panel that is constantly updated

                    // set the difficulty text 'Easy / Normal / Hard'
                    if (previewPanelDifficultyText != null)
                    {
                        previewPanelDifficultyText.text = Platform.GetCurrentDifficultyName();
                    }

                    // set the star icon (we reassess it dynamically every run because the user can keep
                    // changing it / tring different settings in different tracks / demos
                    // 
                    if (previewPanelDifficultyStarImage != null)
                    {
                        previewPanelDifficultyStarImage.sprite = Platform.GetCurrentStarType();
                        // Star displays are hidden on chillout difficulty.
                        previewPanelDifficultyStarImage.enabled = Platform.GetCurrentDifficulty() == GameDifficulty.chilloutDifficulty ? false : true;
                    }

                    // update the preivew panel total stars value
                    if (previewPanelTotalStarsGainedText != null)
                    {
                        previewPanelTotalStarsGainedText.text = Platform.GetTotalStarsForDifficulty(Platform.GetCurrentDifficulty()).ToString(); ;
                        previewPanelTotalStarsGainedText.enabled = Platform.GetCurrentDifficulty() == GameDifficulty.chilloutDifficulty ? false : true;
                    }
                    // update the footer user name each pass - in case user has changed access accounts while thjis has been open
                    if (footerUsernameText != null && Platform.GetPlayer1User () != null)
                    {
                        footerUsernameText.text = Platform.GetPlayer1User().GetName();
                    }

                    // set the star icon (we reassess it dynamically every run because the user can keep
                    // changing it / tring different settings in different tracks / demos
                    // 
                    if (footerDifficultyStarImage != null)
                    {
                        footerDifficultyStarImage.sprite = Platform.GetCurrentStarType();
                        footerDifficultyStarImage.enabled = Platform.GetCurrentDifficulty() == GameDifficulty.chilloutDifficulty ? false : true;
                    }


                    // update the footer total stars value
                    if (footerStarsTotalText != null)
                    {
                        int totalStars = Platform.GetTotalStarsForDifficulty(Platform.GetCurrentDifficulty());
                        // Each track can earn up to 5 stars. For example, 30 tracks gives a
                        // maximum of 150.
                        int max = 5 * Platform.GetTotalAllTracks();
                        footerStarsTotalText.text = string.Format("{0}/{1}", totalStars, max);
                        footerStarsTotalText.enabled = (Platform.GetCurrentDifficulty() == GameDifficulty.chilloutDifficulty ? false : true);
                    }

                    // Update the footer number of secrets - dynamically because this screen is left to find secrets between visits

                    if (footerSecretsTotalText != null)
                    {
                        // Base and DLC secrets are summed for both the found count and the total.
                        int totalSecrets = Platform.GetTotalSecretsFound() + Platform.GetTotalDLCSecretsFound();
                        footerSecretsTotalText.text = string.Format("{0}/{1}", totalSecrets.ToString(), (Platform.GetTotalSecrets() + Platform.GetTotalDLCSecrets()));
                        footerSecretsTotalText.enabled = true;
                    }


                    // hack to handle 'demomode' to see whether we are and revert the difficulty
                    Controller c = Platform.GetPlayer1Controller();
                    if (Platform.IsDemoMode() == true) {
                        // force preview difficulty setting to normal
                        if (Platform.GetCurrentDifficulty() != GameDifficulty.chilloutDifficulty) {
                            // Demo mode pins the difficulty to chillout every frame.
                            Platform.SetCurrentDifficulty(GameDifficulty.chilloutDifficulty);
                        }
                        // Hack 2 to play the tutorial track to show off gameplay
                        if (c != null  && c.SpecialOptionPressed == true) {
                            Platform.TutorialPlayed();
                            SelectScene ("T000_Stage1");
                        }
					}



                    // enable/disable the leaderboard off on special actions when it's available
                    if (leaderboardDisplay != null)
                    {
                        if (c != null)
                        {
                            if (c.SwitchSettingReleased)
                            {
                                // toggle between the global and friends filter
                                currentFilter = (Leaderboard.Filter)((currentFilter == Leaderboard.Filter.friends) ?
                                    Leaderboard.Filter.global : Leaderboard.Filter.friends);
                            }

                            // switch leaderboard in preview to screen
                            if (c.SpecialOptionPressed)
                            {
                                leaderboardDisplay.ShowUserInfo();
                            }
                        }

                        // we update the site anyway
                        if (filterText != null)
                        {
                            filterText.text = Platform.GetLeaderboardFilterString(currentFilter);
                        }

                        if (leaderboardDisplay != null)
                        {
                            leaderboardDisplay.SetTrackFilter(currentFilter);
                        }
                    }                
                }
			}
		}



		// container for track & button tracking
		public class ButtonData {
			public Int32 trackID;
			public GameObject buttonObject;
			public Int32 packID;			// this is used to know where to insert larger gaps in the vertical menu setting
            public Boolean dlcAvailableButton;         // we create a single button to indicate installable packs from the store available


            // track packs start from pack 1
            public Boolean IsDLC()
            {
                // first determine whether we're in a DLC pack or not here (by way of the pack number)
                return (packID > 0);
            }
            


            /// <summary>
            /// bDLCAvailable is true only for the single store button.
            /// </summary>
            public ButtonData( Int32 trackID_in, GameObject buttonObject_in, Int32 packID_in, Boolean bDLCAvailable) {
                trackID = trackID_in;
                buttonObject = buttonObject_in;
                packID = packID_in;
                dlcAvailableButton = bDLCAvailable;
            }
        }
    }
}
