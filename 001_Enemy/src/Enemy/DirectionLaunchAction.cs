using UnityEngine;
using MIDITools;

namespace Enemy
{
	/// <summary>
	/// On each trigger, sends the next pooled projectile from the launch offset to a fixed point
	/// along direction. It completes on the next Update.
	/// </summary>
	public class DirectionLaunchAction : BaseAction
	{	
		public Projectile theProjectilePrefab;
		
		/// <summary>
		/// A ring of maxManagedProjectiles instances, so recent launches keep flying when
		/// retriggered.
		/// </summary>
		private Projectile[] theProjectiles;

		// when we trigger ourselves these actions are launced
		public EBarFraction launchDuration = EBarFraction.quarter;
		public EBarFraction buildUpDuration = EBarFraction.quarter;
		public EBarFraction attackDuration = EBarFraction.half; // 2 beats
		/// <summary>
		/// Used only when useAttackBarTime is set, through GetDeltaTimeMS; otherwise attackDuration
		/// applies.
		/// </summary>
		public BarTime attackDurationBarTime = new BarTime(2, 0, 0.0f); // higher priority than the fraction (if assigned)

		/// <summary>
		/// This vector represents a direction offset from the PARENT ROOT, it is normalised 
		/// and multiplied by range. This is the location the projectile launches to in readyness for attack
		/// </summary>
		[Tooltip("This vector represents a direction offset from the PARENT ROOT, it is normalised and multiplied by range. This is the location the projectile launches to in readyness for attack")]
		public Vector3 direction = Vector3.up;
		/// <summary>
		/// Magnitude of the direction vector (which is normalised)
		/// </summary>
		[Tooltip("Magnitude of the direction vector (which is normalised)")]
		public float range = 0.5f;
		/// <summary>
		/// Launch offset from parent, where missile initially appears
		/// </summary>
		[Tooltip("Launch offset from parent, where missile initially appears")]
		public Vector3 launchOffset;
		/// <summary>
		/// Computed once at Start, so changing direction or range afterwards has no effect.
		/// </summary>
		private Vector3 launchVector;
		/// <summary>
		/// When true, Launch receives this transform, so the held projectile stays relative to it.
		/// </summary>
		public bool holdRelativeToParent = false;
		public bool useAttackBarTime = false;

		/// <summary>
		/// Handle destroying our unused projectiles
		/// </summary>
		public override void Orphaned()
		{
			// execute "base class" default method
			base.Orphaned ();
			
			// sanity check
			if(theProjectiles != null)
			{
				// Process each projectile in list...
				foreach(Projectile p in theProjectiles)
				{
					// Orphans every pooled projectile, including any still hidden.
					if(p != null)
					{
						// orphan the projectile
						p.Orphaned();
					}
				}
			}
		}

		/// <summary>
		/// If the action is retriggered before the projectile has completed its movement,
		/// this allows another to be launched without cancelling the previous one
		/// </summary>
		[Range(1,5)]
		[Tooltip("If the action is retriggered before the projectile has completed its movement, this allows another to be launched without cancelling the previous one")]
		public int maxManagedProjectiles = 3; //
		/// <summary>
		/// Index of the next pool slot; wraps back to 0.
		/// </summary>
		private int nextProjectile;

		/// <summary>
		/// Overrides the "Monobehaviour" Start method to add functionality for this action.
		/// </summary>
		public override void Start ()
		{
			// execute "base class" default method
			base.Start ();
			
			// create a pool of projectiles...
			theProjectiles = new Projectile[maxManagedProjectiles];
			
			// start at first
			nextProjectile = 0;
			
			// create new projectiles for early entry
			for(int i=0; i<maxManagedProjectiles; i++)
			{
				// do some running!
				theProjectiles[i] = Object.Instantiate(theProjectilePrefab) as Projectile;
				
				// make it a child
				theProjectiles[i].transform.parent = transform.parent;
				
				// assign handle
				if(theEnemyUnit != null)
				{
					theProjectiles[i].SetThePlayer(theEnemyUnit.GetPlayer());
				}
				else
				{
					theProjectiles[i].SetThePlayer(PlayerMovement.FindPlayerMovement(PlayerNumber.playerOne));
				}
				
				// initially off screen
				theProjectiles[i].gameObject.SetActive(false);
			}
			
			// get a holding vector from magnitude and direction
			launchVector = direction.normalized * range;
		}

		/// <summary>
		/// Configure delay, start and rest/out transitions
		/// </summary>
		public override void Trigger ()
		{			
			// Cache the MIDITrigger component for running in tempo!
			MIDITrigger midiTrigger = GetComponentInParent<MIDITrigger>();
			// Without a MIDITrigger no projectile launches, but the action still runs and
			// completes.
			if(midiTrigger)
			{
				// Obtain current game manager
				GameTrack gameTrack = GameTrack.Get();

				// then using the local time signatures get the durations we need
				
				// not limited by game track time signature -- granted resolution there
				int realLaunchDurationMS = gameTrack.tempoMap.GetFractionMillisecondDuration (midiTrigger.eventTriggerTime, launchDuration);
				int realBuildUpDurationMS = gameTrack.tempoMap.GetFractionMillisecondDuration (midiTrigger.eventTriggerTime, buildUpDuration);
					
				// One of the two branches below always overwrites this.
				int realAttackDurationMS = 0;
				
				// custom time signature duration
				if(this.useAttackBarTime)
				{
					realAttackDurationMS = gameTrack.tempoMap.GetDeltaTimeMS (midiTrigger.eventTriggerTime, attackDurationBarTime);
				}
				else
				{
					// preset fraction time signature duration
					realAttackDurationMS = gameTrack.tempoMap.GetFractionMillisecondDuration(midiTrigger.eventTriggerTime, attackDuration);
				}
				
				// prime the projectile with play mode flag etc...
				if(theProjectiles != null && theProjectiles.Length > 0)
				{
					// With a pool of 3, the fourth trigger reuses slot 0 and relaunches it even if
					// it is still in flight.
					int properNext = nextProjectile;
					// Uses maxManagedProjectiles, the same value as the array length set at Start.
					nextProjectile = (nextProjectile + 1) % maxManagedProjectiles;
					
					// tag along
					theProjectiles[properNext].gameObject.SetActive(true);
					
					// use a vector relative to this trigger, not the parent node (fixed)
					theProjectiles[properNext].Launch(transform.localPosition + launchOffset, transform.localPosition + launchVector, realLaunchDurationMS, realBuildUpDurationMS, realAttackDurationMS, (holdRelativeToParent == false) ? null : transform);
				}
			}
			
			// do base stuff ...
			base.Trigger();
		}
		
		/// <summary>
		/// The action to trigger after completion of this one.
		/// </summary>
		public BaseAction actionToTrigger;
		
		/// <summary>
		/// Overrides the "Monobehaviour" Update method to add functionality for this action.
		/// </summary>
		public override void Update ()
		{
			// execute "base class" default method
			base.Update ();
	
			// if we are running, we unconditionally chain off to the next action...
			if(IsRunning)
			{
				// Completes on the first Update after triggering, so the projectile flight is not
				// waited for.
				actionState = ActionState.completedAction;
				TriggerAction(actionToTrigger);
			}
		}
	}//** end of DirectionLaunchAction ***
}
