using UnityEngine;
using System.Collections.Generic;
using MIDITools;

namespace Enemy
{
	/// <summary>
	/// Entry to gather a percurser MIDI launch vector to an entourage member
	/// </summary>
	public class EntourageEntry
	{
		/// <summary>
		/// Instantiated once and then re-enabled on each respawn rather than recreated.
		/// </summary>
		public Entourage theEntourage;
		public Vector3 launchVector;
		/// <summary>
		/// Counts down only while the member is inactive; the member can relaunch once it reaches 0
		/// or below.
		/// </summary>
		public float respawnTimer;
		/// <summary>
		/// Any negative value means the protection period has ended; Update clamps it to 0 once it
		/// passes.
		/// </summary>
		public float launchInvulnerabilityTimer;
		
		/// <summary>
		/// usually called by parent EntourageAction, use this to do respawn timings etc as well
		/// </summary>
		public void Update()
		{
			// Is the entourage member running as usual.
			theEntourage.Hearbeat();
			
			// need to wait for respawn ?
			if(theEntourage.gameObject.activeInHierarchy == false)
			{
				// Invulnerability is not counted down while inactive; Enable resets it on
				// relaunch.
				respawnTimer -= Time.deltaTime;
			}
			else if(launchInvulnerabilityTimer >= 0f)
			{
				// countdown on invulnerability
				launchInvulnerabilityTimer -= Time.deltaTime;
				
				// zero it out once we pass the finish line.
				if(launchInvulnerabilityTimer < 0f)
				{
					// A value of 0 still passes the >= 0 check, so SetProtected(false) is called
					// again every frame after the period ends.
					launchInvulnerabilityTimer = 0f;
					
					// let a barrel of waterman roll over us
					theEntourage.SetProtected(false);
				}
				else
				{
					// hurt us not!
					theEntourage.SetProtected(true);
				}
			}
		}
		
		
		/// <summary>
		/// Inactive members start at 0, so all members are ready for the first launch.
		/// </summary>
		public bool ReadyToRespawn()
		{
			return respawnTimer <= 0f;
		}
		
		/// <summary>
		/// Activates/Deactives object in the hierarchy. Needed by us to respawn after specific delays
		/// </summary>
		public void Enable(bool enable, float respawnTime, float invulnerableFor)
		{
			// The first parameter controls visibility only; the timers are set whichever value it
			// has.
			theEntourage.gameObject.SetActive(enable);
			respawnTimer = respawnTime;
			// A positive value raises the shield at once, even while the member is hidden.
			launchInvulnerabilityTimer = invulnerableFor;
			
			// need to send shields up if we're respawning after all are destroyed!
			if(launchInvulnerabilityTimer > 0f)
			{
				theEntourage.SetProtected(true);
			}
		}
	}//** end of Entourage entry(s) **/
	
	/// <summary>
	/// Entourage Action, this action type allows us to control entourage launch and despawn motions.
	/// </summary>
	public class EntourageAction : BaseAction
	{
		/// <summary>
		/// Instantiated into a ring of escorts around the VIP, in the same clockwise order used by
		/// CircularLaunchAction.
		/// </summary>
		public Entourage[] theEntouragePrefabArray;
		private List<EntourageEntry> theEntourageEntries = new List<EntourageEntry>();
		
		/// <summary>
		/// Offset applied to enemy unit's position to account for weapon pods, or unusual enemy
		/// geometry (tail end of prawn for example)
		/// </summary>
		[Tooltip("Offset applied to enemy unit's position to account for weapon pods, or unusual enemy geometry (tail end of prawn for example)")]
		public Vector3 launchOffset = Vector3.zero;
		
		/// <summary>
		/// The range from the VIP that the entourage members move to.
		/// </summary>
		[Tooltip("The range from the VIP that the entourage members move to.")]
		public float range = 0.5f;
		/// <summary>
		/// Respawn time for this entourage member, will only respawn if this has decreased to zero,
		/// AND the spawn interval has expired.
		/// </summary>
		[Tooltip("Respawn time for this entourage member, will only respawn if this has decreased to zero, AND the spawn interval has expired.")]
		public BarTime respawnDelay = new BarTime(2, 0, 0f);
		/// <summary>
		/// In seconds; from a BarTime via GetDeltaTimeMS rather than a fraction.
		/// </summary>
		private float respawnDelayS;
		/// <summary>
		/// Duration between individual launches, creates the initial staggered launch. (Not to be confused with RespawnDelay)
		/// </summary>
		[Tooltip("Duration between individual launches, creates the initial staggered launch. (Not to be confused with RespawnDelay)")]
		public EBarFraction spawnInterval = EBarFraction.quarter;
		private float spawnIntervalS;
		/// <summary>
		/// Shared by all members, so respawns are staggered by at least one interval.
		/// </summary>
		private float spawnIntervalTimerS;
		
		/// <summary>
		/// How far from the end of the wave does he stop spawning his entourage
		/// </summary>
		[Tooltip("How far from the end of the wave does he stop spawning his entourage (subtracted from [trigger + intro + holding] times)")]
		public BarTime endingVulnerableTime;
		/// <summary>
		/// Starts as a duration and Initialise turns it into an absolute music time, after which
		/// spawning stops.
		/// </summary>
		private int endingVulnerableTimeMS;
		
		/// <summary>
		/// How long does it take from launching an entourage member to them getting to their holding positions.
		/// </summary>
		[Tooltip("How long does it take from launching an entourage member to them getting to their holding positions.")]
		public EBarFraction launchDuration = EBarFraction.quarter;
		
		/// <summary>
		/// How long is the entourage member invulnerable for immediately after launch.
		/// </summary>
		[Tooltip("How long is the entourage member invulnerable for immediately after launch.")]
		public EBarFraction launchInvulnerability = EBarFraction.eighth;
		/// <summary>
		/// Stays 0 until Initialise succeeds, and any members created before then would have no
		/// protection.
		/// </summary>
		private float launchInvulnerabilityS = 0f;
		
		/// <summary>
		/// Should he be protected from damage by his entourage, if yes, he can only be targetted
		/// when his entourage are destroyed.
		/// </summary>
		[Tooltip("Should he be protected from damage by his entourage, if yes, he can only be targetted when his entourage are destroyed.")]
		public bool vulnerableIfAlone = false;
		/// <summary>
		/// Optional model to turn on to represent the shielded state of this VIP
		/// </summary>
		[Header("Shield effects")]
		[Tooltip("Optional model to turn on to represent the shielded state of this VIP")]
		public Object shieldObjectPrefab;
		private GameObject shieldObject;
		// used to stop sounds ending up on top of each other! or "out of sync"
		private bool wereShieldsUp = true;
		/// <summary>
		/// Starting these as different values forces a shield change on the first running Update,
		/// so the sound and model match the initial state.
		/// </summary>
		private bool areShieldsUp = true;
		
		private bool launching;
		private bool initialised;
		/// <summary>
		/// Cached by Initialise; Update relies on it being non-null once initialised.
		/// </summary>
		private GameTrack gameTrack;
		private MIDITools.MIDITrigger triggerMIDI;
		
		/// <summary>
		/// Sets up durations, the shield model and the escort ring once. It returns false while the
		/// tempo map is not ready, so Update can retry.
		/// </summary>
		public bool Initialise()
		{

			// Cache the MIDITrigger component for running in tempo!
			triggerMIDI = GetComponentInParent<MIDITrigger>();
			if(triggerMIDI)
			{
				// Obtain current game manager
				gameTrack = GameTrack.Get();
				
				// Tempo lookups need an initialised track; until then nothing is created.
				if(gameTrack != null && gameTrack.IsInitialised)
				{
				// bar time duration in seconds.
				spawnIntervalS = gameTrack.tempoMap.GetFractionMillisecondDuration(triggerMIDI.eventTriggerTime, spawnInterval) / 1000f;
				// then using the local time signatures get the durations we need
				respawnDelayS = (float) gameTrack.tempoMap.GetDeltaTimeMS (triggerMIDI.eventTriggerTime, respawnDelay) / 1000f;
				// A fraction converted to seconds. For example, an eighth at 120 bpm in 4/4 is 250
				// ms, which is 0.25 s.
				launchInvulnerabilityS = gameTrack.tempoMap.GetFractionMillisecondDuration(triggerMIDI.eventTriggerTime, launchInvulnerability) / 1000f;
				// Used here as a duration; overwritten below as an absolute time.
				endingVulnerableTimeMS = gameTrack.tempoMap.GetDeltaTimeMS (triggerMIDI.eventTriggerTime, endingVulnerableTime);
				

				// calculate the ending duration deduction(required to overcome short timeline on time limit section,
				// this ensures the VIP does NOT spawn enemy when his outro events are happening.
				
				// starting point
				int deltaTM = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(triggerMIDI.eventTriggerTime);
				
				// our offset time
				endingVulnerableTimeMS = deltaTM + theEnemyUnit.introDurationMS + theEnemyUnit.holdingDurationMS - endingVulnerableTimeMS;

				// create the shield model, hidden until the shields go up
				if(shieldObjectPrefab != null)
				{
					// The cast throws if the prefab is not a GameObject.
					shieldObject = (GameObject)Object.Instantiate(shieldObjectPrefab);
					shieldObject.transform.parent = transform;
					shieldObject.transform.localPosition = Vector3.zero;
					// Hidden until the first shield change shows it.
					shieldObject.SetActive(false);
				}

				// sanity 
				if(theEntouragePrefabArray.Length > 0)
				{
					// create new entourage for early entry
					theEntourageEntries = new List<EntourageEntry>();
					
					// radians
					float singleRotationDegreesR = 2f * Mathf.PI / theEntouragePrefabArray.Length;
						
					// base launch vector (north)
					float rads = 0;
						
					// Process each entourage in list...
					foreach(Entourage e in theEntouragePrefabArray)
					{
						// Null prefabs leave a gap in the ring.
						if(e != null)
						{
							// create entry block
							EntourageEntry ee = new EntourageEntry();
							
							// do some running!
							ee.theEntourage = Object.Instantiate(e) as Entourage;
							
							// make it a child
							ee.theEntourage.transform.parent = transform.parent;
							
							// assign handle
							ee.theEntourage.SetThePlayer(theEnemyUnit.GetPlayer());
							
							// make it invisible until we fire it off
							ee.Enable(false, 0f, launchInvulnerabilityS);
							
							// launch vector
							ee.launchVector = new Vector3(Mathf.Sin(rads), Mathf.Cos(rads), 0f) * range; 
							
							// and done...
							theEntourageEntries.Add(ee);
						}
						
						// rotate for next opp...
						rads += singleRotationDegreesR;
					}//
				}

				// permit this code to be run once
				initialised = true;
			}
			}
			// Still false if the MIDITrigger or the track is not ready.
			return initialised;

		}
		
		/// <summary>
		/// Overrides the "Monobehaviour" Start method to add functionality for this action.
		/// </summary>
		public override void Start ()
		{
			// execute "base class" default method
			base.Start ();
			
			// set up shields...
			theEnemyUnit.SetProtected(true);
			// Set opposite to areShieldsUp so the first running Update counts as a change.
			wereShieldsUp = false;
			areShieldsUp = true;
			
			// carry this out one time only please
			Initialise();

			// Stays false until Trigger, so members do not launch before then.
			launching = false;
		}
		
		/// <summary>
		/// Launchs the next entourage from within the array.
		/// </summary>
		private void LaunchNextEntourageMember(EntourageEntry ee)
		{
			// Checks the respawn timer again, so a direct call cannot bypass the respawn delay.
			if(ee.theEntourage && ee.ReadyToRespawn())
			{			
				// get the timing so we know how long to take getting to the right location
				int realLaunchDurationMS = gameTrack.tempoMap.GetFractionMillisecondDuration(triggerMIDI.eventTriggerTime, launchDuration);
				
				// reset the entourage's respawn count
				ee.theEntourage.Reset();
				
				// show him...
				ee.Enable(true, respawnDelayS, launchInvulnerabilityS);
				
				// blast off...
				ee.theEntourage.Launch(transform, transform.localPosition + launchOffset, transform.localPosition + ee.launchVector, realLaunchDurationMS);
			}
			
			// countdown to next spawn...
			spawnIntervalTimerS = spawnIntervalS;
		}
		
		/// <summary>
		/// Overrides the "Trigger" method to add functionality for this action.
		/// </summary>
		public override void Trigger ()
		{
			// start launching the entourage
			launching = true;
			
			// execute "base class" default method
			base.Trigger ();
		}
		
		/// <summary>
		/// Counts members whose IsDestroyed is false, whether or not they are active in the
		/// hierarchy.
		/// </summary>
		public int CountActiveEntourage()
		{
			int entouragecount = 0;
			
			foreach(EntourageEntry e in theEntourageEntries)
			{
				if(e.theEntourage.IsDestroyed() == false)
				{
					++entouragecount;
				}
			}
			
			return entouragecount;
		}
		
		/// <summary>
		/// Overrides the "Monobehaviour" Update method to add functionality for this action.
		/// </summary>
		public override void Update ()
		{
			// execute "base class" default method
			base.Update ();
		
			// postpone our start until the tempomap is up and going.
			if(initialised == false)
			{
				// hmm?
				if(Initialise() == false)
				{
					// don't continue this pass until initialised...
					return;
				}
			}

			// nothing to do while game is paused
			if(gameTrack.IsPaused())
			{
				// Returns before any timers decrement, so respawns, spawn intervals and
				// invulnerability all freeze while paused.
				return;
			}			

			// Each member's Update runs every frame, including after the VIP is gone.
			if(IsRunning)
			{
				// how long until we can customerise our next deployment
				spawnIntervalTimerS -= Time.deltaTime;
				
				// running all the time...
				foreach(EntourageEntry e in theEntourageEntries)
				{			
					// Advances each member's timers before the spawn check, so a timer reaching
					// zero this frame can launch at once.
					e.Update();
					
					// Once the VIP is destroyed or leaving, only active members are dismissed, and
					// respawning stops.
					if(theEnemyUnit.IsDestroyed() || theEnemyUnit.Phase == MovementPhase.outro || theEnemyUnit.Phase == MovementPhase.completed)
					{
						// Tell any current entourage members to bugger metoff
						if(e.theEntourage.gameObject.activeInHierarchy)
						{
							// Called every frame while the member stays active.
							e.theEntourage.VIPGone();
						}
					}
					else
					{
					
						// ready to go?
						if((spawnIntervalTimerS <= 0f) && launching &&
						   (e.theEntourage.gameObject.activeInHierarchy == false) && e.theEntourage && (e.respawnTimer <= 0f))
						{
							// spawn one with enough respawn delay...
							LaunchNextEntourageMember(e);
							
							// spawn again in a while
							spawnIntervalTimerS = spawnIntervalS;
						}
					}
				}
				
				// are we forbidden from doing any more spawning?
				if(gameTrack.musicTime > endingVulnerableTimeMS)
				{
					// One-way: launching is set again only by Trigger.
					launching = false;
				}
							
				// VIP's shield's work
				if(vulnerableIfAlone == false || (CountActiveEntourage() == 0))
				{
					// watch out mum, hes going in...
					theEnemyUnit.SetProtected(false);
					// With vulnerableIfAlone false the VIP is never protected while running, even
					// though Start protects it.
					areShieldsUp = false;
				}
				else
				{
					// his entourage protects him
					theEnemyUnit.SetProtected(true);
					// Stays protected while any member is not destroyed, whether it is visible or
					// still waiting to respawn.
					areShieldsUp = true;
				}
				
				// if the shields have changed some how, make a noise!
				if(wereShieldsUp != areShieldsUp)
				{
					// Settings is used without a null check here.
					Settings settings = Settings.Get();
					
					if(areShieldsUp)
					{
						// sheild up sound
						if(settings.targetSettings.shieldsUp != null)
						{
							settings.targetSettings.shieldsUp.Play();
						}
						
						if(shieldObject != null)
						{
							shieldObject.SetActive(true);
						}
					}
					else
					{
						// shield down sound
						if(settings.targetSettings.shieldsDown != null)
						{
							settings.targetSettings.shieldsDown.Play();
						}
						
						if(shieldObject != null)
						{
							shieldObject.SetActive(false);
						}
					}
				}
				
				// get prepared for next slap down
				wereShieldsUp = areShieldsUp;
			}
		}//** end of Update ***
	}//** end of EntourageAction **
}
