using UnityEngine;
using MIDITools;

namespace Enemy
{
	/// <summary>
	/// Waits a bar fraction, then triggers up to two follow-on actions. It ends early without
	/// triggering them if the unit is destroyed or leaves holding.
	/// </summary>
	public class DelayAction : BaseAction
	{		
		/// <summary>
		/// Overrides the "State machine" Start method to add functionality for this action.
		/// </summary>
		public override void Start ()
		{
			base.Start ();
		}

		/// <summary>
		/// The action to trigger after completion of this one.
		/// </summary>
		public BaseAction actionToTrigger;
		/// <summary>
		/// Optional second action to trigger
		/// </summary>
		[Tooltip("Optional second action to trigger")]
		public BaseAction secondAction;

		/// <summary>
		/// The delay duration.
		/// </summary>
		public EBarFraction delayDuration = EBarFraction.quarter;
		/// <summary>
		/// Computed at trigger time at the current bar, so the wait does not follow tempo changes
		/// after it starts.
		/// </summary>
		private float delayDurationS = 1f;
		private float delayTimerS = 1f;
		
		/// <summary>
		/// Overrides the "Trigger" method to add functionality for this action.
		/// </summary>
		public override void Trigger ()
		{
			GameTrack gameTrack = GameTrack.Get();
			if(gameTrack)
			{
				// not limited by game track time signature -- granted resolution there
				delayDurationS = gameTrack.tempoMap.GetFractionMillisecondDuration(gameTrack.GetBarTime(), delayDuration) / 1000f;
				// Without a game track the previous values are kept, which default to 1 second.
				delayTimerS = delayDurationS;
			}
			
			// The timer is set before base.Trigger, so it is ready when running begins.
			base.Trigger();
		}
		
		/// <summary>
		/// Overrides the "State machine" Stop method to add functionality for this action.
		/// </summary>
		public override void Disable ()
		{
			base.Disable ();
		}
		
		/// <summary>
		/// Overrides the "Monobehaviour" Update method to add functionality for this action.
		/// </summary>
		public override void Update ()
		{
			// execute "base class" default method
			base.Update ();
			
			// get the game track for logic.
			GameTrack gameTrack = GameTrack.Get ();
			if(gameTrack && gameTrack.IsPaused())
			{
				// no need while paused...
				return;
			}
			
			// are we watching?
			if(IsRunning)
			{
				bool terminateEarly = false;
				
				// test if the enemy has been destroyed
				if(theEnemyUnit != null)
				{
					// Dummy units keep waiting outside the holding phase, but being destroyed
					// still ends the wait for them.
					if(theEnemyUnit.IsDestroyed() || (theEnemyUnit.Phase != MovementPhase.holding && theEnemyUnit.dummyUnit == false))
					{								
						// Completes without triggering the follow-ons, so later spawns in the
						// chain are skipped.
						actionState = ActionState.completedAction;
						terminateEarly = true;
					}
				}
				
				// don't scan if we have a reason to "skip" this action, often used to avoid spawning new enemies after one killed us.
				if(terminateEarly == false)
				{
				
					// decrement charge timer
					delayTimerS -= Time.deltaTime;
					
					// Uses the deltaTime of the current frame, so the actual wait can exceed the
					// target by up to one frame.
					if(delayTimerS > 0)
					{
						// still waiting..
					}
					else
					{
						// mission complete!
						actionState = ActionState.completedAction;
						
						// invoke any other actions that are being held up by our firing splendidness!
						TriggerAction(actionToTrigger);
						
						// fire off a second action if we have one!
						if(secondAction != null)
						{
							// Fired after the main action, in the same frame.
							TriggerAction(secondAction);
						}
					}
				}
			}
		}
	}//** end of DelayAction ***
}
