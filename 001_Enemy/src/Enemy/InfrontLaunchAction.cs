/*
 * Spawns a ring of projectile copies around a gather point and releases them one at a time on a
 * beat-derived interval, then hands control to a follow-up action. Start builds the entries once:
 * each non-null prefab is instantiated, made inactive, parented under the gather point and given a
 * circular formation offset. Trigger converts the spawn interval to seconds from the tempo map,
 * resets the counter and fires the first launch at once. Update then counts the timer down and
 * calls LaunchNextProjectile whenever it drops below zero. The call after the last glob marks the
 * action complete and triggers actionToTrigger.
 */
using MIDITools;
using System.Collections.Generic;
using UnityEngine;

namespace Enemy
{
    public class InfrontLaunchAction : BaseAction
    {
        [Tooltip("The 'BaseAction' to trigger on completion of this action.")]
        public BaseAction actionToTrigger;
        [Tooltip("Array of prefabbed GlobProjectiles, none represents an 'empty' slot and can be used to create patterns.")]
        public GlobProjectile[] theGlobPrefabArray;
        [Tooltip("Successive launches rotate anti-clockwise around the gatherPoint, rather than clockwise.")]
        public bool launchAntiClockwise;
        [Tooltip("This object is the location around which the globs will congregate before attacking (eg an empty gameObject attached infront of the main camera!)")]
        public Transform gatherPoint;
        /// <summary>
        /// Holds one entry per non-null prefab, in array order, so it can be shorter than the
        /// array; it is only created when the prefab array has elements.
        /// </summary>
        List<GlobProjectileEntry> theGlobEntries;
        [Tooltip("The radial-distance out from the gatherPoint that each glob will hold at before attacking (match to reticle extents).")]
        public float range = 0.5f;
        [Tooltip("Vector that is used to bias the direction of emission (usually the velocity direction only).")]
        public Vector3 spewDirectionAdjust = Vector3.zero;
        [Tooltip("Multiplier used to increase the amount of throw given to globs.")]
        public float throwEffort = 1.0f;
        [Tooltip("Time taken between successive glob launches, 'none' represents simultaneous launch.")]
        public MIDITools.EBarFraction spawnInterval = MIDITools.EBarFraction.quarter;
        /// <summary>
        /// Recomputed on each Trigger from the tempo map at the parent trigger's event time; it
        /// keeps its previous value when no parent MIDITrigger is found.
        /// </summary>
        float spawnIntervalS;
        [Tooltip("Time taken from launch to reach the holding pattern around the gatherPoint.")]
        public EBarFraction launchDuration = EBarFraction.quarter;
        [Tooltip("Time taken at the 'gatherPoint' essentially the holding period whilst the user has good targetting ability.")]
        public EBarFraction buildUpDuration = EBarFraction.quarter;
        [Tooltip("Time taken for the attack on the player once the globs leave the build-up phase.")]
        public EBarFraction attackDuration = EBarFraction.half;
        bool launching = false;
        /// <summary>
        /// Index of the next entry to launch; reaching the entry count makes the next call finish
        /// the action.
        /// </summary>
        int numberLaunched = 0;
        /// <summary>
        /// Counts down in Update; it is refilled to the full interval after every call to
        /// LaunchNextProjectile.
        /// </summary>
        float spawnTimerS = 0;

        public override void Start()
        {
            //Set initial action state
            base.Start();

            if (theGlobPrefabArray.Length > 0)
            {
                theGlobEntries = new List<GlobProjectileEntry>();
                //Angle between projectiles, powering through the array from 0
                float angleStep = Mathf.PI * 2 / theGlobPrefabArray.Length;
                //Angle step modification by 'anti-clockwise' setting
                if (launchAntiClockwise)
                {
                    // Negating the step walks the ring the other way. For example, four slots give
                    // steps of pi/2, so the offsets are (0,r), (r,0), (0,-r), (-r,0) clockwise,
                    // and mirrored in x when anti-clockwise.
                    angleStep *= -1;
                }
                //Initial angle
                float angle = 0;
                //Instantiate array entries
                foreach (GlobProjectile gp in theGlobPrefabArray)
                {
                    // A null slot adds no entry but the angle still advances below, leaving a gap
                    // in the formation.
                    if (gp != null)
                    {
                        GlobProjectileEntry gpe = new GlobProjectileEntry();
                        gpe.theGlob = GameObject.Instantiate<GlobProjectile>(gp);
                        // Parenting to the gather point makes the glob follow it, which is why
                        // launch positions are given relative to it.
                        gpe.theGlob.transform.parent = gatherPoint.transform;
                        gpe.theGlob.SetThePlayer(theEnemyUnit.GetPlayer());
                        // Kept inactive until its turn in LaunchNextProjectile.
                        gpe.theGlob.gameObject.SetActive(false);
                        //Initial throw vector
                        gpe.throwVector = Vector3.forward;
                        //formation offset vector
                        gpe.formationOffset = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle), 0) * range;
                        //Add to list
                        theGlobEntries.Add(gpe);
                    }
                    //Progress around circle
                    angle += angleStep;
                }
            }
            //Start not launching
            launching = false;
            numberLaunched = 0;
        }
        /// <summary>
        /// Either launches the entry at numberLaunched or, once every entry is out, ends the
        /// action. In both cases the timer is rearmed, so completion comes one interval after the
        /// last launch.
        /// </summary>
        void LaunchNextProjectile()
        {
            if (numberLaunched < theGlobEntries.Count)
            {
                //Play state values...
                MIDITrigger myTrigger = GetComponentInParent<MIDITrigger>();
                // Without a parent MIDITrigger nothing launches and numberLaunched does not
                // advance, so the same entry is retried each interval.
                if (myTrigger)
                {
                    GameTrack track = GameTrack.Get();
                    // All three durations are measured from the trigger's event time, so they
                    // follow the tempo at that point in the track.
                    int launchDurationMS = track.tempoMap.GetFractionMillisecondDuration(myTrigger.eventTriggerTime, launchDuration);
                    int buildupDurationMS = track.tempoMap.GetFractionMillisecondDuration(myTrigger.eventTriggerTime, buildUpDuration);
                    int attackDurationMS = track.tempoMap.GetFractionMillisecondDuration(myTrigger.eventTriggerTime, attackDuration);
                    GlobProjectile gp = theGlobEntries[numberLaunched].theGlob;
                    // Launch position is relative to the gather point, matching the glob's
                    // parenting.
                    Vector3 launchPosition = transform.position - gatherPoint.position;
                    Vector3 externalVelocity = Vector3.zero;
                    // Scales the throw by effort and launch time. For example, throwEffort 1 with
                    // a 500 ms launch gives 0.5.
                    float scaler = throwEffort * launchDurationMS / 1000f;
                    gp.gameObject.SetActive(true);
                    // The formation offset is passed as the third argument, added to a zero
                    // external velocity.
                    gp.Launch(launchPosition, (Velocity + spewDirectionAdjust) * scaler, externalVelocity + theGlobEntries[numberLaunched].formationOffset, launchDurationMS, buildupDurationMS, attackDurationMS);
                    numberLaunched++;
                }
            }
            else
            {
                //Flag launch complete...
                launching = false;
                //Triggers action in _sequntially_
                actionState = ActionState.completedAction;
                // Completion is only reached through a timer tick after all entries have launched.
                TriggerAction(actionToTrigger);
            }
            //Time to launch for...
            spawnTimerS = spawnIntervalS;
        }
        /// <summary>
        /// Refreshes the interval, restarts the launch sequence from the first entry and launches
        /// it immediately.
        /// </summary>
        public override void Trigger()
        {
            //Play state values...
            MIDITrigger myTrigger = GetComponentInParent<MIDITrigger>();
            if (myTrigger)
            {
                GameTrack track = GameTrack.Get();
                //Passed in as seconds value
                spawnIntervalS = (track.tempoMap.GetFractionMillisecondDuration(myTrigger.eventTriggerTime, spawnInterval) / 1000f);
            }
            //Set launch
            launching = true;
            // Resetting lets a repeated trigger relaunch the same globs from the start.
            numberLaunched = 0;
            //Initial launch
            LaunchNextProjectile();
            // Called after the first launch, so that launch happens before the base state change.
            base.Trigger();
        }
        public override void Update()
        {
            base.Update();
            GameTrack track = GameTrack.Get();
            // While the track is paused the spawn timer is frozen.
            if (track && track.IsPaused())
            {
                return;
            }
            if (IsRunning)
            {
                if (launching)
                {
                    spawnTimerS -= Time.deltaTime;
                    // The check is strictly below zero. Any overshoot is dropped because the next
                    // launch resets the timer to the full interval.
                    if (spawnTimerS < 0)
                    {
                        LaunchNextProjectile();
                    }
                }

            }
        }

    }
}
