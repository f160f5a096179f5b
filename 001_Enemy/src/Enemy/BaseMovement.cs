/*
 * Drives a wave of enemy units through three path stages (intro, holding and outro), timed from a
 * MIDI trigger. Start and every Update retry Initialise until the game track, the MIDI trigger and
 * the player are all ready. Initialise then converts the bar-time durations to milliseconds, finds
 * or creates shared path instances, clones the unit prefabs and sums the wave's total length. Each
 * Update reads elapsedTimeMS from the trigger, shows or hides the units as the wave enters or
 * leaves its active window, and calls the phase control once every unit is finished. Subclasses
 * call base.Update and then ask GetMovementPhase for each unit's phase and fraction so they can
 * place it.
 */
using System.Collections.Generic;
using UnityEngine;
using MIDITools;

namespace Enemy
{
    public abstract class BaseMovement : MonoBehaviour
    {
        // The midi trigger that uses a tempo map to describe the duration of the wave
        public MIDITools.MIDITrigger midiTrigger;

        // meteor wave isn't destroyed till all meteors are - which can be optionally sort of spread across multiple midi triggers.
        [Tooltip("This allows further phases to be triggered if there's time and this wave is destroyed completely.")]
        public WavePhaseControl phaseControl;

        // The path that the craft will follow - the speed of the craft will be such that it arrives at the end of the path at the end of the intro time period
        public SplineType pathMode = SplineType.followCameraPath;
        /// <summary>
        /// This is the prefab reference; the scene copy that is actually sampled is
        /// introPathInstance, which Initialise finds or creates. The holding and outro fields below
        /// follow the same pattern.
        /// </summary>
        public BasePath introPath;
        protected BasePath introPathInstance;
        public BarTime introDuration = new BarTime();
        /// <summary>
        /// Initialise fills this from introDuration through the MIDI trigger and also copies it
        /// into each unit it builds.
        /// </summary>
        protected int introDurationMS = 0;

        public BasePath holdingPath;
        protected BasePath holdingPathInstance;
        public BarTime holdingDuration = new BarTime();
        protected int holdingDurationMS = 0;


        /// <summary>
        /// Sets how many times the holding path is traversed during holdingDuration.
        /// GetMovementPhase multiplies the holding fraction by it and then wraps the result back
        /// into 0–1.
        /// </summary>
        public int holdingRepeats = 1;

        public BasePath outroPath;
        protected BasePath outroPathInstance;
        public BarTime outroDuration = new BarTime();
        protected int outroDurationMS = 0;

        /// <summary>
        /// The small explosions that might be spawned constantly for damaged elements..
        /// </summary>
        public global::ExplosionManager explosionManager;

        // The time the wave should arrive at a pin location..
        int timingOffsetMS = 0;

        /// <summary>
        /// Chooses which phase start the trigger time refers to. Initialise turns pinHolding into
        /// an offset equal to the intro duration and pinOutro into intro plus holding; any other
        /// value leaves the offset at 0.
        /// </summary>
        public TimingPin timingPin;

        /// <summary>
        /// This class never reads it; Loiter adds it to each unit's slot along the holding path.
        /// </summary>
        public float unitStartOffsetFraction = 0.0f;

        // Separation between each unit in the formation - this can be used for example to introduce units one by one at the same place.
        public EBarFraction unitSeparation = EBarFraction.none;
        /// <summary>
        /// Delay between the starts of successive units: unit n begins n times this many
        /// milliseconds after unit 0.
        /// </summary>
        int separationBetweenUnitsMS = 0;

        /// <summary>
        /// -1 means no time has been read yet. IsActive treats values from 0 up to, but not
        /// including, totalDurationForAllUnitsMS as the active window.
        /// </summary>
        protected int elapsedTimeMS = -1;    // The elapsed time since the start of the conga sequence

        /// <summary>
        /// Records whether the units were last shown, so Update only calls SetWaveActive when their
        /// visibility has to change.
        /// </summary>
        bool waveActiveFlag = false;

        protected GameTrack gameTrack = null;
     

        // The list of unit prefabs that get assigned to this wave, e.g. 5 craft could be added, they then get offset by the separation..
        public BaseUnit[] unitAssignments;

        /// <summary>
        /// True only while elapsed time lies in [0, totalDurationForAllUnitsMS) and the wave is not
        /// flagged as destroyed.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return ((elapsedTimeMS > -1) && (elapsedTimeMS < totalDurationForAllUnitsMS)) && (!waveDestroyed); 
            }
        }

        /// <summary>
        /// Relies on Initialise having filled units.
        /// </summary>
        public void SetWaveActive(bool activate)
        {
            waveActiveFlag = activate;
            foreach (var unit in units)
            {
                unit.Show(waveActiveFlag);
            }
        }

        PlayerMovement thePlayer = null;


        public PlayerMovement ThePlayer
        {
            get
            {
                return thePlayer;
            }
            set
            {
                thePlayer = value;
            }
        }

        protected BaseUnit[] units;
        /// <summary>
        /// Initialise sets this to intro + holding + outro plus one separation per built unit. For
        /// example, four units give 2000 + 4000 + 1000 + 4 × 500 = 9000 ms.
        /// </summary>
        protected int totalDurationForAllUnitsMS = 0;

        List<BaseUnit> unitConstructionList = null;
         
        bool initialised = false;
        public bool IsInitialised
        { get {return initialised;} }

        bool waveDestroyed = false;

        /// <summary>
        /// Destroys every unit that is not already destroyed. Player one's ship is told it was
        /// destroyed only if at least one unit was still alive.
        /// </summary>
        public void AllUnitsHitAndDestroyed()
        {
            bool wasActive = false;
            foreach (var unit in units)
            {
                if (!unit.IsDestroyed())
                {
                    unit.CollisionDestroyed();
                    wasActive = true;
                }
            }

            if (wasActive) PlayerMovement.FindPlayerMovement(PlayerNumber.playerOne).ShipDestroyed();
        }

        /// <summary>
        /// Returns false and sets nothing until GameTrack, the MIDI trigger and the player are all
        /// ready. Once it has succeeded, later calls return true at once without repeating the
        /// setup.
        /// </summary>
        public bool Initialise()
        {
            if (!initialised)
            {
                gameTrack = GameTrack.Get();
                
                if (gameTrack && gameTrack.IsInitialised)
                {
                    // Falls back to a MIDITrigger on the same object; if there is none, the error
                    // is logged on every retry.
                    if (midiTrigger == null)
                    {
                        midiTrigger = GetComponent<MIDITools.MIDITrigger>();
                        if (midiTrigger == null)
                        {
                            Debug.LogError("There's no MIDI trigger set for the Movement script of:  '" + gameObject.name +"', please either assign one or add the component MIDITrigger.");
                        }
                    }
                    
                    
                    if ((midiTrigger) && (midiTrigger.IsInitialised) && (thePlayer))
                    {
                        introDurationMS = midiTrigger.GetMillisecondsOffsetTime(introDuration);

                        holdingDurationMS = midiTrigger.GetMillisecondsOffsetTime(holdingDuration);

                        outroDurationMS = midiTrigger.GetMillisecondsOffsetTime(outroDuration);
                        // The separation is measured with the tempo map at the trigger's event
                        // time.
                        separationBetweenUnitsMS = gameTrack.tempoMap.GetFractionMillisecondDuration(midiTrigger.eventTriggerTime, unitSeparation);
                        

                        // Work out in milliseconds what the time should be in the sequence for the 
                        if (timingPin == TimingPin.pinHolding)
                        {
                            timingOffsetMS = introDurationMS;
                        }
                        else if (timingPin == TimingPin.pinOutro)
                        {
                            timingOffsetMS = introDurationMS + holdingDurationMS;
                        }

                        // spline instances can be reassigned...  

                        // Work out if the object with the required name exists already in the level...c
                        GameObject tempPaths = GameObject.Find("Temporary Paths");
                        if (tempPaths == null)
                        {
                            tempPaths = new GameObject("Temporary Paths");
                        }
                        // The search includes inactive children, so path instances that already
                        // exist under the shared 'Temporary Paths' object are found and reused.
                        BasePath[] paths = tempPaths.GetComponentsInChildren<BasePath>(true);

                        if (introPath == null) Debug.LogError("No intro path assigned for " + name);
                        introPathInstance = null;
                        // Path instances are matched by name, so waves that name the same intro
                        // prefab share one scene copy instead of each cloning its own.
                        foreach (var instance in paths)
                        {
                            if (instance.name == introPath.name)
                            {
                                 introPathInstance = instance;
                                 break;
                            }
                        }


                        if (introPathInstance == null)
                        {
                            // The clone keeps the prefab's name so later waves can find it, and is
                            // initialised right away so its positions can be sampled.
                            introPathInstance = Instantiate(introPath) as BasePath;
                            introPathInstance.name = introPath.name;
                            introPathInstance.transform.parent = tempPaths.transform;

                            introPathInstance.Initialise();
                        }

                        if (holdingPath == null) Debug.LogError("No holding path assigned for " + name);
                        holdingPathInstance = null;
                        foreach (var instance in paths)
                        {
                            if (instance.name == holdingPath.name)
                            {
                                holdingPathInstance = instance;
                                break;
                            }
                        }


                        if (holdingPathInstance == null)
                        {            
                            holdingPathInstance = Instantiate(holdingPath) as BasePath;
                            holdingPathInstance.name = holdingPath.name;
                            holdingPathInstance.transform.parent = tempPaths.transform;
                            holdingPathInstance.Initialise();
                        }

                        if (outroPath == null) Debug.LogError("No outro path assigned for " + name);
                        outroPathInstance = null;
                        foreach (var instance in paths)
                        {
                            if (instance.name == outroPath.name)
                            {
                                outroPathInstance = instance;
                                break;
                            }
                        }


                        if (outroPathInstance == null)
                        {                      
                            outroPathInstance = Instantiate(outroPath) as BasePath;
                            outroPathInstance.name = outroPath.name;
                            outroPathInstance.transform.parent = tempPaths.transform;
                            outroPathInstance.Initialise();
                        }
                        if (tempPaths != null)
                        {
                            // Hide the down the paths in a the 
                            holdingPathInstance.gameObject.transform.parent = tempPaths.transform;
                            outroPathInstance.gameObject.transform.parent = tempPaths.transform;
                        }

                       

                        unitConstructionList = new List<BaseUnit>();
                        // index advances for every slot, null ones included. This keeps UnitIndex
                        // equal to the unit's slot in unitAssignments, so a null slot leaves a
                        // timing gap in the line.
                        int index = 0;

                        foreach (var unit in unitAssignments)
                        {
                            if (unit != null)
                            {
                                GameObject go = Instantiate(unit.gameObject);
                                go.transform.parent = transform;

                                BaseUnit u = go.GetComponent<BaseUnit>();
                                u.UnitIndex = index;
                                // A unit's own explosion manager takes priority; the wave's
                                // manager is only a default.
                                if (u.explosionManager == null) u.explosionManager = explosionManager;
                                u.introDurationMS = introDurationMS;
                                u.holdingDurationMS = holdingDurationMS;
                                u.outroDurationMS = outroDurationMS;
                                unitConstructionList.Add(u);


                                // The suffix is the count of units built so far, so the third
                                // clone built is named 'Name  3'.
                                go.name = unit.name + "  " + unitConstructionList.Count.ToString();

                                Target target = go.GetComponent<Target>();
                                if (target)
                                {
                                    target.SetThePlayer(thePlayer);
                                }
                            }
                            index++;
                        }

                        waveActiveFlag = false;
                        units = unitConstructionList.ToArray();
                        // Hides every new unit until Update finds the wave inside its active
                        // window.
                        SetWaveActive(false);
                        // Reset to -1 so IsActive stays false until the first Update reads the
                        // trigger time.
                        elapsedTimeMS = -1;

                        // Calculate the duration of the entire conga line... 
                        totalDurationForAllUnitsMS = introDurationMS + holdingDurationMS + outroDurationMS + (separationBetweenUnitsMS * (units.Length));

                        waveDestroyed = false;


                        initialised = true;
                    }
                }
            }

            return initialised;
        }

        public void Start()
        {
            Initialise(); 
        }

        public void Update()
        {
            // Retries setup every frame; nothing below runs until Initialise has succeeded.
            if (!Initialise())
            {
                return;
            }

            /// Try to get elapse time relative to the timing pin...
            elapsedTimeMS = midiTrigger.GetEventTimeElapsedMS(-timingOffsetMS);

            // elapsedTimeMS has just been read with the pin offset negated; with pinHolding that
            // offset equals the intro duration.
            if (IsActive)
            {
                /// Check if All the craft are destroyed or completed, and if the
                /// the wave needs to finish early and start the next one

                // Check if all are deactivated, to check if the wave needs to finish early
                int finishedUnits = 0;
                foreach (var unit in units)
                {
                    if ((unit.IsDestroyed()) || (unit.IsDestroyedButPerformingAction()))
                    {
                        finishedUnits++;
                    }
                }
                // Destroyed units and units destroyed but still performing an action both count as
                // finished. Trigger is then called on every frame the wave stays active, but
                // WavePhaseControl only acts on the first call.
                if (finishedUnits >= units.Length)
                {
                    if (phaseControl != null)
                    {
                        phaseControl.Trigger();
                    }
                }
                else
                {
                    if (!waveActiveFlag) SetWaveActive(true);
                }


            }
            else
            {
                // Outside the window the units are hidden once, when the flag shows they were
                // visible.
                if (waveActiveFlag) SetWaveActive(false);
            }


        }

        /// <summary>
        /// Maps wave time to a phase and a 0–1 fraction for one unit, delaying unit n by n
        /// separations. For example, with a separation of 500, index 2 and elapsed 1800, relative
        /// time is 800 ms; with a 1000 ms intro that is the intro at fraction 0.8. The method also
        /// shows the unit when it enters the intro and hides it once it completes.
        /// </summary>
        public virtual MovementPhase GetMovementPhase(int unitIndex, out float phaseFraction )
        {
            phaseFraction = 0.0f;

            MovementPhase phase = MovementPhase.not_yet_active;


            // Find the unit with the index supplied
            BaseUnit unit = null;

            // Linear search by UnitIndex; an index that matches no unit, such as a null slot,
            // returns not_yet_active.
            foreach (var candidate in units)
            {
                if (candidate.UnitIndex == unitIndex)
                {
                    unit = candidate;
                    break;
                }
            }

            if (unit == null)
            {
                phaseFraction = 0.0f;
                return MovementPhase.not_yet_active;
            }


            int relativeTimeElapsed = elapsedTimeMS - (unitIndex * separationBetweenUnitsMS);
            
           if (relativeTimeElapsed < 0)
           {
               phase = MovementPhase.not_yet_active;

               if (unit.gameObject.activeInHierarchy) unit.Show(false);
           }
           else
           if (relativeTimeElapsed < introDurationMS)
           {
               phase = MovementPhase.intro;
               phaseFraction = ((float)relativeTimeElapsed / (float)introDurationMS);

               if (unit.gameObject.activeInHierarchy == false) unit.Show(true);
           }
           else
           if (relativeTimeElapsed < introDurationMS + holdingDurationMS)
           {
               phase = MovementPhase.holding;
               // The fraction is scaled by holdingRepeats and then wrapped. With 2 repeats, 4000
               // ms of holding and 2000 ms into it, 2 × 2000 / 4000 = 1.0 wraps to 0, the start of
               // the second lap.
               phaseFraction = ((float)holdingRepeats * ((float)(relativeTimeElapsed - introDurationMS) )/ (float)holdingDurationMS);

               phaseFraction = Mathf.Repeat(phaseFraction, 1.0f);
           }
           else
           if (relativeTimeElapsed < introDurationMS + holdingDurationMS + outroDurationMS)
           {
               phase = MovementPhase.outro;
               phaseFraction = (float)(relativeTimeElapsed - introDurationMS - holdingDurationMS) / outroDurationMS;
           }
           else
           {
               phase = MovementPhase.completed;
               if (unit.gameObject.activeInHierarchy) unit.Show(false);
           }

            // A retreating unit overrides the timed result: its own RetreatFraction drives the
            // outro, and above 0.99 it reports completed.
            if (unit.IsRetreating)
            {
                phase = MovementPhase.outro;
                phaseFraction = unit.RetreatFraction;
                if (phaseFraction > 0.99f)
                {
                    phase = MovementPhase.completed;
                }
            }

           return phase;

        }

    

    }
}
