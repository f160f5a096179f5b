using UnityEngine;

/// <summary>
/// Holds enemy action behaviours which are performed at various movement phases.
/// </summary>

namespace Enemy
{
	// base class for enemy behaviours
	[System.Serializable]
	public abstract class BaseAction : MonoBehaviour
	{
		// state machine
		public enum ActionState
		{
			awaitingTrigger,
			processingAction,
			completedAction
		}

		// this writeable for the derived class
		protected ActionState actionState;

        private Vector3 lastPosition;
        private Vector3 velocity;

        public Vector3 Velocity
        {
            get { return velocity; }
        }
		
		public string actionName;
		[HideInInspector]
		public BaseUnit theEnemyUnit;

		public ActionState GetState()
		{
			return actionState;
		}

        public virtual void Disable()
        {
            actionState = ActionState.completedAction;
        }

		public bool IsRunning
		{
			get{ return actionState==ActionState.processingAction;}
		}

		public bool HasCompleted
		{
			get{ return actionState==ActionState.completedAction;}
		}

		/// <summary>
		/// Handing on marks this action completed before the next one starts; a null target leaves
		/// this action's state unchanged.
		/// </summary>
		public void TriggerAction(BaseAction actionToTrigger)
		{
			if(actionToTrigger)
			{
				actionState = ActionState.completedAction;
				actionToTrigger.Trigger();
			}
		}

		public virtual void Trigger()
		{
			actionState = ActionState.processingAction;
		}

		/// <summary>
		/// Every action starts awaiting a trigger, so IsRunning and HasCompleted are both false
		/// until Trigger or Disable is called.
		/// </summary>
		void Awake()
		{
			actionState = ActionState.awaitingTrigger;
		}

        public virtual void Orphaned()
        {

        }

        /// <summary>
        /// The parent unit is looked up only when nothing assigned it, so an explicitly set unit is
        /// kept.
        /// </summary>
        public virtual void Start()
		{
			if(theEnemyUnit==null)
				theEnemyUnit = GetComponentInParent<BaseUnit>();

            lastPosition = transform.position;
            velocity = Vector3.zero;
		}

		/// <summary>
		/// Velocity is position change since the previous frame divided by frame time, so units per
		/// second; with a 0.02 s frame and a 0.1 step, velocity is 5.
		/// </summary>
		public virtual void Update()
		{
            // velocity
            velocity = transform.position - lastPosition; // per second, not per frame
            // A zero deltaTime skips the division and leaves velocity as raw per-frame
            // displacement, which keeps it from blowing up.
            if (Time.deltaTime > 0f)
            {
                velocity /= Time.deltaTime;
            }

            lastPosition = transform.position;
        }
	}
}
