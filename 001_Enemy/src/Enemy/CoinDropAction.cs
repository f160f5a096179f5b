using UnityEngine;

namespace Enemy
{
	/// <summary>
	/// Spawns one collectable at the unit and completes at once, in the same call.
	/// </summary>
	public class CoinDropAction : BaseAction 
	{
		// prefab reference... resources is smart enough to link from settings etc...
		/// <summary>
		/// The collectable (prefab). e.g. coin or blocks etc
		/// </summary>
		public Collectable theCollectable;
		
		/// <summary>
		/// The action to trigger after completion of this one.
		/// </summary>
		public BaseAction actionToTrigger;
		
		/// <summary>
		/// Overrides the "Trigger" method to add functionality for this action.
		/// </summary>
		public override void Trigger ()
		{
			// make sure they are around, we can use our enemy unit - lucky girl!
			if(theCollectable != null)
			{
				// first off clothespegs come in pairs... snap
				Collectable col = Object.Instantiate(theCollectable) as Collectable;
	
				// this is how we "set the logical parent" of the pickup
				// which allows it to rotate into position when shooting off the pickup unit...
				col.Setup(theEnemyUnit.transform, theEnemyUnit.GetPlayer());
			}
			
			// update our action state before we invoke the next action in the flow
			actionState = ActionState.completedAction;
			
			// invoke any other actions that are being held up by our firing splendidness!
			TriggerAction(actionToTrigger);
			
			// execute "base class" default method
			base.Trigger ();
		}
	}//** end of "CoinDropAction" Class **
}
