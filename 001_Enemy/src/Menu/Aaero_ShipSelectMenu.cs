/*
 * Runs the ship selection screen. Each frame, Update finds which ship button the UI event system
 * has selected and shows that ship's model through the ship manager. The preview turns black with
 * a padlock when the ship is not owned, and the buttons and footer are refreshed. The right stick
 * turns the showroom model and drives its "Flare" animation. After one idle second, an automatic
 * spin and a flare pulse ease back in. OnEnable sizes the showroom render texture to the screen,
 * resets the selection and rotation state, and installs the store purchase handler; OnDisable
 * removes that handler.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;
using ZenraVik;

namespace Menu
{
    public class Aaero_ShipSelectMenu : BaseMenu
    {
        public ShipModelManager shipManager;

        [Tooltip("The ships and their correcsponding buttons")]
        public ShipOption[] theShips;

        public RawImage shipImage;
        public RawImage shipReflection;

        public GameObject padlock;

        /// <summary>
        /// MAX_VALUE marks "no ship recorded". OnEnable resets it, and OnDisable compares it with
        /// the current ship to decide whether to save.
        /// </summary>
        private ShipIDs activeShipOnStart = ShipIDs.MAX_VALUE;

        [Tooltip("Default ships are from in-game and tiny, this is used to scale them up (2000.0f is default)")]
        public float shipScale = 1000.0f;

        public Vector3 shipOffset = new Vector3(250, 0, -300);

        public Vector3 rotateTilt = new Vector3(-0.2f, 0, 0);

        /// <summary>
        /// Used as degrees per second, because it ends up as the Euler Y angle in Update.
        /// </summary>
        private float autoRotationSpeed = 15.0f;
        private float autoRotationDamping = 1.0f;
        /// <summary>
        /// Keeps the sign of the last manual turn so the automatic spin carries on in that
        /// direction.
        /// </summary>
        private float rotationDirection = 1;

        /// <summary>
        /// Flare blend weight: 1 plays the automatic sine pulse in full, 0 follows the stick.
        /// </summary>
        private float autoFlareAmount = 1.0f;

        [Header("Footer items")]
        [Tooltip("Username of player currently signed in")]
        public Text footerUsernameText;
        [Tooltip("Difficulty star image for footer")]
        public Image footerDifficultyStarImage;
        [Tooltip("Stars totals for user field")]
        public Text footerStarsTotalText;

        private EventSystem eventSystem;


        [Header("RenderTarget properties")]
        [Tooltip("The showroom image - render texture, allows us to increase resoltion for 4K displays")]
        public RawImage mainShowroomImage;
        [Tooltip("The showroom camera, allows us to increase resoltion for 4K displays")]
        public Camera mainShowroomCamera;

        private bool activeShipWasInitialised = false;

        ShipOption theCurrentShip;

        /// <summary>
        /// Countdowns that start at one second after stick input and hold off the automatic
        /// behaviour until they reach zero.
        /// </summary>
        float delayBeforeAutoRotation = 0.0f;
        float shipCurrentRotation = 0.0f;
        float shipCurrentFlare = 0.0f;
        float delayBeforeAutoFlare = 0.0f;

        /// <summary>
        /// Sets the ship's "Flare" animation value each frame from a blend of the stick's vertical
        /// position and a slow automatic pulse.
        /// </summary>
        void UpdateShipAnimation()
        {
            Vector2 controllerInput = Vector2.zero;
            float sliderCenteredValue = 0.0f;

            Controller controller = Platform.GetPlayer1Controller();
            if (controller != null)
            {
                controllerInput = controller.RightStick_RAW;
                // Maps stick Y from -1..1 to 0..1, for example y = -1 gives 0, y = 0 gives 0.5 and
                // y = 0.6 gives 0.8.
                sliderCenteredValue = Mathf.Clamp01((1.0f + controllerInput.y) * 0.5f);

                if (Mathf.Abs(controllerInput.y) > 0.1f)
                {
                    // Any vertical input past the 0.1 dead zone restarts the one-second idle
                    // delay.
                    delayBeforeAutoFlare = 1.0f;

                    // Inhibit auto flare
                    autoFlareAmount = Mathf.Max(0.0f, autoFlareAmount - 2.0f * Time.deltaTime);
                }
            }

            // While the delay runs, the auto weight cannot recover. After it ends, the weight
            // regains 1 per second, so the full pulse returns about one second later.
            if (delayBeforeAutoFlare > 0.0001f)
            {
                delayBeforeAutoFlare = Mathf.Max(0.0f, delayBeforeAutoFlare - Time.deltaTime);
            }
            else
            {
                autoFlareAmount = Mathf.Min(1.0f, autoFlareAmount + Time.deltaTime);
            }

            // Real time is used, so the pulse keeps running even when the time scale is frozen;
            // the value swings between 0 and 1.
            shipCurrentFlare = (1.0f + Mathf.Sin(Time.realtimeSinceStartup)) * 0.5f;

            // SmoothStep eases the switch: a weight of 0 gives the stick value, 1 gives the pulse,
            // and 0.5 gives their midpoint.
            shipManager.SetAnimationFloat("Flare", Mathf.Lerp(sliderCenteredValue, shipCurrentFlare, Mathf.SmoothStep(0.0f, 1.0f, autoFlareAmount)));
        }

        /// <summary>
        /// Adds this frame's turn to shipCurrentRotation. The stick has control while the idle
        /// delay runs, and the automatic spin eases in afterwards.
        /// </summary>
        void UpdateShipRotation()
        {
            Vector2 controllerInput = Vector2.zero;
            float rotation = 0.0f;

            float rotationSpeed = Time.deltaTime * autoRotationSpeed;

            Controller controller = Platform.GetPlayer1Controller();
            if (controller != null)
            {
                controllerInput = controller.RightStick_RAW;

                // The 0.3 dead zone keeps small stick drift from cancelling the automatic spin.
                if (Mathf.Abs(controllerInput.x) > 0.3f)
                {
                    // This step is applied per frame and not scaled by deltaTime, so full right
                    // stick subtracts about 3.14 degrees every frame.
                    rotation = -controllerInput.x * Mathf.PI;

                    delayBeforeAutoRotation = 1.0f;
                    autoRotationDamping = 0.0f;
                    rotationDirection = Mathf.Sign(rotation);

                    
                }
                else
                {
                    rotation = 0.0f;
                }
            }

            // During the delay a centred stick adds 0, so the ship holds still for a second after
            // manual turning.
            if (delayBeforeAutoRotation > 0.0001f)
            {
                delayBeforeAutoRotation = Mathf.Max(0.0f, delayBeforeAutoRotation - Time.deltaTime);

                shipCurrentRotation += rotation;
            }
            else
            {
                // The damping climbs from 0 to 1 over one second, easing the spin from standstill
                // up to 15 degrees per second.
                autoRotationDamping = Mathf.Clamp01(autoRotationDamping + Time.deltaTime);

                shipCurrentRotation += rotationSpeed * rotationDirection * Mathf.SmoothStep(0.0f, 1.0f, autoRotationDamping);
            }

        }

        /// <summary>
        /// Re-highlights the shown ship so the padlock and dimming reflect the ownership that the
        /// purchase changed.
        /// </summary>
        public void OnStorePurchase()
        {
            Platform.Log(Color.yellow, "Store purchase triggered");
            HighlightShip(theCurrentShip.shipID);
        }

        /// <summary>
        /// Depends on Start having set up the event system; the resets here make the next Update
        /// reselect the player's current ship.
        /// </summary>
        public override void OnEnable()
        {
            base.OnEnable();

                // Test and resize render target
            RenderTexture currentTexture = null;
            // Resizing happens only when both references are set and the image already shows a
            // RenderTexture.
            if (mainShowroomImage != null && mainShowroomCamera != null)
            {
                currentTexture = mainShowroomImage.texture as RenderTexture;
            }

            if (currentTexture != null)
            {
                bool needToResize = false;

                int newWidth = 1024;
                int newHeight = 512;

                string qualityType = "1080p";

                // Example: at a screen height of 2160 with a 512-high texture, it becomes
                // 2048x1024 ("4K"). Back at 1080, a 1024-high texture drops to 1024x512. A texture
                // that already fits is left alone.
                if (Screen.height > 1620 && currentTexture.height < 1024)
                {
                    newWidth = 2048;
                    newHeight = 1024;
                    qualityType = "4K";
                    needToResize = true;
                }
                else if (Screen.height <= 1620 && currentTexture.height > 512)
                {
                    needToResize = true;
                }

                if (needToResize)
                {
                    // The old texture is released before it is replaced. The new one is given to
                    // both the camera and the image, so the image shows what the camera renders.
                    currentTexture.Release();

                    currentTexture = new RenderTexture(newWidth, newHeight, 24, RenderTextureFormat.ARGB32);
                    currentTexture.name = string.Format("BackBuffer: {0}x{1} ({2} version)", newWidth, newHeight, qualityType);
                    currentTexture.Create();

                    mainShowroomImage.texture = mainShowroomCamera.targetTexture = currentTexture;
                }
            }

            Platform.SetCurrentPhase(GamePhase.shipSelectMenu);

            // A false value makes Update call SetInitiallyActiveShip, which moves the selection
            // onto the current ship's button.
            activeShipWasInitialised = false;
            activeShipOnStart = ShipIDs.MAX_VALUE;

            autoRotationDamping = 0.0f;
            delayBeforeAutoRotation = 0.0f;
            
            shipCurrentRotation = 0.0f;

            // Make sure the handler is installed (uninstalled when disabled to avoid the sequenece of events where an old menu handles the callback)
            Platform.InstallStorePurchaseHandler(OnStorePurchase);

            Platform.ScanForShipDLC();
        }

        /// <summary>
        /// Saves when the current ship differs from activeShipOnStart, then removes the purchase
        /// handler that OnEnable installed.
        /// </summary>
        public void OnDisable()
        {

            if (activeShipOnStart != Platform.GetCurrentShip())
            {
                Platform.SaveNow();
            }

            Platform.UninstallStorePurchaseHandler(OnStorePurchase);
        }

        public void StartAnotherMenu(BaseMenu otherMenu)
        {
            StartNewMenu(otherMenu);
        }

        /// <summary>
        /// Fills the footer each frame with the player name, the difficulty star and the star
        /// total.
        /// </summary>
        void UpdateDetails()
        {
            if (footerUsernameText != null)
            {
                footerUsernameText.text = Platform.GetPlayer1User().GetName();
            }

            GameDifficulty currentMode = Platform.GetCurrentDifficulty();

            if (footerDifficultyStarImage != null)
            {
                footerDifficultyStarImage.sprite = Platform.GetStarType(currentMode);
            }

            if (footerStarsTotalText != null)
            {
                // Chill-out difficulty shows no star total; other modes show earned / possible, at
                // 5 per track, for example "17 / 60" for 12 tracks.
                if (currentMode != GameDifficulty.chilloutDifficulty)
                {
                    int currentTotal = Platform.GetTotalStarsForDifficulty(currentMode);
                    int overallTotal = 5 * Platform.GetTotalAllTracks();

                    footerStarsTotalText.text = currentTotal.ToString() + " / " + overallTotal.ToString();

                }
                else
                {
                    footerStarsTotalText.text = string.Empty;
                }

                
            }
        }

        /// <summary>
        /// Returns null when the selected object is none of the ship buttons. If two options share
        /// a button, the last one wins.
        /// </summary>
        ShipOption GetCurrentSelectedShip()
        {
            ShipOption selectedShip = null;

            if (eventSystem != null && theShips != null)
            {
                foreach (ShipOption s in theShips)
                {
                    if (s.button.gameObject == eventSystem.currentSelectedGameObject)
                    {
                        selectedShip = s;
                    }
                }
            }

            return selectedShip;
        }

        /// <summary>
        /// Recurses through the whole hierarchy so that every child mesh of the model moves to the
        /// layer as well.
        /// </summary>
        void TransformSetLayer(Transform t, int l)
        {
            t.gameObject.layer = l;

            for(int i = 0; i < t.childCount; ++i)
            {
                TransformSetLayer(t.GetChild(i), l);
            }
        }

        public override void Start()
        {
            base.Start();

            // If no event system is found under the root, Update skips all selection and button
            // logic.
            eventSystem = transform.root.GetComponentInChildren<EventSystem>();

            if (shipManager != null)
            {
                TransformSetLayer(shipManager.transform, (int)CameraFilterPack.eLayer.AERO_SHOWROOM);
            }



        }

        /// <summary>
        /// Dims every unowned ship's images and texts to 60% alpha. The "CheckMark" image is
        /// switched on or off only for owned ships, so it marks the current ship among them.
        /// </summary>
        void UpdateButtons()
        {
            ShipIDs currentShip = Platform.GetCurrentShip();
            

            foreach (ShipOption s in theShips)
            {
                bool available = Platform.CheckShipOwnership(s.shipID);

                // Passing true includes inactive children, so a hidden check mark can still be
                // reactivated.
                Image[] theImages = s.button.GetComponentsInChildren<Image>(true);

                foreach (Image img in theImages)
                {
                    Color col = img.color;

                    if (!available)
                    {
                        col.a = 0.6f;
                    }
                    else
                    {
                        col.a = 1.0f;

                        if (img != null && img.name == "CheckMark")
                        {
                            img.gameObject.SetActive(s.shipID == currentShip);
                        }
                    }

                    img.color = col;
                }

                Text[] theText = s.button.GetComponentsInChildren<Text>(true);

                foreach (Text t in theText)
                {
                    Color col = t.color;
                    
                    if (!available)
                    {
                        col.a = 0.6f;
                    }
                    else
                    {
                        col.a = 1.0f;
                    }

                    t.color = col;
                }
            }

            
        }

        public void VisitStore()
        {
            Platform.LaunchStorePageDLC();
        }

        /// <summary>
        /// Selects the current ship's button. If no option matches the current ship, the flag stays
        /// false and Update retries every frame.
        /// </summary>
        void SetInitiallyActiveShip()
        {
            ShipIDs currentShip = Platform.GetCurrentShip();

            foreach (ShipOption s in theShips)
            {
                if (s.shipID == currentShip)
                {
                        // Required default selected menu option
                    defaultMenuOption = s.button.gameObject;

                        // Required forced change in selection to ensure initial ship is highlighted
                    eventSystem.enabled = false;

                    eventSystem.SetSelectedGameObject(s.button.gameObject);

                    eventSystem.enabled = true;

                    activeShipWasInitialised = true;
                }
            }
        }


        public override void Update()
        {
            base.Update();

                // Make sure phase is correct - this is a listening menu, never an active start
            if (Platform.GetCurrentPhase() != GamePhase.shipSelectMenu)
            {
                Platform.SetCurrentPhase(GamePhase.shipSelectMenu);
            }

            // The selection logic needs both the event system and the ship list; the model and
            // footer updates below run either way.
            if ((eventSystem != null)&&(theShips != null))
                {
                if (!activeShipWasInitialised)
                    {
                    SetInitiallyActiveShip();
                    }

                ShipOption selectedShip = GetCurrentSelectedShip();

                // Highlights only when the selection changes, so the model is not reactivated
                // every frame.
                if (selectedShip != null && selectedShip != theCurrentShip)
                {
                    theCurrentShip = selectedShip;

                    HighlightShip(theCurrentShip.shipID);
                }
                else if (selectedShip == null)
                {

                    ShipIDs currentShip = Platform.GetCurrentShip();

                    foreach (ShipOption s in theShips)
                    {
                        if (s.shipID == currentShip)
                        {
                            
                            theCurrentShip = s;

                            HighlightShip(s.shipID);
                        }
                    }
                }

                    // Update button states
                UpdateButtons();
                }


            if (shipManager != null)
            {
                Controller controller = Platform.GetPlayer1Controller();
                if (controller != null)
                {
                    // Zero vibration is sent every frame so no rumble continues on this screen.
                    controller.Vibrate(0, 0, 0, 0);
                }

                // The rotation must be updated before the transform is set below, or the model
                // lags a frame.
                UpdateShipRotation();

                shipManager.transform.localPosition = shipOffset;
                // The Y spin is applied first, in the model's own frame, and the fixed tilt after
                // it, so the tilt stays constant while the ship turns.
                shipManager.transform.localRotation =  Quaternion.Euler(rotateTilt) * Quaternion.Euler(0, shipCurrentRotation, 0);

                UpdateShipAnimation();
            }


            UpdateDetails();
        }

        /// <summary>
        /// Unowned ships show as a black silhouette, with their reflection also black and the
        /// padlock shown.
        /// </summary>
        void SetAvailability(bool available)
        {
            Color col = Color.white;

            if (!available)
            {
                col = Color.black;
            }
            else
            {
                col = Color.white;
            }

            if (shipImage != null)
            {
                shipImage.color = col;
            }
            if (shipReflection != null)
            {
                shipReflection.color = col;
            }

            if (padlock != null)
            {
                padlock.SetActive(!available);
            }
        }

        /// <summary>
        /// Takes an int so it can be called from a UI button event. An unowned ship ID is ignored
        /// and the current ship is left unchanged.
        /// </summary>
        public void SelectShip(int shipIDnumber)
        {
            ShipIDs shipID = (ShipIDs)(shipIDnumber);

            if (Platform.CheckShipOwnership(shipID))
            {
                Platform.SetCurrentShip(shipID);
            }

        }

        /// <summary>
        /// Shows any ship, owned or not; ownership only changes how the preview looks.
        /// </summary>
        public void HighlightShip(ShipIDs shipID)
        {
            
            SetAvailability(Platform.CheckShipOwnership(shipID));

            if (shipManager != null)
            {
                shipManager.ActivateShip(shipID);
            }
        }

        /// <summary>
        /// Pairs a menu button with the ship it stands for; it is serializable so the list can be
        /// edited in the inspector.
        /// </summary>
        [System.Serializable]
        public class ShipOption
        {
            public Button   button;
            public ShipIDs  shipID;
        }
    }
}
