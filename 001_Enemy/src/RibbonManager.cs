/*
 * Drives the player's interaction with timed ribbons. Each frame it picks the ribbon whose time
 * window contains the music time, scores how closely the ship follows it, and feeds the result to
 * the player, the platform layer, the ribbon guide and the ribbon track volume. Tolerances come
 * from one of four per-difficulty sets. Leaving a ribbon starts a grace timer; after that, a
 * shield-loss Capacitor drains and penalises the player, while between ribbons it recharges and,
 * for short gaps, a fuse node is interpolated across. Pulse spheres mark upcoming positions along
 * the ribbons.
 */
using UnityEngine;


[AddComponentMenu("Scripts/ZenraVik/Ribbons/RibbonManager")]
[System.Serializable]
public class RibbonManager : MonoBehaviour
{

    // -=-=-=-=-=-=-=-=-=-=-
    #region public (interface)
    // -=-=-=-=-=-=-=-=-=-=-


    public float RumbleThreshold
    {
        // The current difficulty is read on every call, so a change takes effect at once. Any
        // difficulty not in the switch yields 0.
        get
        {
            float result = 0;
            switch (ZenraVik.Platform.GetCurrentDifficulty())
            {
                case GameDifficulty.chilloutDifficulty:
                    result = this.chilloutTolerances.rumbleThreshold;
                    break;
                case GameDifficulty.normalDifficulty:
                    result = this.normalTolerances.rumbleThreshold;
                    break;
                case GameDifficulty.advancedDifficulty:
                    result = this.advancedTolerances.rumbleThreshold;
                    break;
                case GameDifficulty.masterDifficulty:
                    result = this.masterTolerances.rumbleThreshold;
                    break;
            }
            return result;
        }
    }
    public float OnRibbonThreshold
    {
        get
        {
            // An unlisted difficulty gives 0 here, which makes any accuracy above 0 count as
            // on-ribbon.
            float result = 0;
            switch (ZenraVik.Platform.GetCurrentDifficulty())
            {
                case GameDifficulty.chilloutDifficulty:
                    result = this.chilloutTolerances.onRibbonThreshold;
                    break;
                case GameDifficulty.normalDifficulty:
                    result = this.normalTolerances.onRibbonThreshold;
                    break;
                case GameDifficulty.advancedDifficulty:
                    result = this.advancedTolerances.onRibbonThreshold;
                    break;
                case GameDifficulty.masterDifficulty:
                    result = this.masterTolerances.onRibbonThreshold;
                    break;
            }
            return result;
        }
    }
    public float OffRibbonFalloff
    {
        get
        {
            // An unlisted difficulty gives exponent 0, and Pow(x, 0) is 1, so the ribbon volume
            // target becomes 1 whatever the accuracy.
            float result = 0;
            switch (ZenraVik.Platform.GetCurrentDifficulty())
            {
                case GameDifficulty.chilloutDifficulty:
                    result = this.chilloutTolerances.offRibbonFalloff;
                    break;
                case GameDifficulty.normalDifficulty:
                    result = this.normalTolerances.offRibbonFalloff;
                    break;
                case GameDifficulty.advancedDifficulty:
                    result = this.advancedTolerances.offRibbonFalloff;
                    break;
                case GameDifficulty.masterDifficulty:
                    result = this.masterTolerances.offRibbonFalloff;
                    break;
            }
            return result;
        }
    }
    public float FullGlowTolerance
    {
        get
        {
            // An unlisted difficulty gives 0, which fixes the on-ribbon glow at 0.5.
            float result = 0;
            switch (ZenraVik.Platform.GetCurrentDifficulty())
            {
                case GameDifficulty.chilloutDifficulty:
                    result = this.chilloutTolerances.fullGlowTolerance;
                    break;
                case GameDifficulty.normalDifficulty:
                    result = this.normalTolerances.fullGlowTolerance;
                    break;
                case GameDifficulty.advancedDifficulty:
                    result = this.advancedTolerances.fullGlowTolerance;
                    break;
                case GameDifficulty.masterDifficulty:
                    result = this.masterTolerances.fullGlowTolerance;
                    break;
            }
            return result;
        }
    }
    public bool IsInitialised
    {
        get
        {
            return this.initialised;
        }
    }
    /// <summary>
    /// One difficulty's thresholds, compared against the 0..1 accuracy computed in
    /// ProcessCurrentRibbon.
    /// </summary>
    [System.Serializable]
    public class RibbonTolerances
    {
        [Tooltip("Accuracy above which the controller rumble is applied.")]
        public float rumbleThreshold;
        [Tooltip("The accuracy above which, the player is considered as having connected to the ribbon.")]
        public float onRibbonThreshold;
        [Tooltip("Used to calculate falloff once we've left proximity of the ribbon. This value is used to make the falloff non-linear if not 1, ie: 2 would square the falloff")]
        public float offRibbonFalloff;
        [Tooltip("Value that is used to increase the likelyhood of getting full-glow on the ribbons... this _should_ be 0.5f... but makes getting a full glow nigh-on impossible.. 0.75f and over seem to work")]
        public float fullGlowTolerance;

        /// <summary>
        /// All four difficulty sets start with these values until they are edited in the Inspector.
        /// Rumble and scoring (0.4) need more accuracy than counting as on-ribbon (0.3).
        /// </summary>
        public RibbonTolerances()
        {
            this.rumbleThreshold = 0.4f;
            this.onRibbonThreshold = 0.3f;
            this.offRibbonFalloff = 0.8f;
            this.fullGlowTolerance = 0.75f;
        }
    }

    // Tolerances are defined here
    [Header("Tolerances")]
    public RibbonTolerances chilloutTolerances = new RibbonTolerances();
    public RibbonTolerances normalTolerances = new RibbonTolerances();
    public RibbonTolerances advancedTolerances = new RibbonTolerances();
    public RibbonTolerances masterTolerances = new RibbonTolerances();

    /// <summary>
    /// If left null, Initialise fills it from GameTrack.Get and keeps retrying each frame until a
    /// track is found.
    /// </summary>
    [HideInInspector]
    public GameTrack gameTrack;
    [HideInInspector]
    public PlayerMovement playerMovement;



    [Header("Ribbon appearance settings")]
    [Tooltip("Material used to render the ribbons.")]
    public Material lineMaterial = null;
    [Tooltip("Colour of the ribbon when idle, Alpha'd 'almost' pure blue (removes white centre)")]
    public Color ribbonColourIdle = new Color(0.011764706f, 0.015686275f, 0.18431373f, 0.5411765f);
    [Tooltip("Colour of the ribbon when the player's dropped off it, low alpha transparent blue")]
    public Color ribbonColourOff = new Color(0.003921569f, 0.003921569f, 0.05882353f, 0.28235295f);




    // -=-=-=-=-=-=-=-=-=-=-
    #endregion
    #region private
    // -=-=-=-=-=-=-=-=-=-=-


    private Ribbon activeRibbon = null;
    /// <summary>
    /// Sorted ascending by musicTimeMS in Initialise; the index lookups below depend on that order.
    /// </summary>
    private Ribbon[] ribbonArray = null;
    /// <summary>
    /// Sized to numberOfPulses at creation; DisplayPulses loops to numberOfPulses, so the two must
    /// stay equal.
    /// </summary>
    private GameObject[] pulses;
    /// <summary>
    /// Shield-loss meter. It is charged while on a ribbon or between ribbons, discharged once the
    /// off-ribbon grace time lapses, and topped up after each full drain.
    /// </summary>
    private Capacitor shieldLossCapacitor = null;

    /// <summary>
    /// Grace time in seconds. It is refilled on every on-ribbon frame and counts down after the
    /// player leaves, before any penalty applies.
    /// </summary>
    private float offRibbonTimer = 0.0f;
    /// <summary>
    /// Set after each full drain. While it is positive the capacitor is not discharged and the
    /// player is flagged invulnerable.
    /// </summary>
    private float offRibbonShieldLossInvulnerabilityTimer = 0.0f;
    /// <summary>
    /// Ribbon track volume. It jumps up to a higher target at once, but falls only 10% of the gap
    /// per frame.
    /// </summary>
    private float attenuation = 1.0f;

    /// <summary>
    /// Seconds spent with no active ribbon; reset to 0 whenever a ribbon is active.
    /// </summary>
    private float timePastEnd = 0.0f;

    /// <summary>
    /// These defaults are used only when Settings.Get returns nothing.
    /// </summary>
    int numberOfPulses = 4;
    MIDITools.EBarFraction pulseSpacing = MIDITools.EBarFraction.quarter;

    bool initialised = false;

    /// <summary>
    /// Returns false until both an initialised GameTrack and player one's PlayerMovement are found;
    /// Update keeps calling it until then.
    /// </summary>
    bool Initialise()
    {
        if (this.shieldLossCapacitor == null)
        {
            shieldLossCapacitor = new Capacitor();
        }

        if (this.gameTrack == null)
        {
            this.gameTrack = GameTrack.Get();
        }
        if (this.playerMovement == null)
        {
            this.playerMovement = PlayerMovement.FindPlayerMovement(PlayerNumber.playerOne);
        }

        if ((this.gameTrack != null) && (gameTrack.IsInitialised) && (this.playerMovement != null))
        {
            if (this.pulses == null)
            {
                float pulseScale = 2.0f;
                float ribbonWidth = 0.1f;
                // Attempt to get scale from settings script...
                Settings settings = Settings.Get();
                if (settings)
                {
                    numberOfPulses = settings.ribbonSettings.numberOfPulses;
                    pulseScale = settings.ribbonSettings.pulseScale;
                    ribbonWidth = settings.ribbonSettings.width;
                    pulseSpacing = settings.ribbonSettings.pulseTimingGap;
                }

                this.pulses = new GameObject[numberOfPulses];
                for (int i = 0; i < numberOfPulses; i++)
                {
                    this.pulses[i] = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    this.pulses[i].transform.position = Vector3.back * 10000; // Push them off screen initially
                    // The spheres are stretched double along z. For example, width 0.1 and scale 2
                    // give 0.2 x 0.2 x 0.4.
                    this.pulses[i].transform.localScale = new Vector3(1, 1, 2) * ribbonWidth * pulseScale;
                    this.pulses[i].transform.parent = this.transform;
                    this.pulses[i].name = "Pulse: " + i;

                    Renderer pulseRenderer = this.pulses[i].GetComponent<Renderer>();
                    if (pulseRenderer)
                    {
                        pulseRenderer.material = this.lineMaterial;
                    }
                }
            }

            // The true argument includes inactive children. CheckNextRibbon activates ribbons as
            // they come into range, and ProcessCurrentRibbon deactivates them when their window
            // ends.
            this.ribbonArray = gameObject.GetComponentsInChildren<Ribbon>(true);
            // Sort the ribbons by their start time
            System.Array.Sort<Ribbon>(this.ribbonArray, (r1, r2) => r1.musicTimeMS.CompareTo(r2.musicTimeMS));

            this.initialised = true;
        }

        return this.initialised;
    }

    void Start()
    {
        Initialise();
    }

    void Update()
    {
        if (this.initialised == false)
        {
            if (Initialise() == false)
            {
                return;
            }
        }
        // The guide is zeroed at the start of every frame, paused frames included.
        // ProcessCurrentRibbon sets real values only while a ribbon is in its window.
        RibbonGuide rg = RibbonGuide.Get();
        if (rg != null)
        {
            rg.SetParameters(0.0f, 0.0f);
        }

        // While paused, nothing below runs, so the timers, the capacitor and the pulses all
        // freeze.
        if ((gameTrack) && (gameTrack.IsPaused()))
        {
            return;
        }

        if ((this.ribbonArray != null) && (this.ribbonArray.Length > 0))
        {
            // Process the ribbon removal
            if (this.activeRibbon != null)
            {
                // If the active ribbon's object has been deactivated, it stays in activeRibbon but
                // is not processed, and no new ribbon is looked up until it is active again.
                if (this.activeRibbon.transform.gameObject.activeInHierarchy)
                {
                    activeRibbon = ProcessCurrentRibbon();
                }
            }
            // There is currently no ribbon being processed - so look for next...
            else
            {
                // This can return null even after activating upcoming ribbons; a later frame then
                // picks up whichever ribbon is current.
                activeRibbon = CheckNextRibbon();
            }
        }

        // Set to true every frame and overwritten to false in the no-ribbon branch below.
        shieldLossCapacitor.IsRibbonPresent = true;

        if (this.activeRibbon == null)
        {
            ZenraVik.Platform.UpdateRibbonPresence(false);
            // No ribbon active
            if (shieldLossCapacitor.IsOvercharged() == false)
            {
                // Between ribbons the meter is recharged each frame until IsOvercharged reports
                // true, and it is marked inactive.
                shieldLossCapacitor.Charge(10.0f);
            }
            shieldLossCapacitor.IsRibbonPresent = false; // no ribbons are active at the moment, so just set it as not present.
            shieldLossCapacitor.Active = false;
            // Clearing the grace time means a ribbon that is missed from its start gets no grace:
            // it goes straight to the invulnerability check and then to discharge.
            offRibbonTimer = 0;
            playerMovement.SetArcDirtyFlag();

            timePastEnd += Time.deltaTime;

            // After a full second without an active ribbon, every ribbon's glow is reset to 1.
            if (timePastEnd > 1.0f)
            {
                this.SetRibbonGlows(1);
            }

            // For the fuse, figure out the ribbons before and after the ribbon that's just ended, and lerp between the end of the last to the start of the next - then set that as the fuse target.

            int prevRibbonIndex = this.GetPrevRibbonIndex(this.gameTrack.musicTime);

            if (prevRibbonIndex >= 0)
            {
                // Relies on the sort order: the next ribbon is taken to be the array entry after
                // the one that last ended.
                int nextRibbonIndex = prevRibbonIndex + 1;

                if (nextRibbonIndex >= 0 && (nextRibbonIndex < this.ribbonArray.Length))
                {
                    Ribbon prevRibbon = this.ribbonArray[prevRibbonIndex];
                    Ribbon nextRibbon = this.ribbonArray[nextRibbonIndex];

                    int ribbonTime = this.gameTrack.musicTime - (prevRibbon.musicTimeMS + prevRibbon.durationMS);
                    // Example: prev starts at 1000 and lasts 2000, so it ends at 3000; next starts
                    // at 3300, giving a gap of 300. At music time 3150, ribbonTime is 150, tween
                    // is 0.5, and the fuse node sits halfway between prev's end and next's start.
                    int ribbonGapTime = nextRibbon.musicTimeMS - (prevRibbon.musicTimeMS + prevRibbon.durationMS);

                    if (ribbonGapTime > 0 && ribbonGapTime < 500) // Only do anything if the gap is between 0 and 500 ms
                    {
                        float tween = Mathf.Clamp01((float)ribbonTime / ribbonGapTime);

                        Vector3 fuseNode = Vector3.Lerp(prevRibbon.GetEndPoint(), nextRibbon.GetStartPoint(), tween);

                        this.playerMovement.SetRibbonFuseNode(fuseNode);
                    }

                }
            }






            playerMovement.OnOrOffRibbon(false, 0, false);

        }
        else
        {
            timePastEnd = 0;
            ZenraVik.Platform.UpdateRibbonPresence(true);
        }

        // Runs on every unpaused frame once initialised, with or without an active ribbon.
        DisplayPulses();
    }







    /// <summary>
    /// Returns the first ribbon in sorted order that starts strictly after timeMS, or -1 when none
    /// does or the array is missing.
    /// </summary>
    int GetNextRibbonIndex(int timeMS)
    {
        int result = -1;
        if (this.ribbonArray != null)
        {
            for (int i = 0; i < this.ribbonArray.Length; i++)
            {
                if (this.ribbonArray[i].musicTimeMS > timeMS)
                {
                    result = i;
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Scans from the end for the highest index whose end time is strictly before timeMS. For
    /// example, with ends at 3000 and 6000 and timeMS 5000 it returns 0. It returns -1 when no
    /// ribbon has ended yet.
    /// </summary>
    int GetPrevRibbonIndex(int timeMS)
    {
        int result = -1;
        if (this.ribbonArray != null)
        {
            for (int i = this.ribbonArray.Length; i > 0; --i)
            {
                // i counts from Length down to 1, so ii covers Length-1 down to 0.
                int ii = i - 1;
                if ((this.ribbonArray[ii].musicTimeMS + this.ribbonArray[ii].durationMS) < timeMS)
                {
                    result = ii;
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Finds the last ribbon, in start order, that began strictly before timeMS, and returns it
    /// only if it has not yet ended. An earlier, longer ribbon that still spans timeMS is not
    /// considered. A ribbon starting exactly at timeMS is skipped in favour of the one before it.
    /// </summary>
    int GetCurrentRibbonIndex(int timeMS)
    {
        int result = -1;
        if (this.ribbonArray != null)
        {
            for (int i = this.ribbonArray.Length; i > 0; --i)
            {
                int ii = i - 1;
                if ((this.ribbonArray[ii].musicTimeMS) < timeMS)
                {
                    if ((this.ribbonArray[ii].musicTimeMS + this.ribbonArray[ii].durationMS) > timeMS)
                    {
                        result = ii;
                    }
                    // The loop stops at the first started ribbon found, whether or not that ribbon
                    // is still running.
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the ribbon currently spanning the music time. Separately, it activates every ribbon
    /// that starts within the settings range ahead and has not yet ended.
    /// </summary>
    Ribbon CheckNextRibbon()
    {
        int timeMS = this.gameTrack.musicTime;
        Ribbon result = null;

        int currentRibbonIndex = GetCurrentRibbonIndex(timeMS);
        if (currentRibbonIndex >= 0)
        {
            result = this.ribbonArray[currentRibbonIndex];
        }

        // Find first ribbon that's inside the threshold....
        Settings settings = Settings.Get();
        // Without Settings, no ribbon is activated here, but the current ribbon is still returned.
        if (settings != null)
        {
            // Example: at 10000 ms with a range of 2000, ribbons that start by 12000 and end after
            // 10000 are activated.
            float ribbonShowTime = timeMS + settings.ribbonSettings.range;
            for (int i = 0; i < this.ribbonArray.Length; i++)
            {
                if ((ribbonShowTime >= this.ribbonArray[i].musicTimeMS) && (timeMS < (this.ribbonArray[i].musicTimeMS + this.ribbonArray[i].durationMS)))
                {
                    this.ribbonArray[i].gameObject.SetActive(true);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Applies the same glow to every ribbon, not only the active one.
    /// </summary>
    private void SetRibbonGlows(float glow)
    {
        if (this.ribbonArray != null)
        {
            for (int i = 0; i < this.ribbonArray.Length; i++)
            {
                this.ribbonArray[i].SetRibbonGlow(glow);
            }
        }
    }

    /// <summary>
    /// While the music time is inside the active ribbon's window, this updates scoring, shield and
    /// audio and returns the ribbon. Before or after the window, it zeros proximity, deactivates
    /// the ribbon and returns null, so Update searches again.
    /// </summary>
    private Ribbon ProcessCurrentRibbon()
    {
        int timeMS = this.gameTrack.musicTime;
        // Process the current ribbon...
        if ((timeMS >= this.activeRibbon.musicTimeMS) && (timeMS < (this.activeRibbon.musicTimeMS + this.activeRibbon.durationMS)))
        {
            Vector3 playerPosition = this.playerMovement.GetPlayerPosition();
            // The angle to the ship is mapped to 0..1 and saturates at 45 degrees; for example, 9
            // degrees gives 0.2.
            float ribbonAngle = Mathf.Clamp01(this.activeRibbon.GetCurrentAngleToShip(playerPosition) / 45.0f);
            // movementFactor is 1 when the ship is still and 0 at a movement magnitude of 1 or
            // more, so a stationary ship scores 0 accuracy however well aligned it is.
            float movementFactor = Mathf.Clamp01(1.0f - this.playerMovement.GetShipsMovementMagnitude());
            float ribbonDistance = Mathf.Max(movementFactor, ribbonAngle);


            // Accuracy is limited by the worse of the two measures. For example, angle 0.2 and
            // movementFactor 0.1 give a distance of 0.2 and an accuracy of 0.8.
            float currentAccuracy = 1.0f - ribbonDistance;
            this.playerMovement.Accuracy = currentAccuracy;

            ZenraVik.Platform.CurrentRibbonAccuracy = currentAccuracy;

            ZenraVik.Platform.UpdateRibbonAccuracy(currentAccuracy);

            // Callibration to make our measured scores work correctly...
            float c_currentAccuracy = Mathf.Clamp01(currentAccuracy + (1.0f - this.OnRibbonThreshold));

            playerMovement.RibbonArcActive(false);

            bool onRibbon = (currentAccuracy > OnRibbonThreshold);

            float angleOfRibbon = this.activeRibbon.GetCurrentAngleOfRibbon();
            // This divides by 180 rather than 45, giving the guide a gentler 0..1 measure.
            float playerAngleToRibbon = Mathf.Clamp01(this.activeRibbon.GetCurrentAngleToShip(playerPosition) / 180);

            RibbonGuide ribbonGuide = RibbonGuide.Get();
            if (ribbonGuide != null)
            {
                // Example: a player angle of 0.25 and a movementFactor of 0.1 give max 0.25,
                // squared to 0.0625.
                ribbonGuide.SetParameters(angleOfRibbon, Mathf.Pow(Mathf.Max(playerAngleToRibbon, movementFactor), 2.0f));
            }

            if (onRibbon)
            {
                // Factor that gives us the 'chance' of getting full glow on the ribbon. 0.5 =highest rate, 1.0 - lowest
                float sharpness = FullGlowTolerance;
                // Intensity runs from 0.5 at the threshold to 0.5 + FullGlowTolerance at accuracy
                // 1. Example: threshold 0.3 and accuracy 0.85 give (0.85 - 0.7) / 0.3 = 0.5, so
                // 0.5 + 0.5 * 0.75 = 0.875.
                float calColourIntensity = Mathf.Clamp01(currentAccuracy - (1.0f - OnRibbonThreshold)) / OnRibbonThreshold;
                float colourIntensity = 0.5f + (calColourIntensity * sharpness);
                this.SetRibbonGlows(colourIntensity);
            }

            if (onRibbon)
            {
                // Every on-ribbon frame refills the grace time, clears invulnerability and charges
                // the capacitor.
                this.offRibbonTimer = Settings.RibbonSettings_OffRibbonToleranceTime();
                this.offRibbonShieldLossInvulnerabilityTimer = 0f;
                this.shieldLossCapacitor.Charge(Settings.ScoreSettings_GetRibbonShieldRecoveryTime());

                if (shieldLossCapacitor.IsOvercharged())
                {
                    this.shieldLossCapacitor.Active = false;
                }
            }
            else
            {
                // The off-ribbon sequence has three stages. First the grace timer runs down with
                // glow at 0.5. When it expires, glow drops to 0, bonus and multiplier are removed
                // and the capacitor is activated. After that, each frame discharges the capacitor
                // unless the invulnerability timer is running.
                if (offRibbonTimer > 0)
                {
                    this.offRibbonTimer -= Time.deltaTime;
                    if (offRibbonTimer <= 0)
                    {
                        this.SetRibbonGlows(0);
                        playerMovement.RemoveBonusAndMultiplier();
                        shieldLossCapacitor.Active = true;
                    }
                    else
                    {
                        this.SetRibbonGlows(0.5f);
                    }
                }
                else
                {
                    if (offRibbonShieldLossInvulnerabilityTimer > 0f)
                    {
                        offRibbonShieldLossInvulnerabilityTimer = offRibbonShieldLossInvulnerabilityTimer - Time.deltaTime;
                    }
                    else
                    {
                        shieldLossCapacitor.Active = true;
                        shieldLossCapacitor.Discharge(Settings.ScoreSettings_GetRibbonShieldLossTime());

                        // On a full drain the player is notified, the meter is refilled, and a
                        // period of invulnerability begins before draining can start again.
                        if (shieldLossCapacitor.IsDischarged())
                        {
                            playerMovement.ShieldLossCapacitorDrained(shieldLossCapacitor);
                            shieldLossCapacitor.TopUp();
                            offRibbonShieldLossInvulnerabilityTimer = Settings.ScoreSettings_GetRibbonShieldLossInvulnerabiliyyDuration();
                        }
                    }
                }
            }

            // Set on every in-window frame, so it clears as soon as the invulnerability timer
            // reaches 0 or the player is back on the ribbon.
            playerMovement.RibbonInvunerability = (this.offRibbonShieldLossInvulnerabilityTimer > 0);
            playerMovement.ShieldLossCapacitorUpdate(shieldLossCapacitor);


            playerMovement.OnOrOffRibbon(onRibbon, currentAccuracy, false);

            // Latches true once the player has been on this ribbon in any frame.
            activeRibbon.HasBeenTouched = activeRibbon.HasBeenTouched || onRibbon;

            c_currentAccuracy = Mathf.Clamp01(c_currentAccuracy);
            // The falloff exponent shapes the volume target: exponent 2 turns 0.5 into 0.25, while
            // 0.8 turns 0.5 into about 0.57.
            c_currentAccuracy = Mathf.Pow(c_currentAccuracy, OffRibbonFalloff);

            // Starting from 1 with a target of 0, the volume goes 0.9, 0.81 and so on. The decay
            // is per frame, not per second, so its speed depends on frame rate.
            if (c_currentAccuracy > attenuation)
            {
                attenuation = c_currentAccuracy;
            }
            else
            {
                attenuation = Mathf.Lerp(c_currentAccuracy, attenuation, 0.9f);
            }


            // For a destroyed player, proximity and volume are left unchanged for this frame and
            // there is no rumble or score.
            if (this.playerMovement.IsDestroyed == false)
            {
                gameTrack.RibbonProximityPlayerOne = currentAccuracy;
                gameTrack.SetRibbonTrackVolume(attenuation);
                // Scoring happens only above RumbleThreshold (default 0.4), which is stricter than
                // the on-ribbon test (default 0.3).
                if (currentAccuracy > RumbleThreshold)
                {
                    playerMovement.SetRumbleHF(currentAccuracy);
                    playerMovement.ScoreTheRibbon(currentAccuracy);
                }
            }

            return this.activeRibbon;
        }

        playerMovement.OnOrOffRibbon(false, 0, false);
        gameTrack.RibbonProximityPlayerOne = 0;
        // Outside the window the volume keeps the last attenuation rather than dropping to 0.
        gameTrack.SetRibbonTrackVolume(attenuation);

        // Once the music time is past the ribbon's end, CheckNextRibbon's range check no longer
        // re-enables it.
        this.activeRibbon.gameObject.SetActive(false);
        playerMovement.RibbonArcActive(false);

        return null;
    }

    /// <summary>
    /// Places each pulse one pulseSpacing further ahead in music time than the previous one, on the
    /// first ribbon in start order that contains that time. Pulses that land in no ribbon stay
    /// offscreen. For example, if a quarter lasts 250 ms, at 10000 ms four pulses sit at 10250,
    /// 10500, 10750 and 11000 ms.
    /// </summary>
    void DisplayPulses()
    {
        int timeMS = this.gameTrack.musicTime;

        for (int i = 0; i < this.numberOfPulses; i++)
        {
            // Reset every frame so that a pulse with no matching ribbon disappears.
            this.pulses[i].transform.position = Vector3.back * 1000; // Move offscreen

            int timeFractionInMS = this.gameTrack.tempoMap.GetFractionMillisecondDuration(this.gameTrack.GetBarTime(), this.pulseSpacing);
            timeMS = timeMS + timeFractionInMS;
            int k = 0;
            while (k < this.ribbonArray.Length)
            {
                Ribbon r = this.ribbonArray[k++];
                // Check if position fits in ribbon
                float testTF = r.IsDuring(timeMS);
                // A negative result means the time is not in this ribbon; any non-negative result
                // is used as the position parameter.
                if (testTF >= 0.0f)
                {
                    this.pulses[i].transform.position = r.GetPositionForTF(testTF);
                    this.pulses[i].transform.rotation = r.GetOrientationForTF(testTF);
                    break;
                }
            }
        }
    }



    // -=-=-=-=-=-=-=-=-=-=-
    #endregion
    // -=-=-=-=-=-=-=-=-=-=-
}
