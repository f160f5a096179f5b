/*
 * Runs a timed web attack on player one: once a MIDI cue or an outside Trigger starts it, it marks
 * the player's current screen position and casts a line-renderer thread toward that spot. If the
 * player is still inside the danger radius when the cast ends, it entangles them until they waggle
 * the stick hard enough or the capture time runs out. SetState does each state's one-off setup.
 * Update ticks the state countdown and does each state's per-frame work (thread shape, overlay
 * rectangles, struggle meter), and OnGUI draws the result. After the first hit or miss, a shared
 * time budget and a recapture period keep relaunching the linked actions and new warnings until
 * the budget is spent and the action disables itself. Start must run before any trigger, since it
 * converts the musical durations into seconds.
 */
using MIDITools;
using UnityEngine;


namespace Enemy
{
    public class WebEntangleAction : BaseAction
    {


        /// <summary>
        /// States in their usual order: idle until triggered, warning, casting, then captured on a
        /// hit or releasing on a miss, then waiting for recapture, which goes back to warning on
        /// the next period or ends in the finished state.
        /// </summary>
        enum EntanglementMode
        {
            eIdle,
            eWarning,
            eCasting,
            eCaptured,
            eReleasing,
            eRecaptureEx,
            eFinishedTotallyEx
        }

        /// <summary>
        /// Countdown in seconds for the current state; SetState reloads it from the matching
        /// duration, and Update changes state once it falls below zero.
        /// </summary>
        float currentModeTimerS = 0f;
        [Header("Start of event")]
        [Tooltip("Either external or a component of this gameObject, this MIDI trigger defines the start point of the web entanglement")]
        public MIDITrigger midiTrigger;
        [Header("Event timings")]
        [Tooltip("Warning duration, during which the area the web will be cast is highlighted...")]
        public EBarFraction warningDuration  = EBarFraction.half;
        /// <summary>
        /// This and the other seconds fields beside the musical durations are filled in Start from
        /// the tempo map; without a GameTrack they stay 0.
        /// </summary>
        float warningDurationS  = 0f;
        [Tooltip("Time taken for web to be 'cast' towards the player")]
        public EBarFraction castingDuration  = EBarFraction.quarter;
        float castingDurationS  = 0f;
        [Tooltip("Maximum duration of entanglement (should the player not break free)")]
        public BarTime entanglementDuration  = new BarTime(1, 1, 0f);
        float entanglementDurationS = 0f;
        [Tooltip("Release duration (how long the particle system is allowed to live, and how long player is safe from further entanglement. ;) )")]
        public EBarFraction releaseDuration  = EBarFraction.quarter;
        float releaseDurationS = 0f;

        [Tooltip("Recapture can occur every period, if player has released themselves and safeDuration has expired since freeing")]
        public BarTime recapturePeriod  = new BarTime(2, 0, 0f);
        float recapturePeriodS  = 0f;
        /// <summary>
        /// Counts down only while recaptureValid is set. Because it starts at 0, the first frame
        /// after the first hit or miss fires at once. Each firing adds one period instead of
        /// resetting, so a frame's overshoot carries into the next period.
        /// </summary>
        float recapturePeriodTimerS = 0f;
        /// <summary>
        /// Set on entering the captured, releasing and recapture states and cleared only in Start;
        /// while it is true, both recapture timers run.
        /// </summary>
        bool recaptureValid = false;
        /// <summary>
        /// Overall time budget, set to the entanglement duration in Start and counted down while
        /// recaptureValid is set; at zero the action moves to the finished state from whatever
        /// state it is in.
        /// </summary>
        float recapturePhaseTimer = 0f;

        [Header("Capture settings")]
        [Tooltip("Radius of circle of danger from entanglement, in pixels.")]
        public float dangerRadius = 100f;

        [Tooltip("Break-free level over which the player has 'broken' free of the entanglement. 150 is a good start")]
        public float breakFreeLevel = 150f;

        [Tooltip("Amount the entanglement bar increases if the player isn't struggling to release themselves.")]
        public float entanglePerSecond = 6f;

        [Header("Visual FX settings")]
        [Tooltip("Transform for the position where the web is being emitted from.")]
        public Transform webSpinningNode;

        [Tooltip("Radius of the projected web silk coil.")]
        [Range(0f, 5f)]
        public float webCoilRadius = 2f;

        [Tooltip("Number of coils in the projected web silk coil.")]
        [Range(1f, 5f)]
        public float numberOfCoils = 3f;

        [Tooltip("Particle system to use when releasing the player from the entanglement.")]
        public ParticleSystem unlockFromEntanglement;
        /// <summary>
        /// Instance of the prefab above, placed at the player; a new copy is made on every release,
        /// and the capture copy below on every cast.
        /// </summary>
        ParticleSystem unlockParticleCopy;

        [Tooltip("Particle system to use when capturing the player.")]
        public ParticleSystem beginEntanglement;
        ParticleSystem entangleParticleCopy;

        GameTrack gameTrack;

        [Tooltip("GameObject to turn on, once entangled to represent webbing")]
        public GameObject entangledWebObject;

        [Tooltip("Helper graphic showing stick waggle")]
        public TutorialStick waggleStickAnim;

        [Header("Audio FX settings")]
        [Tooltip("[optional] sound effect to play when casting phase begins")]
        public AudioSource webCasting;
        [Tooltip("[optional] sound effect to play when casting misses player (arrow/bullet doplar?)")]
        public AudioSource castingMiss;

        [Tooltip("[optional] sound effect to play when casting hits and entangles player ('splutch'?)")]
        public AudioSource castingHit;

        [Tooltip("[optional] sound effect to play when player is released from entanglement.")]
        public AudioSource breakLoose;

        [Tooltip("[optional] looping sound played as the player attempts to break free, increasing in volume as the player nears breakaway point")]
        public AudioSource breakLooseProgress;

        [Header("Casting web action")]
        [Tooltip("Array of actions to trigger on entanglement attempts.")]
        public BaseAction[] actionsToTrigger;

        /// <summary>
        /// Added to this GameObject by StartThread when casting begins and destroyed after a
        /// release or on Disable, so each cast gets a fresh component.
        /// </summary>
        LineRenderer webThread;
        Material material;

        /// <summary>
        /// Player position recorded when the warning begins; the screen point is the fixed centre
        /// of the danger circle, and the world point is where a missed thread aims.
        /// </summary>
        Vector2 firingPointOnScreen;
        Vector3 firingPointInWorld;
        EntanglementMode currentState = EntanglementMode.eIdle;
        /// <summary>
        /// An odd count gives one point exactly at the middle index (31), where the sag curve
        /// peaks.
        /// </summary>
        const int linePoints = 63;

        SpiderDriver[] spiderDrivers;

        float threadWidth = 0.015f;

        /// <summary>
        /// Stick axis from the previous captured frame; struggle adds the length of the change
        /// since then.
        /// </summary>
        Vector2 lastPlayerAxis = Vector2.zero;
        float struggle = 0f;
        PlayerMovement playerMovement;

        /// <summary>
        /// Offsets and size as fractions of the screen, placed relative to the player's GUI
        /// position, for the break-free meter drawn in OnGUI.
        /// </summary>
        public Rect releaseIndicator = new Rect(-0.05f, -0.02f, 0.005f, 0.05f);

        Rect trackingRegionRect;
        Texture2D trackingRegionOverlay;

        Rect warningRect;
        Texture2D warningRegionOverlay;

        [Header("GUI element settings")]
        public Texture releaseBackgroundTexture;
        public Texture releaseProgressBarTexture;

        /// <summary>
        /// Decaying envelope for the struggle loop's volume. Each captured frame it rises to at
        /// least twice the stick movement, clamped to 1, and then falls by 2 per second.
        /// </summary>
        float panicCapacitance = 0f;

        /// <summary>
        /// Resolves the spider animators under the root, player one, and the optional thread
        /// material and width from Settings. It then converts each musical duration to seconds at
        /// the tempo of the current bar time, so a later tempo change does not alter them.
        /// </summary>
        public override void Start()
        {
            base.Start();

            spiderDrivers = transform.root.GetComponentsInChildren<SpiderDriver>();

            playerMovement = PlayerMovement.FindPlayerMovement(PlayerNumber.playerOne);

            currentState = EntanglementMode.eIdle;
            recaptureValid = false;

            Settings settings = Settings.Get();
            if (settings != null)
            {
                material = settings.enemySettings.webEntanglementMaterial;
                threadWidth = settings.enemySettings.webEntanglementWidth;
            }
            // Falls back to a MIDITrigger on this same GameObject when none is assigned.
            if(midiTrigger == null)
                midiTrigger = this.GetComponent<MIDITrigger>();

            gameTrack = GameTrack.Get();

            if (gameTrack)
            {
                // Fraction durations and BarTime durations use different tempo-map calls; both
                // return milliseconds, hence the division by 1000.
                warningDurationS = (float)(gameTrack.tempoMap.GetFractionMillisecondDuration(gameTrack.GetBarTime(), warningDuration) / 1000f);
                castingDurationS = (float)(gameTrack.tempoMap.GetFractionMillisecondDuration(gameTrack.GetBarTime(), castingDuration) / 1000f);
                entanglementDurationS = (float)(gameTrack.tempoMap.GetDeltaTimeMS(gameTrack.GetBarTime(), entanglementDuration) / 1000f);
                releaseDurationS = (float)(gameTrack.tempoMap.GetFractionMillisecondDuration(gameTrack.GetBarTime(), releaseDuration) / 1000f);
                recapturePeriodS = (float)(gameTrack.tempoMap.GetDeltaTimeMS(gameTrack.GetBarTime(), recapturePeriod) / 1000f);

                recapturePeriodTimerS = 0f;
                recapturePhaseTimer = entanglementDurationS;
            }

        }

        /// <summary>
        /// Triggers every non-null linked action. Update calls it on each recapture period, whether
        /// or not a new warning follows.
        /// </summary>
        void LaunchActions()
        {
            if (actionsToTrigger != null && actionsToTrigger.Length > 0)
            {
                for (int i = 0; i < actionsToTrigger.Length; ++i)
                {
                    if (actionsToTrigger[i] != null)
                    {
                        actionsToTrigger[i].Trigger();
                    }
                }
            }
        }

        void RecaptureAttempt()
        {
            SetState(EntanglementMode.eWarning);
        }

        /// <summary>
        /// Runs the one-off setup for nextState and only then stores it, so code inside the switch
        /// still sees the previous state through currentState.
        /// </summary>
        void SetState(EntanglementMode nextState)
        {
            Settings settings = Settings.Get();

            // set-up...
            switch (nextState)
            {
                case EntanglementMode.eWarning:
                    currentModeTimerS = warningDurationS;
                    // The danger circle is fixed here; where the player moves afterwards decides
                    // whether the cast hits.
                    firingPointOnScreen = playerMovement.GetScreenPosition();
                    firingPointInWorld = playerMovement.GetPlayerPosition();

                    playerMovement.TriggerHazard(gameObject, false);
                    playerMovement.Entangled = false;

                    if (settings != null)
                    {
                        warningRegionOverlay = settings.enemySettings.webTargetTexture;   
                    }
                    trackingRegionOverlay= null;
                    break;
                case EntanglementMode.eCasting:
                    currentModeTimerS = castingDurationS;

                    // Every SpiderDriver found under the root in Start plays its cast animation.
                    if (spiderDrivers != null)
                    {
                        for (int i = 0; i < spiderDrivers.Length; i++)
                        {
                            spiderDrivers[i].PlayWebCastAnim();
                        }
                    }
                    if (webCasting != null)
                    {
                        webCasting.Play();
                    }

                    playerMovement.Entangled = false;

                    if (beginEntanglement != null)
                    {
                        // This copy follows the player during casting (Update moves it each frame)
                        // and is hidden once a capture happens.
                        entangleParticleCopy = Instantiate<ParticleSystem>(beginEntanglement);
                        entangleParticleCopy.transform.position = playerMovement.GetPlayerPosition();
                        entangleParticleCopy.Play();
                    }

                    if (settings != null)
                    {
                        warningRegionOverlay = settings.enemySettings.webTargetTexture;
                        // Both overlays show while casting; Update shrinks and moves the tracking
                        // one toward the player.
                        trackingRegionOverlay = settings.enemySettings.webTargetTexture;
                    }
                    // StartThread only creates the line renderer if none exists yet.
                    StartThread();
                    break;
                case EntanglementMode.eCaptured:
                    recaptureValid = true;
                    if (castingHit != null)
                    {
                        castingHit.Play();
                    }

                    if (entangledWebObject != null)
                    {
                        entangledWebObject.SetActive(true);
                    }

                    if (entangleParticleCopy != null)
                    {
                        entangleParticleCopy.gameObject.SetActive(false);
                    }

                    // A capture lasts at most the entanglement duration, and struggle starts again
                    // from 0 on each capture.
                    currentModeTimerS = entanglementDurationS;
                    webThread.enabled = true;

                    struggle = 0f;

                    playerMovement.Entangled = true;
                    warningRegionOverlay = null;
                    trackingRegionOverlay = null;

                    if (breakLooseProgress)
                    {
                        breakLooseProgress.Play();
                    }

                    break;
                case EntanglementMode.eReleasing:
                    recaptureValid = true;
                    struggle = 0f;
                    currentModeTimerS = releaseDurationS;
                    playerMovement.Entangled = false;

                    if (entangledWebObject!= null)
                    {
                        entangledWebObject.SetActive(false);
                    }

                    if (unlockFromEntanglement != null)
                    {
                        unlockParticleCopy = Instantiate<ParticleSystem>(unlockFromEntanglement);
                        unlockParticleCopy.transform.position = playerMovement.GetPlayerPosition();
                        unlockParticleCopy.Play();

                    }

                    if (breakLooseProgress)
                    {
                        breakLooseProgress.Stop();
                    }

                    warningRegionOverlay = null;
                    trackingRegionOverlay = null;
                    break;
                case EntanglementMode.eRecaptureEx:
                    if (breakLooseProgress)
                    {
                        breakLooseProgress.Stop();
                    }

                    recaptureValid = true;
                    struggle = 0f;
                    // With a zero timer and no expiry case for this state, it simply waits until
                    // Update's recapture period fires.
                    currentModeTimerS = 0f;

                    warningRegionOverlay = null;
                    trackingRegionOverlay = null;

                    break;
                case EntanglementMode.eFinishedTotallyEx:
                    if (breakLoose != null)
                    {
                        // This checks the previous state, since currentState is only updated after
                        // the switch; the break-loose sound plays only when the budget runs out
                        // while the player is still held.
                        if (currentState == EntanglementMode.eCaptured)
                            breakLoose.Play();
                    }
                    warningRegionOverlay = null;
                    trackingRegionOverlay = null;

                    // Disable frees the player and removes the thread before currentState is set
                    // to finished.
                    Disable();
                    break;
            }

            currentState = nextState;
        }

        /// <summary>
        /// Draws the overlays each GUI pass while running and not paused. Update computes the
        /// rectangles in GUI coordinates, whose y axis runs downward, hence the Screen.height minus
        /// y conversions applied to screen positions.
        /// </summary>
        public void OnGUI()
        {
            if (gameTrack && this.IsRunning)
            {
                if (Camera.main != null && !gameTrack.IsPaused() )
                {

                    if (warningRegionOverlay != null)
                    {
                        GUI.DrawTexture(warningRect, warningRegionOverlay);
                    }
                    if (trackingRegionOverlay != null)
                    {
                        GUI.DrawTexture(trackingRegionRect, trackingRegionOverlay);
                    }
                    if (currentState == EntanglementMode.eCaptured)
                    {
                        if (playerMovement == null)
                            playerMovement = PlayerMovement.FindPlayerMovement(PlayerNumber.playerOne);

                        Vector2 playerPosition = playerMovement.GetScreenPosition();
                        // The meter is an outline plus a fill drawn beside the player. On a
                        // 1920x1080 screen the default rect gives an outline 9.6 px wide and 54 px
                        // high, starting 96 px left of and 21.6 px above the player.
                        Rect adjustedOutline = releaseIndicator;
                        Rect adjustedContents = releaseIndicator;

                        adjustedOutline.x *= Screen.width;
                        adjustedOutline.y *= Screen.height;
                        adjustedOutline.width *= Screen.width;
                        adjustedOutline.height *= Screen.height;
                        // Adding to center shifts the rect by the player's GUI position, so the
                        // indicator offsets stay relative to the player.
                        adjustedOutline.center += new Vector2(playerPosition.x, Screen.height - playerPosition.y);

                        GUI.DrawTexture(adjustedOutline, releaseBackgroundTexture);

                        adjustedContents.x *= Screen.width;
                        adjustedContents.y *= Screen.height;
                        adjustedContents.x += playerPosition.x;
                        adjustedContents.y += Screen.height - playerPosition.y;
                        adjustedContents.width *= Screen.width;
                        adjustedContents.height *= Screen.height;
                        // The fill shrinks as struggle rises. With breakFreeLevel 150 and struggle
                        // 75 the height halves from 54 to 27 px, and the next line moves the fill
                        // down by the removed 27 px so it stays bottom-aligned in the outline.
                        adjustedContents.height *= Mathf.Clamp01(1f - struggle / breakFreeLevel);
                        adjustedContents.y += (adjustedOutline.height - adjustedContents.height);

                        GUI.DrawTexture(adjustedContents, releaseProgressBarTexture);
                    }

                }
            }
        }

        /// <summary>
        /// Starts a warning at the player's current position before the base trigger runs; Update
        /// calls this itself once the MIDI event has begun.
        /// </summary>
        public override void Trigger()
        {
            SetState(EntanglementMode.eWarning);

            base.Trigger();
        }

        /// <summary>
        /// Stops the struggle loop, clears the entangled flag, struggle and the state timer, hides
        /// the web object and release particles, and removes the thread component.
        /// </summary>
        public override void Disable()
        {
            if (breakLooseProgress)
            {
                breakLooseProgress.Stop();
            }
            playerMovement.Entangled = false;
            if (entangledWebObject != null)
            {
                entangledWebObject.SetActive(false);
            }

            if (unlockParticleCopy != null)
            {
                unlockParticleCopy.gameObject.SetActive(false);
            }

            struggle = 0f;
            currentModeTimerS = 0f;

            base.Disable();

            if (webThread)
            {
                DestroyObject(webThread);
                webThread = null;
            }

        }

        /// <summary>
        /// Creates the thread only once, using the material and width read in Start; the casting,
        /// captured and releasing updates set all 63 positions each frame.
        /// </summary>
        void StartThread()
        {
            if (!webThread)
            {
                webThread = gameObject.AddComponent<LineRenderer>();

                webThread.positionCount = linePoints;
                webThread.startWidth = webThread.endWidth = threadWidth;
                webThread.material = material;
                webThread.endColor = webThread.startColor = Color.white;

                webThread.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                webThread.receiveShadows = false;
                webThread.enabled = true;
            }
        }

        /// <summary>
        /// While the player is held, draws a straight line from the spinning node (or this
        /// transform) to the player that sags at its middle by a tenth of their distance.
        /// </summary>
        void UpdateThread()
        {
            if (webThread)
            {
                Vector3 startPosition = ((webSpinningNode == null) ? transform.position : webSpinningNode.transform.position);

                // compute start and end points
                Vector3 endPosition = playerMovement.transform.position;

                float bonusHang = 0f;
                bonusHang = ((Vector3)(endPosition - startPosition)).magnitude / 10.0f;

                float shipsMoveStrength = playerMovement.GetShipsMovementMagnitude();
                // More ship movement means less sag, with the sag direction turned from straight
                // down toward the reverse of the movement; at a strength of 1 the sag is zero.
                float anWeb = 1.0f - shipsMoveStrength;
                Vector3 shipsMoveDirection = playerMovement.GetShipsMovementDirection();

                Vector3 downhillDirection = Vector3.Lerp(Vector3.down, shipsMoveDirection * -1, shipsMoveStrength);

                for (int i = 0; i < linePoints; i++)
                {
                    float frac = ((float)(i)) / ((float)(linePoints - 1));

                    // Tent weight that is 0 at both ends and 1 at index 31, raised to 0.75 to
                    // round it. Index 15 gives 1 - 16/31 ≈ 0.48, which becomes about 0.58.
                    float bonusOffsetScalar = 1.0f - Mathf.Abs((float)(i - ((linePoints - 1) / 2))) / ((float)(linePoints - 1) / 2);

                    bonusOffsetScalar = Mathf.Pow(bonusOffsetScalar, 0.75f);
                    float localisedBonusHang = bonusHang * bonusOffsetScalar * anWeb;

                    Vector3 adjustedPosition = Vector3.Lerp(startPosition, endPosition, frac) + (downhillDirection) * localisedBonusHang;

                    webThread.SetPosition(i, adjustedPosition);
                }
            }
        }

        /// <summary>
        /// castTimer runs from 1 at the start of the cast down to 0. The thread's tip advances from
        /// the node toward a target that blends the firing point and the player by accuracy, so a
        /// player who has moved away sees the web land between the two.
        /// </summary>
        void UpdateThreadCasting(Vector3 trapPoint, float accuracy, float castTimer)
        {
            if (webThread)
            {
                Vector3 startPosition = ((webSpinningNode == null) ? transform.position : webSpinningNode.transform.position);


                // compute start and end points
                Vector3 endPosition = playerMovement.transform.position;
                endPosition = Vector3.Lerp(trapPoint, endPosition, accuracy);
                endPosition = Vector3.Lerp(startPosition, endPosition, 1f - castTimer);


                // The width starts at twice threadWidth and narrows to threadWidth as the cast
                // finishes.
                float adjustedWidth = threadWidth + (threadWidth * castTimer);
                webThread.startWidth = webThread.endWidth = adjustedWidth;

                float bonusHang = 0f;
                bonusHang = ((Vector3)(endPosition - startPosition)).magnitude / 10.0f;

                float shipsMoveStrength = playerMovement.GetShipsMovementMagnitude();
                float anWeb = 1.0f - shipsMoveStrength;
                Vector3 shipsMoveDirection = playerMovement.GetShipsMovementDirection();

                Vector3 downhillDirection = Vector3.Lerp(Vector3.down, shipsMoveDirection * -1, shipsMoveStrength);

                for (int i = 0; i < linePoints; i++)
                {
                    float frac = ((float)(i))/ ((float)(linePoints - 1));
                    // The coil makes numberOfCoils full turns along the thread, so 3 turns span 6π
                    // radians over the 63 points. Its radius grows from 0 at the node with
                    // frac^0.75 and is scaled by castTimer, so the coil straightens as the cast
                    // lands.
                    float angle = frac * Mathf.PI * 2 * numberOfCoils;

                    float coilSpin = Mathf.Clamp01(Mathf.Pow(frac, 0.75f));
                    Vector3 coilOffset = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * castTimer * (webCoilRadius) * coilSpin;
                    // Rotates the coil, built in the XY plane, by the track's current orientation.
                    coilOffset = gameTrack.GetCurrentOrientation() * coilOffset;

                    float bonusOffsetScalar = 1.0f - Mathf.Abs((float)(i - ((linePoints - 1) / 2))) / ((float)(linePoints - 1) / 2);

                    bonusOffsetScalar = Mathf.Pow(bonusOffsetScalar, 0.75f);
                    float localisedBonusHang = bonusHang * bonusOffsetScalar * anWeb;

                    Vector3 adjustedPosition = Vector3.Lerp(startPosition, endPosition, frac) + (downhillDirection) * localisedBonusHang + coilOffset;

                    webThread.SetPosition(i, adjustedPosition);
                }
            }
        }

        void UpdateThreadRelease(float castTimerReal)
        {
            // castTimerReal runs from 0 to 1 over the release; cubing it keeps the tip near the
            // player at first (halfway gives 0.125). Later the thread retracts quickly toward the
            // node while thickening to twice its width and coiling again.
            float castTimer = Mathf.Pow(castTimerReal, 3f);
            if (webThread)
            {
                Vector3 startPosition = ((webSpinningNode == null) ? transform.position : webSpinningNode.transform.position);

                // compute start and end points
                Vector3 endPosition = playerMovement.transform.position;
                endPosition = Vector3.Lerp(startPosition, endPosition, 1f - castTimer);


                float adjustedWidth = threadWidth + (threadWidth * castTimer);
                webThread.startWidth = webThread.endWidth = adjustedWidth;

                float bonusHang = 0f;
                bonusHang = ((Vector3)(endPosition - startPosition)).magnitude / 10.0f;


                for (int i = 0; i < linePoints; i++)
                {
                    float frac = ((float)(i)) / ((float)(linePoints - 1));
                    float angle = frac * Mathf.PI * 2 * numberOfCoils;

                    float coilSpin = Mathf.Clamp01(Mathf.Pow(frac, 0.75f));
                    // Halving the angle in the y term makes the coil a non-circular loop, unlike
                    // the circle used while casting.
                    Vector3 coilOffset = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle/2), 0f) * castTimer * (webCoilRadius) * coilSpin;
                    coilOffset = gameTrack.GetCurrentOrientation() * coilOffset;

                    // Sag here grows from the node toward the player end (frac^0.125 is already
                    // about 0.6 at the second point), always points straight down and ignores ship
                    // movement.
                    float bonusOffsetScalar = Mathf.Pow(frac, 0.125f);
                    float localisedBonusHang = bonusHang * bonusOffsetScalar;

                    Vector3 adjustedPosition = Vector3.Lerp(startPosition, endPosition, frac) + (localisedBonusHang) * Vector3.down + coilOffset;

                    webThread.SetPosition(i, adjustedPosition);
                }
            }

        }

        /// <summary>
        /// Called during casting and capture so that a destroyed player is switched to releasing.
        /// </summary>
        void IfPlayerDestroyed()
        {
            // if the player is destroyed as a result of this or another attack, release from the entanglement!
            PlayerMovement pm = PlayerMovement.FindPlayerMovement(PlayerNumber.playerOne);
            if(pm.IsDestroyed)
            {
                SetState(EntanglementMode.eReleasing);
            }
        }
        /// <summary>
        /// Each frame Update refreshes the player reference. While paused it returns early, so
        /// neither base.Update nor any timer advances. While running, it adds struggle and ticks
        /// the state countdown, handling its expiry. It then ticks the recapture timers and does
        /// the per-frame work of whatever state is now current, so a newly entered state is updated
        /// on the same frame. When not running, it waits in idle for the MIDI event.
        /// </summary>
        public override void Update()
        {
            if (playerMovement == null)
            {
                playerMovement = PlayerMovement.FindPlayerMovement(PlayerNumber.playerOne);
            }
            if(gameTrack && gameTrack.IsPaused() )
            {
                waggleStickAnim.gameObject.SetActive(false);
                return;
            }

            base.Update();

            if (IsRunning)
            {
                float castTimerReal = 0f;

                Vector2 playerPosition = playerMovement.GetScreenPosition();

                if (currentState == EntanglementMode.eCaptured)
                {
                    Vector2 delta = lastPlayerAxis - playerMovement.PlayerAxis;
                    // This is the plain length of the axis change, so rapid waggling adds struggle
                    // while holding one direction adds nothing after the first frame.
                    float sqDelta = delta.magnitude;

                    lastPlayerAxis = playerMovement.PlayerAxis;

                    struggle += sqDelta;

                    // Breaking free resets struggle to 0 through SetState, so the decay below
                    // leaves it at 0.
                    if (struggle > breakFreeLevel)
                    {
                        SetState(EntanglementMode.eReleasing);
                        if (breakLoose != null)
                        {
                            breakLoose.Play();
                        }

                    }

                    // Struggle leaks away at entanglePerSecond (6 per second by default), so the
                    // player must outpace the leak to reach breakFreeLevel.
                    struggle = Mathf.Max(0f, struggle - Time.deltaTime * entanglePerSecond);

                    if (breakLooseProgress)
                    {
                        panicCapacitance = Mathf.Clamp01(Mathf.Max(panicCapacitance, sqDelta*2f));
                        breakLooseProgress.volume = panicCapacitance;
                        panicCapacitance -= Time.deltaTime * 2f;
                    }

                    if(waggleStickAnim != null && waggleStickAnim.gameObject.activeInHierarchy == false)
                    {
                        waggleStickAnim.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if(waggleStickAnim != null && waggleStickAnim.gameObject.activeInHierarchy)
                    {
                        waggleStickAnim.gameObject.SetActive(false);
                    }
                }

                // The danger radius, scaled from pixels to the current screen, serves both the hit
                // test and the overlay sizes.
                float radius = ZenraVik.Platform.ScalePixelsToScreen(dangerRadius);
                currentModeTimerS -= Time.deltaTime;

                if(currentModeTimerS<0f)
                {
                    // on transition...
                    switch(currentState)
                    {
                        case EntanglementMode.eIdle:
                            Debug.LogError("Shouldn't get here, check logic carefully!");
                            break;
                        case EntanglementMode.eWarning:
                            SetState(EntanglementMode.eCasting);
                            break;
                        case EntanglementMode.eCasting:
                            castTimerReal = currentModeTimerS / castingDurationS;

                            Vector2 delta = playerPosition - firingPointOnScreen;
                            float sqDelta = delta.sqrMagnitude;

                            // Hit test in screen space: compares the squared distance from the
                            // point fixed at the warning with the squared radius.
                            if (sqDelta < radius * radius)
                            {
                                playerMovement.Entangled = true;
                                IfPlayerDestroyed();
                                SetState(EntanglementMode.eCaptured);
                            }
                            else
                            {
                                SetState(EntanglementMode.eReleasing);
                                if (castingMiss != null)
                                {
                                    castingMiss.Play();
                                }
                            }
                            break;
                        case EntanglementMode.eCaptured:
                            SetState(EntanglementMode.eReleasing);
                            break;
                        case EntanglementMode.eReleasing:
                            // The thread component is removed once the release animation ends, so
                            // the next cast creates a new one.
                            DestroyObject(webThread);
                            webThread = null;
                            SetState(EntanglementMode.eRecaptureEx);
                            break;
                        case EntanglementMode.eFinishedTotallyEx:
                            break;
                    }
                }

                // This is checked before the decrement below, so the finish comes on the frame
                // after the budget reaches zero. It can end any state, including a capture in
                // progress.
                if(recapturePhaseTimer <= 0f )
                {
                    SetState(EntanglementMode.eFinishedTotallyEx);
                }

                if(recaptureValid)
                {
                    recapturePhaseTimer -= Time.deltaTime;
                    recapturePeriodTimerS -= Time.deltaTime;

                    // With a 4 s period, the first valid frame fires at once and reloads the timer
                    // to about 4 s minus that frame. Linked actions run on every firing, but only
                    // the waiting state starts a new warning.
                    if(recapturePeriodTimerS <= 0f)
                    {
                        recapturePeriodTimerS += recapturePeriodS;

                        LaunchActions();
                        if (currentState == EntanglementMode.eRecaptureEx)
                        {
                            RecaptureAttempt();
                        }
                    }
                }

                switch (currentState)
                {
                    case EntanglementMode.eIdle:
                        Debug.LogError("Shouldn't get here, check logic carefully!");
                        break;
                    case EntanglementMode.eWarning:
                        // The warning circle is the danger radius around the fixed firing point;
                        // the tracking circle shares its centre, so it starts there when casting
                        // begins.
                        warningRect.width = warningRect.height = radius * 2;
                        warningRect.center = new Vector2(firingPointOnScreen.x, Screen.height - firingPointOnScreen.y);

                        trackingRegionRect.width = warningRect.width;
                        trackingRegionRect.center = warningRect.center;

                        break;
                    case EntanglementMode.eCasting:
                        castTimerReal = currentModeTimerS / castingDurationS;
                        warningRect.width = warningRect.height = radius * 2;
                        // While casting, the tracking circle shrinks from full size to nothing as
                        // castTimerReal falls from 1 to 0.
                        trackingRegionRect.width = trackingRegionRect.height = radius * 2 * castTimerReal;

                        Vector2 playerPosInv = new Vector2(playerPosition.x, Screen.height - playerPosition.y);
                        Vector2 centreInv = new Vector2(firingPointOnScreen.x, Screen.height - firingPointOnScreen.y);

                        Vector2 pointerVector = playerPosInv - centreInv;

                        // The pointer is clamped to the radius, so the tracking circle never
                        // leaves the warning circle.
                        if (pointerVector.sqrMagnitude > radius * radius)
                        {
                            pointerVector = pointerVector.normalized * radius;
                        }

                        warningRect.center = new Vector2(firingPointOnScreen.x, Screen.height - firingPointOnScreen.y);
                        // t = castTimerReal² moves the tracking centre from the firing point
                        // toward the clamped player offset, slowly at first and fastest near the
                        // end of the cast.
                        trackingRegionRect.center = Vector2.Lerp(centreInv + pointerVector, centreInv, castTimerReal * castTimerReal);

                        float accuracy;
                        Vector2 d = trackingRegionRect.center - warningRect.center;
                        float d1 = d.magnitude;

                        Vector2 e = playerPosInv - warningRect.center;
                        float e1 = e.magnitude;

                        accuracy = 1f;
                        if (e1 > 0.1f)
                        {
                            // Ratio of the tracking centre's offset to the player's offset,
                            // between 0 and 1 because the pointer is clamped. A player 200 px
                            // away, with radius 100 and castTimerReal 0.5, gives t = 0.25, a
                            // centre offset of 75 and an accuracy of 0.375. Within 0.1 px it stays
                            // 1 rather than dividing by almost zero.
                            accuracy = d1 / e1;
                        }

                        if( entangleParticleCopy )
                        {
                            entangleParticleCopy.transform.position = playerMovement.GetPlayerPosition();
                        }

                        UpdateThreadCasting(firingPointInWorld, accuracy, castTimerReal);

                        IfPlayerDestroyed();
                        break;
                    case EntanglementMode.eCaptured:
                        trackingRegionRect.width = trackingRegionRect.height = radius;
                        trackingRegionRect.center = new Vector2(playerPosition.x, Screen.height - playerPosition.y);

                        UpdateThread();

                        IfPlayerDestroyed();
                        break;
                    case EntanglementMode.eReleasing:
                        // Inverted so that release progress runs from 0 to 1 as the countdown
                        // falls.
                        castTimerReal = 1f - currentModeTimerS / releaseDurationS;

                        UpdateThreadRelease(castTimerReal);

                        waggleStickAnim.gameObject.SetActive(false);
                        break;
                    case EntanglementMode.eRecaptureEx:
                        break;
                    case EntanglementMode.eFinishedTotallyEx:
                        waggleStickAnim.gameObject.SetActive(false);
                        break;
                }
            }
            else
            {
                // Polls the MIDI trigger only while idle and starts the attack once its event time
                // has passed; SetState never sets idle, so this happens only once after Start.
                if (midiTrigger && currentState == EntanglementMode.eIdle)
                {
                    waggleStickAnim.gameObject.SetActive(false);
                    if (midiTrigger.GetEventTimeElapsedMS(0) > 0)
                    {
                        Trigger();
                    }
                }
            }
    }
    }
}
