/*
 * Triggers itself in Start, then on every running frame while the unit is holding it re-triggers
 * the follow-up action and plays the holding animation.
 */
using UnityEngine;

namespace Enemy
{
    public class OnHoldingAction : BaseAction
    {
        public BaseAction actionToTrigger;
        [Tooltip("The animation to play once this unit goes into the holding phase...")]
        public string holdingAnimation = "OnHold";

        void Start()
        {
            //Set initial action state
            base.Start();
            //Trigger on start...
            Trigger();
            return;
        }
        void Update()
        {
            base.Update();
            //Triggers action in _paralell_, therefore _must_ be looped!
            if (IsRunning && actionToTrigger != null)
            {
                // Outside the holding phase nothing happens, so the follow-up waits for the unit
                // to reach holding.
                if (theEnemyUnit.Phase == MovementPhase.holding)
                {                    
                    TriggerAction(actionToTrigger);
                    theEnemyUnit.PlayAnimation(holdingAnimation, true);                
                }
            }
        }
    }
}
