using UnityEngine;

namespace Enemy
{
    /// <summary>
    /// Triggers itself on Start so its follow-up runs as soon as the unit is activated.
    /// </summary>
    public class OnActivatedAction : BaseAction
    {
        public BaseAction actionToTrigger;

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
            // Re-triggering every running frame keeps the chained action alive in parallel.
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
