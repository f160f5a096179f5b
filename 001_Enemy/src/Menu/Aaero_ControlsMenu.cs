/*
 * Runs the controller settings screen: it shows the signed-in player's footer details, labels each
 * logical game input with its current button, and lets the player remap inputs through a
 * drop-down, swap or invert sticks and set rumble strength. Update drives the screen every frame;
 * it refreshes the labels, switches between the Xbox and PlayStation diagrams, and either steps
 * rumble intensity or lights the diagram buttons for the selected row. Remapping is a round trip:
 * StartControlAssignmentDropdown fills and opens the drop-down and blocks other menu input, then
 * OnHighlight tracks the hovered control and OnSelection writes the choice into player 1's config
 * and closes the drop-down. OnEnable snapshots the rumble, swap and invert settings so that
 * OnDisable saves control settings only when one of them changed.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System;
using InControl;
using ZenraVik;
using Random = UnityEngine.Random; // trumps Random in UnityEngine.Random

namespace Menu
{
    /// <summary>
    /// Most methods fetch player 1's controller again on each call and create its config when it is
    /// null before reading or writing assignments, so a config always exists once any of them has
    /// run with a controller present.
    /// </summary>
    public class Aaero_ControlsMenu : BaseMenu
    {
		[Header("Footer items")]
        [Tooltip("Username of player currently signed in")]
        public Text footerUsernameText;
        [Tooltip("Difficulty star image for footer")]
        public Image footerDifficultyStarImage;
        [Tooltip("Stars totals for user field")]
        public Text footerStarsTotalText;
        
        /// <summary>
        /// Found in OnEnable with inactive children included and hidden at once; it is shown only
        /// between StartControlAssignmentDropdown and OnSelection.
        /// </summary>
        Aaero_DropDown selectorDropDown;

		[Tooltip("The button containing the rumble intensity slider")]
        public GameObject rumbleIntensityButton;

        public GameObject xboxControlScheme;
        public GameObject playStationControlScheme;

        [Header("Dynamic images")]
        public Image leftFunctionImage;
        public Image leftFunctionUpStickPos;
        public Image leftFunctionDownStickPos;
        public Image rightFunctionImage;
        public Image rightFunctionUpStickPos;
        public Image rightFunctionDownStickPos;

        [Header("Source sprites")]
        public Sprite flightFunctionImage;
        public Sprite weaponFunctionImage;
        public Sprite stickUp;
        public Sprite stickDown;

        /// <summary>
        /// One label per logical input, rewritten every frame by UpdateDetails. The parent
        /// GameObject of each label is taken as that input's selectable menu row in
        /// UpdateButtonSelectedMap, so each label must sit directly under its row.
        /// </summary>
        [System.Serializable]
        public struct SMenuAssignments
        {
            public Text menuAssignmentText;
            public Text selectAssignmentText;
            public Text backAssignmentText;
            public Text xAssignmentText;
            public Text yAssignmentText;
            public Text fireAssignmentText;
            public Text disengageAssignmentText;
            public Text dPadUpAssignmentText;
            public Text dPadDownAssignmentText;
            public Text dPadLeftAssignmentText;
            public Text dPadRightAssignmentText;
            public Text leftStickUpAssignmentText;
            public Text leftStickDownAssignmentText;
            public Text leftStickLeftAssignmentText;
            public Text leftStickRightAssignmentText;
            public Text rightStickUpAssignmentText;
            public Text rightStickDownAssignmentText;
            public Text rightStickLeftAssignmentText;
            public Text rightStickRightAssignmentText;
        }
        public SMenuAssignments menuAssignments;

        /// <summary>
        /// Images laid over the Xbox controller diagram; every one is hidden each frame and only
        /// the ones matching the selected row are re-shown and tinted. HideAllXBoxControllerImages
        /// dereferences each field, so all of them must be assigned.
        /// </summary>
        [System.Serializable]
        public struct SXBoxButtonMap
        {
            public Image A;
            public Image B;
            public Image X;
            public Image Y;
            public Image ViewOrBack;
            public Image MenuOrStart;
            public Image DPadUp;
            public Image DPadDown;
            public Image DPadLeft;
            public Image DPadRight;
            public Image LeftStickUp;
            public Image LeftStickDown;
            public Image LeftStickLeft;
            public Image LeftStickRight;
            public Image RightStickUp;
            public Image RightStickDown;
            public Image RightStickLeft;
            public Image RightStickRight;
            public Image LeftTrigger;
            public Image RightTrigger;
            public Image LeftShoulder;
            public Image RightShoulder;
            public Image LeftStickButton;
            public Image RightStickButton;
        }
        public SXBoxButtonMap xboxControllerMap;

        /// <summary>
        /// PlayStation counterpart of the Xbox map with an extra touch pad image;
        /// HideAllPlayStationControllerImages likewise dereferences every field.
        /// </summary>
        [System.Serializable]
        public struct SPlayStationButtonMap
        {
            public Image Cross;
            public Image Circle;
            public Image Square;
            public Image Triangle;
            public Image Share;
            public Image Options;
            public Image DPadUp;
            public Image DPadDown;
            public Image DPadLeft;
            public Image DPadRight;
            public Image LeftStickUp;
            public Image LeftStickDown;
            public Image LeftStickLeft;
            public Image LeftStickRight;
            public Image RightStickUp;
            public Image RightStickDown;
            public Image RightStickLeft;
            public Image RightStickRight;
            public Image LeftTrigger;
            public Image RightTrigger;
            public Image LeftShoulder;
            public Image RightShoulder;
            public Image LeftStickButton;
            public Image RightStickButton;
            public Image TouchPadButton;
        }
        public SPlayStationButtonMap playStationControllerMap;

        [Header("Sounds")]
        public AudioSource upSound;
        public AudioSource downSound;

        /// <summary>
        /// Looked up in OnEnable only when rumbleIntensityButton is assigned; SetSlider does
        /// nothing while it is null.
        /// </summary>
        private Aaero_ScrollBar rumbleIntensityScrollbar;
        /// <summary>
        /// Values captured in OnEnable and compared in OnDisable to decide whether control settings
        /// need saving.
        /// </summary>
        private bool originalSticksSwapped = false;
        private bool originalFlightInverted = false;
        private bool originalWeaponsInverted = false;
        private float originalRumble = 1.0f;
        private EventSystem eventSystem;
        /// <summary>
        /// Auto-repeat countdowns in seconds for stepping rumble down and up; zero means the next
        /// push acts at once.
        /// </summary>
        private float leftPressed = 0.0f;
        private float rightPressed = 0.0f;
        /// <summary>
        /// Last control hovered in the drop-down, set by OnHighlight and shown on the diagram while
        /// the drop-down is open.
        /// </summary>
        private InputControlType currentHighlightControl = InputControlType.None;
        private const int defaultFlag = 1;
        private const int assignedFlag = 2;
        
        /// <summary>
        /// Links one menu row to its logical input and to the physical control that input uses by
        /// default; UpdateButtonSelectedMap builds a fresh list of these on every call.
        /// </summary>
        private class MenuControl
        {
            public GameObject menuItem;
            public InputControlType defaultControl;
            public Controller.AaeroControlInput aci;
            /// <summary>
            /// The row is the parent of the given label, so the label must be non-null and parented
            /// or the constructor throws.
            /// </summary>
            public MenuControl(Controller.AaeroControlInput aci_in, InputControlType defaultCtrl_in, Text menuTextComponent)
            {
                aci = aci_in;
                menuItem = menuTextComponent.transform.parent.gameObject;
                defaultControl = defaultCtrl_in;
            }
        }
        /// <summary>
        /// Runs each time the menu is shown, so the change-detection snapshot taken at the end
        /// always reflects the settings at the moment the screen opened.
        /// </summary>
        public override void OnEnable()
        {
            base.OnEnable();
            
            // Update repeats this check every frame in case something else changes the phase while
            // the menu is open.
            ZenraVik.Platform.SetCurrentPhase(GamePhase.settingsMenu);
            
            // The drop-down is searched only once; passing true finds it even when it is already
            // inactive, and it starts hidden until a remap is requested.
            if (selectorDropDown == null)
            {
                selectorDropDown = GetComponentInChildren<Aaero_DropDown>(true);
                if (selectorDropDown != null)
                    selectorDropDown.gameObject.SetActive(false);
            }
            // The scrollbar is searched across the whole menu, not only under the button, and
            // without the inactive flag, so only an active one is found.
            if (rumbleIntensityButton != null)
            {
                rumbleIntensityScrollbar = GetComponentInChildren<Aaero_ScrollBar>();
            }
            
            // original setting (for change detection)
            originalRumble = ZenraVik.Platform.MasterRumbleIntensity;
            originalSticksSwapped = ZenraVik.Platform.AreSticksSwapped();
            originalFlightInverted = ZenraVik.Platform.AreFlightControlsInverted();
            originalWeaponsInverted = ZenraVik.Platform.AreWeaponControlsInverted();
        }
        
        /// <summary>
        /// Compares the current platform settings with the OnEnable snapshot; for example opening
        /// with rumble 1.0 and leaving at 0.7 triggers one save, while swapping sticks twice leaves
        /// all four values equal and saves nothing.
        /// </summary>
        public void OnDisable()
        {
            // save out changed
            if( originalRumble != ZenraVik.Platform.MasterRumbleIntensity ||
                originalSticksSwapped != ZenraVik.Platform.AreSticksSwapped() ||
                originalFlightInverted != ZenraVik.Platform.AreFlightControlsInverted() ||
                originalWeaponsInverted != ZenraVik.Platform.AreWeaponControlsInverted())
            {
                ZenraVik.Platform.SaveControlSettings();
            }
        }

        /// <summary>
        /// Public wrapper that passes the target menu to the inherited StartNewMenu.
        /// </summary>
        public void StartAnotherMenu(BaseMenu otherMenu)
        {
            StartNewMenu(otherMenu);
        }

        /// <summary>
        /// Restores default assignments on player 1's config and then resets rumble, which also
        /// starts the one-second test vibration.
        /// </summary>
        public void SetDefaults()
        {
            Controller myPlayer1Controller = Platform.GetPlayer1Controller();
            if (myPlayer1Controller != null)
            {
                // The config must exist before SetDefaultAssignments can run on it.
                if (myPlayer1Controller.currentConfig == null)
                    myPlayer1Controller.currentConfig = myPlayer1Controller.CreateConfig();

                myPlayer1Controller.currentConfig.SetDefaultAssignments(); // update the current controller instance
                myPlayer1Controller.RemoveConfig();
            }
            // Runs even without a controller, so the stored rumble intensity is reset to 1.0 in
            // every case.
            RumbleIntensitySet(1.0f);
        }
        /// <summary>
        /// Highlight callback for the drop-down; the item value is the integer form of an
        /// InputControlType added in PopulateDropDownWithControls, so casting it back gives the
        /// hovered control.
        /// </summary>
        public void OnHighlight( int highlightReturnValue, string highlightReturnString, string userString )
        {
            currentHighlightControl = (InputControlType)highlightReturnValue;
        }
        /// <summary>
        /// Selection callback registered with the requested input name in
        /// StartControlAssignmentDropdown. A negative value skips the assignment, but the drop-down
        /// is still hidden and menu input restored at the end in every case.
        /// </summary>
        public void OnSelection( int selectionReturnValue, string selectionReturnString, string userString )
        {
            Controller myPlayer1Controller = ZenraVik.Platform.GetPlayer1Controller();
            // A negative value or a missing controller means nothing is assigned.
            if (myPlayer1Controller != null && selectionReturnValue >= 0)
            {
                // The name is turned back into a logical input; END means it matched none, and the
                // config is then left unchanged.
                Controller.AaeroControlInput thatIsForThis = myPlayer1Controller.GetIDFromString(userString);
                if (thatIsForThis != Controller.AaeroControlInput.END)
                {
                    if (myPlayer1Controller.currentConfig == null)
                        myPlayer1Controller.currentConfig = myPlayer1Controller.CreateConfig();
                    
                    // The selected value is cast back to the physical control it was added as,
                    // then the config is saved straight away.
                    myPlayer1Controller.currentConfig.SetControlAssignment(thatIsForThis, (InputControlType)selectionReturnValue);
                    myPlayer1Controller.SaveConfig();
                }
            }
            // Closing the drop-down here pairs with DisableInputs(true) in
            // StartControlAssignmentDropdown; without it the rest of the menu would stay blocked.
            selectorDropDown.gameObject.SetActive(false);
            DisableInputs(false);
        }
        /// <summary>
        /// Opens the remapping drop-down for one logical input, named by inputType, which is passed
        /// as the user string to both callbacks.
        /// </summary>
        public void StartControlAssignmentDropdown(string inputType)
        {
            Debug.Log(string.Format("Controller assigment for {0} was requested", inputType));
            // Callbacks are set before the drop-down is shown so the first highlight or selection
            // already reaches this menu with the right input name.
            selectorDropDown.SetReturnCallback(OnSelection, inputType);
            selectorDropDown.SetHighlightCallback(OnHighlight, inputType);
            selectorDropDown.gameObject.SetActive(true);
            selectorDropDown.SetTitle(inputType);
            // The list is rebuilt on every open, so it always reflects the controls player 1's
            // controller reports at that moment.
            PopulateDropDownWithControls(selectorDropDown);
            // Blocks the rest of the menu while choosing; OnSelection lifts the block.
            DisableInputs(true);
        }
        /// <summary>
        /// Called from Update every frame, so footer text and assignment labels follow any change
        /// without extra refresh calls.
        /// </summary>
        private void UpdateDetails()
        {
            // Username and stars
            if (footerUsernameText != null)
            {
                footerUsernameText.text = Platform.GetPlayer1User().GetName();
            }
            
            // The difficulty is read once and used for both the star image and the star total.
            GameDifficulty diff = Platform.GetCurrentDifficulty();
            // Update difficulty star
            if (footerDifficultyStarImage != null)
            {
                footerDifficultyStarImage.sprite = Platform.GetStarType(diff);
            }
            
            // Set the star total
            if (footerStarsTotalText != null)
            {
                // The total is shown as earned stars over five per track; for example 37 stars
                // earned across 12 tracks shows "37 / 60".
                if(diff != GameDifficulty.chilloutDifficulty)
                {
                    int allTracksCompletedAtDifficulty = Platform.GetTotalStarsForDifficulty(diff);
                    int totalStars = 5 * Platform.GetTotalAllTracks();
                    footerStarsTotalText.text = allTracksCompletedAtDifficulty.ToString() + " / " + totalStars.ToString();
                }
                else
                {
                    // Chillout difficulty shows no total at all.
                    footerStarsTotalText.text =  string.Empty;  // always compelte
                }
            }
            
            // update the names of the controller assignments
            Controller myPlayer1Controller = ZenraVik.Platform.GetPlayer1Controller();
            // Without a controller the assignment labels keep whatever text they last had.
            if (myPlayer1Controller != null)
            {
                // Creates the config before the labels read it, so each label can show the current
                // assignment's enum name.
                if (myPlayer1Controller.currentConfig == null)
                    myPlayer1Controller.currentConfig = myPlayer1Controller.CreateConfig();
                
                if (menuAssignments.menuAssignmentText != null)
                    menuAssignments.menuAssignmentText.text = myPlayer1Controller.currentConfig.current_Menu.ToString();
                
                if (menuAssignments.selectAssignmentText != null)
                    menuAssignments.selectAssignmentText.text = myPlayer1Controller.currentConfig.current_Select.ToString();
                
                if (menuAssignments.backAssignmentText != null)
                    menuAssignments.backAssignmentText.text = myPlayer1Controller.currentConfig.current_Back.ToString();
                
                if (menuAssignments.xAssignmentText != null)
                    menuAssignments.xAssignmentText.text = myPlayer1Controller.currentConfig.current_X.ToString();
                
                if (menuAssignments.yAssignmentText != null)
                    menuAssignments.yAssignmentText.text = myPlayer1Controller.currentConfig.current_Y.ToString();
                
                if (menuAssignments.fireAssignmentText != null)
                    menuAssignments.fireAssignmentText.text = myPlayer1Controller.currentConfig.current_Fire.ToString();
                
                if (menuAssignments.disengageAssignmentText != null)
                    menuAssignments.disengageAssignmentText.text = myPlayer1Controller.currentConfig.current_Disengage.ToString();
                
                if (menuAssignments.dPadUpAssignmentText != null)
                    menuAssignments.dPadUpAssignmentText.text = myPlayer1Controller.currentConfig.current_DPadUp.ToString();
                
                if (menuAssignments.dPadDownAssignmentText != null)
                    menuAssignments.dPadDownAssignmentText.text = myPlayer1Controller.currentConfig.current_DPadDown.ToString();
                
                if (menuAssignments.dPadLeftAssignmentText != null)
                    menuAssignments.dPadLeftAssignmentText.text = myPlayer1Controller.currentConfig.current_DPadLeft.ToString();
                
                if (menuAssignments.dPadRightAssignmentText != null)
                    menuAssignments.dPadRightAssignmentText.text = myPlayer1Controller.currentConfig.current_DPadRight.ToString();
                
                if (menuAssignments.leftStickUpAssignmentText != null)
                    menuAssignments.leftStickUpAssignmentText.text = myPlayer1Controller.currentConfig.current_LeftStickUp.ToString();
                
                if (menuAssignments.leftStickDownAssignmentText != null)
                    menuAssignments.leftStickDownAssignmentText.text = myPlayer1Controller.currentConfig.current_LeftStickDown.ToString();
                
                if (menuAssignments.leftStickLeftAssignmentText != null)
                    menuAssignments.leftStickLeftAssignmentText.text = myPlayer1Controller.currentConfig.current_LeftStickLeft.ToString();
                
                if (menuAssignments.leftStickRightAssignmentText != null)
                    menuAssignments.leftStickRightAssignmentText.text = myPlayer1Controller.currentConfig.current_LeftStickRight.ToString();
                
                if (menuAssignments.rightStickUpAssignmentText != null)
                    menuAssignments.rightStickUpAssignmentText.text = myPlayer1Controller.currentConfig.current_RightStickUp.ToString();
                
                if (menuAssignments.rightStickDownAssignmentText != null)
                    menuAssignments.rightStickDownAssignmentText.text = myPlayer1Controller.currentConfig.current_RightStickDown.ToString();
                
                if (menuAssignments.rightStickLeftAssignmentText != null)
                    menuAssignments.rightStickLeftAssignmentText.text = myPlayer1Controller.currentConfig.current_RightStickLeft.ToString();
                
                if (menuAssignments.rightStickRightAssignmentText != null)
                    menuAssignments.rightStickRightAssignmentText.text = myPlayer1Controller.currentConfig.current_RightStickRight.ToString();
            }
        }

        /// <summary>
        /// The sound is chosen from the inverted state read before the platform call, so which
        /// sound plays depends on the state being changed from, not to.
        /// </summary>
        void InvertWeapons()
        {
            // Both sounds are played without a null check, so upSound and downSound must be
            // assigned for this path.
            if (Platform.AreWeaponControlsInverted())
            {
                upSound.Play (); // up sound
            }
            else
            {
                downSound.Play (); // down sound
            }
            Platform.InvertWeaponControls();
        }

        /// <summary>
        /// Same pattern as InvertWeapons, applied to the flight controls.
        /// </summary>
        void InvertFlight()
        {
            if (Platform.AreFlightControlsInverted())
            {
                upSound.Play (); // up sound
            }
            else
            {
                downSound.Play (); // down sound
            }
            Platform.InvertFlightControls();
        }

        /// <summary>
        /// Changes only the platform's swapped flag read through AreSticksSwapped; the per-axis
        /// assignments in the config are rewritten separately by SwapSticks.
        /// </summary>
        public void SwapStickFunctionality()
        {
            Platform.SwapSticks();
            Debug.Log("STICKS SWAPPED"); 
        }

        /// <summary>
        /// The left stick drives flight normally and weapons when swapped, so inverting the left
        /// stick picks whichever of the two it currently controls.
        /// </summary>
        public void InvertLeftFunctionality()
        {
            Debug.Log("INVERT LEFT STICK");   
            if (Platform.AreSticksSwapped())
            {
                InvertWeapons();
            }
            else
            {
                InvertFlight();
            }
        }

        /// <summary>
        /// Mirror of InvertLeftFunctionality: the right stick drives weapons normally and flight
        /// when swapped.
        /// </summary>
        public void InvertRightFunctionality()
        {
            Debug.Log("INVERT RIGHT STICK");
            if (Platform.AreSticksSwapped())
            {
                InvertFlight();
            }
            else
            {
                InvertWeapons();
            }
        }

        /// <summary>
        /// Seconds left of the test vibration; Update counts it down and stops vibration once it
        /// reaches zero.
        /// </summary>
        float rumbleTimer = 0.0f;
        
        /// <summary>
        /// Stores the master intensity, which the platform clamps to 0..1. Every change also
        /// triggers a one-second test vibration so the player can feel the new level.
        /// </summary>
        public void RumbleIntensitySet(float intensity)
        {
            ZenraVik.Platform.MasterRumbleIntensity = intensity;
            Controller myCtrl =  ZenraVik.Platform.GetPlayer1Controller();
            if (myCtrl != null)
            {
                // Full-strength test vibration with the timer restarted at one second; a new
                // change within that second extends it rather than stacking.
                myCtrl.Vibrate(1.0f, 1.0f, 1.0f, 1.0f);
                rumbleTimer = 1.0f;
            }
        }
        
        /// <summary>
        /// Steps relative to the stored value, so repeated calls walk it in 0.1 steps, for example
        /// 0.5 to 0.4 to 0.3, each step restarting the test vibration.
        /// </summary>
        public void RumbleIntensityDown()
        {
            RumbleIntensitySet(ZenraVik.Platform.MasterRumbleIntensity - 0.1f);
        }
        
        /// <summary>
        /// Upward counterpart of RumbleIntensityDown, for example 0.8 to 0.9 to 1.0.
        /// </summary>
        public void RumbleIntensityUp()
        {
            RumbleIntensitySet(ZenraVik.Platform.MasterRumbleIntensity + 0.1f);
        }
        
        /// <summary>
        /// The event system is looked up once, anywhere under the root of this menu's hierarchy;
        /// until Start has run Update skips all selection-based behaviour.
        /// </summary>
        public override void Start()
        {
            base.Start();
            eventSystem = transform.root.GetComponentInChildren<EventSystem>();
        }
        
        /// <summary>
        /// Called every frame from Update, so the slider always mirrors the stored intensity;
        /// Clamp01 keeps the proportion within 0..1 whatever value is stored.
        /// </summary>
        private void SetSlider(float currentRumbleIntensity)
        {
            if (rumbleIntensityScrollbar != null)
            {
                rumbleIntensityScrollbar.SetProportion(Mathf.Clamp01( currentRumbleIntensity ));
            }
        }
        
        /// <summary>
        /// Entries are added with the control's name as text and its enum value as the item value,
        /// which is what OnHighlight and OnSelection cast back.
        /// </summary>
        private void PopulateDropDownWithControls(Aaero_DropDown theDropDown)
        {
            theDropDown.ClearList();
            Controller myCtrl =  ZenraVik.Platform.GetPlayer1Controller();
            if (myCtrl != null)
            {
                InputControlType[] allControlsAvailable = myCtrl.GetAllControls();
                
                // add this because it seems to go missing
                bool hasMenu = false;
                // Checks whether Menu is among the reported controls.
                for (int i=0; i < allControlsAvailable.Length; ++i)
                {
                    if (allControlsAvailable[i] == InputControlType.Menu)
                    {
                        hasMenu = true;
                        break;
                    }
                }
                // When Menu is absent it is added ahead of the reported list, so it appears first;
                // when present it is not added twice.
                if (!hasMenu)
                {
                    theDropDown.AddItem(InputControlType.Menu.ToString(), (int)InputControlType.Menu);
                }
                
                for (int i=0; i < allControlsAvailable.Length; ++i)
                {
                    theDropDown.AddItem(allControlsAvailable[i].ToString(), (int)allControlsAvailable[i]);
                }
                // Called after the last item so the drop-down knows the list is complete; with no
                // controller the list stays empty after ClearList.
                theDropDown.LastItemAdded();
            }
        }
        
        
        /// <summary>
        /// Per-frame driver; everything here repeats every frame while the menu is active, so the
        /// work inside must stay cheap and idempotent.
        /// </summary>
        public override void Update()
        {
            base.Update(); // inheritance
            
            // double-fail safe
            // we had an issue on xbone where we were seeing the settings menu in game but couldn't quit
            // so we are going to force the current phase just in case
            if ( ZenraVik.Platform.GetCurrentPhase() != GamePhase.settingsMenu )
            {
                // Forces the phase back each frame rather than only in OnEnable.
                ZenraVik.Platform.SetCurrentPhase(GamePhase.settingsMenu);
            }

            UpdateDetails(); // make sure the components are updated

            Controller myCtrl =  ZenraVik.Platform.GetPlayer1Controller();
            if (myCtrl != null)
            {
                // Exactly one of the two diagrams is active, chosen from the controller type each
                // frame, so plugging in a different pad switches the diagram live.
                bool isPlayStationController = myCtrl.IsPlaystation();
                
                if (xboxControlScheme != null)
                {
                    xboxControlScheme.SetActive(!isPlayStationController);
                }
                if (playStationControlScheme != null)
                {
                    playStationControlScheme.SetActive(isPlayStationController);
                }
                
                if (eventSystem != null)
                {
                    // While the rumble row is selected, left and right step the intensity instead
                    // of updating the diagram, so the diagram keeps whatever it last showed.
                    if (eventSystem.currentSelectedGameObject == rumbleIntensityButton)
                    {
                        // scroll the ruble up and down
                        if ( myCtrl.DPadLeft || myCtrl.LeftStick_RAW.x < -0.5f)
                        {
                            // Holding a direction auto-repeats: it fires when the countdown is
                            // zero, restarts it at 0.2 seconds, and the countdown below drains by
                            // frame time. Holding right from 0.5 for about 0.45 seconds fires at
                            // roughly 0, 0.2 and 0.4 seconds, reaching 0.8.
                            if (leftPressed < 0.001f)
                            {
                                RumbleIntensityDown();
                                leftPressed = 0.2f;
                            }
                        }
                        else
                        {
                            // Releasing resets the countdown so the next push acts at once instead
                            // of waiting out the delay.
                            leftPressed = 0.0f;
                        }
                        
                        if ( myCtrl.DPadRight || myCtrl.LeftStick_RAW.x > 0.5f)
                        {
                            if (rightPressed < 0.001f)
                            {
                                RumbleIntensityUp();
                                rightPressed = 0.2f;
                            }
                        }
                        else
                        {
                            rightPressed = 0.0f;
                        }
                        
                        // Draining happens after the checks, so a step fired this frame already
                        // loses this frame's time.
                        leftPressed = Mathf.Max(0.0f, leftPressed - Time.deltaTime);
                        rightPressed = Mathf.Max(0.0f, rightPressed - Time.deltaTime);
                    }
                    else
                    {
                        // Any other selected row lights the matching buttons on the controller
                        // diagram.
                        UpdateButtonSelectedMap(myCtrl, eventSystem);
                    }
                }
                
                // Once the timer runs out vibration is set to zero on every frame, not just once,
                // until RumbleIntensitySet restarts the timer.
                if (rumbleTimer <= 0.0f)
                {
                    myCtrl.Vibrate(0.0f, 0.0f, 0.0f, 0.0f);
                }
                else
                {
                    rumbleTimer -= Time.deltaTime;
                }
            }
                        
            // Runs even without a controller, so the slider still follows the stored intensity.
            SetSlider(ZenraVik.Platform.MasterRumbleIntensity);
        }

        /// <summary>
        /// Exchanges the four left-stick direction assignments with the four right-stick ones in
        /// the config and saves it.
        /// </summary>
        public void SwapSticks()
        {
            Controller myCtrl =  ZenraVik.Platform.GetPlayer1Controller();
            if (myCtrl != null)
            {
                if (myCtrl.currentConfig == null)
                {
                    myCtrl.currentConfig = myCtrl.CreateConfig();
                }

                // deal with it
                InputControlType up = myCtrl.currentConfig.GetControlAssignment(Controller.AaeroControlInput.LeftStickUp);
                // All four left values are held in locals before any are overwritten; setting the
                // left directions from the right ones first would otherwise lose them. For example
                // left Up=LeftStickUp and right Up=RightStickUp end as left Up=RightStickUp and
                // right Up=LeftStickUp.
                InputControlType down = myCtrl.currentConfig.GetControlAssignment(Controller.AaeroControlInput.LeftStickDown);
                InputControlType left = myCtrl.currentConfig.GetControlAssignment(Controller.AaeroControlInput.LeftStickLeft);
                InputControlType right = myCtrl.currentConfig.GetControlAssignment(Controller.AaeroControlInput.LeftStickRight);
                
                myCtrl.currentConfig.SetControlAssignment( Controller.AaeroControlInput.LeftStickUp, 
                    myCtrl.currentConfig.GetControlAssignment( Controller.AaeroControlInput.RightStickUp ) );
                myCtrl.currentConfig.SetControlAssignment( Controller.AaeroControlInput.LeftStickDown, 
                    myCtrl.currentConfig.GetControlAssignment( Controller.AaeroControlInput.RightStickDown ) );
                myCtrl.currentConfig.SetControlAssignment( Controller.AaeroControlInput.LeftStickLeft, 
                    myCtrl.currentConfig.GetControlAssignment(Controller.AaeroControlInput.RightStickLeft ) );
                myCtrl.currentConfig.SetControlAssignment( Controller.AaeroControlInput.LeftStickRight, 
                    myCtrl.currentConfig.GetControlAssignment(  Controller.AaeroControlInput.RightStickRight ) );
                
                myCtrl.currentConfig.SetControlAssignment( Controller.AaeroControlInput.RightStickUp, up );
                myCtrl.currentConfig.SetControlAssignment( Controller.AaeroControlInput.RightStickDown, down );
                myCtrl.currentConfig.SetControlAssignment( Controller.AaeroControlInput.RightStickLeft, left );
                myCtrl.currentConfig.SetControlAssignment( Controller.AaeroControlInput.RightStickRight, right );

                // Saved only when a controller exists; without one nothing changes.
                myCtrl.SaveConfig();
            }
        }
        
        /// <summary>
        /// Exchanges the left stick's up and down assignments and saves, so each call reverses the
        /// previous one.
        /// </summary>
        public void InvertFlightControls()
        {
            Controller myCtrl =  ZenraVik.Platform.GetPlayer1Controller();
            if (myCtrl != null)
            {
                if (myCtrl.currentConfig == null)
                    myCtrl.currentConfig = myCtrl.CreateConfig();
                
                // deal with it
                InputControlType up = myCtrl.currentConfig.GetControlAssignment(Controller.AaeroControlInput.LeftStickUp);
                
                // Up is kept in a local first because it is overwritten before it is given to
                // down.
                myCtrl.currentConfig.SetControlAssignment( Controller.AaeroControlInput.LeftStickUp, 
                    myCtrl.currentConfig.GetControlAssignment( Controller.AaeroControlInput.LeftStickDown ) );
                myCtrl.currentConfig.SetControlAssignment( Controller.AaeroControlInput.LeftStickDown, up );
                
                myCtrl.SaveConfig();
            }
        }

        /// <summary>
        /// Right-stick counterpart of InvertFlightControls, exchanging its up and down assignments
        /// and saving.
        /// </summary>
        public void InvertTargetControls()
        {
            Controller myCtrl =  ZenraVik.Platform.GetPlayer1Controller();
            
            if (myCtrl != null)
            {
                if (myCtrl.currentConfig == null)
                    myCtrl.currentConfig = myCtrl.CreateConfig();
                
                // deal with it
                InputControlType up = myCtrl.currentConfig.GetControlAssignment(Controller.AaeroControlInput.RightStickUp);

                myCtrl.currentConfig.SetControlAssignment( Controller.AaeroControlInput.RightStickUp, 
                    myCtrl.currentConfig.GetControlAssignment( Controller.AaeroControlInput.RightStickDown ) );
                myCtrl.currentConfig.SetControlAssignment( Controller.AaeroControlInput.RightStickDown, up );

                myCtrl.SaveConfig();
            }
        }
        
        /// <summary>
        /// Picks the PlayStation map only when a controller exists and reports itself as
        /// PlayStation; with no controller the Xbox map is used.
        /// </summary>
        public Image GetImageFromControl(InputControlType type)
        {
            Image retVal = null;
            Controller myCtrl =  ZenraVik.Platform.GetPlayer1Controller();
            if (myCtrl != null && myCtrl.IsPlaystation())
            {
                retVal = GetPlayStationImageFromControl(type);
            }
            else
            {
                retVal = GetXBoxImageFromControl(type);
            }
            return retVal;
        }
        
        /// <summary>
        /// Returns null for any control without an Xbox image, for example None or Select, and
        /// callers treat null as nothing to show.
        /// </summary>
        public Image GetXBoxImageFromControl(InputControlType type)
        {
            Image retVal = null;
            switch (type)
            {
                // Menu and Start share one image, as do View and Back.
                case InputControlType.Menu:
                case InputControlType.Start:
                    retVal = xboxControllerMap.MenuOrStart;
                    break;
                case InputControlType.View:
                case InputControlType.Back:
                    retVal = xboxControllerMap.ViewOrBack;
                    break;
                case InputControlType.Action1:
                    retVal = xboxControllerMap.A;
                    break;
                case InputControlType.Action2:
                    retVal = xboxControllerMap.B;
                    break;
                case InputControlType.Action3:
                    retVal = xboxControllerMap.X;
                    break;
                case InputControlType.Action4:
                    retVal = xboxControllerMap.Y;
                    break;
                case InputControlType.RightTrigger:
                    retVal = xboxControllerMap.RightTrigger;
                    break;
                case InputControlType.LeftTrigger:
                    retVal = xboxControllerMap.LeftTrigger;
                    break;
                case InputControlType.DPadUp:
                    retVal = xboxControllerMap.DPadUp;
                    break;
                case InputControlType.DPadDown:
                    retVal = xboxControllerMap.DPadDown;
                    break;
                case InputControlType.DPadLeft:
                    retVal = xboxControllerMap.DPadLeft;
                    break;
                case InputControlType.DPadRight:
                    retVal = xboxControllerMap.DPadRight;
                    break;
                case InputControlType.LeftStickUp:
                    retVal = xboxControllerMap.LeftStickUp;
                    break;
                case InputControlType.LeftStickDown:
                    retVal = xboxControllerMap.LeftStickDown;
                    break;
                case InputControlType.LeftStickLeft:
                    retVal = xboxControllerMap.LeftStickLeft;
                    break;
                case InputControlType.LeftStickRight:
                    retVal = xboxControllerMap.LeftStickRight;
                    break;
                case InputControlType.RightStickUp:
                    retVal = xboxControllerMap.RightStickUp;
                    break;
                case InputControlType.RightStickDown:
                    retVal = xboxControllerMap.RightStickDown;
                    break;
                case InputControlType.RightStickLeft:
                    retVal = xboxControllerMap.RightStickLeft;
                    break;
                case InputControlType.RightStickRight:
                    retVal = xboxControllerMap.RightStickRight;
                    break;
                case InputControlType.LeftBumper:
                    retVal = xboxControllerMap.LeftShoulder;
                    break;
                case InputControlType.RightBumper:
                    retVal = xboxControllerMap.RightShoulder;
                    break;
                case InputControlType.LeftStickButton:
                    retVal = xboxControllerMap.LeftStickButton;
                    break;
                case InputControlType.RightStickButton:
                    retVal = xboxControllerMap.RightStickButton;
                    break;
            }
            return retVal;
        }
        
        /// <summary>
        /// Returns null for controls with no PlayStation image, such as None or View.
        /// </summary>
        public Image GetPlayStationImageFromControl(InputControlType type)
        {
            Image retVal = null;
            switch (type)
            {
                // Menu, Options and Select all map to the Options image, while Share and Start
                // share the Share image.
                case InputControlType.Menu:
                case InputControlType.Options:
                case InputControlType.Select:
                    retVal = playStationControllerMap.Options;
                    break;
                case InputControlType.Share:
                case InputControlType.Start:
                    retVal = playStationControllerMap.Share;
                    break;
                case InputControlType.Action1:
                    retVal = playStationControllerMap.Cross;
                    break;
                case InputControlType.Action2:
                    retVal = playStationControllerMap.Circle;
                    break;
                case InputControlType.Action3:
                    retVal = playStationControllerMap.Square;
                    break;
                case InputControlType.Action4:
                    retVal = playStationControllerMap.Triangle;
                    break;
                case InputControlType.RightTrigger:
                    retVal = playStationControllerMap.RightTrigger;
                    break;
                case InputControlType.LeftTrigger:
                    retVal = playStationControllerMap.LeftTrigger;
                    break;
                case InputControlType.DPadUp:
                    retVal = playStationControllerMap.DPadUp;
                    break;
                case InputControlType.DPadDown:
                    retVal = playStationControllerMap.DPadDown;
                    break;
                case InputControlType.DPadLeft:
                    retVal = playStationControllerMap.DPadLeft;
                    break;
                case InputControlType.DPadRight:
                    retVal = playStationControllerMap.DPadRight;
                    break;
                case InputControlType.LeftStickUp:
                    retVal = playStationControllerMap.LeftStickUp;
                    break;
                case InputControlType.LeftStickDown:
                    retVal = playStationControllerMap.LeftStickDown;
                    break;
                case InputControlType.LeftStickLeft:
                    retVal = playStationControllerMap.LeftStickLeft;
                    break;
                case InputControlType.LeftStickRight:
                    retVal = playStationControllerMap.LeftStickRight;
                    break;
                case InputControlType.RightStickUp:
                    retVal = playStationControllerMap.RightStickUp;
                    break;
                case InputControlType.RightStickDown:
                    retVal = playStationControllerMap.RightStickDown;
                    break;
                case InputControlType.RightStickLeft:
                    retVal = playStationControllerMap.RightStickLeft;
                    break;
                case InputControlType.RightStickRight:
                    retVal = playStationControllerMap.RightStickRight;
                    break;
                case InputControlType.LeftBumper:
                    retVal = playStationControllerMap.LeftShoulder;
                    break;
                case InputControlType.RightBumper:
                    retVal = playStationControllerMap.RightShoulder;
                    break;
                case InputControlType.LeftStickButton:
                    retVal = playStationControllerMap.LeftStickButton;
                    break;
                case InputControlType.RightStickButton:
                    retVal = playStationControllerMap.RightStickButton;
                    break;
                case InputControlType.TouchPadTap:
                    retVal = playStationControllerMap.TouchPadButton;
                    break;
            }
            return retVal;
        }
        
        /// <summary>
        /// Uses the same controller check as GetImageFromControl, so only the diagram that is
        /// currently shown is cleared.
        /// </summary>
        private void HideAllControllerImages()
        {
            Controller myCtrl =  ZenraVik.Platform.GetPlayer1Controller();
            if (myCtrl != null && myCtrl.IsPlaystation())
            {
                HideAllPlayStationControllerImages();
            }
            else
            {
                HideAllXBoxControllerImages();
            }
        }
        
        /// <summary>
        /// Deactivates every Xbox image; UpdateButtonSelectedMap re-enables only what is needed
        /// afterwards.
        /// </summary>
        private void HideAllXBoxControllerImages()
        {
            xboxControllerMap.A.gameObject.SetActive(false);
            xboxControllerMap.B.gameObject.SetActive(false);
            xboxControllerMap.X.gameObject.SetActive(false);
            xboxControllerMap.Y.gameObject.SetActive(false);
            xboxControllerMap.ViewOrBack.gameObject.SetActive(false);
            xboxControllerMap.MenuOrStart.gameObject.SetActive(false);
            xboxControllerMap.DPadUp.gameObject.SetActive(false);
            xboxControllerMap.DPadDown.gameObject.SetActive(false);
            xboxControllerMap.DPadLeft.gameObject.SetActive(false);
            xboxControllerMap.DPadRight.gameObject.SetActive(false);
            xboxControllerMap.LeftStickUp.gameObject.SetActive(false);
            xboxControllerMap.LeftStickDown.gameObject.SetActive(false);
            xboxControllerMap.LeftStickLeft.gameObject.SetActive(false);
            xboxControllerMap.LeftStickRight.gameObject.SetActive(false);
            xboxControllerMap.RightStickUp.gameObject.SetActive(false);
            xboxControllerMap.RightStickDown.gameObject.SetActive(false);
            xboxControllerMap.RightStickLeft.gameObject.SetActive(false);
            xboxControllerMap.RightStickRight.gameObject.SetActive(false);
            xboxControllerMap.LeftTrigger.gameObject.SetActive(false);
            xboxControllerMap.RightTrigger.gameObject.SetActive(false);
            xboxControllerMap.LeftShoulder.gameObject.SetActive(false);
            xboxControllerMap.RightShoulder.gameObject.SetActive(false);
            xboxControllerMap.LeftStickButton.gameObject.SetActive(false);
            xboxControllerMap.RightStickButton.gameObject.SetActive(false);
            
        }
        
        /// <summary>
        /// Deactivates every PlayStation image, including the touch pad.
        /// </summary>
        private void HideAllPlayStationControllerImages()
        {
            playStationControllerMap.Cross.gameObject.SetActive(false);
            playStationControllerMap.Circle.gameObject.SetActive(false);
            playStationControllerMap.Square.gameObject.SetActive(false);
            playStationControllerMap.Triangle.gameObject.SetActive(false);
            playStationControllerMap.Share.gameObject.SetActive(false);
            playStationControllerMap.Options.gameObject.SetActive(false);
            playStationControllerMap.DPadUp.gameObject.SetActive(false);
            playStationControllerMap.DPadDown.gameObject.SetActive(false);
            playStationControllerMap.DPadLeft.gameObject.SetActive(false);
            playStationControllerMap.DPadRight.gameObject.SetActive(false);
            playStationControllerMap.LeftStickUp.gameObject.SetActive(false);
            playStationControllerMap.LeftStickDown.gameObject.SetActive(false);
            playStationControllerMap.LeftStickLeft.gameObject.SetActive(false);
            playStationControllerMap.LeftStickRight.gameObject.SetActive(false);
            playStationControllerMap.RightStickUp.gameObject.SetActive(false);
            playStationControllerMap.RightStickDown.gameObject.SetActive(false);
            playStationControllerMap.RightStickLeft.gameObject.SetActive(false);
            playStationControllerMap.RightStickRight.gameObject.SetActive(false);
            playStationControllerMap.LeftTrigger.gameObject.SetActive(false);
            playStationControllerMap.RightTrigger.gameObject.SetActive(false);
            playStationControllerMap.LeftShoulder.gameObject.SetActive(false);
            playStationControllerMap.RightShoulder.gameObject.SetActive(false);
            playStationControllerMap.LeftStickButton.gameObject.SetActive(false);
            playStationControllerMap.RightStickButton.gameObject.SetActive(false);
            playStationControllerMap.TouchPadButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Every call hides all images first and then re-shows at most three: the selected row's
        /// default control in white, its current assignment in orange and, while the drop-down is
        /// open, the hovered control in a lighter orange.
        /// </summary>
        private void UpdateButtonSelectedMap(Controller ctrl, EventSystem es)
        {
            HideAllControllerImages();
            
            InputControlType selectedItemButton = InputControlType.None;
            InputControlType selectedItemNew = InputControlType.None;

            // The list is rebuilt on every call; each constructor reads a label's parent, so every
            // assignment label must be assigned.
            List<MenuControl> allItems = new List<MenuControl>();
            allItems.Add(new MenuControl(Controller.AaeroControlInput.Menu, InputControlType.Menu, menuAssignments.menuAssignmentText));
            allItems.Add(new MenuControl(Controller.AaeroControlInput.Select, InputControlType.Action1, menuAssignments.selectAssignmentText));
            allItems.Add(new MenuControl(Controller.AaeroControlInput.Back, InputControlType.Action2, menuAssignments.backAssignmentText));
            allItems.Add(new MenuControl(Controller.AaeroControlInput.X, InputControlType.Action3, menuAssignments.xAssignmentText));
            allItems.Add(new MenuControl(Controller.AaeroControlInput.Y, InputControlType.Action4, menuAssignments.yAssignmentText));
            allItems.Add(new MenuControl(Controller.AaeroControlInput.Fire, InputControlType.RightTrigger, menuAssignments.fireAssignmentText));
            allItems.Add(new MenuControl(Controller.AaeroControlInput.Disengage, InputControlType.LeftTrigger, menuAssignments.disengageAssignmentText));
            allItems.Add(new MenuControl(Controller.AaeroControlInput.DPadUp, InputControlType.DPadUp, menuAssignments.dPadUpAssignmentText));
            allItems.Add(new MenuControl(Controller.AaeroControlInput.DPadDown, InputControlType.DPadDown, menuAssignments.dPadDownAssignmentText));
            allItems.Add(new MenuControl(Controller.AaeroControlInput.DPadLeft, InputControlType.DPadLeft, menuAssignments.dPadLeftAssignmentText));
            allItems.Add(new MenuControl(Controller.AaeroControlInput.DPadRight, InputControlType.DPadRight, menuAssignments.dPadRightAssignmentText));
            allItems.Add(new MenuControl(Controller.AaeroControlInput.LeftStickUp, InputControlType.LeftStickUp, menuAssignments.leftStickUpAssignmentText));
            allItems.Add(new MenuControl(Controller.AaeroControlInput.LeftStickDown, InputControlType.LeftStickDown, menuAssignments.leftStickDownAssignmentText));
            allItems.Add(new MenuControl(Controller.AaeroControlInput.LeftStickLeft, InputControlType.LeftStickLeft, menuAssignments.leftStickLeftAssignmentText));
            allItems.Add(new MenuControl(Controller.AaeroControlInput.LeftStickRight, InputControlType.LeftStickRight, menuAssignments.leftStickRightAssignmentText));
            allItems.Add(new MenuControl(Controller.AaeroControlInput.RightStickUp, InputControlType.RightStickUp, menuAssignments.rightStickUpAssignmentText));
            allItems.Add(new MenuControl(Controller.AaeroControlInput.RightStickDown, InputControlType.RightStickDown, menuAssignments.rightStickDownAssignmentText));
            allItems.Add(new MenuControl(Controller.AaeroControlInput.RightStickLeft, InputControlType.RightStickLeft, menuAssignments.rightStickLeftAssignmentText));
            allItems.Add(new MenuControl(Controller.AaeroControlInput.RightStickRight, InputControlType.RightStickRight, menuAssignments.rightStickRightAssignmentText));
            
            // The config must exist before assignments are read for the selected row.
            if( ctrl.currentConfig == null )
                ctrl.currentConfig = ctrl.CreateConfig();
            
            // Compares the selected object with each row; when no row is selected both values stay
            // None, both images come back null and the diagram stays blank.
            foreach( MenuControl mc in allItems )
            {
                if (mc != null && es.currentSelectedGameObject == mc.menuItem )
                {
                    selectedItemButton = mc.defaultControl;
                    selectedItemNew = ctrl.currentConfig.GetControlAssignment(mc.aci);
                }
            }

            // For example, with the Fire row selected and Fire reassigned to Action1, the default
            // RightTrigger image lights white and the A or Cross image lights orange.
            Image selectedButtonMap = GetImageFromControl(selectedItemButton);
            Image newButtonMap = GetImageFromControl(selectedItemNew);
            
            // When the default and current assignment are the same control they resolve to the
            // same image, so the orange tint set next replaces the white one.
            if( selectedButtonMap)
            {
                selectedButtonMap.gameObject.SetActive(true);
                selectedButtonMap.color = Color.white;
            }

            if( newButtonMap)
            {
                newButtonMap.gameObject.SetActive(true);
                newButtonMap.color = new Color(1.0f, 0.3f, 0.0f, 0.7f);
            }

            // The hovered control is shown only while the drop-down is open and active; its tint
            // is applied last, so it wins over the other two when they share an image.
            if (selectorDropDown != null && selectorDropDown.isActiveAndEnabled)
            {
                Image dropDownButtonMap = GetImageFromControl(currentHighlightControl);
                if( dropDownButtonMap)
                {
                    dropDownButtonMap.gameObject.SetActive(true);
                    dropDownButtonMap.color = new Color(1.0f, 0.5f, 0.0f, 0.7f);
                }
            }
        }
    }
}
