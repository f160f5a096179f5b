/*
 * Wraps one InControl input device as the game's controller. Each frame Platform_Update reads the
 * device controls named by a remappable ControllerConfig, folds them into two clamped stick
 * vectors and a set of SButton edge trackers, and the public properties expose held, pressed and
 * released states from those trackers. Platform_GetDefaultController and Platform_CreateFromInput
 * attach a device and call CreateConfig, so a mapping saved in controller.cfg replaces the
 * defaults when its stored device name matches. Reset arms waitForClear, which blocks input until
 * the menu-type buttons are let go. A static detach callback tells the Platform when the default
 * player's device is unplugged.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using InControl;
using System.Xml.Serialization;

namespace ZenraVik
{
    public class Controller
    {
        int systemDebounce = 0;

        //Controller Raw input
        UnityEngine.Vector2 leftStick_raw = new Vector2(0, 0);
        UnityEngine.Vector2 rightStick_raw = new Vector2(0, 0);
        /// <summary>
        /// Edge trackers for each logical button. SButton is a struct, so these must stay fields
        /// and be updated and read through the field itself; copying one into a local would update
        /// or arm the copy and leave the stored flags unchanged.
        /// </summary>
        SButton selectButton = new SButton();
        SButton menuButton = new SButton();
        SButton backButton = new SButton();
        /// <summary>
        /// fireButton and disengageButton count as pressed when their mapped analog value passes
        /// 0.3, while the shoulder trackers read the device bumpers directly, outside the
        /// remappable mapping.
        /// </summary>
        SButton fireButton = new SButton();
        SButton disengageButton = new SButton();
        SButton leftShoulderButton = new SButton();
        SButton rightShoulderButton = new SButton();
        /// <summary>
        /// switchSettingButton and specialOptionButton are fed by the controls mapped to X and Y.
        /// </summary>
        SButton switchSettingButton = new SButton();
        SButton specialOptionButton = new SButton();
        SButton dpadUp = new SButton();
        SButton dpadDown = new SButton();
        SButton dpadLeft = new SButton();
        SButton dpadRight = new SButton();
        /// <summary>
        /// Seconds since input last counted as activity. It grows only through
        /// UpdateInactivityTimer, which the caller has to run once per frame, and drops to zero on
        /// Reset, on ClearDevice, or when Platform_Update sees a button change or a stick axis
        /// beyond 0.3.
        /// </summary>
        private float inactivityTimer = 0.0f;
        public float InactivityTimer
        {
            get { return inactivityTimer; }
        }

        /// <summary>
        /// Returns null on any frame where no device had Action1 released, so callers poll it each
        /// frame until it yields a controller.
        /// </summary>
        public static Controller CreateFromInput()
        {
            return Platform_CreateFromInput();
        }
        /// <summary>
        /// Returns null when InControl has no active device or that device is not attached;
        /// otherwise the controller comes back with its mapping already loaded.
        /// </summary>
        public static Controller GetDefaultController(GameObject parent)
        {
            return Platform_GetDefaultController(parent);
        }
        /// <summary>
        /// Subscribes to device-detach notifications; each call adds one more subscription, so
        /// calling it twice makes every detach be handled twice.
        /// </summary>
        public static void InstallCallbacks()
        {
            Platform_InstallCallbacks();
        }
        /// <summary>
        /// Uses immediate-mode GUI calls, so it has to run from an OnGUI callback; the label shows
        /// the device name, the stored left stick vector and whether Back is held.
        /// </summary>
        public void GUIDisplay(Rect area)
        {
            //Background
            GUI.Box(area, new GUIContent());
            GUIStyle style = new GUIStyle();
            style.fontSize = 13;
            style.normal.textColor = new Color(1, 1.0f, 0.8f);
            style.alignment = TextAnchor.MiddleCenter;

            GUI.Label(area, "Controller: " + GetName() + "\nLeftStick "+leftStick_raw.ToString()+" B: "+backButton.IsPressed.ToString(), style);
        }
        public string GetName()
        {
            return Platform_GetName();
        }
        /// <summary>
        /// Case-sensitive substring test on the device name; a controller with no device reports
        /// "unknown" and so returns false.
        /// </summary>
        public bool IsPlaystation()
        {
            bool result = false;
            string controllerName = Platform_GetName();
            if((controllerName != null) && (controllerName.Contains("PlayStation")))
            {             
                result = true;
            }
            return result;
        }

        public void ResetInactivityTimer()
        {
            inactivityTimer = 0.0f;
        }
        public void UpdateInactivityTimer()
        {
            inactivityTimer += Time.deltaTime;
        }
    
        /// <summary>
        /// Clears every button, zeroes both sticks and the inactivity timer, and sets waitForClear,
        /// so following Platform_Update calls skip input until Select, Back, Menu, X and Y are all
        /// inactive. Buttons outside that group, such as Fire, are not waited on: one still held
        /// comes back from false to true on the first processed frame and registers as a new press.
        /// </summary>
        public void Reset()
        {
            selectButton.Reset();
            menuButton.Reset();
            backButton.Reset();
            fireButton.Reset();
            disengageButton.Reset();
            leftShoulderButton.Reset();
            rightShoulderButton.Reset();
            switchSettingButton.Reset();
            specialOptionButton.Reset();
            dpadUp.Reset();
            dpadDown.Reset();
            dpadLeft.Reset();
            dpadRight.Reset();
            leftStick_raw = rightStick_raw = Vector2.zero;
            systemDebounce = 20;
            ResetInactivityTimer();
            waitForClear = true;
        }

        /// <summary>
        /// Drops the device reference; afterwards GetName reports "unknown" and Vibrate does
        /// nothing.
        /// </summary>
        public void ClearDevice()
        {
            Platform_ClearDevice();
            ResetInactivityTimer();
        }
        /// <summary>
        /// Both motor values are scaled by Platform.MasterRumbleIntensity before they reach the
        /// device; lo 0.5 with a master of 0.8 gives 0.4.
        /// </summary>
        public void Vibrate(float lo, float hi, float left, float right)
        {
            Platform_Rumble(lo, hi, left, right);
        }

        /// <summary>
        /// Same vectors that FlightStick and WeaponStick return, already combined from the four
        /// mapped directions and clamped to unit length.
        /// </summary>
        public UnityEngine.Vector2 LeftStick_RAW
        {
            get { return leftStick_raw; }
        }
        public UnityEngine.Vector2 RightStick_RAW
        {
            get { return rightStick_raw; }
        }
     
        public UnityEngine.Vector2 FlightStick
        {
            get { return Platform_FlightStick; }
        }
        public UnityEngine.Vector2 WeaponStick
        {
            get { return Platform_WeaponStick; }
        }
        //Fire
        public bool FirePressed
        {
            // Press edge: it stays true from the polled press until it has been read and one more
            // Platform_Update has run, so an unread press can still be seen several frames after
            // it happened.
            get { return fireButton.WasPressed; }
        }
        public bool FireHeld
        {
            get { return fireButton.IsPressed; }
        }
        public bool FireReleased
        {
            get { return fireButton.WasReleased; }
        }
        //Left Shoulder
        public bool LeftShoulderPressed
        {
            get { return leftShoulderButton.WasPressed; }
        }
        public bool LeftShoulderHeld
        {
            get { return leftShoulderButton.IsPressed; }
        }
        public bool LeftShoulderReleased
        {
            get { return leftShoulderButton.WasReleased; }
        }
        //Right Shoulder
        public bool RightShoulderPressed
        {
            get { return rightShoulderButton.WasPressed; }
        }
        public bool RightShoulderHeld
        {
            get { return rightShoulderButton.IsPressed; }
        }
        public bool RightShoulderReleased
        {
            get { return rightShoulderButton.WasReleased; }
        }
        //Disengage
        public bool DisengagePressed
        {
            get { return disengageButton.WasPressed; }
        }
        public bool DisengageHeld
        {
            get { return disengageButton.IsPressed; }
        }
        public bool DisengageReleased
        {
            get { return disengageButton.WasReleased; }
        }
        //Select 
        public bool SelectPressed
        {
            get { return selectButton.WasPressed; }
        }

        public bool SelectReleased
        {
            get { return selectButton.WasReleased; }
        }
        //Back 

        public bool BackPressed
        {
            get { return backButton.WasPressed; }
        }

        public bool BackReleased
        {
            get { return backButton.WasReleased; }
        }

        //Menu 
        public bool MenuPressed
        {
            // Returns the release edge of menuButton. menuButton is fed one-frame WasPressed
            // pulses from Menu, Start or Options, so a press sets its state true on one poll and
            // false on the next, and the release edge appears on that second poll; a menu press is
            // therefore reported one frame after it happened.
            get { return menuButton.WasReleased; }
        }
         
        public bool SwitchSettingPressed
        {
            get { return switchSettingButton.WasPressed; }
        }
        public bool SwitchSettingReleased
        {
            get { return switchSettingButton.WasReleased; }
        }


        //Special Option 
        public bool SpecialOptionPressed
        {
            get { return specialOptionButton.WasPressed; }
        }

        public bool SpecialOptionReleased
        {
            get { return specialOptionButton.WasReleased; }
        }

        //DPad 
        public bool DPadLeft
        {
            // The D-pad exposes only held state, so a caller that needs one step per press has to
            // detect the edge itself.
            get { return dpadLeft.IsPressed; }
        }
        public bool DPadRight
        {
            get { return dpadRight.IsPressed; }
        }
        public bool DPadUp
        {
            get { return dpadUp.IsPressed; }
        }
        public bool DPadDown
        {
            get { return dpadDown.IsPressed; }
        }

        /// <summary>
        /// Reports a release of any button on the device; inputDevice has to be set.
        /// </summary>
        public bool AnyButton()
        {
            return Platform_AnyButton();
        }

        /// <summary>
        /// Linear scan over the enum names before END with an exact, case-sensitive match: "Fire"
        /// gives Fire, while "fire", null or any unknown text gives END, which callers must treat
        /// as not found.
        /// </summary>
        public AaeroControlInput GetIDFromString(string input)
        {
            AaeroControlInput result = AaeroControlInput.END;
            for (int id = 0; id < (int)AaeroControlInput.END; id++)
            {
                AaeroControlInput candidate = (AaeroControlInput)id;
                if (input == candidate.ToString())
                {
                    result = candidate;
                    break;
                }
            }
            return result;
        }


        /// <summary>
        /// Turns a stream of polled on/off states into a held state plus latched press and release
        /// edges. Each edge stays set until it has been read and the next Update has run; Reset
        /// clears everything without reporting an edge.
        /// </summary>
        private struct SButton
        {
            bool currentState;
            bool wasPressed, wasReleased, resetPressedOnNextFrame, resetReleasedOnNextFrame;

            public void Reset()
            {
                currentState = false;
                wasPressed = false;
                wasReleased = false;
                resetPressedOnNextFrame = false;
                resetReleasedOnNextFrame = false;
            }

            /// <summary>
            /// Returns true only when the polled state differs from the stored one. Edges armed by
            /// an earlier read are cleared before the new state is compared, so a transition in the
            /// same call is kept: a press read on frame 1 and released on frame 2 ends frame 2 with
            /// wasPressed false and wasReleased true.
            /// </summary>
            public bool Update(bool latestState)
            {              
                bool buttonChanged = false;
                if (resetPressedOnNextFrame)
                {
                    wasPressed = false;
                    resetPressedOnNextFrame = false;
                }
                if (resetReleasedOnNextFrame)
                {
                    wasReleased = false;
                    resetReleasedOnNextFrame = false;
                }
                // A change in either direction latches its own edge flag and leaves the other as
                // it was, so both can be true together when a press and a release happen before
                // either is read.
                if (currentState != latestState)
                {
                    if (currentState)
                    {
                        wasReleased = true;
                    }
                    else
                    {
                        wasPressed = true;
                    }
                    currentState = latestState;
                    buttonChanged = true;
                }

                return buttonChanged;
            }

            /// <summary>
            /// Reading this is not free of side effects: it arms the clear for the next Update.
            /// Two readers in the same frame both see true, but a reader after the next poll sees
            /// false.
            /// </summary>
            public bool WasPressed
            {                
                get 
                {
                    bool data = wasPressed;
                    resetPressedOnNextFrame = true;
                    return data; 
                }
              
            }
            public bool WasReleased
            {              
                get
                {
                    bool data = wasReleased;
                    resetReleasedOnNextFrame = true;
                    return data;
                }
            }

            /// <summary>
            /// Held state as of the last Update; reading it arms nothing.
            /// </summary>
            public bool IsPressed
            {
                get { return currentState; }
            }
        }
    
        /// <summary>
        /// True from construction and after Reset. While it is set, Platform_Update only resets the
        /// menu-type buttons each frame, and it turns off on the first frame none of Select, Back,
        /// Menu, X or Y is active; that frame still processes no input.
        /// </summary>
        private bool waitForClear = true;
        public Controller()
        {

        }

        //Initialization control...
        private void Platform_Start()
        {

        }
        /// <summary>
        /// One file in Application.persistentDataPath shared by all devices, so saving for one
        /// controller replaces the stored mapping for any other.
        /// </summary>
        public const string CONTROLLER_CONFIG_FILENAME = "controller.cfg";

        //Input-related variables
        private InputDevice inputDevice;
        /// <summary>
        /// Active mapping from logical inputs to device controls; Platform_Update builds it on
        /// first use when it is null, and SaveConfig expects it to be set.
        /// </summary>
        [HideInInspector]
        public ControllerConfig currentConfig = null;
        /// <summary>
        /// Logical inputs that can be remapped. END marks the count: GetIDFromString scans only
        /// values before it, so new entries belong before END and need matching cases in
        /// SetControlAssignment and GetControlAssignment.
        /// </summary>
        public enum AaeroControlInput{
            Menu,
            Select,
            Back,
            X,
            Y,
            Fire,
            Disengage,
            DPadUp,
            DPadDown,
            DPadLeft,
            DPadRight,                    
            LeftStickUp,
            LeftStickDown,
            LeftStickLeft,
            LeftStickRight,
            RightStickUp,
            RightStickDown,
            RightStickLeft,
            RightStickRight,
            END
        }

        /// <summary>
        /// Deletes the saved mapping file; currentConfig in memory is left as it is.
        /// </summary>
        public void RemoveConfig()
        {
            string filePath = Application.persistentDataPath + "/" + CONTROLLER_CONFIG_FILENAME;
            System.IO.File.Delete(filePath);     
        }

        /// <summary>
        /// Replaces currentConfig with the saved mapping only when the file exists and its stored
        /// controllerName equals this device's name; in every other case currentConfig keeps its
        /// value. Any read or parse failure is logged and swallowed.
        /// </summary>
        public bool LoadConfig()
        {
            bool success = false;
            string filePath = Application.persistentDataPath + "/" + CONTROLLER_CONFIG_FILENAME;
            if (System.IO.File.Exists(filePath))
            {
                try
                {
                    //File exists, let's get the config and assign..
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(ControllerConfig));
                    StreamReader reader = File.OpenText(filePath);
                    if (reader != null)
                    {
                        //It's open
                        System.Xml.XmlReaderSettings readerSettings = new System.Xml.XmlReaderSettings();
                        // DTD processing is prohibited and no resolver is set, so parsing the file
                        // cannot pull in external entities or documents.
                        readerSettings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                        readerSettings.XmlResolver = null;
                        object firstLine = xmlSerializer.Deserialize(System.Xml.XmlReader.Create(reader, readerSettings));
                        ControllerConfig readIn = firstLine as ControllerConfig;  
                        // A file saved for a different device is ignored, leaving whatever mapping
                        // was already in currentConfig.
                        if (readIn.controllerName == this.GetName())
                        {
                            currentConfig = readIn;  //CONTROLLER CONFIG LOADED...
                        }
                        reader.Close();
                    }
                }
                catch
                {
                    Debug.LogError(string.Format("Failed to read controller config '{0}'", filePath));
                }
            }
            return success;
        }
        /// <summary>
        /// Needs currentConfig set. It stamps the current device name into the mapping so a later
        /// LoadConfig for the same device accepts it, then replaces the file; File.Delete does not
        /// throw when the file is missing.
        /// </summary>
        public bool SaveConfig()
        {
            bool success = false;
            currentConfig.controllerName = this.GetName();
            string filePath = Application.persistentDataPath + "/" + CONTROLLER_CONFIG_FILENAME;
            System.IO.File.Delete(filePath);

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ControllerConfig));
            StreamWriter writer = File.CreateText(filePath);
            if (writer != null)
            {
                //It's open
                xmlSerializer.Serialize(writer, currentConfig);
                writer.Close();
            }
            return success;
        }

        /// <summary>
        /// Starts from defaults and then lets LoadConfig overwrite them; because LoadConfig assigns
        /// only on a name match, a missing, foreign or unreadable file leaves the defaults in
        /// place.
        /// </summary>
        public ControllerConfig CreateConfig()
        {
            currentConfig = new ControllerConfig();
            LoadConfig();
            return currentConfig;
        }
        /// <summary>
        /// Serialized with XmlSerializer, so it needs its public parameterless constructor and
        /// public fields. On load the serializer builds a default instance and overwrites only the
        /// fields present in the XML, so a file lacking a field keeps that field's default.
        /// </summary>
        public class ControllerConfig
        {
            public string controllerName;
            //Default settings
            public InputControlType current_Menu = InputControlType.Menu;
            public InputControlType current_Select = InputControlType.Action1;
            public InputControlType current_Back = InputControlType.Action2;
            public InputControlType current_X = InputControlType.Action3;
            public InputControlType current_Y = InputControlType.Action4;
            public InputControlType current_Fire = InputControlType.RightTrigger;
            public InputControlType current_Disengage = InputControlType.LeftTrigger;
            public InputControlType current_DPadUp = InputControlType.DPadUp;
            public InputControlType current_DPadDown = InputControlType.DPadDown;
            public InputControlType current_DPadLeft = InputControlType.DPadLeft;
            public InputControlType current_DPadRight = InputControlType.DPadRight;
            public InputControlType current_LeftStickUp = InputControlType.LeftStickUp;
            public InputControlType current_LeftStickDown = InputControlType.LeftStickDown;
            public InputControlType current_LeftStickLeft = InputControlType.LeftStickLeft;
            public InputControlType current_LeftStickRight = InputControlType.LeftStickRight;
            public InputControlType current_RightStickUp = InputControlType.RightStickUp;
            public InputControlType current_RightStickDown = InputControlType.RightStickDown;
            public InputControlType current_RightStickLeft = InputControlType.RightStickLeft;
            public InputControlType current_RightStickRight = InputControlType.RightStickRight;

            /// <summary>
            /// Reapplies the same defaults as the field initializers.
            /// </summary>
            public ControllerConfig() { SetDefaultAssignments(); }

            public void SetDefaultAssignments()
            {
                current_Menu = InputControlType.Menu;
                current_Select = InputControlType.Action1;
                current_Back = InputControlType.Action2;
                current_X = InputControlType.Action3;
                current_Y = InputControlType.Action4;
                current_Fire = InputControlType.RightTrigger;
                current_Disengage = InputControlType.LeftTrigger;
                current_DPadUp = InputControlType.DPadUp;
                current_DPadDown = InputControlType.DPadDown;
                current_DPadLeft = InputControlType.DPadLeft;
                current_DPadRight = InputControlType.DPadRight;
                current_LeftStickUp = InputControlType.LeftStickUp;
                current_LeftStickDown = InputControlType.LeftStickDown;
                current_LeftStickLeft = InputControlType.LeftStickLeft;
                current_LeftStickRight = InputControlType.LeftStickRight;
                current_RightStickUp = InputControlType.RightStickUp;
                current_RightStickDown = InputControlType.RightStickDown;
                current_RightStickLeft = InputControlType.RightStickLeft;
                current_RightStickRight = InputControlType.RightStickRight;
            }

            /// <summary>
            /// END and any value without a case are ignored, leaving all assignments unchanged.
            /// </summary>
            public void SetControlAssignment(AaeroControlInput aci, InputControlType assignment)
            {
                switch (aci)
                {
                    case AaeroControlInput.Menu:
                        current_Menu = assignment;
                        break;
                    case AaeroControlInput.Select:
                        current_Select = assignment;
                        break;
                    case AaeroControlInput.Back:
                        current_Back = assignment;
                        break;
                    case AaeroControlInput.X:
                        current_X = assignment;
                        break;
                    case AaeroControlInput.Y:
                        current_Y = assignment;
                        break;
                    case AaeroControlInput.Fire:
                        current_Fire = assignment;
                        break;
                    case AaeroControlInput.Disengage:
                        current_Disengage = assignment;
                        break;
                    case AaeroControlInput.DPadUp:
                        current_DPadUp = assignment;
                        break;
                    case AaeroControlInput.DPadDown:
                        current_DPadDown = assignment;
                        break;
                    case AaeroControlInput.DPadLeft:
                        current_DPadLeft = assignment;
                        break;
                    case AaeroControlInput.DPadRight:
                        current_DPadRight = assignment;
                        break;
                    case AaeroControlInput.LeftStickUp:
                        current_LeftStickUp = assignment;
                        break;
                    case AaeroControlInput.LeftStickDown:
                        current_LeftStickDown = assignment;
                        break;
                    case AaeroControlInput.LeftStickLeft:
                        current_LeftStickLeft = assignment;
                        break;
                    case AaeroControlInput.LeftStickRight:
                        current_LeftStickRight = assignment;
                        break;
                    case AaeroControlInput.RightStickUp:
                        current_RightStickUp = assignment;
                        break;
                    case AaeroControlInput.RightStickDown:
                        current_RightStickDown = assignment;
                        break;
                    case AaeroControlInput.RightStickLeft:
                        current_RightStickLeft = assignment;
                        break;
                    case AaeroControlInput.RightStickRight:
                        current_RightStickRight = assignment;
                        break;
                    
                }
            }

            /// <summary>
            /// Returns InputControlType.None for END or any value without a case.
            /// </summary>
            public InputControlType GetControlAssignment(AaeroControlInput aci)
            {
                InputControlType data = InputControlType.None;

                switch (aci)
                {
                    case AaeroControlInput.Menu:
                        data = current_Menu;
                        break;
                    case AaeroControlInput.Select:
                        data = current_Select;
                        break;
                    case AaeroControlInput.Back:
                        data = current_Back;
                        break;
                    case AaeroControlInput.X:
                        data = current_X;
                        break;
                    case AaeroControlInput.Y:
                        data = current_Y;
                        break;
                    case AaeroControlInput.Fire:
                        data = current_Fire;
                        break;
                    case AaeroControlInput.Disengage:
                        data = current_Disengage;
                        break;
                    case AaeroControlInput.DPadUp:
                        data = current_DPadUp;
                        break;
                    case AaeroControlInput.DPadDown:
                        data = current_DPadDown;
                        break;
                    case AaeroControlInput.DPadLeft:
                        data = current_DPadLeft;
                        break;
                    case AaeroControlInput.DPadRight:
                        data = current_DPadRight;
                        break;
                    case AaeroControlInput.LeftStickUp:
                        data = current_LeftStickUp;
                        break;
                    case AaeroControlInput.LeftStickDown:
                        data = current_LeftStickDown;
                        break;
                    case AaeroControlInput.LeftStickLeft:
                        data = current_LeftStickLeft;
                        break;
                    case AaeroControlInput.LeftStickRight:
                        data = current_LeftStickRight;
                        break;
                    case AaeroControlInput.RightStickUp:
                        data = current_RightStickUp;
                        break;
                    case AaeroControlInput.RightStickDown:
                        data = current_RightStickDown;
                        break;
                    case AaeroControlInput.RightStickLeft:
                        data = current_RightStickLeft;
                        break;
                    case AaeroControlInput.RightStickRight:
                        data = current_RightStickRight;
                        break;
                } 

                return data;
            }

        }


        /// <summary>
        /// Probes InputControlType values 1 through 80 on the device and keeps those it has as a
        /// button or analog control; inputDevice has to be set.
        /// </summary>
        public InputControlType[] GetAllControls()
        {
            List<InputControlType> available = new List<InputControlType>();
            for (int icType = 1; icType < 81; icType++)
            {
                // GetControl can return null for a type the device lacks; those types are skipped.
                InputControl ic = inputDevice.GetControl((InputControlType)icType);
                if (ic != null)
                {
                    if ((ic.IsButton) || (ic.IsAnalog))
                    {
                        available.Add((InputControlType)icType);
                    }
                }
            }
            return available.ToArray();
        }
        //Update is called once per frame 
        //Platform...
        public void Platform_Update()
        {
            // Runs once per frame. A missing mapping is built first, so every GetControl below has
            // a config to read.
            if (currentConfig == null)
            {
                currentConfig = CreateConfig();
            }

            // Each lookup can yield null when the device lacks that control, so the button reads
            // below fall back to false.
            InputControl iC_Menu = inputDevice.GetControl(currentConfig.current_Menu);
            InputControl iC_Select = inputDevice.GetControl(currentConfig.current_Select);
            InputControl iC_Back = inputDevice.GetControl(currentConfig.current_Back);
            
            InputControl iC_X = inputDevice.GetControl(currentConfig.current_X);
            InputControl iC_Y = inputDevice.GetControl(currentConfig.current_Y);

            bool controls_SELECT = (iC_Select != null) ? iC_Select.IsPressed : false;
            bool controls_BACK = (iC_Back != null) ? iC_Back.IsPressed : false;
            // Menu uses WasPressed, a one-frame pulse, while the other buttons use held state;
            // MenuPressed explains how that pulse becomes an edge.
            bool controls_MENU = (iC_Menu != null) ? iC_Menu.WasPressed : false;
            // The Escape key also triggers Back, but only on the frame it goes down, giving
            // backButton a one-frame pulse.
            controls_BACK |= Input.GetKeyDown(KeyCode.Escape);
            
            bool controls_X = (iC_X != null) ? iC_X.IsPressed : false;
            bool controls_Y = (iC_Y != null) ? iC_Y.IsPressed : false;

            InputControl iC_DPadUp = inputDevice.GetControl(currentConfig.current_DPadUp);
            InputControl iC_DPadDown = inputDevice.GetControl(currentConfig.current_DPadDown);
            InputControl iC_DPadLeft = inputDevice.GetControl(currentConfig.current_DPadLeft);
            InputControl iC_DPadRight = inputDevice.GetControl(currentConfig.current_DPadRight);

            bool controls_DPadUp = (iC_DPadUp != null) ? iC_DPadUp.IsPressed : false;
            bool controls_DPadDown = (iC_DPadDown != null) ? iC_DPadDown.IsPressed : false;
            bool controls_DPadLeft = (iC_DPadLeft != null) ? iC_DPadLeft.IsPressed : false;
            bool controls_DPadRight = (iC_DPadRight != null) ? iC_DPadRight.IsPressed : false;

            //Left Stick
            InputControl iC_LeftStickUp = inputDevice.GetControl(currentConfig.current_LeftStickUp);
            InputControl iC_LeftStickDown = inputDevice.GetControl(currentConfig.current_LeftStickDown);
            InputControl iC_LeftStickLeft = inputDevice.GetControl(currentConfig.current_LeftStickLeft);
            InputControl iC_LeftStickRight = inputDevice.GetControl(currentConfig.current_LeftStickRight);            
            
            // Each axis is the positive direction minus the negative one, and the result is
            // clamped to the unit circle: right 0.8 and up 0.8 give (0.8, 0.8), length squared
            // 1.28, normalized to about (0.71, 0.71); vectors of length up to 1 pass unchanged.
            Vector2 LeftStick = new Vector2(iC_LeftStickRight.RawValue - iC_LeftStickLeft.RawValue, iC_LeftStickUp.RawValue - iC_LeftStickDown.RawValue);
            if (LeftStick.sqrMagnitude > 1.0f)
            {
                LeftStick.Normalize();
            }
            
            //Right Stick
            InputControl iC_RightStickUp = inputDevice.GetControl(currentConfig.current_RightStickUp);
            InputControl iC_RightStickDown = inputDevice.GetControl(currentConfig.current_RightStickDown);
            InputControl iC_RightStickLeft = inputDevice.GetControl(currentConfig.current_RightStickLeft);
            InputControl iC_RightStickRight = inputDevice.GetControl(currentConfig.current_RightStickRight);

            // Same combining and clamping as the left stick.
            Vector2 RightStick = new Vector2(iC_RightStickRight.RawValue - iC_RightStickLeft.RawValue, iC_RightStickUp.RawValue-iC_RightStickDown.RawValue);
            if (RightStick.sqrMagnitude > 1.0f)
            {
                RightStick.Normalize();
            }
            InputControl iC_Fire = inputDevice.GetControl(currentConfig.current_Fire);
            InputControl iC_Disengage = inputDevice.GetControl(currentConfig.current_Disengage);

            // Fire and Disengage are read as analog values and count as pressed above 0.3, so a
            // trigger at 0.25 reads as released.
            bool fire = (iC_Fire != null) ? (iC_Fire.RawValue > 0.3f) : false;
            bool disengage = (iC_Disengage != null) ? (iC_Disengage.RawValue > 0.3f) : false;

            // While waiting, only the menu-type buttons are reset; nothing else is updated, sticks
            // included.
            if (waitForClear)
            {         
                //Reset the small things...
                selectButton.Reset();
                backButton.Reset();
                menuButton.Reset();
                switchSettingButton.Reset();
                specialOptionButton.Reset();

                // Waiting continues while any of Select, Back, Menu, X or Y is active this frame;
                // Menu counts only on its press frame.
                if ((controls_SELECT)||(controls_BACK)||(controls_MENU)||(controls_X)||(controls_Y))   
                {
                    waitForClear = true;
                }
                else //Everything (X,Y,A, Start, Select) are not pressed...
                {
                    waitForClear = false;
                }
            }
            else
            {
                if (inputDevice != null)
                {
                    bool button_changed = false; //Reset sticks immediately - for menu selection...

                    //Set our analog sticks
                    //---------------//
                    //  L A S T I C K//
                    //---------------// 
                    leftStick_raw = LeftStick;
                    // A stick axis beyond 0.3 counts as activity on every frame it stays there,
                    // unlike buttons, which count only when they change state.
                    if(Mathf.Abs(leftStick_raw.x) > 0.3f)
                    {
                        button_changed = true;
                    }
                    if(Mathf.Abs(leftStick_raw.y) > 0.3f)
                    {
                        button_changed = true;
                    }
                    //---------------//
                    //  R A S T I C K//
                    //---------------// 
                    rightStick_raw = RightStick;
                    if(Mathf.Abs(rightStick_raw.x) > 0.3f)
                    {
                        button_changed = true;
                    }
                    if(Mathf.Abs(rightStick_raw.y) > 0.3f)
                    {
                        button_changed = true;
                    }


                    //Set our buttons
                    //------------//
                    //    F I R E //
                    //------------//
                    button_changed |= fireButton.Update(fire); //Automatically returns true of false regarding if state was updated

                    //---------------//
                    // D I S E N G A G E //
                    //---------------//
                    button_changed |= disengageButton.Update(disengage);
                    //---------------//
                    // L E F T   S H O U L D E R //
                    //---------------//  
                    button_changed |= leftShoulderButton.Update(inputDevice.LeftBumper);
                    //---------------//
                    // R I G H T   S H O U L D E R //
                    //---------------// 
                    button_changed |= rightShoulderButton.Update(inputDevice.RightBumper);
        
                    //---------------//
                    // DPAD U P  //
                    //---------------//
                    button_changed |= dpadUp.Update(controls_DPadUp);
                    //---------------//
                    // DPAD D O W N  //
                    //---------------// 
                    button_changed |= dpadDown.Update(controls_DPadDown);
                    //---------------//
                    // DPAD L E F T  //
                    //---------------// 
                    button_changed |= dpadLeft.Update(controls_DPadLeft); 
                    //---------------//
                    // DPAD R I G H T  //
                    //---------------// 
                    button_changed |= dpadRight.Update(controls_DPadRight); 

                    //---------------//
                    // MENU SELECT   //
                    //---------------//
                    button_changed |= selectButton.Update(controls_SELECT);

                    //---------------//
                    // MENU BACK     //
                    //---------------//
                    button_changed |= backButton.Update(controls_BACK);

                    //---------------//
                    // S W I T C H   S E T T I N G    //
                    //---------------//
                    button_changed |= switchSettingButton.Update(controls_X); 

                    //---------------//
                    // S P E C I A L   O P T I O N    //
                    //---------------//
                    button_changed |= specialOptionButton.Update(controls_Y); 


                    //hard-code start
                    InputControl iC_Start = inputDevice.GetControl(InputControlType.Start);
                    // Start and Options are read directly from the device, outside the mapping, so
                    // they feed menuButton whatever Menu is mapped to; all three are WasPressed
                    // pulses.
                    InputControl iC_Touch = inputDevice.GetControl(InputControlType.Options);

                    //start specifically - for when the start button takes over.
                    button_changed |= menuButton.Update(controls_MENU || (iC_Start != null && iC_Start.WasPressed) || (iC_Touch != null && iC_Touch.WasPressed));  //START BUTTON....

                    // Only button transitions and deflected sticks zero the timer; a button held
                    // steadily lets it keep growing.
                    if (button_changed)
                    {
                        inactivityTimer = 0.0f;
                    }
                }
            }            
        }


        //INCLUDED AS HELPER METHODS TO SOLVE A NOOB MOMENT
        private static Controller Platform_GetDefaultController(GameObject parent)
        {
            InputDevice aaeroInputDevice = InputManager.ActiveDevice;
            
            Controller newController = null;
            if ((aaeroInputDevice != null) && (aaeroInputDevice.IsAttached))
            {
                //Set everything up here...
                newController = new Controller();
                newController.inputDevice = aaeroInputDevice;

                // The mapping is loaded as soon as the device is attached, so the first
                // Platform_Update uses the saved assignments.
                newController.currentConfig = newController.CreateConfig(); //load it up
            }
            return newController;
        }
        
        //Platform_CreateFromInput
        public static Controller Platform_CreateFromInput()
        {
            Controller newController = null;
            // Every device is checked and a new Controller is built for each one whose Action1 was
            // released this frame, so when several match in the same frame the last one is
            // returned.
            if (InputManager.Devices != null && InputManager.Devices.Count > 0)
            {
                foreach (InputDevice incomingInputDevice in InputManager.Devices)
                {
                    if (incomingInputDevice.Action1.WasReleased)
                    {
                        newController = new Controller();
                        newController.inputDevice = incomingInputDevice;

                        newController.currentConfig = newController.CreateConfig(); //load it up
                    }
                }  
            }
            return newController;
        }
        //Platform_GetName
        string Platform_GetName()
        {
            // LoadConfig and SaveConfig match saved mappings by this name, and "unknown" stands in
            // when no device is attached.
            if (inputDevice != null) return inputDevice.Name;
            return "unknown";
        }
        /// <summary>
        /// Cached so the same delegate instance is used for every subscription.
        /// </summary>
        static System.Action<InputDevice> deviceDetachedDelegate;

        //Platform_InstallCallbacks
        private static void DeviceDetached(InputDevice deviceDetached)
        {
            // Only a detach of the device owned by the platform's default player reaches
            // ControllerUnplugged; any other device, or a missing platform, player or controller,
            // only logs.
            Debug.Log("EEk...controller: " + deviceDetached.Name + " unplugged!");
            Platform platform = Platform.Get();
            if (platform)
            {
                Debug.Log("Valid platform...");
                if (platform.defaultPlayer != null)
                {
                    Debug.Log("Valid defaultPlayer");
                    if (platform.defaultPlayer.playerController != null)
                    {
                        Debug.Log("Valid playerController");
                        if (platform.defaultPlayer.playerController.inputDevice == deviceDetached)
                        {
                            platform.ControllerUnplugged();
                        }
                    }
                }
            }
        }

        private static void Platform_InstallCallbacks()
        {
            if (deviceDetachedDelegate == null)
            {
                deviceDetachedDelegate = DeviceDetached;
            }
            InputManager.OnDeviceDetached += deviceDetachedDelegate;
        }

        //Platform_ClearDevice
        void Platform_ClearDevice()
        {
            inputDevice = null;
        }
        //Platform_Rumble
        void Platform_Rumble(float loIntensity, float hiIntensity, float leftIntensity, float rightIntensity)
        {
            // Rumble is skipped when no device is attached, for example after ClearDevice.
            if (inputDevice != null)
            {
                float masterRumbleIntensity = Platform.MasterRumbleIntensity;
                inputDevice.Vibrate(loIntensity * masterRumbleIntensity, hiIntensity * masterRumbleIntensity);
            }
        }

        //Platform_AnyButton
        bool Platform_AnyButton()
        {
            if (inputDevice.AnyButton.WasReleased) //Only respond to the release to avoid muscle memory issue
            {
                return true;
            }
            return false;
        }

        //Platform_FlightStick
        public UnityEngine.Vector2 Platform_FlightStick
        {
            // Flight and weapon sticks are the left and right stick vectors stored by
            // Platform_Update.
            get { return leftStick_raw; }
        }

        //Platform_WeaponStick
        public UnityEngine.Vector2 Platform_WeaponStick
        {
            get { return rightStick_raw; }
        }
    }

}
