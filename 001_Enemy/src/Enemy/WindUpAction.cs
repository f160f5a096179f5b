/*
 * Plays a wind-up animation on the owning enemy unit for a bar-fraction duration, converted to
 * seconds at the current tempo when triggered. It then triggers a follow-up action, unless the
 * unit is destroyed or leaves the holding phase first; in that case it completes without the
 * follow-up.
 */
using UnityEngine;
using MIDITools;
using Enemy;



namespace Enemy
{
    public class WindUpAction : BaseAction
    {
        public MIDITools.EBarFraction windUpDuration;
        private float windUpDurationS = 1f;
        private float windUpTimerS = 1f;
        public BaseAction actionToTrigger;

        [Tooltip("Name of the animation to trigger when the unit starts their build up to the attack!")]
        public string windUpAnimation = "Curl";

        public override void Trigger()
        {
            GameTrack gameTrack = GameTrack.Get();

            if (gameTrack)
            {
                // Without a GameTrack the timer is not reset and keeps its earlier value.
                windUpDurationS = ((float)gameTrack.tempoMap.GetFractionMillisecondDuration(gameTrack.GetBarTime(), windUpDuration)) / 1000f;
                windUpTimerS = windUpDurationS;
            }

            theEnemyUnit.GetPlayer().TriggerHazard(gameObject, false);

            theEnemyUnit.PlayAnimation(windUpAnimation, true);

            base.Trigger();
        }
    
        void OnGUI()
        {
        }

        public override void Update()
        {
            base.Update();

            var gameTrack = GameTrack.Get();
            if (gameTrack && gameTrack.IsPaused())
            {
                return;
            }


            if (this.IsRunning)
            {
                // Any of these ends the action at once and skips the follow-up action.
                if (theEnemyUnit.IsDestroyed() || theEnemyUnit.Phase != MovementPhase.holding || theEnemyUnit.IsDestroyedButPerformingAction())
                {
                    this.actionState = ActionState.completedAction;
                }
                else
                {
                    windUpTimerS -= Time.deltaTime;

                    // Completes this action on the same frame the follow-up is triggered.
                    if (windUpTimerS <= 0f)
                    {
                        this.actionState = ActionState.completedAction;
                        TriggerAction(actionToTrigger);
                    }
                }
            }
        }

    }
}
