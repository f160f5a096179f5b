/*
 * Starts the waves that are direct children of this object early, once a wave pointing at this
 * control reports that all its units are finished. Start gathers those child waves, and Initialise
 * reads the expiry bar time as milliseconds from the game track's tempo map. Trigger acts only
 * once. For each wave it takes the current music time plus the wave's pin offset, adds one step of
 * nextActivation and snaps the result down to that grid. If the result falls before the expiry
 * time, it moves the wave's MIDI trigger to that time and activates the wave.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Enemy
{
    [System.Serializable]
    public class WavePhaseControl : MonoBehaviour
    {
        [Tooltip("Next wave to start on the next occurrance of this fractional beat...")]
        public MIDITools.EBarFraction nextActivation = MIDITools.EBarFraction.half;

        [Tooltip("If the current time is above this, the phase won't start.")]
        public MIDITools.BarTime expiryTime;
        /// <summary>
        /// Stays 0 until the game track is ready; Update retries Initialise until then.
        /// </summary>
        int expiryTimeMS = 0;

        List<Enemy.BaseMovement> enemyWaveList;

        GameTrack gameTrack;

        bool triggered = false;

        bool initialised = false;

        bool Initialise()
        {
            // Also clears the trigger latch, but Update only calls this while initialisation has
            // not yet succeeded.
            triggered = false;

            gameTrack = GameTrack.Get();

            if (gameTrack && gameTrack.IsInitialised)
            {
                expiryTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(expiryTime);
                initialised = true;
            }
            return initialised;
        }

        // Use this for initialization
        void Start() {


            enemyWaveList = new List<Enemy.BaseMovement>();

            Enemy.BaseMovement[] waveScripts = this.GetComponentsInChildren<Enemy.BaseMovement>(true);

            foreach (var wave in waveScripts)
            {
                // Only immediate children count; waves nested deeper are left out.
                if (wave.transform.parent == this.transform)
                {
                    enemyWaveList.Add(wave);
                }
            }

            triggered = false;

            Initialise();

        }

        /// <summary>
        /// Moves the start so that a wave's pinned phase, rather than its intro, lines up with the
        /// snapped time. pinHolding adds the intro length and pinOutro adds intro plus holding,
        /// both measured from the current bar time; other pins add 0.
        /// </summary>
        public int GetWaveOffsetTimeMS(BaseMovement wave)
        {
            int ret = 0;
            /// Try to get elapse time relative to the timing pin...
            if (wave.timingPin == TimingPin.pinHolding)
            {
                ret = gameTrack.tempoMap.GetDeltaTimeMS(gameTrack.GetBarTime(), wave.introDuration);
            }
            else

            if (wave.timingPin == TimingPin.pinOutro)
            {
                ret = gameTrack.tempoMap.GetDeltaTimeMS(gameTrack.GetBarTime(), wave.introDuration) +  gameTrack.tempoMap.GetDeltaTimeMS(gameTrack.GetBarTime(), wave.holdingDuration);
            }
            return ret;
        }

        /// <summary>
        /// Called when the wave is destroyed early.
        /// </summary>
        public void Trigger()
        {
            if (triggered == false)
            {
                triggered = true; // only trigger each one once...

                // Compute next time for the wave to activate
                foreach (var wave in enemyWaveList)
                {
                    // Add the offset e.g.
                    int offset = GetWaveOffsetTimeMS( wave);


                    int time = gameTrack.musicTime + offset;
                    // Music time is in milliseconds, so it is multiplied by 1000 for the
                    // microsecond lookup.
                    MIDITools.BarTime barTime = gameTrack.tempoMap.GetBarTimeAtMicroseconds(time * 1000);
                  

                    MIDITools.BarTime deltaTime;
                    switch (nextActivation)
                    {
                       
                        case MIDITools.EBarFraction.whole: deltaTime = new MIDITools.BarTime(1, 0, 0.0f); break;
                        case MIDITools.EBarFraction.half: deltaTime = new MIDITools.BarTime(0, 2, 0.0f); break;
                        case MIDITools.EBarFraction.quarter: deltaTime = new MIDITools.BarTime(0, 1, 0.0f); break;
                        case MIDITools.EBarFraction.eighth: deltaTime = new MIDITools.BarTime(0, 0, 0.5f); break;
                        case MIDITools.EBarFraction.sixteenth: deltaTime = new MIDITools.BarTime(0, 0, 0.25f); break;
                        case MIDITools.EBarFraction.thirtysecond: deltaTime = new MIDITools.BarTime(0, 0, 0.125f); break;
                        default: deltaTime = new MIDITools.BarTime(1, 0, 0.0f); break;
                    }


                    // Adding a full step before snapping down puts the result on a later grid
                    // point rather than the current one.
                    MIDITools.BarTime nextEventTime = gameTrack.tempoMap.AddBarTimeToBarTime(barTime, deltaTime);

                    switch (nextActivation)
                    {
                        default:
                        case MIDITools.EBarFraction.whole:
                            {
                                // Whole: snaps to the first beat of the bar with no fraction.
                                nextEventTime.beat = 1;
                                nextEventTime.frac = 0;
                            }
                            break;
                        case MIDITools.EBarFraction.half:
                            {
                                // Half: beats count from 1 and snap down to beat 1 or 3. For
                                // example, beat 4 gives 1 + 2 × (3 / 2) = 3, and beat 2 gives 1.
                                nextEventTime.beat = 1 + (2 * ((nextEventTime.beat-1) / 2));
                                nextEventTime.frac = 0;
                            }
                            break;
                        case MIDITools.EBarFraction.quarter:
                            {
                                nextEventTime.frac = 0;
                            }
                            break;
                        case MIDITools.EBarFraction.eighth:
                            {
                                // Truncates frac to a multiple of 1/8, so 0.7 becomes (int)5.6 =
                                // 5, then 0.625; the sixteenth and thirtysecond cases do the same
                                // with 16 and 32.
                                int asInt = (int)(nextEventTime.frac *  8);
                                nextEventTime.frac = asInt / 8.0f;
                            }
                            break;
                        case MIDITools.EBarFraction.sixteenth:
                            {
                                int asInt = (int)(nextEventTime.frac * 16);
                                nextEventTime.frac = asInt / 16.0f;
                            }
                            break;
                        case MIDITools.EBarFraction.thirtysecond:
                            {
                                int asInt = (int)(nextEventTime.frac * 32);
                                nextEventTime.frac = asInt / 32.0f;
                            }
                            break;

                    }

                    int ms = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(nextEventTime);

                    // A wave whose snapped start is at or past the expiry time is not started.
                    if (ms < expiryTimeMS)
                    {
                        MIDITools.MIDITrigger trigger = wave.gameObject.GetComponent<MIDITools.MIDITrigger>();
                        if (trigger)
                        {
                            trigger.eventTriggerTime = nextEventTime;
                            // The wave's trigger receives the new event time and is reinitialised
                            // before the wave object is activated.
                            trigger.Initialise();
                        }

                        wave.gameObject.SetActive(true);
                    }
                }
            }
        }

        // Update is called once per frame
        void Update() {
            if ((initialised == false) && (Initialise() == false))
            {
                return;
            }
        }
    }
}
