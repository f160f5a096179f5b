using UnityEngine;
using System.Collections.Generic;
using MIDITools;

namespace Enemy
{
	/// <summary>
	/// Entry to gather a percurser MIDI launch vector to a projectile
	/// </summary>
	public class ProjectileEntry
	{
		/// <summary>
		/// Instantiated at Start, hidden, and parented to this action's parent.
		/// </summary>
		public Projectile theProjectile;
		/// <summary>
		/// Offset of length range from the first launch position; its direction is spaced evenly
		/// around the circle.
		/// </summary>
		public Vector3 launchVector;
	}
	/// <summary>
	/// Launches one projectile from each prefab in turn, one per spawn interval, to points evenly
	/// spaced on a circle around the unit. It completes once all have been launched.
	/// </summary>
	public class CircularLaunchAction : BaseAction
	{
		/// <summary>
		/// Null slots create no projectile but still take up an angle step, leaving a gap in the
		/// circle.
		/// </summary>
		public Projectile[] theProjectilePrefabArray; // we get the count of these to divide the circle evenly

		[Tooltip("The animation to play as the unit launches it's missiles...")]
		public string launchAnimation = "Rotate_attack"; // attack right at the start

		private List<ProjectileEntry> theProjectileEntries;

		public EBarFraction spawnInterval = EBarFraction.quarter;
		private float spawnIntervalS;
		private float spawnTimerS;

		// when we trigger ourselves these actions are launced
		public EBarFraction launchDuration = EBarFraction.quarter;
		public EBarFraction buildUpDuration = EBarFraction.quarter;
		/// <summary>
		/// Resolved against the parent MIDITrigger's event time for each launch, not at Start.
		/// </summary>
		public EBarFraction attackDuration = EBarFraction.half; // 2 beats

		public Vector3 direction = Vector3.up;
		public float range = 0.5f;
		public Vector3 launchOffset;
		/// <summary>
		/// When true, every projectile in a volley aims around the position of the first launch.
		/// When false, each aims around the position at its own launch.
		/// </summary>
		public bool fixedLaunchPosition = false;
		
		public bool launchAntiClockwise = false;

		/// <summary>
		/// Handle destroying our unused projectiles
		/// </summary>
		public override void Orphaned()
		{
			// execute "base class" default method
			base.Orphaned ();
			
			// sanity check
			if(theProjectileEntries != null)
			{
				// Process each projectile in list...
				foreach(ProjectileEntry pe in theProjectileEntries)
				{
					// Only projectiles that were created get orphaned; null prefab slots never had
					// an entry added.
					if(pe != null && pe.theProjectile != null)
					{
						// orphan the projectile
						pe.theProjectile.Orphaned();
					}
				}
			}
		}

		private Vector3 firstLaunchPosition;
		private bool firstLaunched;
		
		/// <summary>
		/// Overrides the "Monobehaviour" Start method to add functionality for this action.
		/// </summary>
		public override void Start ()
		{
			// execute "base class" default method
			base.Start ();
			
			// Leaves theProjectileEntries null if the array is empty; LaunchNextProjectile assumes
			// the list exists.
			if(theProjectilePrefabArray.Length > 0)
			{
				// create the list of projectile entries
				theProjectileEntries = new List<ProjectileEntry>();
				
				// How many radians of rotation to spin the prefab vector on ...
				float singleRotationDegrees = 2f * Mathf.PI / theProjectilePrefabArray.Length;
	
				// negative rotation is anti-clockwise...
				if(launchAntiClockwise)
				{
					// With the Sin/Cos mapping below, a positive step turns clockwise from north,
					// so flipping the sign turns anti-clockwise.
					singleRotationDegrees *= -1f;
				}
				
				// base launch vector (north)
				float rads = 0;
				
				// Process each projectile in list...
				foreach(Projectile p in theProjectilePrefabArray)
				{
					if(p != null)
					{
						// create entry block
						ProjectileEntry pe = new ProjectileEntry();
						
						// do some running!
						pe.theProjectile = Object.Instantiate(p) as Projectile;
						
						// make it a child
						pe.theProjectile.transform.parent = transform.parent;
						
						// assign handle
						if(theEnemyUnit != null)
						{
							// Shares the unit's player, so the projectile targets the same player
							// as the enemy.
							pe.theProjectile.SetThePlayer(theEnemyUnit.GetPlayer());
						}
						else
						{
							// Falls back to player one when the action is not attached to an enemy
							// unit.
							pe.theProjectile.SetThePlayer(PlayerMovement.FindPlayerMovement(PlayerNumber.playerOne));
						}
						
						// initially off screen
						pe.theProjectile.gameObject.SetActive(false);
						
						// launch vector
						pe.launchVector = new Vector3(Mathf.Sin(rads), Mathf.Cos(rads), 0f) * range;
	
						// and done...
						theProjectileEntries.Add(pe);
					}
					
					// rotate for next opp...
					rads += singleRotationDegrees;
				}//
			}
			
			launching = false;
			numberLaunched = 0;
		}//** end of Start
		
		private int numberLaunched;
		
		/// <summary>
		/// Launches the entry at numberLaunched, or completes the action once every entry has been
		/// launched. It always rearms the spawn timer.
		/// </summary>
		private void LaunchNextProjectile()
		{
			// With no MIDITrigger parent the count never increases, so the action keeps retrying
			// each interval and never completes.
			if(numberLaunched < theProjectileEntries.Count)
			{
				// make absolutely certain we know the first offset for them all
				if(firstLaunched == false || fixedLaunchPosition == false)
				{
					// Cleared on every trigger, so each volley takes a new centre.
					firstLaunchPosition = transform.localPosition;

					firstLaunched = true;
				}

				// Cache the MIDITrigger component for running in t 'real time', ready for a MIDI event
				MIDITrigger midiTrigger = GetComponentInParent<MIDITrigger>();
				if(midiTrigger)
				{
					// Obtain current game manager
					GameTrack gameTrack = GameTrack.Get();
					
					// then using the local time signatures get the durations we need
					
					// not limited by game track time signature -- granted resolution there
					int realLaunchDurationMS = gameTrack.tempoMap.GetFractionMillisecondDuration (midiTrigger.eventTriggerTime, launchDuration);
					int realBuildUpDurationMS = gameTrack.tempoMap.GetFractionMillisecondDuration (midiTrigger.eventTriggerTime, buildUpDuration);
					int realAttackDurationMS = gameTrack.tempoMap.GetFractionMillisecondDuration (midiTrigger.eventTriggerTime, attackDuration);
					
					// grab the ref
					Projectile p = theProjectileEntries[numberLaunched].theProjectile;
					
					// tag along
					p.gameObject.SetActive(true);

					// use a vector relative to this trigger, not the parent node (fixed)
					p.Launch(transform.localPosition + launchOffset, firstLaunchPosition + theProjectileEntries[numberLaunched].launchVector, realLaunchDurationMS, realBuildUpDurationMS, realAttackDurationMS, null);
					
					// increment
					numberLaunched ++;
				}
			}
			else
			{
				// Completion happens one interval after the last projectile is launched, because
				// this else branch runs only on the next timer expiry.
				launching = false;

				// mission complete!
				actionState = ActionState.completedAction;
				
				// invoke any other actions that are being held up by our firing splendidness!
				TriggerAction(actionToTrigger);
			}
			
			// countdown to next missile...
			spawnTimerS = spawnIntervalS;
		}

		/// <summary>
		/// The action to trigger after completion of this one.
		/// </summary>
		public BaseAction actionToTrigger;
		
		/// <summary>
		/// True from trigger until all entries are launched; Update counts down only while this is
		/// set.
		/// </summary>
		private bool launching;

		/// <summary>
		/// Overrides the "Trigger" method to add functionality for this action.
		/// </summary>
		public override void Trigger ()
		{
			if(theEnemyUnit != null)
			{
				// Plays the animation before the first launch so the two start on the same frame.
				theEnemyUnit.PlayAnimation(launchAnimation, true);
			}

			// Cache the MIDITrigger component for running in tempo!
			MIDITrigger midiTrigger = GetComponentInParent<MIDITrigger>();
			if(midiTrigger)
			{
				// Obtain current game manager
				GameTrack gameTrack = GameTrack.Get();

				// bar time duration in seconds.
				spawnIntervalS = gameTrack.tempoMap.GetFractionMillisecondDuration(midiTrigger.eventTriggerTime, spawnInterval) / 1000f;
				
			}
			
			// prepare to clip the hell out of them
			launching = true;
			
			// count em in...
			numberLaunched = 0;
			// Forces the centre to be recaptured, even when fixedLaunchPosition is set.
			firstLaunched = false;
			
			// kick start
			LaunchNextProjectile();

			// do base stuff ...
			base.Trigger();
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
	
			if(IsRunning && launching)
			{
				// countdown
				spawnTimerS -= Time.deltaTime; 
				
				// ready to fire another round at the enemy?
				if(spawnTimerS < 0f)
				{
					// reset the timer...
					LaunchNextProjectile();
				}
			}
		}
	}//** end of CircularLaunchAction ***
}
