/*
 * Aims a tracking laser from an enemy unit at the player for a tempo-derived time with decreasing
 * lock strength, then hands off to a follow-up action. Start creates the laser hidden. Trigger
 * only proceeds while the unit is alive and holding; it then sets the timer, raises a hazard and
 * plays the charging sound. Update shows the laser and feeds it the unit's position and strength
 * until the timer ends or the unit stops qualifying, hiding it in both cases.
 */
using MIDITools;
using UnityEngine;

namespace Enemy
{
    public class LaserScanAction : BaseAction
    {
        float scanDurationS = 1.0f;
        float scanTimerS = 1.0f;
        TrackingLaser theLaser;
        public EBarFraction scanDuration = EBarFraction.quarter;
        public BaseAction actionToTrigger;

        public override void Start()
        {
            //Set initial action state
            base.Start();
            //Setting up the laser

            GameObject laser = new GameObject();
            laser.transform.parent = theEnemyUnit.transform;
            laser.name = "Tracking Laser";
            // The laser is bound to the player's transform as its target.
            theLaser = TrackingLaser.Create(theEnemyUnit.GetPlayer().transform);
            theLaser.sourcePosition = theEnemyUnit.transform.position;
            theLaser.gameObject.SetActive(false);
        }
        public override void Trigger()
        {
            //Aliens check
            if (theEnemyUnit.IsDestroyed() || theEnemyUnit.Phase != MovementPhase.holding || theEnemyUnit.IsDestroyedButPerformingAction())
            {
                //Not engaged...
                return;
            }
            GameTrack track = GameTrack.Get();
            if (track)
            {
                // Duration is measured from the current bar time.
                scanDurationS = track.tempoMap.GetFractionMillisecondDuration(track.GetBarTime(), scanDuration) / 1000f;
                scanTimerS = scanDurationS;
            }
            theEnemyUnit.GetPlayer().TriggerHazard(this.gameObject, false);
            base.Trigger();
            Settings _s = Settings.Get();
            if (_s && _s.enemySettings.chargingLaserSound != null)
            {
                _s.enemySettings.chargingLaserSound.Play();
            }
        }
        /// <summary>
        /// Hides the laser along with disabling the action.
        /// </summary>
        public override void Disable()
        {
            base.Disable();
            if (theLaser)
            {
                theLaser.gameObject.SetActive(false);
            }
        }

        public override void Update()
        {
            base.Update();
            GameTrack track = GameTrack.Get();
            if (track && track.IsPaused())
            {
                return;
            }
            if (IsRunning)
            {
                //Check...
                if (theEnemyUnit.IsDestroyed() || theEnemyUnit.Phase != MovementPhase.holding || theEnemyUnit.IsDestroyedButPerformingAction())
                {
                    // Ending early skips the follow-up action.
                    actionState = ActionState.completedAction;
                    theLaser.gameObject.SetActive(false);
                }
                else
                {
                    scanTimerS -= Time.deltaTime;
                    if (scanTimerS > 0)
                    {
                        //Scan amount...
                        float scanAmount = scanTimerS / scanDurationS;
                        //Set to active vars...
                        if (theLaser.gameObject.activeInHierarchy == false)
                        {
                            theLaser.gameObject.SetActive(true);
                        }
                        // Lock strength falls from 1 to 0 over the scan. For example, a 0.5 s scan
                        // with 0.125 s left gives 0.25.
                        theLaser.SetSourceAndLockStrength(theEnemyUnit.transform.position, scanAmount);
                    }
                    else
                    {
                        actionState = ActionState.completedAction;
                        theLaser.gameObject.SetActive(false);
                        // The follow-up is only triggered when the scan runs its full time.
                        TriggerAction(actionToTrigger);
                    }
                }
            }
        }
    }
}
