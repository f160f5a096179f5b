using UnityEngine;
using MIDITools;
using System;

/// <summary>
/// Script to perform an attack from a paintable boss
/// </summary>
public class Frank : MonoBehaviour
{
    /// <summary>
    /// Enum for Frank's path phases along the journey
    /// </summary>
    public enum FrankPathPhase
    {
        depths,
        depth2lurk,
        lurking,
        lurk2attack,
        attacking,
        completed
    }

    private int upFromDeepTimeMS = 0;
    private int upFromDeepDurationMS = 0;
    [Header("_____Transition to lurking_____\n\r")]
    [Tooltip("How long should the transition from the deep to lurking take?")]
    public BarTime upFromDeepDuration = new BarTime(1, 1, 0);

    [Tooltip("At what time should he complete the transition from the depths to the lurking point")]
    public BarTime appearAtLurkingTime = new BarTime(1, 1, 0);

    [Tooltip("Prefab of the path that takes Frank from the depths to his lurking position.")]
    public BasePath depthsToLurkingPathPrefab;
    private BasePath depthsToLurkingPath;


    private int appearAtLurkingTimeMS = 0;

    private int lurkUnderShipDurationMS = 0;

    [Header("_____Transition to attacking_____\r")]
    [Tooltip("Time at which he starts to grab the ship")]
    public BarTime attackTime = new BarTime(1, 1, 0);

    private int attackTimeMS = 0;

    [Tooltip("Prefab of the path that takes Frank from his lurking position to the attack position at (0,0,0).")]
    public BasePath lurkingToAttackPathPrefab;

    private BasePath lurkingToAttackPath;

    [Tooltip("Attack and grab ship duration")]
    public BarTime attackAndGrabShipDuration = new BarTime(1, 1, 0);

    private int attackAndGrabShipDurationMS = 0;

    private int latchedOnAndAttackingMS = 0;

    private int latchedOnAndAttackingDurationMS = 0;

    [Header("_____Phase completed_____\r")]
    [Tooltip("Time at which this phase is complete")]
    public BarTime completeTime = new BarTime(1, 1, 0);

    private int completeTimeMS = 0;


    [System.Serializable]
    public class FrankAnimEvent
    {
        [Tooltip("Name of this animation event")]
        public string eventName = "<give me a name!>";
        [Tooltip("The time for this animation event")]
        public BarTime animStartTime = new BarTime(1, 1, 0);
        private int eventTimeMS = 0;          // the anim time in milliseconds
        [Tooltip("Optional offset (can be negative) that is added to the anim time above, this allows for musical timing around animations who's 'main action' is part-way through the animation")]
        public int musicalTimingOffsetTimeMS = 0;
        [Tooltip("The string name of the trigger to activate for this event")]
        public string animTrigger = "trigger";

        [Tooltip("The delay in (ms) from the start of the animation until the 'detach' of the components is required.")]
        public int delayBeforeDetachMS = 0;
        private int detachEventTimeMS = 0;    // when, in milliseconds should we remove the base component from the Frank body
        [Tooltip("The delay in (ms) from the start of the animation until the 'throw' of the components is required.")]
        public int delayBeforeThrowMS = 0;
        private int throwEventTimeMS = 0;     // when, in milliseconds should we throw the removed components
        [Tooltip("Objects to detach and throw")]
        public Transform[] detachObjects;     // array of objects to remove from Frank's hierarchy during the animation if needs must
        [Tooltip("Node to attach to... ")]
        public Transform attachNode;
        [Tooltip("Effect manager for hull detach sparks (non-part)")]
        public StickyEffect hullDamagedByPartRemovalEffect;
        [Tooltip("Time taken from throw to hitting player in seconds")]
        public float partFlightTime = 5.0f;
        [Tooltip("Exponent applied to flight timer to compensate for reducing distance")]
        public float partFlightExp = 2.0f;
        [Tooltip("Fraction of the flight at which the collision occurs (slightly above zero so it hits the ship not camera)")]
        public float partCollisionFraction = 0.2f;
        [Tooltip("Vector that defines the initial direction of the throw.. can be used to subtely alter the trajectory...")]
        public Vector3 partInitialVelocity = Vector3.forward;
        [Tooltip("Effect manager for the detached parts")]
        public StickyEffect partDamageEffect;
        [Tooltip("Effect manager exploding parts (destroyed or rammed)")]
        public ExplosionManager partExplodeEffect;

        [Tooltip("Health points to remove from target victim when part removed (target victim set in main paintableBoss script)")]
        public float partHealthLoss = 20f;

        [Tooltip("Events that will be triggered once this stage is run.")]
        public UnityEngine.Events.UnityEvent eventsToTrigger;

        private bool hasAnimTriggered = false;    // flag to indicate we have already trigged the animation
        private bool hasDetached = false;         // flag to indicate we have already done the detachment
        private bool hasThrown = false;           // flag to indicate we have already done the part throwing

        private PaintableBoss damagedEntity;

        public PaintableBoss DamagedEntity
        {
            set
            {
                damagedEntity = value;
            }
        }

        /// <summary>
        /// Initialise the event, this done through the animation controller as it has access to the gametrack, we pass it through
        /// </summary>
        /// <param name="gameTrack"></param>
        public void Initialise(GameTrack gameTrack, PaintableBoss theEntityReceivingDamage)
        {
            eventTimeMS = musicalTimingOffsetTimeMS + gameTrack.tempoMap.GetMillisecondTimeFromBarTime(animStartTime);
            detachEventTimeMS = eventTimeMS + delayBeforeDetachMS;
            throwEventTimeMS = eventTimeMS + delayBeforeThrowMS;
            hasAnimTriggered = false;
            hasDetached = false;
            hasThrown = false;
            damagedEntity = theEntityReceivingDamage;
        }

        /// <summary>
        /// Checks if the anim for this event has already been triggered or if the trigger point has
        /// been arrived at - in which case the animation is triggered.
        /// </summary>
        /// <param name="animator"></param>
        /// <param name="musicTime"></param>
        /// <returns></returns>
        private bool HasAnimTriggered(Animator animator, int musicTime)
        {
            // The flag is cleared whenever music time falls before the event, so rewinding re-arms
            // the trigger. That makes each trigger fire once per pass through the event time.
            if (musicTime >= eventTimeMS)
            {
                if (!hasAnimTriggered)
                {
                    hasAnimTriggered = true;
                    animator.SetTrigger(animTrigger);
                }
            }
            else
            {
                hasAnimTriggered = false;
            }

            return hasAnimTriggered;
        }

        /// <summary>
        /// Checks if we need to detach and component from the parent hierarcy at t= 
        /// </summary>
        /// <param name="musicTime"></param>
        /// <returns></returns>
        private bool HasDetachTriggered(int musicTime)
        {
            // The comparison is strict, unlike the ">=" used for the animation. At exactly the
            // detach time nothing happens yet.
            if (musicTime > detachEventTimeMS)
            {
                if (!hasDetached)
                {
                    hasDetached = true;

                    // detach the hierarchy
                    if (detachObjects != null && attachNode != null)
                    {
                        if (damagedEntity != null)
                        {
                            // reduce the health of the ship as i did damage by removing a part..
                            damagedEntity.ReduceHealth(partHealthLoss);
                        }

                        if (eventsToTrigger != null)
                        {
                            eventsToTrigger.Invoke();
                        }

                        foreach (var obj in detachObjects)
                        {
                            if (hullDamagedByPartRemovalEffect != null)
                            {
                                // The hull spark is placed at the part's old parent and local
                                // position before the part is reparented. The order matters,
                                // because after reparenting those values refer to attachNode.
                                hullDamagedByPartRemovalEffect.CreateStickyEffect(obj.parent, obj.localPosition, Vector3.forward);
                            }
                            if (partDamageEffect != null)
                            {
                                partDamageEffect.CreateStickyEffect(obj, Vector3.zero, Vector3.forward);
                            }

                            // Reparenting to attachNode lets the part follow the animated node
                            // until it is thrown.
                            obj.parent = attachNode;
                        }
                    }
                }
            }
            else
            {
                hasDetached = false;
            }

            return hasDetached;
        }

        /// <summary>
        /// Checks if we need to throw a component from the parent hierarcy at t= 
        /// </summary>
        /// <param name="musicTime"></param>
        /// <returns></returns>
        private bool HasThrowTriggered(int musicTime)
        {
            if (musicTime > throwEventTimeMS)
            {
                if (!hasThrown)
                {
                    hasThrown = true;

                    // thrown the hierarchy
                    if (detachObjects != null && attachNode != null)
                    {
                        foreach (var obj in detachObjects)
                        {
                            // add the attack script to the root object in the throw chain
                            PartThrown pt = obj.gameObject.AddComponent<PartThrown>() as PartThrown;
                            pt.SetFlightCharacteristics(partFlightTime, partFlightExp, partCollisionFraction, partInitialVelocity);
                            pt.SetExplodeEffect(partExplodeEffect);
                            // throw away
                            obj.parent = obj.root;
                        }
                    }
                }
            }
            else
            {
                hasThrown = false;
            }

            return hasThrown;
        }

        public void Update(Animator animator, int musicTime)
        {
            // Detach and throw are only checked once the animation has fired, so their delays are
            // counted from the animation start time including the offset.
            if (HasAnimTriggered(animator, musicTime))
            {
                HasDetachTriggered(musicTime);
                HasThrowTriggered(musicTime);
            }
        }
    }

    public int GetEventMS(BarTime eventTime)
    {
        return gameTrack.tempoMap.GetMillisecondTimeFromBarTime(eventTime);
    }

    public int GetEventFinishMS(BarTime eventTime, BarTime duration)
    {
        int durationMS = gameTrack.tempoMap.GetDeltaTimeMS(eventTime, duration);
        return GetEventMS(eventTime) + durationMS;
    }

    public int GetEventFinishMS(BarTime eventTime, int durationMS)
    {
        return GetEventMS(eventTime) + durationMS;
    }

    public int GetEventStartMS(BarTime eventTimeEnd, BarTime duration)
    {
        // A backwards delta is used here because the duration ends at eventTimeEnd, and the tempo
        // before that point decides its length.
        int durationMS = gameTrack.tempoMap.GetBackwardsDeltaTimeMS(eventTimeEnd, duration);
        return GetEventMS(eventTimeEnd) - durationMS;
    }

    public int GetEventStartMS(BarTime eventTimeEnd, int durationMS)
    {
        return GetEventMS(eventTimeEnd) - durationMS;
    }

    public int GetDuration(BarTime eventTime1, BarTime eventTime2)
    {
        int timeMS1 = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(eventTime1);
        int timeMS2 = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(eventTime2);

        return timeMS2 - timeMS1;
    }


    private bool frankVisible = true;
    /// <summary>
    /// Renderers are only changed when visibility actually flips, which avoids touching every
    /// renderer on every call.
    /// </summary>
    private void FrankVisible(bool bVisible)
    {
        if (bVisible != frankVisible)
        {
            for (int i = 0; i < frankRenderers.Length; i++)
            {
                if (frankRenderers[i] != null)
                {
                    frankRenderers[i].enabled = bVisible;
                }
            }
            frankVisible = bVisible;
        }
    }

    [Header("_____Animation control_____\r")]
    [Tooltip("Name of the swimming animation trigger")]
    public string swimAnimTrigger = "Swim";
    [Tooltip("Repeat period of swim, in musical fraction")]
    public EBarFraction swimFraction = EBarFraction.quarter;
    [Tooltip("Name of the grabbing ship animation trigger")]
    public string grabAnimTrigger = "Grab";


    [Tooltip("Delay in ms from start of attack phase to animation starting")]
    public int grabAnimDelayMS = 2000;
    private float grabAnimDelayTimer = 0.0f;

    [Tooltip("Paintable Boss that receives damage from parts being removed")]
    public PaintableBoss damagedEntity;

    [Tooltip("Array of event times and animation triggers for removing parts")]
    public FrankAnimEvent[] eventArray;

    private int currentDurationMS = 0;       // the current duration of the current step
    private int currentDeltaMS = 0;          // the current time within the current step (up to duration)

    private bool endPointsCalculated = false;
    private Vector3 endPointOfDepthsToLurkingPath;
    private Vector3 endPointOfLurkingToAttackPath;
    private Vector3 startPointOfDepthsToLurkingPath;
    private Vector3 startPointOfLurkingToAttackPath;

    private Animator frankAnimator;
    private Renderer[] frankRenderers;
    private bool initialised = false;

    private GameTrack gameTrack;

    private FrankPathPhase currentPathPhase = FrankPathPhase.depths;

    bool Initialise()
    {
        if (!initialised)
        {
            useGUILayout = false;
            // Keeping the delay at least 1 ms makes the timer start positive on entering
            // lurk2attack, so the grab trigger is always scheduled.
            grabAnimDelayMS = Mathf.Max(grabAnimDelayMS, 1);
            frankRenderers = GetComponentsInChildren<Renderer>(true);
            SetPhase(FrankPathPhase.depths);
            // SetPhase(depths) does nothing here, because currentPathPhase already starts at
            // depths. Frank stays hidden until depth2lurk calls FrankVisible(true).
            FrankVisible(false);

            gameTrack = GameTrack.Get();
            if (gameTrack && gameTrack.IsInitialised)
            {
                frankAnimator = GetComponent<Animator>();

                // run through events array and initialise each event
                foreach (var e in eventArray)
                {
                    e.Initialise(gameTrack, damagedEntity);
                }

                if (lurkingToAttackPath == null)
                {
                    if (lurkingToAttackPathPrefab != null)
                    {
                        lurkingToAttackPath = Instantiate(lurkingToAttackPathPrefab);
                    }
                    else
                    {
                        Debug.LogError("path for lurkingToAttack has not been assigned!");
                    }
                }
                if (depthsToLurkingPath == null)
                {
                    if (depthsToLurkingPathPrefab != null)
                    {
                        depthsToLurkingPath = Instantiate(depthsToLurkingPathPrefab);
                    }
                    else
                    {
                        Debug.LogError("path for depthsToLurking has not been assigned!");
                    }
                }

                // Duration is measured from appearAtLurkingTime through the tempo map, so a tempo
                // change partway through alters the millisecond length.
                upFromDeepDurationMS = gameTrack.tempoMap.GetDeltaTimeMS(appearAtLurkingTime, upFromDeepDuration);
                appearAtLurkingTimeMS = GetEventMS(appearAtLurkingTime);
                // The rise is anchored to its end. If appearAtLurkingTime comes to 8000 ms and the
                // rise lasts 2000 ms, the rise starts at 6000 ms.
                upFromDeepTimeMS = appearAtLurkingTimeMS - upFromDeepDurationMS;

                attackTimeMS = GetEventMS(attackTime);
                // If attackTime comes before appearAtLurkingTime this value is negative.
                // GetCurrentFraction then returns 1 for lurking, because it treats a non-positive
                // duration as complete.
                lurkUnderShipDurationMS = attackTimeMS - appearAtLurkingTimeMS;
                attackAndGrabShipDurationMS = gameTrack.tempoMap.GetDeltaTimeMS(attackTime, attackAndGrabShipDuration);
                latchedOnAndAttackingMS = attackTimeMS + attackAndGrabShipDurationMS;

                completeTimeMS = GetEventMS(completeTime);
                // The attacking phase lasts from the end of the grab until completeTime. This
                // assumes completeTime comes after attackTime plus the grab duration.
                latchedOnAndAttackingDurationMS = completeTimeMS - latchedOnAndAttackingMS;

                // flag completed..
                initialised = true;
            }
        }
        return initialised;
    }


    /// <summary>
    /// Initialisation runs lazily from Update, because the game track may not be ready yet;
    /// Initialise keeps returning false until GameTrack reports IsInitialised.
    /// </summary>
    void Start()
    {
    }

    /// <summary>
    /// Check the time delta state for true start condition, specific to each state
    /// </summary>
    /// <param name="eventTimeMS"></param>
    /// <param name="phaseIfPositive"></param>
    /// <returns></returns>
    bool CheckStateByDeltaTime(int eventTimeMS, FrankPathPhase phaseIfPositive)
    {
        bool ret = false;
        // A strict "> 0" is used, so a phase only begins once music time is past its start, not on
        // it. currentDeltaMS is only refreshed for the phase that matched, which makes it the time
        // into the current phase.
        int deltaTimeMS = gameTrack.musicTime - eventTimeMS;
        if (deltaTimeMS > 0)
        {
            currentDeltaMS = deltaTimeMS;
            ret = true;
            if (currentPathPhase != phaseIfPositive)
            {
                SetPhase(phaseIfPositive);
            }
        }

        return ret;
    }

    /// <summary>
    /// Function to check the progress of Frank along his journey and to swith the path state along the way.
    /// </summary>
    void CheckStates()
    {
        // Phases are tested from the latest start time to the earliest, so the first one whose
        // start has passed wins. This means a jump in music time in either direction lands in the
        // right phase, and rewinding before upFromDeepTimeMS drops back to depths.
        if (!CheckStateByDeltaTime(completeTimeMS, FrankPathPhase.completed))     // state completed?
            if (!CheckStateByDeltaTime(latchedOnAndAttackingMS, FrankPathPhase.attacking))    // state latched on?
                if (!CheckStateByDeltaTime(attackTimeMS, FrankPathPhase.lurk2attack))     // state lurk to attack?
                    if (!CheckStateByDeltaTime(appearAtLurkingTimeMS, FrankPathPhase.lurking))     // state lurking?
                        if (!CheckStateByDeltaTime(upFromDeepTimeMS, FrankPathPhase.depth2lurk))   // state depth to lurk?
                            if (currentPathPhase != FrankPathPhase.depths)   // state depth?
                                SetPhase(FrankPathPhase.depths);


        if (currentPathPhase == FrankPathPhase.lurk2attack)
        {
            // Timer counts down in frame seconds rather than music time. The grab fires once, on
            // the first frame it goes below zero, and is only re-armed when lurk2attack is entered
            // again.
            if (grabAnimDelayTimer > 0)
            {
                grabAnimDelayTimer -= Time.deltaTime;
                if (grabAnimDelayTimer < 0)
                {
                    frankAnimator.SetTrigger(grabAnimTrigger);
                    grabAnimDelayTimer = 0;
                }
            }
        }
    }

    /// <summary>
    /// Turns the path position info into the old offset position for the object
    /// </summary>
    /// <returns></returns>
    Vector3 GetCurrentPathPositionAsOffset()
    {
        Vector3 offset = Vector3.zero;
        Vector3 attackToTargetOffset = endPointOfLurkingToAttackPath - startPointOfLurkingToAttackPath;

        // Each offset is relative to the attack position at the end of lurkingToAttackPath, so the
        // chain is depths, then lurk point, then attack point. The result is negated on return so
        // it can be used as localPosition.
        switch (currentPathPhase)
        {
            // While in the depths he sits at the start of the depths path, displaced by both full
            // path spans.
            case FrankPathPhase.depths:
                offset = attackToTargetOffset + (endPointOfDepthsToLurkingPath - startPointOfDepthsToLurkingPath);
                break;
            case FrankPathPhase.depth2lurk:
                offset = attackToTargetOffset + (endPointOfDepthsToLurkingPath - depthsToLurkingPath.GetPositionEx(GetCurrentFraction()));
                break;
            case FrankPathPhase.lurking:
                offset = attackToTargetOffset;
                break;
            case FrankPathPhase.lurk2attack:
                offset = endPointOfLurkingToAttackPath - lurkingToAttackPath.GetPositionEx(GetCurrentFraction());
                break;
            case FrankPathPhase.attacking:
                offset = Vector3.zero;
                break;
            case FrankPathPhase.completed:
            default:
                break;
        }

        return -offset;
    }

    /// <summary>
    /// retreives the end point so we can use it as an offset from the attack location
    /// </summary>
    void CalculateEndPoints()
    {
        // The end points are cached once, after both path instances report they are initialised.
        // Until then the offsets use zero vectors.
        if (!endPointsCalculated && depthsToLurkingPath.IsInitialised && lurkingToAttackPath.IsInitialised)
        {
            startPointOfDepthsToLurkingPath = depthsToLurkingPath.GetPositionEx(0);
            startPointOfLurkingToAttackPath = lurkingToAttackPath.GetPositionEx(0);
            endPointOfDepthsToLurkingPath = depthsToLurkingPath.GetPositionEx(1);
            endPointOfLurkingToAttackPath = lurkingToAttackPath.GetPositionEx(1);

            endPointsCalculated = true;
        }
    }

    /// <summary>
    /// Per frame update
    /// </summary>
    void Update()
    {
        // get set
        if (!initialised && !Initialise())
            return;

        // Read the time from the music
        // get current state (depth, lurk, attack) etc..
        CheckStates();

        // This runs after CheckStates, so the offsets used in the same frame may still be zero on
        // early frames.
        CalculateEndPoints();

        // update transform based upon path and time state.
        if (currentPathPhase != FrankPathPhase.depths && currentPathPhase != FrankPathPhase.completed)
        {
            transform.localPosition = GetCurrentPathPositionAsOffset();
        }

        // process anim event update
        foreach (var e in eventArray)
        {
            e.Update(frankAnimator, gameTrack.musicTime);
        }
    }

    /// <summary>
    /// return (0-1) position along current path, if duration == 0 then value is given as 1
    /// </summary>
    /// <returns></returns>
    float GetCurrentFraction()
    {
        float fraction = 1.0f;
        if (currentDurationMS > 0)
        {
            fraction = (float)currentDeltaMS / (float)currentDurationMS;
        }
        return fraction;
    }

    /// <summary>
    /// Animates the swimming of the creature
    /// </summary>
    void SwimPeriodically()
    {
        if (frankAnimator != null)
        {
            frankAnimator.SetTrigger(swimAnimTrigger);
        }
    }

    /// <summary>
    /// Sets the state of Frank for his journey and sets up the music event handlers as required
    /// </summary>
    /// <param name="phase"></param>
    void SetPhase(FrankPathPhase phase)
    {
        if (currentPathPhase != phase)
        {
            switch (phase)
            {
                case FrankPathPhase.depths:
                    currentDurationMS = 0;
                    break;
                case FrankPathPhase.depth2lurk:
                    FrankVisible(true);
                    // Swimming is tied to musical subdivisions while he rises and lurks. The
                    // handler is removed on entering lurk2attack, so reaching lurk2attack without
                    // passing through depth2lurk would remove a handler that was never installed.
                    GameTrack.InstallEventHandler(swimFraction, SwimPeriodically);
                    currentDurationMS = upFromDeepDurationMS;
                    break;
                case FrankPathPhase.lurking:
                    currentDurationMS = lurkUnderShipDurationMS;
                    break;
                case FrankPathPhase.lurk2attack:
                    // The delay is converted from milliseconds to seconds to match Time.deltaTime.
                    // For example, 2000 ms becomes 2.0 s.
                    grabAnimDelayTimer = grabAnimDelayMS / 1000.0f;
                    GameTrack.UninstallEventHandler(swimFraction, SwimPeriodically);
                    currentDurationMS = attackAndGrabShipDurationMS;
                    break;
                case FrankPathPhase.attacking:
                    currentDurationMS = latchedOnAndAttackingDurationMS;
                    break;
                case FrankPathPhase.completed:
                    currentDurationMS = 0;
                    break;
                default:
                    break;
            }
            currentPathPhase = phase;
        }

    }

}
