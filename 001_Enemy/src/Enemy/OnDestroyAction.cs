using UnityEngine;

namespace Enemy
{
    /// <summary>
    /// Runs its follow-up after the unit is destroyed while holding the unit alive long enough to
    /// perform it.
    /// </summary>
    public class OnDestroyAction : BaseAction
    {
        public BaseAction actionToTrigger;

        void Start()
        {
            //Set initial action state
            base.Start();
        }
        /// <summary>
        /// The target argument is not used; it only matches the shape of a destroyed callback.
        /// </summary>
        public void TriggerWithTarget(Target target)
        {
            //Sets action as triggered...
            Trigger();
        }
        public override void Trigger()
        {
            //Sets action as triggered...
            base.Trigger();
            //Indicates to unit that it should remain alive even though it's in destroyed phase!
            theEnemyUnit.SetDestroyedButPerformingAction();
        }
        void Update()
        {
            base.Update();
            //Triggers action in _paralell_, therefore _must_ be looped!
            if (IsRunning)
            {
                if (actionToTrigger != null)
                {
                    TriggerAction(actionToTrigger);
                }
            }
        }
    }
}
