/*
 * Moves every child of this object along up to three path objects (an optional intro path, the
 * main path and an optional outro path), timed against the game track's music clock, and drives
 * the spider's Animator triggers and glow material. Initialise is retried each frame from Update
 * until the Animator, the paths and the path endpoints are all ready. After that, Update measures
 * music time against the main path window, calls the handler for the current phase to pose the
 * children, then picks the next phase through SetPhase, which fires the scene's UnityEvents on
 * each change. Waypoints bend main-path progress away from a straight time-to-distance mapping.
 * Glow follows the boss's health fraction, pulses once the boss is dead, and fades on a timer
 * after the boss's fade trigger.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class SpiderDriver : MonoBehaviour {
    // Structures
    [System.Serializable]
    public struct Waypoint
    {
        /// <summary>
        /// Initialise turns each waypoint's bar time into an offset from the main path start, and
        /// HandleSpiderMain scans the array in order, so waypoints need ascending times.
        /// </summary>
        [Tooltip("Time where this waypoint occurs, should lie between start and end times")]
        public MIDITools.BarTime barTime;

        [Tooltip("Percentage along the path at this point, should be >0 and less than 100!")]
        public int pathPercentage;

        [HideInInspector]
        public int offsetTimeMS;

        public void Initialise(GameTrack gameTrack, int startingMS)
        {
            offsetTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime( barTime ) - startingMS;
        }
        /// <summary>
        /// Works like the first overload but first overwrites the bar time and percentage.
        /// </summary>
        public void Initialise(GameTrack gameTrack, int startingMS, MIDITools.BarTime time, int percentage)
        {
            barTime = time;
            pathPercentage = percentage;
            offsetTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime( barTime ) - startingMS;
        }
    };


    // State machine
    public enum SpiderPathPhase
    {
        waiting,
        intro,
        main,
        outro,
        completed
    }

    /// <summary>
    /// Starts as waiting, the enum's first member, so the SetPhase(waiting) call in Initialise only
    /// stores it. Update reads this to choose a handler before it works out the next phase.
    /// </summary>
    private SpiderPathPhase currentPathPhase;

    // Public configuration
    [Header("Glow material adjustment")]
    [Tooltip("The PaintableBoss script driving the gameplay")]
    public PaintableBoss theBoss;

    /// <summary>
    /// Lower end of the health-driven glow range: UpdateGlowAmount maps health 1..0 onto glow
    /// 1..this value, and the dead and death-fade glows also scale from it.
    /// </summary>
    [Tooltip("Level of glow when fully damaged (should be above 0.5f, as his death with drain the remaining glow Terminator stylee!)")]
    public float glowWhenFullyDamaged = 0.5f;

    [Tooltip("Material used for glowing parts that will be faded on death")]
    public Material glowMaterialToFade;

    [Tooltip("Colour to use for final death, black or blue probably works well.")]
    public Color glowColourOnDeath = new Color( 0.0f, 0.1f, 0.2f );

    [Tooltip("How long (in seconds) it takes for the glow to fade out on death")]
    public float deathGlowDuration = 1.0f;
    /// <summary>
    /// Seconds left in the death fade; -1 means no fade has started. TriggerDeathGlow sets it to
    /// deathGlowDuration, and Update counts it down but clamps it at 0.01, so once started, the
    /// fade branch stays active and holds the glow near glowColourOnDeath.
    /// </summary>
    private float deathGlowFadeTimer = -1.0f;

    /// <summary>
    /// SetupPaths converts this to introDurationMS by counting backwards from pathStartTime; this
    /// happens only when an intro prefab is set, otherwise introDurationMS stays 0.
    /// </summary>
    [Tooltip("Intro duration, this is BEFORE the start of the path time.")]
    public MIDITools.BarTime introDuration = new MIDITools.BarTime(1, 1, 0.0f);

    /// <summary>
    /// SetupPaths converts this to outroDurationMS by counting forwards from pathEndTime, and only
    /// when an outro prefab is set.
    /// </summary>
    [Tooltip("Outro duration, this is AFTER the start of the path time.")]
    public MIDITools.BarTime outroDuration = new MIDITools.BarTime(1, 1, 0.0f);


    // Intro path
    [Header("Intro path")]
    [Tooltip("Prefab of intro path to follow (optional)")]
    public BasePath pathForIntroPrefab;
    /// <summary>
    /// Scene copy made from the prefab in SetupPaths; it stays null when the prefab is unset, and
    /// Update then never enters the intro phase.
    /// </summary>
    private BasePath pathForIntro;
    private int introDurationMS;

    // Main path
    [Header("Main path")]
    [Tooltip("Prefab of path to follow")]
    public BasePath pathToFollowPrefab;
    /// <summary>
    /// Scene copy of the main path; once it is non-null, SetupPaths will not instantiate again.
    /// </summary>
    private BasePath pathToFollow;

    [Header("Main path timings")]
    [Tooltip("Time which represents the start of the path")]
    public MIDITools.BarTime pathStartTime = new MIDITools.BarTime(1, 1, 0.0f);

    [Tooltip("Time which represents the end of the path")]
    public MIDITools.BarTime pathEndTime = new MIDITools.BarTime(2, 1, 0.0f);

    // Outro path
    [Header("Outro path")]
    [Tooltip("Prefab of outro path to follow (optional)")]
    public BasePath pathForOutroPrefab;
    /// <summary>
    /// Null when no outro prefab is set, which removes the outro window from Update's phase tests.
    /// </summary>
    private BasePath pathForOutro;
    private int outroDurationMS;


    // List of waypoints for intermediary points
    [Tooltip("List of intermediary waypoints to allow non-linear path traversal")]
    public Waypoint[] waypoints;


    // List of events that can be hooked into by the game-object in a scene
    [Header("Event list")]
    public UnityEvent eventFirstLeap;           // Event triggered for first leap (intro/outro)
    /// <summary>
    /// All of these are fired only from SetPhase, on a change of phase; eventStartOfIntro fires
    /// together with eventFirstLeap, and only when shouldHeLeapIn is set.
    /// </summary>
    public UnityEvent eventStartOfIntro;        // Event triggered as soon as the spider begins the intro section
    public UnityEvent eventStartOfMain;         // Event triggered as soon as the spider begins the main path routine
    public UnityEvent eventStartOfOutro;        // Event triggered as soon as the spider begins the outro section
    public UnityEvent eventEndOfOutro;          // Event triggered as soon as the spider ends the outro section


    // Animation-based info, set via the inspector
    [Header("Animation system")]
    [Tooltip("Name of walk animation")]
    public string walkAnimationState = "Walk";

    [Tooltip("Name of the animation trigger for starting the web-casting animation")]
    public string webCastAnimTrigger = "ShootWeb";
    /// <summary>
    /// Filled by SetupAnimations from the names above, so triggers are set by integer id.
    /// </summary>
    private int walkAnimStateHash;
    private int webCastAnimTrigHash;

    [Tooltip("Name of the animation triggers for starting the hit on head")]
    public string[] hitInHeadAnimTriggers = new string[] { "Hit_Head", "Hit_Head2" };

    [Tooltip("Name of the animation triggers for starting the hit on left-side")]
    public string[] hitOnLeftAnimTriggers = new string[] { "Hit_L" };

    [Tooltip("Name of the animation triggers for starting the hit on right-side")]
    public string[] hitOnRightAnimTriggers = new string[] { "Hit_R" };

    /// <summary>
    /// These stay null when the matching name array is null; the hit methods check for that and for
    /// empty arrays.
    /// </summary>
    private int[] hitInHeadAnimHashes;
    private int[] hitOnLeftAnimHashes;
    private int[] hitOnRightAnimHashes;

    [Tooltip("If set true, the first time he starts the intro phase, he'll 'leap' in.")]
    public bool shouldHeLeapIn = false;

    [Tooltip("Name of the animation trigger for starting the hit on head")]
    public string leapAnimTrigger = "Leap";
    private int leapAnimHash;
    /// <summary>
    /// Set when SetPhase enters intro with shouldHeLeapIn on, and cleared by HandleSpiderIntro
    /// after it fires the leap trigger once.
    /// </summary>
    bool leapWhenActive = false;

    private Animator theSpiderAnimator;

    /// <summary>
    /// Main path window in music milliseconds, from the tempo map; durationMS is end minus start,
    /// and every phase test in Update is relative to startTimeMS.
    /// </summary>
    private int startTimeMS;
    private int endTimeMS;
    private int durationMS;

    private GameTrack gameTrack;
    /// <summary>
    /// Set once UpdateWalkAnim has lined up the walk cycle with the bar; nothing in this class
    /// clears it, so the alignment happens only once.
    /// </summary>
    private bool synced = false;

    /// <summary>
    /// Shader property names that SetGlow writes on each matching material instance.
    /// </summary>
    const string EmissiveColour = "_EmissionColor";                 // Standard shader
    const string DiffuseColour = "_Color";                          // Standard shader

    // Private state
    private bool animationsInitialised = false;
    /// <summary>
    /// Each flag records one setup step that succeeded; Initialise repeats only the steps whose
    /// flag is still false.
    /// </summary>
    private bool pathsCreated = false;
    private bool pathPositionsSetup = false;

    /// <summary>
    /// Path endpoints read by SetupPathPositions, used to shift the intro and outro so they join
    /// the main path.
    /// </summary>
    private Vector3 startOfMainPath;
    private Vector3 endOfIntroPath;
    private Vector3 endOfMainPath;
    private Vector3 startOfOutroPath;

    private bool initialised = false;

    /// <summary>
    /// Cached in SetupAnimations, inactive children included, and scanned by SetGlow.
    /// </summary>
    private MeshRenderer[] allRenderers;

    /// <summary>
    /// Last glow that was applied, so SetGlow can skip repeat calls; oldAmount starts at 0.
    /// </summary>
    private float oldAmount;
    private Color oldColour = Color.black;

    public string thisDriver = "Name ME!";

    /// <summary>
    /// If no Animator is found, the flag stays false and Initialise tries again next frame; the
    /// hashes and allRenderers stay unset until then.
    /// </summary>
    void SetupAnimations() {
        theSpiderAnimator = GameObjectTools.GetComponentInChildren<Animator>( this.gameObject );
        if (theSpiderAnimator == null) {
            Debug.LogError("The animator for the spider could not be found!");
        } else {
            walkAnimStateHash = Animator.StringToHash(walkAnimationState);
            webCastAnimTrigHash = Animator.StringToHash(webCastAnimTrigger);
            leapAnimHash = Animator.StringToHash(leapAnimTrigger);

            if (hitInHeadAnimTriggers != null) {
                hitInHeadAnimHashes = new int[hitInHeadAnimTriggers.Length];
                for( int i=0 ; i<hitInHeadAnimTriggers.Length ; i++ )
                {
                    hitInHeadAnimHashes[i] = Animator.StringToHash(hitInHeadAnimTriggers[i]);
                }
            }
            if (hitOnLeftAnimTriggers != null) {
                hitOnLeftAnimHashes = new int[hitOnLeftAnimTriggers.Length];
                for( int i=0 ; i<hitOnLeftAnimTriggers.Length ; i++ )
                {
                    hitOnLeftAnimHashes[i] = Animator.StringToHash(hitOnLeftAnimTriggers[i]);
                }
            }
            if (hitOnRightAnimTriggers != null) {
                hitOnRightAnimHashes = new int[hitOnRightAnimTriggers.Length];
                for( int i=0 ; i<hitOnRightAnimTriggers.Length ; i++ )
                {
                    hitOnRightAnimHashes[i] = Animator.StringToHash(hitOnRightAnimTriggers[i]);
                }
            }

            allRenderers = GetComponentsInChildren<MeshRenderer>(true);

            animationsInitialised = true;
        }
    }

    void SetupPaths()
    {
        // Does nothing until a GameTrack exists and reports that it is initialised, so a failed
        // attempt leaves pathsCreated false for a retry.
        gameTrack = GameTrack.Get();
        if ((gameTrack) && (gameTrack.IsInitialised) && (pathToFollow == null))
        {
            pathToFollow = Instantiate( pathToFollowPrefab );

            startTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime( pathStartTime );
            endTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime( pathEndTime );
            durationMS = endTimeMS - startTimeMS;

            // A negative duration is only logged; setup still completes.
            if (durationMS < 0) {
                Debug.LogError("WARNING: Start time is later than End time!");
            }


            if (pathForIntroPrefab != null) {
                pathForIntro = Instantiate( pathForIntroPrefab );
                // Intro length in ms, counted back from pathStartTime; the outro below is counted
                // forward from pathEndTime.
                introDurationMS = gameTrack.tempoMap.GetBackwardsDeltaTimeMS( pathStartTime, introDuration );
            }

            if (pathForOutroPrefab != null) {
                pathForOutro = Instantiate( pathForOutroPrefab );
                outroDurationMS = gameTrack.tempoMap.GetDeltaTimeMS( pathEndTime, outroDuration );
            }


            if (waypoints != null)
            {
                for (int i=0; i<waypoints.Length; i++)
                {
                    // Offsets are relative to startTimeMS, so it must be computed before this
                    // loop.
                    waypoints[i].Initialise( gameTrack, startTimeMS );
                }
            }

            pathsCreated = true;
        }
    }

    void SetupPathPositions()
    {
        // Positions are read only once every path that exists reports it is initialised. The
        // intro and outro paths are optional.
        if ((pathForIntro == null) || (pathForIntro.IsInitialised))
        {
            if (pathForIntro != null)
            {
                // GetPositionEx takes a 0..1 fraction of the path: 1 is its end and 0 its start.
                endOfIntroPath = pathForIntro.GetPositionEx( 1.0f );
            }

            if ((pathToFollow != null) && (pathToFollow.IsInitialised))
            {
                startOfMainPath = pathToFollow.GetPositionEx( 0.0f );
                endOfMainPath = pathToFollow.GetPositionEx( 1.0f );

                if ((pathForOutro == null) || (pathForOutro.IsInitialised))
                {
                    if (pathForOutro != null)
                    {
                        startOfOutroPath = pathForOutro.GetPositionEx( 0.0f );
                    }
                    // If the intro exists but is not ready, nothing is read this frame; the flag
                    // needs the main path and any outro path ready as well.
                    pathPositionsSetup = true;
                }
            }
        }
    }

    /// <summary>
    /// Returns true once all three setup steps have succeeded. Before that, each call retries only
    /// the unfinished steps; after it, a call only returns true.
    /// </summary>
    bool Initialise()
    {
        if (!initialised)
        {
            SetPhase( SpiderPathPhase.waiting );

            if (!animationsInitialised) {
                SetupAnimations();
            }
            if (!pathsCreated) {
                SetupPaths();
            }
            if (!pathPositionsSetup) {
                SetupPathPositions();
            }

            initialised = animationsInitialised && pathsCreated && pathPositionsSetup;
        }

        return initialised;
    }

    public void PrintMessage(string message) {
    }

    /// <summary>
    /// Maps the health fraction, clamped to 0..1, onto glowWhenFullyDamaged..1. Example: with a 0.5
    /// floor, health 0.5 gives 0.75 and health 0 gives 0.5.
    /// </summary>
    public void UpdateGlowAmount(float level1_to_0)
    {
        SetGlow( Mathf.Lerp(glowWhenFullyDamaged, 1.0f, Mathf.Clamp01( level1_to_0 )) );
    }

    /// <summary>
    /// Starts the countdown that Update turns into a fade toward glowColourOnDeath.
    /// </summary>
    public void TriggerDeathGlow()
    {
        deathGlowFadeTimer = deathGlowDuration;
    }

    /// <summary>
    /// Counts as equal when each of the four channels is approximately equal, so float noise is not
    /// seen as a change.
    /// </summary>
    bool CompareColours(Color a, Color b)
    {
        return ((Mathf.Approximately( a.r, b.r )) &&
                (Mathf.Approximately( a.g, b.g )) &&
                (Mathf.Approximately( a.b, b.b )) &&
                (Mathf.Approximately( a.a, b.a )));
    }

    /// <summary>
    /// Skips all work when the amount, and the colour if useColour is set, match the last call. The
    /// base colour is reread each time from the shared glowMaterialToFade, so amounts scale the
    /// asset's colour and do not compound. Without a colour the glow is the base times the amount;
    /// with one, amount 1 gives the base and 0 gives fadeToColour.
    /// </summary>
    void SetGlow(float amount, Color fadeToColour = new Color(), bool useColour = false)
    {
        bool sameAmount = Mathf.Approximately(amount, oldAmount);
        bool sameColour = ((useColour == false) || (CompareColours(fadeToColour, oldColour)));

        if ((sameAmount) && (sameColour))  return;  // no change

        oldAmount = amount;
        oldColour = fadeToColour;

        // Needs both the material and theBoss; without them, only the cached values change.
        if ((glowMaterialToFade != null) && (theBoss != null))
        {
            Color glowColour = glowMaterialToFade.GetColor( EmissiveColour );
            if (useColour)
            {
                glowColour = Color.Lerp(fadeToColour, glowColour, amount);
            }
            else
            {
                glowColour = glowColour * amount;
            }

            // Update any renderers that need that material
            foreach ( var meshRenderer in allRenderers )
            {
                // Renderer.materials returns the renderer's own material instances, which Unity
                // names after the source material plus " (Instance)"; that name is how matching
                // slots are found. The array is assigned back only when a slot changed.
                var materials = meshRenderer.materials;

                bool modified = false;
                for ( int i = 0 ; i < materials.Length ; i++ )
                {
                    if ( materials[i].name == (glowMaterialToFade.name + " (Instance)") )
                    {
                        materials[i].SetColor(EmissiveColour, glowColour);
                        // The diffuse colour gets the same value as the emission.
                        materials[i].SetColor(DiffuseColour, glowColour);
                        modified = true;
                    }
                }
                if ( modified )
                {
                    meshRenderer.materials = materials;
                }
            }
        }
    }

    // SpiderPathPhase state management
    void SetPhase( SpiderPathPhase phase )
    {
        // A repeat call with the current phase fires no events, so Update can call this every
        // frame.
        if (currentPathPhase == phase)
        {
            // No need to do anything, we are already here
            return;
        }

        // Change to new state
        switch (phase)
        {
            case SpiderPathPhase.waiting:
                break;

            case SpiderPathPhase.intro:
                // The phase is already known to differ from intro here, so the intro events and
                // the leap request depend only on shouldHeLeapIn; with it off, entering intro only
                // stores the phase.
                if ((currentPathPhase != SpiderPathPhase.intro) && shouldHeLeapIn)
                {
                    // First intro! Yay!

                    if (eventStartOfIntro != null)
                    {
                        eventStartOfIntro.Invoke();
                    }

                    // We need to leap into action
                    leapWhenActive = true;

                    // Fire an event, just incase the game-object wants to do something "special"
                    if (eventFirstLeap != null)
                    {
                        eventFirstLeap.Invoke();
                    }
                }
                break;

            case SpiderPathPhase.main:
                if (eventStartOfMain != null)
                {
                    eventStartOfMain.Invoke();
                }
                break;

            case SpiderPathPhase.outro:
                if (eventStartOfOutro != null)
                {
                    eventStartOfOutro.Invoke();
                }
                break;

            case SpiderPathPhase.completed:
                if (eventEndOfOutro != null)
                {
                    eventEndOfOutro.Invoke();
                }
                break;
        }

        // Stored after the events, so handlers still see the previous phase in currentPathPhase.
        currentPathPhase = phase;
    }

    // Use this for initialization
    void Start () {
        // Placeholder positions far behind the origin until SetupPathPositions reads the real
        // endpoints.
        startOfMainPath = new Vector3(0.0f, 0.0f, -10000.0f);
        endOfIntroPath = new Vector3(0.0f, 0.0f, -10000.0f);
        endOfMainPath = new Vector3(0.0f, 0.0f, -10000.0f);
        startOfOutroPath = new Vector3(0.0f, 0.0f, -10000.0f);

        Initialise();

        pathPositionsSetup = false;
    }

    /// <summary>
    /// Brings the walk cycle into step with the music's bars. It acts only while layer 0 plays the
    /// Walk state with a Walk clip and no transition pending.
    /// </summary>
    void UpdateWalkAnim()
    {
        if (theSpiderAnimator != null) {
            var animStateInfo = theSpiderAnimator.GetCurrentAnimatorStateInfo(0);
            if (animStateInfo.IsName("Walk")) {

                var clips = theSpiderAnimator.GetCurrentAnimatorClipInfo(0);
                var nextClips = theSpiderAnimator.GetNextAnimatorClipInfo(0);
                if (clips.Length > 0) {
                    var clip = clips[0];
                    if (clip.clip.name == "Walk" && nextClips.Length < 1) {

                        if (!synced)
                        {
                            // progressInBar is the fraction of the current bar already played.
                            // Example: a 2000 ms bar with 500 ms to the next bar leaves 0.25,
                            // giving 0.75.
                            float barDuration = (float)(gameTrack.tempoMap.GetBarDurationAtTimeMS( gameTrack.musicTime ) / 1000.0f);
                            float progressInBar = (float)(gameTrack.GetTimeToNextMS( MIDITools.EBarFraction.whole ) / (barDuration * 1000.0f));
                            progressInBar = 1 - Mathf.Clamp01(progressInBar);

                            float walkStateTimeInFrames = Mathf.Repeat( animStateInfo.normalizedTime, 1.0f );

                            float timeToSyncWith = progressInBar;

                            // timeToSync is how far ahead the target lies within the cycle,
                            // wrapping past 1. Example: at 0.8 with a target of 0.3 it is 0.5.
                            float timeToSync = 0.0f;
                            if (timeToSyncWith > walkStateTimeInFrames) {
                                timeToSync = timeToSyncWith - walkStateTimeInFrames;
                            }
                            else {
                                timeToSync = timeToSyncWith + 1 - walkStateTimeInFrames;
                            }

                            // Each frame moves forward by timeToSync to the 8th power, so large
                            // gaps close fast and small ones slowly: a gap of 0.9 moves about
                            // 0.43, and 0.5 moves about 0.004.
                            float newStateTime = Mathf.Repeat(walkStateTimeInFrames + Mathf.Pow(timeToSync, 8.0f), 1.0f);
                            // Within 0.01 it snaps to the target and sets the speed so that one
                            // clip loop lasts one bar: a 1 s clip against a 2 s bar gives speed
                            // 0.5. Until then the speed stays 1.
                            if (timeToSync < 0.01f) {
                                newStateTime = timeToSyncWith;

                                // adjust playback speed to match barDuration
                                theSpiderAnimator.speed = clip.clip.length/barDuration;

                                synced = true;
                            }
                            else {
                                theSpiderAnimator.speed = 1.0f;
                            }

                            // Playing the state at the chosen normalized time is how the jump is
                            // applied.
                            theSpiderAnimator.Play(walkAnimStateHash, 0, newStateTime);
                        }
                    }
                }

            }
        }
        else
        {
            Debug.Log("Animator is null!");
        }
    }

    /// <summary>
    /// elapsedTimeMS runs from -introDurationMS up to 0 here, so the fraction goes from 0 to 1.
    /// Example: a 2000 ms intro at elapsed -500 gives 0.75.
    /// </summary>
    void HandleSpiderIntro(int elapsedTimeMS)
    {
        // Calculate current path percentage
        float introPercentage = (((float)(elapsedTimeMS + introDurationMS)) / (float)(introDurationMS));

        int childCount = transform.childCount;

        Vector3 position = Vector3.zero;
        Quaternion orientation = Quaternion.identity;


        // Work out position and orientation along the intro path
        pathForIntro.GetPositionAndOrientation(introPercentage, ref position, ref orientation);


        // Add on the offset from the start of the main path, so that the paths are continuous
        position = (startOfMainPath + (position - endOfIntroPath));


        // Every child gets the same local pose, and inactive children are switched on first, so
        // children hidden before the window show once a phase is handled.
        for (int i = 0; i < childCount; ++i)
        {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.activeInHierarchy)
            {
                child.gameObject.SetActive( true );
            }

            child.localPosition = position;
            child.localRotation = orientation;
        }
        

        // Fires the leap once, on the first intro frame after SetPhase asked for it.
        if (leapWhenActive)
        {
            theSpiderAnimator.SetTrigger(leapAnimHash);
            leapWhenActive = false;
        }
    }

    /// <summary>
    /// elapsedTimeMS runs from durationMS to durationMS plus outroDurationMS here, giving 0 to 1.
    /// Example: an 8000 ms main path with a 1000 ms outro at elapsed 8250 gives 0.25.
    /// </summary>
    void HandleSpiderOutro(int elapsedTimeMS)
    {
        // Calculate current path percentage
        float outroPercentage = (((float)(elapsedTimeMS - durationMS)) / (float)(outroDurationMS));

        int childCount = transform.childCount;

        Vector3 position = Vector3.zero;
        Quaternion orientation = Quaternion.identity;


        // Work out position and orientation along the outro path
        pathForOutro.GetPositionAndOrientation(outroPercentage, ref position, ref orientation);


        // Add on the offset from the end of the main path, so that the paths are continuous
        position = (endOfMainPath + (position - startOfOutroPath));


        for (int i = 0; i < childCount; ++i)
        {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.activeInHierarchy)
            {
                child.gameObject.SetActive( true );
            }

            child.localPosition = position;
            child.localRotation = orientation;
        }
    }

    /// <summary>
    /// Turns elapsed time into a path fraction by linear interpolation between the waypoints on
    /// either side, with implied end points at 0 ms/0% and durationMS/100%.
    /// </summary>
    void HandleSpiderMain(int elapsedTimeMS)
    {
        var lastWaypointMS = 0;
        var lastWaypointPercentage = 0;
        var nextWaypointMS = durationMS;
        var nextWaypointPercentage = 100;

        if (waypoints.Length > 0)
        {
            // The first waypoint still ahead becomes the next target, and each earlier one
            // overwrites the last, which is why ascending order matters.
            for (int i=0; i<waypoints.Length; i++)
            {
                if (elapsedTimeMS < waypoints[i].offsetTimeMS)
                {
                    nextWaypointMS = waypoints[i].offsetTimeMS;
                    nextWaypointPercentage = waypoints[i].pathPercentage;
                    break;
                }
                else
                {
                    lastWaypointMS = waypoints[i].offsetTimeMS;
                    lastWaypointPercentage = waypoints[i].pathPercentage;
                }
            }
        }

        var deltaMS = nextWaypointMS - lastWaypointMS;
        // Example: a waypoint at 2000 ms and 30%, an 8000 ms duration and elapsed 5000 give last
        // 2000/30, next 8000/100 and t 0.5, so 65% and a fraction of 0.65.
        var t = (float)(elapsedTimeMS - lastWaypointMS) / (float)(deltaMS);

        // Mathf.Lerp clamps t to 0..1, so the percentage stays between the two bracketing
        // waypoints.
        float pathPercentage = Mathf.Lerp((float)lastWaypointPercentage, (float)nextWaypointPercentage, t) / 100.0f;

        int childCount = transform.childCount;

        Vector3 position = Vector3.zero;
        Quaternion orientation = Quaternion.identity;


        // Work out position and orientation along the main path
        pathToFollow.GetPositionAndOrientation(pathPercentage, ref position, ref orientation);


        for (int i = 0; i < childCount; ++i)
        {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.activeInHierarchy)
            {
                child.gameObject.SetActive( true );
            }

            child.localPosition = position;
            child.localRotation = orientation;
        }
    }

    public void PlayWebCastAnim()
    {
        // Web casting is triggered only during the main phase; calls in other phases are dropped.
        if (currentPathPhase == SpiderPathPhase.main)
        {
            theSpiderAnimator.SetTrigger(webCastAnimTrigHash);
        }
    }

    public void PlayLeapAnim()
    {
        // Unlike the other triggers, this one fires in any phase.
        theSpiderAnimator.SetTrigger(leapAnimHash);
    }

    /// <summary>
    /// Picks one head hit trigger at random; Random.Range with ints excludes the upper bound, so
    /// every index can be chosen. The left and right variants below work the same way.
    /// </summary>
    public void PlayHeadHitAnim()
    {
        if (currentPathPhase == SpiderPathPhase.main)
        {
            if (hitInHeadAnimHashes != null) {
                if (hitInHeadAnimHashes.Length > 0) {
                    var numStates = hitInHeadAnimHashes.Length;
                    theSpiderAnimator.SetTrigger(hitInHeadAnimHashes[Random.Range(0, numStates)]);
                }
            }
        }
    }

    public void PlayHitOnLeftSideAnim()
    {
        if (currentPathPhase == SpiderPathPhase.main)
        {
            if (hitOnLeftAnimHashes != null)
            {
                if (hitOnLeftAnimHashes.Length > 0) {
                    var numStates = hitOnLeftAnimHashes.Length;
                    theSpiderAnimator.SetTrigger(hitOnLeftAnimHashes[Random.Range(0, numStates)]);
                }
            }
        }
    }

    public void PlayHitOnRightSideAnim()
    {
        if (currentPathPhase == SpiderPathPhase.main)
        {
            if (hitOnRightAnimHashes != null)
            {
                if (hitOnRightAnimHashes.Length > 0) {
                    var numStates = hitOnRightAnimHashes.Length;
                    theSpiderAnimator.SetTrigger(hitOnRightAnimHashes[Random.Range(0, numStates)]);
                }
            }
        }
    }

    void Update () {
        // Nothing else runs until Initialise succeeds; it is retried every frame.
        if (!initialised)
        {
            bool ready = Initialise();
            if (!ready)
            {
                return;
            }
        }

        // Check that we should be alive now!
        if (gameTrack.musicTime + introDurationMS < startTimeMS)
        {
            return;
        }



        // Example: with a start of 10000 ms and a 2000 ms intro, the code above returns while
        // music time is below 8000, so elapsed here is at least -2000 (or 0 when there is no
        // intro).
        int elapsedMS = gameTrack.musicTime - startTimeMS;
        // Glow is updated only until 20 seconds after the main path ends.
        if (elapsedMS < durationMS + 20000)
        {
            if (deathGlowFadeTimer > 0.0f)
            {
                // The amount falls from glowWhenFullyDamaged toward 0 as the timer runs out,
                // blending toward glowColourOnDeath.
                SetGlow( (glowWhenFullyDamaged * deathGlowFadeTimer / deathGlowDuration), glowColourOnDeath, true );
                deathGlowFadeTimer = Mathf.Max(0.01f, deathGlowFadeTimer - Time.deltaTime);      // keep > 0 in order to use it as a modifier
            }
            else
            {
                // Update the glow amount
                if (theBoss != null)
                {
                    if (theBoss.fadeTrigger)
                    {
                        TriggerDeathGlow();
                    }
                    else if (theBoss.IsDead())
                    {
                        // Pulse for a dead boss: sine times cosine plus 0.2, clamped and mapped
                        // into 0.3..1, then scaled. With a 0.5 floor the scale is 0.625, so the
                        // glow swings between about 0.19 and 0.625.
                        float k = ((float)elapsedMS / 100.0f);
                        float fadeAmount = (Mathf.Sin( k ) * Mathf.Cos(k * 3.9f)) + 0.2f;
                        fadeAmount = 0.3f + (0.7f * Mathf.Clamp01(fadeAmount));

                        SetGlow( fadeAmount * Mathf.Lerp(glowWhenFullyDamaged, 1.0f, 0.25f), glowColourOnDeath, true );
                    }
                    else
                    {
                        UpdateGlowAmount( theBoss.GetHealthFraction() );
                    }
                }
            }
        }

        // Handlers run for the phase chosen on the previous frame, and the next phase is picked
        // below, so a new phase is first handled one frame after it is entered. Waiting and
        // completed have no handler, so the children keep their last pose.
        switch (currentPathPhase)
        {
            case SpiderPathPhase.intro:
                HandleSpiderIntro( elapsedMS );

                UpdateWalkAnim();
                break;

            case SpiderPathPhase.main:
                UpdateWalkAnim();
                HandleSpiderMain( elapsedMS );
                break;

            case SpiderPathPhase.outro:
                UpdateWalkAnim();
                HandleSpiderOutro( elapsedMS );
                break;
        }


        // Work out which phase we should be in now
        if (pathForIntro != null && elapsedMS <= 0 && (elapsedMS + introDurationMS) >= (0))
        {
            SetPhase( SpiderPathPhase.intro );
        }
        else if (pathForOutro != null && elapsedMS >= (durationMS) && (elapsedMS - durationMS) <= (outroDurationMS))
        {
            SetPhase( SpiderPathPhase.outro );
        }
        else if (elapsedMS > (0) && elapsedMS < durationMS)
        {
            SetPhase( SpiderPathPhase.main );
        }
        else if (elapsedMS >= (durationMS))
        {
            SetPhase( SpiderPathPhase.completed );
        }
    }

}
