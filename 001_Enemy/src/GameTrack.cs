/*
 * Drives a rhythm track from the playing music clip. Each frame, Update turns the main
 * AudioSource's sample position into a millisecond music time, blends it with a level-clock
 * estimate and snaps back when the two drift apart. The same music time then moves the route
 * position, the playfield settings interpolated between MIDI-derived events, end-of-track and
 * game-over menus, and the bar-fraction beat events that other components subscribe to through
 * static delegates. Beat deadlines are kept in microseconds and advanced from the tempo map. Reset
 * zeroes them and notifies track-reset listeners whenever music time jumps backwards. The instance
 * is published through a static field in Awake.
 */
using UnityEngine;


// Asset path: "Scripts/ZenraVik/Track/GameTrack"
[AddComponentMenu("Scripts/ZenraVik/Track/GameTrack")]
public class GameTrack : MonoBehaviour {
    /// <summary>
    /// MIDI note number whose notes in playfieldMIDI become playfield events; the note's velocity
    /// sets how far the event's settings lie between the first two entries of
    /// Settings.playFieldSettings.
    /// </summary>
    private const byte MIDI_NOTE_PLAYFIELD = 125;

    /// <summary>
    /// Set in Awake and read by the static MusicDelta properties and Get; Get only searches the
    /// scene while this is still null.
    /// </summary>
    [HideInInspector]
    public static GameTrack theGameTrackSingleton;

    /// <summary>
    /// Only stored and returned through HUDVisibility; showing and hiding the HUD objects is done
    /// by ShowHUD and HideHUD instead.
    /// </summary>
    private bool HUDVisible = false;
    [SerializeField]
    public PlayFieldEvent[] playfieldEventsArray;
    /// <summary>
    /// Index into playfieldEventsArray of the event Update is tracking. It moves forward or back as
    /// music time crosses event boundaries, and Reset sets it back to 0.
    /// </summary>
    private int currentPlayfield = 0;
    /// <summary>
    /// Live settings read by the player-movement, reticle and camera properties. Awake creates a
    /// default, Start copies the first configured settings into it, and Update then replaces or
    /// overwrites it from the playfield events.
    /// </summary>
    private PlayfieldSettings currentPlayfieldSettings;

    public MIDIParserEngine.MIDIParser playfieldMIDI;
    [SerializeField]
    public string playfieldMIDIFile;

    /// <summary>
    /// Set by ReloadInProgress. While true, the end-of-track results menu and the track-failed menu
    /// are not opened.
    /// </summary>
    private bool reloading = false;

    public AudioSource theMainTrack;
    public AudioSource theRibbonTrack;

    public bool drawGizmoDuringPlay;
    public uint uScrubTime = 0;
    public bool cameraGameViewToggle = false;
    public bool autoCorrectUpToWorldUp = false;
    public bool segmentTagging = false;

    //  Interactive Object list 
    [SerializeField]
    public System.Collections.Generic.List<TrackObjectsEngine.ObjectManager> interactiveObjectList = null;

    
    //  Route              
    [SerializeField]
    public GameRouteEngine.Route myRoute = null;


    //  MIDI Tempo Map 
    public MIDIParserEngine.MIDIParser tempoMapMIDI = null;
    [SerializeField]
    public MIDITools.TempoMap tempoMap = null;
    [SerializeField]
    public string tempoMIDIFile = null;


    //  Music Timing           
    private int previousMusicTime = -1;
    /// <summary>
    /// Smoothed song position in milliseconds, blended from the sample clock and the level clock in
    /// Update. Every route, beat and playfield lookup uses this value.
    /// </summary>
    public int musicTime = -1;
    /// <summary>
    /// Song position in milliseconds computed straight from theMainTrack.timeSamples with no
    /// smoothing.
    /// </summary>
    public int rawMusicTime = -1;
    public int rawLastMusicTime = -1;
    /// <summary>
    /// Difference between the last two raw readings, in milliseconds; it can be negative when the
    /// clip is rewound.
    /// </summary>
    public int musicTimeDeltaMS;
    public float musicTimeDelta;
    private HUD[] HUDs;

    //  US - Upcoming beat positions                                               
    //  RESET TO  0 BY TRACK PERFORMANCE(CHECKPOINT or START TRACK)                        
    //  WHEN MUSIC TIME IS > (iNextDOWNBEAT + 500us) THEN INCREMENTED BY Duration of NEXT BAR            
    private int iNextWholeUS = -1;
    /// <summary>
    /// Each of these deadlines is in microseconds. Reset sets them all to 0, so the first frame
    /// with positive music time fires the whole-bar branch of BeatFixedUpdate.
    /// </summary>
    private int iNextHalfUS = -1;
    private int iNextQtrUS = -1;
    private int iNext8thUS = -1;
    private int iNext12thUS = -1;
    private int iNext16thUS = -1;
    private int iNext24thUS = -1;
    private int iNext32ndUS = -1;

    public delegate void OnFractionEvent();
    public delegate void OnTrackResetEvent();

    /// <summary>
    /// Backing delegate for TrackResetEvents, invoked from Reset.
    /// </summary>
    private event OnTrackResetEvent onTrackReset;

    private PlayerManager playerManager = null;
    private bool paused = false;
    /// <summary>
    /// Level time at which the song would have been at position 0. A value near 0 counts as not yet
    /// anchored, and Update sets it from the first non-zero music time.
    /// </summary>
    private float startingTime = 0.0f;

    /// <summary>
    /// Ensures the DLC secret registration in Update runs only once, on the first frame where the
    /// platform object exists.
    /// </summary>
    private bool secretsLogged = false;

    /// <summary>
    /// Weight of the level-clock estimate in the musicTime blend: 1 uses only the clock, 0 only the
    /// audio sample position.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float timeBlend = 1.0f;

    //  Reset 

    public float segmentLength = 8.0f;
    public int defaultBPM = 120;
    public bool cameraTracksNewSegmentsToggle = true;
    public bool persistentCurvature = true;

    //  Audio
    private float ribbonProximityPlayerOne = 0.0f;
    private float ribbonProximityPlayerTwo = 0.0f;

    /// <summary>
    /// One slot per blip handler; SetBlip_1_1 to SetBlip_1_32 write 1 into slots 1 to 6 when their
    /// bar fraction fires.
    /// </summary>
    float[] equaliser = new float[7];


    /// <summary>
    /// Returns the cached instance, or looks for a GameTrack on the scene object named
    /// "Environment" when none has been set. The result is null if that object or component is
    /// missing.
    /// </summary>
    public static GameTrack Get()
    {
        if (theGameTrackSingleton == null)
        {
            GameObject scene_environment = GameObject.Find("Environment") as GameObject;
            if (scene_environment != null)
            {
                theGameTrackSingleton = scene_environment.GetComponent<GameTrack>();
                if (theGameTrackSingleton == null)
                {
                }
            }
        }

        return theGameTrackSingleton;
    }

    public bool HUDVisibility
    {
        set { HUDVisible = value; }
        get { return HUDVisible; }
    }

    /// <summary>
    /// Returns 0 when no current settings exist, so callers get a zero radius rather than an
    /// exception.
    /// </summary>
    public float PlayerMovementRadius
    {
        get
        {
            if (currentPlayfieldSettings != null)
            {
                return currentPlayfieldSettings.shipMovementRadius;
            }
            return 0.0f;
        }
    }

    public Vector2 ReticleExtentScale
    {
        get
        {
            if (currentPlayfieldSettings != null)
            {
                return currentPlayfieldSettings.reticleMovementScale;
            }
            return new Vector2(0, 0);
        }
    }

    public Vector2 ReticleCentreOffset
    {
        get
        {
            if (currentPlayfieldSettings != null)
            {
                return currentPlayfieldSettings.reticleCentreOffset;
            }
            return new Vector2(0, 0);
        }
    }

    public Vector3 CameraOffsetFromTarget
    {
        get
        {
            if (currentPlayfieldSettings != null)
            {
                return currentPlayfieldSettings.cameraOffsetFromTarget;
            }
            return new Vector3(0, 0, 0);
        }

        // Writes into the current settings object, so the change lasts only until Update next
        // replaces or overwrites it from a playfield event.
        set
        {
            if (currentPlayfieldSettings != null)
            {
                currentPlayfieldSettings.cameraOffsetFromTarget = value;
            }
        }
    }


    /// <summary>
    /// Maps a linear 0..1 volume onto the exposed mixer parameter "ribbonVol" in decibels. For
    /// example, 0 gives -80 dB, 0.5 gives -40 dB and 1 gives 0 dB. Nothing happens unless the
    /// ribbon source has an output group whose mixer is set.
    /// </summary>
    public void SetRibbonTrackVolume(float volume)
    { 
        if (theRibbonTrack)
        {
            var group = theRibbonTrack.outputAudioMixerGroup;
            if (group != null)
            {
                var mixer = group.audioMixer;
                if (mixer != null)
                {
                    float val = -80.0f + (80.0f * volume);
                    mixer.SetFloat("ribbonVol", val);
                }
            }
        } 
    }

    /// <summary>
    /// Builds playfieldEventsArray from the notes of playfieldMIDI. It needs at least two entries
    /// in Settings.playFieldSettings, and the existing array is kept unless at least one playfield
    /// note is found.
    /// </summary>
    public void ProcessPlayfieldMIDI()
    {
        Settings settings = GameObject.FindObjectOfType<Settings>();
        if (settings.playFieldSettings != null && settings.playFieldSettings.Length > 1)
        {
            System.Collections.Generic.List<PlayFieldEvent> playfieldEvents = new System.Collections.Generic.List<PlayFieldEvent>();
            PlayfieldSettings settingsA = settings.playFieldSettings[0];
            PlayfieldSettings settingsB = settings.playFieldSettings[1];
            if (playfieldMIDI != null)
            {
                foreach (var note in playfieldMIDI.noteDurations)
                {
                    if (note.note == GameTrack.MIDI_NOTE_PLAYFIELD)
                    {
                        // Velocity 0 gives pure settingsA and 127 gives pure settingsB. A velocity
                        // of 64 gives 64 / 127 ≈ 0.504, roughly halfway between.
                        float lerpVal = (float)note.velocity / 127.0f;
                        PlayFieldEvent pfEvent = new PlayFieldEvent();
                        pfEvent.theSettings = new PlayfieldSettings();
                        pfEvent.theSettings = PlayfieldSettings.Lerp(settingsA, settingsB, lerpVal);
                        pfEvent.startTimeMS = note.startTimeMS;
                        // Event bounds are in the same milliseconds as musicTime, so Update can
                        // compare them directly.
                        pfEvent.endTimeMS = note.startTimeMS + note.durationMS;
                        pfEvent.velocity = note.velocity;
                        playfieldEvents.Add(pfEvent);
                    }
                }

                if (playfieldEvents.Count > 0)
                {
                    playfieldEventsArray = playfieldEvents.ToArray();
                }
            }
        }
    }

    /// <summary>
    /// Returns 0 when no instance has been published, so callers running before Awake see no
    /// movement.
    /// </summary>
    public static float MusicDelta
    {
        get
        {
            float result = 0.0f;
            if (theGameTrackSingleton != null)
            {
                result = theGameTrackSingleton.musicTimeDelta;
            }
            return result;
        }
    }

    /// <summary>
    /// Returns the integer millisecond delta converted to float, or 0 when there is no instance.
    /// </summary>
    public static float MusicDeltaMS
    {
        get
        {
            int result = 0;
            if (theGameTrackSingleton != null)
            {
                result = theGameTrackSingleton.musicTimeDeltaMS;
            }
            return result;
        }
    }

    public bool IsInitialised
    {
        get
        {
            return myRoute.IsInitialised_INGAME();
        }
    }

    public bool IsInitialised_EDITOR
    {
        get
        {
            return myRoute.IsInitialised_EDITOR();
        }
    }

    //  Install a callback for a Fraction of time.
    public static event OnFractionEvent WholeEvents;
    public static event OnFractionEvent HalfEvents;
    public static event OnFractionEvent QuarterEvents;
    public static event OnFractionEvent EighthEvents;
    public static event OnFractionEvent TwelfthEvents;
    public static event OnFractionEvent SixteenthEvents;
    public static event OnFractionEvent TwentyfourthEvents;
    public static event OnFractionEvent ThirtysecondEvents;

    //  Install a callback for an event when track is reset 
    public event OnTrackResetEvent TrackResetEvents
    {
        add { onTrackReset += value; }
        remove { onTrackReset -= value; }
    }


    /// <summary>
    /// Adds the handler to the static event for the given fraction; values outside the eight listed
    /// cases are ignored. Handlers stay subscribed until uninstalled, ReloadInProgress runs, or a
    /// later Awake clears all of them.
    /// </summary>
    public static void InstallEventHandler(MIDITools.EBarFraction fraction, OnFractionEvent eventHandler)
    {

        switch (fraction)
        {
            case MIDITools.EBarFraction.whole:
                WholeEvents += eventHandler;
                break;
            case MIDITools.EBarFraction.half:
                HalfEvents += eventHandler;
                break;
            case MIDITools.EBarFraction.quarter:
                QuarterEvents += eventHandler;
                break;
            case MIDITools.EBarFraction.eighth:
                EighthEvents += eventHandler;
                break;
            case MIDITools.EBarFraction.twelfth:
                TwelfthEvents += eventHandler;
                break;
            case MIDITools.EBarFraction.sixteenth:
                SixteenthEvents += eventHandler;
                break;
            case MIDITools.EBarFraction.twentyfourth:
                TwentyfourthEvents += eventHandler;
                break;
            case MIDITools.EBarFraction.thirtysecond:
                ThirtysecondEvents += eventHandler;
                break;
        }
    }

    public static void UninstallEventHandler(MIDITools.EBarFraction fraction, OnFractionEvent eventHandler)
    {
        switch (fraction)
        {
            case MIDITools.EBarFraction.whole:
                WholeEvents -= eventHandler;
                break;
            case MIDITools.EBarFraction.half:
                HalfEvents -= eventHandler;
                break;
            case MIDITools.EBarFraction.quarter:
                QuarterEvents -= eventHandler;
                break;
            case MIDITools.EBarFraction.eighth:
                EighthEvents -= eventHandler;
                break;
            case MIDITools.EBarFraction.twelfth:
                TwelfthEvents -= eventHandler;
                break;
            case MIDITools.EBarFraction.sixteenth:
                SixteenthEvents -= eventHandler;
                break;
            case MIDITools.EBarFraction.twentyfourth:
                TwentyfourthEvents -= eventHandler;
                break;
            case MIDITools.EBarFraction.thirtysecond:
                ThirtysecondEvents -= eventHandler;
                break;
        }
    }

    /// <summary>
    /// Clears every static bar-fraction event so that handlers from a previous instance are not
    /// carried into this one, because static events outlive the component. Start then installs this
    /// instance's own blip handlers.
    /// </summary>
    public void Awake()
    {
        theGameTrackSingleton = this;
        WholeEvents = null;
        HalfEvents = null;
        QuarterEvents = null;
        EighthEvents = null;
        TwelfthEvents = null;
        SixteenthEvents = null;
        TwentyfourthEvents = null;
        ThirtysecondEvents = null;

        reloading = false;

        if (currentPlayfieldSettings == null)
        {
            currentPlayfieldSettings = new PlayfieldSettings();
        }

        // Caches the HUDs present at Awake time; HUD objects created later are not shown or hidden
        // by this component.
        HUDs = GameObject.FindObjectsOfType< HUD>();

        ZenraVik.Platform.ResetTrackStatistics();

        //  Assign global Track
        theGameTrackSingleton = this;
    }

    private void ShowHUD()
    {
        foreach (var thisHud in HUDs)
        {
            thisHud.Show();
        }
    }

    /// <summary>
    /// Checks for a null HUD array, so it can be called before Awake has filled it; ShowHUD has no
    /// such check.
    /// </summary>
    public void HideHUD()
    {
        if (HUDs != null)
        {
            foreach (var thisHud in HUDs)
            {
                thisHud.Hide();
            }
        }
    }

    /// <summary>
    /// Converts music time from milliseconds to microseconds before asking the tempo map, e.g. 2500
    /// ms becomes 2,500,000 µs.
    /// </summary>
    public MIDITools.BarTime GetBarTime()
    {
        MIDITools.BarTime barTime = tempoMap.GetBarTimeAtMicroseconds(musicTime * 1000);

        return barTime;
    }

    /// <summary>
    /// Resumes with forced set to true, so playback starts whatever the current game phase is.
    /// </summary>
    public void StartTrack()
    {
        ZenraVik.Platform.StartPerformance();
        ZenraVik.Platform.ClearSecretsFoundFlag();
        ResumeTrack(true);
    }

    /// <summary>
    /// Unforced pauses apply only while the track is playing. Like resuming, this checks that
    /// theRibbonTrack is assigned.
    /// </summary>
    public void PauseTrack(bool forced)
    {
        ZenraVik.GamePhase phase = ZenraVik.Platform.GetCurrentPhase();
        if (forced || (phase == ZenraVik.GamePhase.trackPlaying))
        {
            HideHUD();
            theMainTrack.Pause();
            if (theRibbonTrack)
            {
                theRibbonTrack.Pause();
            }
            // Cleared only by the two internal resume paths; IsPaused reports this flag rather
            // than the audio state.
            paused = true;
        }
    }

    //  Checks if track is paused.
    public bool IsPaused()
    {
        return paused;
    }

    //  Resumes track playback    
    private void ResumeTrack_Internal()
    {
        ShowHUD();
        theMainTrack.Play();
        if (theRibbonTrack)
        {
            theRibbonTrack.Play();
        }
        paused = false;
        ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.trackPlaying);
    }

    /// <summary>
    /// Clears the paused state and sets the trackPlaying phase without restarting audio or showing
    /// the HUD.
    /// </summary>
    private void ResumeTrack_Internal_ReturnToMenus()
    {
        paused = false;
        ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.trackPlaying);
    }

    /// <summary>
    /// A requested return to the main menu takes priority over forced. Otherwise a forced resume
    /// always plays, and an unforced one is refused while the game is in any of the listed menu,
    /// tutorial, start or result phases.
    /// </summary>
    public void ResumeTrack(bool forced)
    {
        ZenraVik.GamePhase phase = ZenraVik.Platform.GetCurrentPhase();
        if (ZenraVik.Platform.ReturnToMainMenuRequested)
        {
            ResumeTrack_Internal_ReturnToMenus();
        }
        else
        {
            if (forced)
            {
                ResumeTrack_Internal();
            }
            else
            {
                if ((phase != ZenraVik.GamePhase.waitingForStart) &&
                    (phase != ZenraVik.GamePhase.tutorial_introVideo) &&
                    (phase != ZenraVik.GamePhase.tutorial_waitingToStart) &&
                    (phase != ZenraVik.GamePhase.tutorial_results) &&
                    (phase != ZenraVik.GamePhase.tutorial_pause) &&
                    (phase != ZenraVik.GamePhase.pauseMenu) &&
                    (phase != ZenraVik.GamePhase.gameOverScreen) &&
                    (phase != ZenraVik.GamePhase.resultsScreen) &&
                    (phase != ZenraVik.GamePhase.aquireController))
                {
                    ResumeTrack_Internal();
                }
            }
        }
    }

    //  Checks if track is playing.       
    public bool IsPlaying()
    {
        // Reports the main AudioSource's own playing state, which Update uses to choose between
        // smoothed and raw music time.
        return theMainTrack.isPlaying;
    }

    public float RibbonProximityPlayerOne
    { 
        get
        {
            return ribbonProximityPlayerOne;
        }

        set
        {
            ribbonProximityPlayerOne = value;
        }
    }

    public float RibbonProximityPlayerTwo
    { 
        get
        {
            return ribbonProximityPlayerTwo;
        }

        set
        {
            ribbonProximityPlayerTwo = value;
        }
    }
    

    /// <summary>
    /// Reads the starting song position in milliseconds. At 44,100 Hz the divisor is 441, so 88,200
    /// samples gives 882,000 / 441 = 2000 ms.
    /// </summary>
    void Start()
    {
        useGUILayout = false;

        //  Get initial Music Time
        musicTime = theMainTrack.timeSamples * 10 / (theMainTrack.clip.frequency / 100);
        previousMusicTime = musicTime;
        rawMusicTime = musicTime;
        rawLastMusicTime = rawMusicTime;

        // Zeroes the beat deadlines and fires the reset listeners before any beat handlers are
        // installed.
        Reset();

        // No blip handlers are installed for twelfths or twenty-fourths, so only equaliser slots 1
        // to 6 are written.
        InstallEventHandler(MIDITools.EBarFraction.whole, SetBlip_1_1);
        InstallEventHandler(MIDITools.EBarFraction.half, SetBlip_1_2);
        InstallEventHandler(MIDITools.EBarFraction.quarter, SetBlip_1_4);
        InstallEventHandler(MIDITools.EBarFraction.eighth, SetBlip_1_8);
        InstallEventHandler(MIDITools.EBarFraction.sixteenth, SetBlip_1_16);
        InstallEventHandler(MIDITools.EBarFraction.thirtysecond, SetBlip_1_32);

        Settings settings = Settings.Get();
        // Starts from the first configured playfield settings; if Settings is missing or has none,
        // the defaults created in Awake stay in place.
        if (settings && settings.playFieldSettings.Length > 0)
        {
            currentPlayfieldSettings.CopyFrom(settings.playFieldSettings[0]);
        }

        playerManager = GameObject.FindObjectOfType<PlayerManager>();

        ZenraVik.Platform.GameTrackStarted();
    }

    /// <summary>
    /// Returns the tunnel diameter, twice the ship movement radius, at a position in milliseconds.
    /// With no playfield events it returns 1.5 × 2 = 3.0. The search starts from the first event
    /// each call and walks forward past events whose successor has already started.
    /// </summary>
    public float GetTunnelWidthAt(float musicPosition)
    {

        int index = 0;
        float tunnelWidth = 1.5f;
        if (playfieldEventsArray != null && playfieldEventsArray.Length > 0)
        {
            if (index < playfieldEventsArray.Length)
            {
                if (musicPosition < playfieldEventsArray[index].startTimeMS)
                {
                    while (index > 0 && musicPosition < playfieldEventsArray[index - 1].endTimeMS)
                    {
                        index--;
                    }
                }
                else if (musicPosition > playfieldEventsArray[index].endTimeMS)
                {
                    int max = Mathf.Max(0, playfieldEventsArray.Length - 1);
                    while (index < max && musicPosition > playfieldEventsArray[index + 1].startTimeMS)
                    {
                        index++;
                    }
                }

                // After the first event, the width is blended from the previous event's settings
                // to this one across this event's span. For example, with start 10,000, end 12,000
                // and a position of 11,000, lerpPos is 0.5.
                if (index > 0)
                {
                    float lerpPos = (float)(musicPosition - playfieldEventsArray[index].startTimeMS);
                    lerpPos = lerpPos / ((float)(playfieldEventsArray[index].endTimeMS) - (float)(playfieldEventsArray[index].startTimeMS));
                    tunnelWidth = PlayfieldSettings.Lerp(playfieldEventsArray[index - 1].theSettings, playfieldEventsArray[index].theSettings, lerpPos).shipMovementRadius;
                }
                else
                {
                    tunnelWidth = playfieldEventsArray[index].theSettings.shipMovementRadius;
                }
            }
        }

        return tunnelWidth * 2.0f;
    }

    /// <summary>
    /// Runs the beat events first, using the musicTime from the previous frame, and only then
    /// refreshes music time. That order means beat deadlines always lag the newest audio position
    /// by one frame.
    /// </summary>
    void Update()
    {
        //  Check we are connected to the Platform, we cannot rely on the controller being connected as this may happen later.
        if (!secretsLogged && ZenraVik.Platform.Get() != null)
        {
            secretsLogged = true;
            bool sceneIsTrack = ZenraVik.Platform.IsSceneATrack();
            // Track IDs above 15 are treated as DLC; only those tracks register DLCSecret objects.
            bool trackIsDLC = (ZenraVik.Platform.GetCurrentTrackID() > 15) ? true : false;

            if(sceneIsTrack)
            {
                if(trackIsDLC)
                {                   
                    //  Get all DLC Objects and log them
                    DLCSecret[] dlcSecrets = Resources.FindObjectsOfTypeAll(typeof(DLCSecret)) as DLCSecret[];

                    if (dlcSecrets != null && dlcSecrets.Length > 0)
                    {
                        Debug.Log(string.Format("Found {0} DLCSecrets", dlcSecrets.Length));
                        foreach (var dlcSecret in dlcSecrets)
                        {
                            dlcSecret.RegisterSecret();
                        }
                    }

                }
            }
        }

        ZenraVik.Platform.UpdateScalingParams();

        //  Update events for beats
        BeatFixedUpdate();

        //  Update MF Spline.
        if (!myRoute.mfSplineInitialised)
        {
            myRoute.BuildMFSpline();
            if (myRoute.mfSplineInitialised) myRoute.CURVY_ON_OFF(false);
        }

        //  Update Music Timing
        if (theMainTrack != null)
        {
            //  Save Last Music Time
            previousMusicTime = musicTime;

            // Same sample-to-millisecond conversion as in Start; integer division drops any
            // fraction of a millisecond.
            int currentMusicTime = theMainTrack.timeSamples * 10 / (theMainTrack.clip.frequency / 100);

            rawLastMusicTime = rawMusicTime;
            rawMusicTime = currentMusicTime;
            musicTimeDeltaMS = rawMusicTime - rawLastMusicTime;
            musicTimeDelta = musicTimeDeltaMS / 1000.0f;

            // Estimates the song position from the level clock. The anchor is taken once from the
            // first positive sample time, and the estimate is forced to 0 while the clip reports
            // position 0.
            float theTime = Time.timeSinceLevelLoad - startingTime;
            if ((currentMusicTime > 0)&&(startingTime < 0.0001f))
                startingTime = Time.timeSinceLevelLoad - (currentMusicTime / 1000.0f);
            else if (currentMusicTime == 0)
                theTime = 0.0f;

            if (IsPlaying())
            {
                // For example, with timeBlend 0.5, an audio time of 1000 ms and a clock estimate
                // of 1.020 s, musicTime becomes 1010.
                musicTime = (int)Mathf.Lerp((float)currentMusicTime, theTime * 1000.0f, timeBlend);
            }
            else
            {
                //  Synchronise to Song's time while it is not playing
                musicTime = currentMusicTime;
                // While the clip is stopped, music time follows the samples exactly and the clock
                // anchor is moved so playback resumes without a jump.
                startingTime = Time.timeSinceLevelLoad - (currentMusicTime / 1000.0f);
            }

            //  Force sync if we are falling out of range
            int deltaMusicTime = Mathf.Abs(musicTime - (int)currentMusicTime);
            // Snapping also re-anchors startingTime, so the clock estimate restarts from the audio
            // position instead of pulling away again.
            if (deltaMusicTime > 36)       // (500.0f / 16.0f) 15.625 max latency for 16th beat @ 240BPM
            {
                musicTime = currentMusicTime;
                startingTime = Time.timeSinceLevelLoad - (currentMusicTime / 1000.0f);
            }

            //  Check for reset
            if (previousMusicTime > musicTime + 1000)
            {
                Reset();
            }

            // Game-over countdown and pause input are handled only while audio is playing and the
            // phase is trackPlaying.
            if (IsPlaying() && (ZenraVik.Platform.GetCurrentPhase() == ZenraVik.GamePhase.trackPlaying))
            {
                UpdateGameOver();

                ZenraVik.Controller controller1 = ZenraVik.Platform.GetPlayer1Controller();
                if (controller1 != null)
                {
                    // Either the controller's menu button or releasing P or Escape opens the pause
                    // menu defined in Settings.
                    if (controller1.MenuPressed || Input.GetKeyUp(KeyCode.P) || Input.GetKeyUp(KeyCode.Escape))
                    {
                        //  Pause Game and show Pause Menu
                        Settings settings = Settings.Get();
                        if (settings != null)
                        {
                            if (settings.menuSettings.pauseMenu != null)
                            {
                                Menu.BaseMenu.StartNewMenu(settings.menuSettings.pauseMenu, null);
                            }
                        }
                    }
                }
            }

            //check music times match up
            if (theRibbonTrack != null && theRibbonTrack.clip != null)
            {
                // The ribbon track's position is only compared and logged when more than 100 ms
                // apart; it is not corrected here.
                int ribbonMusicTime = (theRibbonTrack.timeSamples * 10 / (theRibbonTrack.clip.frequency / 100));
                if ( Mathf.Abs(ribbonMusicTime-currentMusicTime) > 100)
                {
                    Debug.Log("Time diff between tracks: " + (ribbonMusicTime - currentMusicTime));
                }
            }

            //  Are we at the end of the track ?
            if (musicTime > MusicDuration - 500)    //  500ms left
            {
                if (ZenraVik.Platform.IsSceneATrack() || ZenraVik.Platform.IsSceneTutorial())
                {
                    if (IsPlaying() && (playerManager != null) && (playerManager.maxPlayer == PlayerNumber.playerOne))
                    {
                        if (Settings.Get().menuSettings.resultsMenuOnePlayer != null)
                        {
                            if (!Settings.Get().menuSettings.resultsMenuOnePlayer.gameObject.activeInHierarchy && !reloading)
                            {
                                Menu.BaseMenu.StartNewMenu(Settings.Get().menuSettings.resultsMenuOnePlayer, null);
                            }
                        }
                    }
                }
            }

            // Keeps currentPlayfield in step with musicTime. A frame that moves the index changes
            // no settings; the following frame blends or copies for the new event. Between two
            // events, the last settings are held.
            if(playfieldEventsArray != null && playfieldEventsArray.Length > 0)
            {
                if(currentPlayfield < playfieldEventsArray.Length)
                {
                    if( musicTime < playfieldEventsArray[currentPlayfield].startTimeMS)
                    {
                        while (currentPlayfield > 0 && musicTime < playfieldEventsArray[currentPlayfield - 1].endTimeMS)
                        {
                            currentPlayfield--;
                        }
                    }
                    else if(musicTime > playfieldEventsArray[currentPlayfield].endTimeMS)
                    {
                        int max = Mathf.Max(0, playfieldEventsArray.Length - 1);
                        while (currentPlayfield < max && musicTime > playfieldEventsArray[currentPlayfield + 1].startTimeMS)
                        {
                            currentPlayfield++;
                        }
                    }
                    else if(currentPlayfield > 0)
                    {
                        // The blend from the previous event's settings to this event's settings
                        // runs over this event's own start-to-end span, measured in milliseconds.
                        float lerpPos = (float)(musicTime - playfieldEventsArray[currentPlayfield].startTimeMS);
                        lerpPos = lerpPos / ((float)(playfieldEventsArray[currentPlayfield].endTimeMS) - (float)(playfieldEventsArray[currentPlayfield].startTimeMS));
                        currentPlayfieldSettings = PlayfieldSettings.Lerp(playfieldEventsArray[currentPlayfield - 1].theSettings, playfieldEventsArray[currentPlayfield].theSettings,lerpPos);
                    }
                    else
                    {                        
                        // The first event has no predecessor to blend from, so its settings are
                        // copied into the current object.
                        currentPlayfieldSettings.CopyFrom(playfieldEventsArray[currentPlayfield].theSettings); 
                    }
                }
            }
        }
        else
        {
            // With no main AudioSource, music time stays at 0, so all route and beat lookups use
            // the start of the track.
            musicTime = 0;
        }
    }

    /// <summary>
    /// Seconds left in the game-over scale-out; any value above 0 means game over is in progress.
    /// </summary>
    float gameOverTimer = 0.0f;

    public bool IsGameOver()
    {
        return (gameOverTimer > 0.0f);
    }

    /// <summary>
    /// Starts a one-second countdown and asks the platform to fade audio over the same time.
    /// Calling it again restarts the countdown.
    /// </summary>
    public void GameOver()
    {
        gameOverTimer = 1.0f;
        ZenraVik.Platform.FadeAudioDown(gameOverTimer);
    }

    /// <summary>
    /// Called from Update only while playing in the trackPlaying phase, so the countdown stops
    /// advancing during pauses.
    /// </summary>
    public void UpdateGameOver()
    {
        if (gameOverTimer > 0.0f)
        {
            gameOverTimer -= Time.deltaTime;

            // Make the track Scale out.
            currentPlayfieldSettings.cameraOffsetFromTarget *= 1.01f;

            if (gameOverTimer <= 0.0f)
            {
                gameOverTimer = 0.0f;
                // The timer is clamped to 0 first, so IsGameOver is false by the time the finale
                // runs.
                GameOverFinale();
            }
        }
    }

    /// <summary>
    /// Outside track scenes, for example in the tutorial, the countdown ends without a menu. The
    /// activeInHierarchy and reloading checks keep the failure event from firing while the menu is
    /// already up or a reload is under way.
    /// </summary>
    public void GameOverFinale()
    {
        //  Show the track failed menu when playing a track.
        if (ZenraVik.Platform.IsSceneATrack())
        {
            if (Settings.Get().menuSettings.trackFailedMenu != null)
            {
                if (!Settings.Get().menuSettings.trackFailedMenu.gameObject.activeInHierarchy && !reloading)
                {
                    Menu.BaseMenu.StartNewMenu(Settings.Get().menuSettings.trackFailedMenu, null);
                    ZenraVik.Platform.EVENT_TrackFailed();
                }
            }
        }

    }


    public void UninstallTrackResetCallback(OnTrackResetEvent eventHandler)
    {
        TrackResetEvents -= eventHandler;
    }

    /// <summary>
    /// Removing the handler first means a handler installed twice is still called only once per
    /// reset.
    /// </summary>
    public void InstallTrackResetCallback(OnTrackResetEvent eventHandler)
    {
        UninstallTrackResetCallback(eventHandler);
        TrackResetEvents += eventHandler;
    }

    //  Reset Beat Timings
    private void Reset()
    {
        iNextWholeUS = 0;
        iNextHalfUS = 0;
        iNextQtrUS = 0;
        iNext8thUS = 0;
        iNext12thUS = 0;
        iNext16thUS = 0;
        iNext24thUS = 0;
        iNext32ndUS = 0;
        currentPlayfield = 0;

        if (onTrackReset != null)
        {
            onTrackReset();
        }

        ZenraVik.Platform.ResetPauseEvents();
    }

    public MIDITools.BarTime GetCurrentBarTime()
    {
        int musicTimeUs = musicTime * 1000;
        MIDITools.BarTime result = this.tempoMap.GetBarTimeAtMicroseconds(musicTimeUs);
        return result;
    }

    /// <summary>
    /// Asks the tempo map at the current music time, so the value follows any tempo change at that
    /// point.
    /// </summary>
    public int DurationOfNextBeatMS()
    {
        int musicTimeMs = musicTime;
        return this.tempoMap.GetBeatDurationAtTimeMS(musicTimeMs);
    }

    public int DurationOfNextBarMS()
    {
        int musicTimeMs = musicTime;
        return this.tempoMap.GetBarDurationAtTimeMS(musicTimeMs);
    }

    /// <summary>
    /// Rounds the microsecond deadline to the nearest millisecond before subtracting. For example,
    /// 2,500,400 µs becomes 2500 ms, and with musicTime at 2380 the result is 120. It is zero or
    /// negative when music time has already passed a deadline that BeatFixedUpdate has not yet
    /// advanced.
    /// </summary>
    public int TimeToNextBarMS()
    {
        int targetTimeMS = (iNextWholeUS + 500) / 1000;
        return targetTimeMS - musicTime;
    }

    public int TimeToNextHalfMS()
    {
        int targetTimeMS = (iNextHalfUS + 500) / 1000;
        return targetTimeMS - musicTime;
    }

    public int TimeToNextQuarterMS()
    {
        int targetTimeMS = (iNextQtrUS + 500) / 1000;
        return targetTimeMS - musicTime;
    }

    public int TimeToNextEighthMS()
    {
        int targetTimeMS = (iNext8thUS + 500) / 1000;
        return targetTimeMS - musicTime;
    }

    public int TimeToNextTwelfthMS()
    {
        int targetTimeMS = (iNext12thUS + 500) / 1000;
        return targetTimeMS - musicTime;
    }

    public int TimeToNextSixteenthMS()
    {
        int targetTimeMS = (iNext16thUS + 500) / 1000;
        return targetTimeMS - musicTime;
    }

    public int TimeToNextTwentyfourthMS()
    {
        int targetTimeMS = (iNext24thUS + 500) / 1000;
        return targetTimeMS - musicTime;
    }

    public int TimeToNextThirtysecondMS()
    {
        int targetTimeMS = (iNext32ndUS + 500) / 1000;
        return targetTimeMS - musicTime;
    }

    /// <summary>
    /// Returns 0 for any fraction outside the eight listed cases.
    /// </summary>
    public int GetTimeToNextMS(MIDITools.EBarFraction fraction)
    {
        int result = 0;
        switch (fraction)
        {
            case MIDITools.EBarFraction.whole:
                result = TimeToNextBarMS();
                break;
            case MIDITools.EBarFraction.half:
                result = TimeToNextHalfMS();
                break;
            case MIDITools.EBarFraction.quarter:
                result = TimeToNextQuarterMS();
                break;
            case MIDITools.EBarFraction.eighth:
                result = TimeToNextEighthMS();
                break;
            case MIDITools.EBarFraction.twelfth:
                result = TimeToNextTwelfthMS();
                break;
            case MIDITools.EBarFraction.sixteenth:
                result = TimeToNextSixteenthMS();
                break;
            case MIDITools.EBarFraction.twentyfourth:
                result = TimeToNextTwentyfourthMS();
                break;
            case MIDITools.EBarFraction.thirtysecond:
                result = TimeToNextThirtysecondMS();
                break;
        }

        return result;
    }

    /// <summary>
    /// Steps whole-bar deadlines forward one bar at a time until the next one is ahead of music
    /// time, re-basing every smaller fraction on the bar just passed. For example, if a bar lasts
    /// 2,000,000 µs from W, the half moves to W+1,000,000, the quarter to W+500,000 and the 32nd to
    /// W+62,500, and the whole moves to W+2,000,000.
    /// </summary>
    private void ComputeNextWholeTime()
    {
        int musicTimeUs = musicTime * 1000;
        while (iNextWholeUS < musicTimeUs)
        {
            // The deadline is rounded to milliseconds for the tempo lookup. The returned bar
            // length is used in microseconds, so a tempo change takes effect from the bar that
            // starts after it.
            int durationUS = tempoMap.GetBarDurationAtTimeUS((iNextWholeUS + 500) / 1000);
            iNextHalfUS = iNextWholeUS + ((durationUS) / 2);
            iNextQtrUS = iNextWholeUS + ((durationUS) / 4);
            iNext8thUS = iNextWholeUS + ((durationUS) / 8);
            iNext12thUS = iNextWholeUS + ((durationUS) / 12);
            iNext16thUS = iNextWholeUS + ((durationUS) / 16);
            iNext24thUS = iNextWholeUS + ((durationUS) / 24);
            iNext32ndUS = iNextWholeUS + ((durationUS) / 32);
            iNextWholeUS += durationUS;
        }
    }

    /// <summary>
    /// Advances the half deadline by half a bar and re-bases the quarter and finer deadlines on it.
    /// iNextWholeUS is left alone, and when the half reaches the bar end it equals the whole
    /// deadline, which BeatFixedUpdate checks first.
    /// </summary>
    private void ComputeNextHalfTime()
    {
        int musicTimeUs = musicTime * 1000;
        while (iNextHalfUS < musicTimeUs)
        {
            int durationUS = tempoMap.GetBarDurationAtTimeUS((iNextHalfUS + 500) / 1000);
            iNextQtrUS = iNextHalfUS + ((durationUS) / 4);
            iNext8thUS = iNextHalfUS + ((durationUS) / 8);
            iNext12thUS = iNextHalfUS + ((durationUS) / 12);
            iNext16thUS = iNextHalfUS + ((durationUS) / 16);
            iNext24thUS = iNextHalfUS + ((durationUS) / 24);
            iNext32ndUS = iNextHalfUS + ((durationUS) / 32);
            iNextHalfUS += durationUS / 2;
        }
    }

    private void ComputeNextQuarterTime()
    {
        int musicTimeUs = musicTime * 1000;
        while (iNextQtrUS < musicTimeUs)
        {
            int durationUS = tempoMap.GetBarDurationAtTimeUS((iNextQtrUS + 500) / 1000);
            iNext8thUS = iNextQtrUS + ((durationUS) / 8);
            iNext12thUS = iNextQtrUS + ((durationUS) / 12);
            iNext16thUS = iNextQtrUS + ((durationUS) / 16);
            iNext24thUS = iNextQtrUS + ((durationUS) / 24);
            iNext32ndUS = iNextQtrUS + ((durationUS) / 32);
            iNextQtrUS += durationUS / 4;
        }
    }

    /// <summary>
    /// The twelfth deadline is not touched here, because eighth and twelfth boundaries only
    /// coincide on quarters, which ComputeNextQuarterTime handles.
    /// </summary>
    private void ComputeNextEighthTime()
    {
        int musicTimeUs = musicTime * 1000;
        while (iNext8thUS < musicTimeUs)
        {
            int durationUS = tempoMap.GetBarDurationAtTimeUS((iNext8thUS + 500) / 1000);
            iNext16thUS = iNext8thUS + ((durationUS) / 16);
            iNext24thUS = iNext8thUS + ((durationUS) / 24);
            iNext32ndUS = iNext8thUS + ((durationUS) / 32);
            iNext8thUS += durationUS / 8;
        }
    }

    /// <summary>
    /// Only twenty-fourths are re-based, because every twelfth boundary is also a twenty-fourth
    /// boundary.
    /// </summary>
    private void ComputeNextTwelfthTime()
    {
        int musicTimeUs = musicTime * 1000;
        while (iNext12thUS < musicTimeUs)
        {
            int durationUS = tempoMap.GetBarDurationAtTimeUS((iNext12thUS + 500) / 1000);
            iNext24thUS = iNext12thUS + ((durationUS) / 24);
            iNext12thUS += durationUS / 12;
        }
    }

    private void ComputeNextSixteenthTime()
    {
        int musicTimeUs = musicTime * 1000;
        while (iNext16thUS < musicTimeUs)
        {
            int durationUS = tempoMap.GetBarDurationAtTimeUS((iNext16thUS + 500) / 1000);
            iNext32ndUS = iNext16thUS + ((durationUS) / 32);
            iNext16thUS += durationUS / 16;
        }
    }

    /// <summary>
    /// The finest triplet grid has nothing below it to re-base, so only its own deadline advances.
    /// </summary>
    private void ComputeNextTwentyfourthTime()
    {
        int musicTimeUs = musicTime * 1000;
        while (iNext24thUS < musicTimeUs)
        {
            int durationUS = tempoMap.GetBarDurationAtTimeUS((iNext24thUS + 500) / 1000);
            iNext24thUS += durationUS / 24;
        }
    }

    private void ComputeNextThirtysecondTime()
    {
        int musicTimeUs = musicTime * 1000;
        while (iNext32ndUS < musicTimeUs)
        {
            int durationUS = tempoMap.GetBarDurationAtTimeUS((iNext32ndUS + 500) / 1000);
            iNext32ndUS += durationUS / 32;
        }
    }

    /// <summary>
    /// Gives the number of parts a bar is split into for each fraction; any unlisted value returns
    /// 1.
    /// </summary>
    public static int DivisorFromFraction(MIDITools.EBarFraction fraction)
    {
        int result = 1;
        switch (fraction)
        {
            case MIDITools.EBarFraction.whole:
                result = 1;
                break;
            case MIDITools.EBarFraction.half:
                result = 2;
                break;
            case MIDITools.EBarFraction.quarter:
                result = 4;
                break;
            case MIDITools.EBarFraction.eighth:
                result = 8;
                break;
            case MIDITools.EBarFraction.twelfth:
                result = 12;
                break;
            case MIDITools.EBarFraction.sixteenth:
                result = 16;
                break;
            case MIDITools.EBarFraction.twentyfourth:
                result = 24;
                break;
            case MIDITools.EBarFraction.thirtysecond:
                result = 32;
                break;
        }

        return result;
    }

    /// <summary>
    /// Drops every static beat subscriber and blocks the results and failure menus for the rest of
    /// this instance's life, because nothing shown here sets reloading back to false except Awake.
    /// </summary>
    public void ReloadInProgress()
    {
        reloading = true;

        WholeEvents = null;
        HalfEvents = null;
        QuarterEvents = null;
        EighthEvents = null;
        TwelfthEvents = null;
        SixteenthEvents = null;
        TwentyfourthEvents = null;
        ThirtysecondEvents = null;
    }

    public bool IsReloading
    {
        get { return reloading; }
    }

    /// <summary>
    /// Fires at most one tier of boundaries per frame, checking from the largest fraction down, so
    /// a large jump in music time fires each event once rather than once per missed boundary. Each
    /// branch calls every finer fraction that lands on the same boundary, then advances the
    /// deadlines from that tier.
    /// </summary>
    private void BeatFixedUpdate()
    {
        int musicTimeUs = musicTime * 1000;
        Settings settings = Settings.Get();

        //  Cache Flags not thread safe if multi 
        bool doAccentQuarter = false;
        bool doAccentEighth = false;
        bool doAccentTwelfth = false;
        bool doAccentSixteenth = false;
        bool doAccentTwentyfourth = false;
        bool doAccentThirtysecond = false;

        if (musicTimeUs > iNextWholeUS)
        {
            if (WholeEvents != null)
            {
                WholeEvents();
            }
            if (HalfEvents != null)
            {
                HalfEvents();
            }
            if (QuarterEvents != null)
            {
                QuarterEvents();
            }
            if (EighthEvents != null)
            {
                EighthEvents();
            }
            if (TwelfthEvents != null)
            {
                TwelfthEvents();
            }
            if (SixteenthEvents != null)
            {
                SixteenthEvents();
            }
            if (TwentyfourthEvents != null)
            {
                TwentyfourthEvents();
            }
            if (ThirtysecondEvents != null)
            {
                ThirtysecondEvents();
            }
            ComputeNextWholeTime();
            doAccentQuarter = true;
            doAccentEighth = true;
            doAccentTwelfth = true;
            doAccentSixteenth = true;
            doAccentTwentyfourth = true;
            doAccentThirtysecond = true;
        }
        else if (musicTimeUs > iNextHalfUS)
        {
            if (HalfEvents != null)
            {
                HalfEvents();
            }
            if (QuarterEvents != null)
            {
                QuarterEvents();
            }
            if (EighthEvents != null)
            {
                EighthEvents();
            }
            if (TwelfthEvents != null)
            {
                TwelfthEvents();
            }
            if (SixteenthEvents != null)
            {
                SixteenthEvents();
            }
            if (TwentyfourthEvents != null)
            {
                TwentyfourthEvents();
            }
            if (ThirtysecondEvents != null)
            {
                ThirtysecondEvents();
            }
            ComputeNextHalfTime();
            doAccentQuarter = true;
            doAccentEighth = true;
            doAccentTwelfth = true;
            doAccentSixteenth = true;
            doAccentTwentyfourth = true;
            doAccentThirtysecond = true;
        }
        else if (musicTimeUs > iNextQtrUS)
        {
            if (QuarterEvents != null)
            {
                QuarterEvents();
            }
            if (EighthEvents != null)
            {
                EighthEvents();
            }
            if (TwelfthEvents != null)
            {
                TwelfthEvents();
            }
            if (SixteenthEvents != null)
            {
                SixteenthEvents();
            }
            if (TwentyfourthEvents != null)
            {
                TwentyfourthEvents();
            }
            if (ThirtysecondEvents != null)
            {
                ThirtysecondEvents();
            }
            ComputeNextQuarterTime();
            doAccentQuarter = true;
            doAccentEighth = true;
            doAccentTwelfth = true;
            doAccentSixteenth = true;
            doAccentTwentyfourth = true;
            doAccentThirtysecond = true;
        }
        else
        {
            // Below a quarter, eighths line up with 16ths, 24ths and 32nds but not with twelfths.
            // Twelfths therefore fire only in the separate checks.
            if (musicTimeUs > iNext8thUS)
            {
                if (EighthEvents != null)
                {
                    EighthEvents();
                }
                if (SixteenthEvents != null)
                {
                    SixteenthEvents();
                }
                if (TwentyfourthEvents != null)
                {
                    TwentyfourthEvents();
                }
                if (ThirtysecondEvents != null)
                {
                    ThirtysecondEvents();
                }
                doAccentEighth = true;
                doAccentSixteenth = true;
                doAccentTwentyfourth = true;
                doAccentThirtysecond = true;
                ComputeNextEighthTime();
            }
            else
            {
                // With no eighth boundary, the twelfth, sixteenth and twenty-fourth grids are
                // checked independently, and more than one can fire in the same frame.
                if (musicTimeUs > iNext12thUS)
                {
                    if (TwelfthEvents != null)
                    {
                        TwelfthEvents();
                    }
                    doAccentTwelfth = true;
                    ComputeNextTwelfthTime();
                }
                if (musicTimeUs > iNext16thUS)
                {
                    if (SixteenthEvents != null)
                    {
                        SixteenthEvents();
                    }
                    doAccentSixteenth = true;
                    ComputeNextSixteenthTime();
                }
                if (musicTimeUs > iNext24thUS)
                {
                    if (TwentyfourthEvents != null)
                    {
                        TwentyfourthEvents();
                    }
                    doAccentTwentyfourth = true;
                    ComputeNextTwentyfourthTime();
                }
            }
            // Thirty-seconds are checked after both the eighth and the finer branches. After an
            // eighth boundary, ComputeNextEighthTime has already moved this deadline past the
            // boundary just fired.
            if (musicTimeUs > iNext32ndUS)
            {
                if (ThirtysecondEvents != null)
                {
                    ThirtysecondEvents();
                }
                doAccentThirtysecond = true;
                ComputeNextThirtysecondTime();
            }
        }

        // Accents are applied after all events and only when Settings is available. A quarter or
        // larger boundary advances every accent, while an eighth boundary leaves the quarter and
        // twelfth accents unchanged.
        if (settings)
        {
            if (doAccentQuarter)
            {
                settings.NextQuarterAccent();
            }
            if (doAccentEighth)
            {
                settings.NextEightAccent();
            }
            if (doAccentTwelfth)
            {
                settings.NextTwelfthAccent();
            }
            if (doAccentSixteenth)
            {
                settings.NextSixteenthAccent();
            }
            if (doAccentTwentyfourth)
            {
                settings.NextTwenthfourthAccent();
            }
            if (doAccentThirtysecond)
            {
                settings.NextThirtysecondAccent();
            }
        }

    }

    /// <summary>
    /// Uses the same sample-to-millisecond conversion as music time. For example, 8,820,000 samples
    /// at 44,100 Hz gives 200,000 ms.
    /// </summary>
    public int MusicDuration
    {
        get
        {
            if (theMainTrack != null)
            {
                return theMainTrack.clip.samples * 10 / (theMainTrack.clip.frequency / 100);
            }
            else
            {
                return 0;
            }
        }
    }

    public Vector3 GetCurrentPosition()
    {
        return myRoute.GetPosition_INGAME(musicTime);
    }

    public Quaternion GetCurrentOrientation()
    {
        return myRoute.GetOrientation_INGAME(musicTime);
    }

    /// <summary>
    /// The offset is added to the current music time in milliseconds, so a negative offset samples
    /// the route behind the current point.
    /// </summary>
    public Vector3 GetCurrentPositionWithOffset(int offsetMS)
    {
        return myRoute.GetPosition_INGAME(musicTime + offsetMS);
    }

    public Quaternion GetCurrentOrientationWithOffset(int offsetMS)
    {
        return myRoute.GetOrientation_INGAME(musicTime + offsetMS);
    }

    /// <summary>
    /// Fills both outputs from a single route lookup at the offset time instead of two separate
    /// calls.
    /// </summary>
    public void GetCurrentPositionAndOrientationWithOffset(int offsetMS, ref Vector3 position_out, ref Quaternion orientation_out)
    {
        myRoute.GetPositionAndOrientation_INGAME(musicTime + offsetMS, ref position_out, ref orientation_out);
    }

    public GameRouteEngine.Route GetRoute()
    {
        return myRoute;
    }

    /// <summary>
    /// Always draws the route in edit mode; in play mode it draws only when drawGizmoDuringPlay is
    /// set.
    /// </summary>
    void OnDrawGizmos()
    {
        if (myRoute != null)
        {
            if (!Application.isPlaying || drawGizmoDuringPlay)
            {
                myRoute.DrawGizmo_EDITOR(this);
            }
        }
    }

    /// <summary>
    /// Installed on the whole-bar event in Start. The slot is only set to 1 here and is not cleared
    /// by any method in this class.
    /// </summary>
    void SetBlip_1_1()
    {
        equaliser[1] = 1;
    }

    void SetBlip_1_2()
    {
        equaliser[2] = 1;
    }

    void SetBlip_1_4()
    {
        equaliser[3] = 1;
    }

    void SetBlip_1_8()
    {
        equaliser[4] = 1;
    }

    void SetBlip_1_16()
    {
        equaliser[5] = 1;
    }

    void SetBlip_1_32()
    {
        equaliser[6] = 1;
    }

    void OnGUI()
    {
    }
}
