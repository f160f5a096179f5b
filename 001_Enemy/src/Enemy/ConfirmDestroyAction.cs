using UnityEngine;

namespace Enemy
{
	/// <summary>
	/// Destroys its own unit when triggered, then passes on to actionToTrigger while running.
	/// </summary>
	public class ConfirmDestroyAction : BaseAction 
	{		
		/// <summary>
		/// Overrides the "Monobehaviour" Start method to add functionality for this action.
		/// </summary>
		void Start ()
		{
			// execute "base class" default method
			base.Start ();
		}

		/// <summary>
		/// The action to trigger after completion of this one, should be a callback to unit itself to trigger Destroyed...
		/// </summary>
		public BaseAction actionToTrigger;
		
		/// <summary>
		/// Overrides the "Trigger" method to add functionality for this action.
		/// </summary>
		public override void Trigger ()
		{
			// execute "base class" default method
			base.Trigger ();
			
			// get out of jail for free card!
			theEnemyUnit.Destroyed(theEnemyUnit.GetComponent<Target>());
		}
		
		
		/// <summary>
		/// Overrides the "Monobehaviour" Update method to add functionality for this action.
		/// </summary>
		void Update ()
		{
			// execute "base class" default method
			base.Update ();
			
			// if triggered, process end action
			if(IsRunning && actionToTrigger != null)
			{
				// Called every frame while running; completion is left to TriggerAction or to the
				// base class.
				TriggerAction(actionToTrigger);
			}
		}
	}//** end of "ConfirmDestroyAction" Class **
}
