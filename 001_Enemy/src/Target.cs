using UnityEngine;
using System.Collections.Generic;
using ZenraVik;


public class Target : MonoBehaviour {
	
	/// <summary>
	/// The target, when active, will automatically lock without the need for the player to designate using the reticle.
	/// </summary>
	[Tooltip("The target, when active, will automatically lock without the need for the player to designate using the reticle.")]
	public bool autoTarget = false;

	/// <summary>
	/// Allows a debug version of the locking whereby locks stack up infinitely at the locking granularity, used to test accents.
	/// </summary>
	[Tooltip("Allows a debug version of the locking whereby locks stack up infinitely at the locking granularity, used to test accents.")]
	public bool debugAccents = false;

	/// <summary>
	/// Optional array of shield hit levels, each level must be destroyed before the hull can be attacked.
	/// </summary>
	[Tooltip("Optional array of shield hit levels, each level must be destroyed before the hull can be attacked.")]
	public int[] shieldHitLevels = null;//specific "shield" levels which must be destroyed.
	
	/// <summary>
	/// This marks how often successive target locks can be made on this target.  
	/// </summary>
	[Tooltip("This marks how often successive target locks can be made on this target.")]
	public MIDITools.EBarFraction lockingGranularity = MIDITools.EBarFraction.eighth;//how often locks can be done on this vs each hit it receives

	/// <summary>
	/// The musical timing for explosions, quarter would indicate that explosions should only play on quarter notes.  
	/// This has the effect of indicating the timing for the player's shot.
	/// </summary>
	[Tooltip("The musical timing for explosions, quarter would indicate that explosions should only play on quarter notes. This has the effect of indicating the timing for the player's shot.")]
	public MIDITools.EBarFraction explosionGranularity = MIDITools.EBarFraction.quarter;//what granularity the explosions occur on.

	/// <summary>
	/// Hull is the last line of defense.  Once this many hits have been received, the unit is destroyed.
	/// </summary>
	[Tooltip("Hull is the last line of defense.  Once this many hits have been received, the unit is destroyed.")]
	public int hitsOnHullRequired = 1;//how many hits (after shields are down) are required to destroy.
	
	private bool isAggressive = false;
	private List<int> hitLevels = null;
	public float designationTolerance = 128.0f;

	public bool IsAggressive
	{
		get
		{
			return isAggressive;
		}
		set
		{
			
			isAggressive = value;
		}
	}

	public enum TargetState
	{
		inactive,
        vulnerable,        
        underProtection,		
		aquiring,		
        designated,
		locked,		
        waitingForExplosion,		
        destroyed,
		destroyed_but_performing_action,
        missed
	}

	protected TargetState state = TargetState.inactive;
	public TargetState State{
		get{
			return state;
		}
	}
	
	/// <summary>
	/// This flag is static, so it is shared by every Target. Only one target may be acquiring at a
	/// time, and each Awake resets it.
	/// </summary>
	private static bool aquisitionLocked = false;//used to throttle how often a target can be locked in a given time period.
	
	protected Settings settings = null;
	protected GameTrack gameTrack = null;
	public PlayerMovement thePlayer = null;
	private bool initialised = false;
	
	private int totalHitsUntilLast = 0;

    public delegate void HitByPlayerDelegate(Target target);
    public event HitByPlayerDelegate HitByPlayerEvents;

    public delegate void ShieldHitDelegate(Target target);
    public event ShieldHitDelegate ShieldsHitNotRemovedEvents;

    public delegate void ShieldHitRemovedDelegate(Target target);
    public event ShieldHitRemovedDelegate ShieldsHitAndRemovedEvents;

    public delegate void DestroyedByPlayerDelegate(Target target);
	public event DestroyedByPlayerDelegate DestroyedByPlayerEvents;

	//Events are wired with the LevelManager, which will modify simulation as needed, it is also possible to wire your events to
	//directly to the targets event list.
	/// <summary>
	/// Events that will be triggered once the target is destroyed.
	/// </summary>
	[Tooltip("Events that will be triggered once the target is destroyed.")]
	public UnityEngine.Events.UnityEvent triggerOnDestroy;
	
	public delegate void LockedByPlayerDelegate();
	public event LockedByPlayerDelegate LockedByPlayerEvents;
	
		
	//used for attaching visuals for artillary
	private List<MissileTrail> missileTrailList = null;
	private LaserBeam laserBeam = null;
	
	private bool lockingCallbackInstalled = false;
	private int zoneAssigned = 0;
	private bool lastShotPerfect = false;
	public bool LastShotPerfect{
		get{
			return lastShotPerfect;
		}
	}
	
	public void OverrideMissileArc(float newArcParam)
	{
		if (missileTrailList != null)
		{
			foreach(MissileTrail trail in missileTrailList)
			{
				trail.OverrideMissileArc(newArcParam);
				
			}
		}
		
	}
	
	public int ZoneAssigned
	{
		get
		{
			return zoneAssigned;
		}
		set
		{
			zoneAssigned = value;
		}
	}
	
	void Awake()
	{
		// Awake clears the shared flag, so a new target can release acquisition held by another
		// target.
		aquisitionLocked = false;
		zoneAssigned = 0;
	}
		
	public void OverrideMissileTrailWidth(float newTrailWidth)
	{
		if (missileTrailList != null)
		{
			for(int i = 0; i < missileTrailList.Count; ++i)
			{
				MissileTrail trail = missileTrailList[i];
				if (trail != null)
				{
					trail.OverrideMissileTrailWidth(newTrailWidth);	
				}
			}
		}
	}
	
	public void SetVictimPosition(Vector3 origin, Vector3 victim)
	{
		//if there are missiles, adjust the endpoints to the victim
		if (missileTrailList != null)
		{
			for(int i = 0; i < missileTrailList.Count; ++i)
			{
				MissileTrail missile = missileTrailList[i];
				if (missile != null)
				{
					Transform launchPoint = thePlayer.GetMissileLaunchPoint(missile.hardpointIndex);
					missile.SetPositions_UseHardpoint(launchPoint.position, victim);
				}
			}
		}
		
		if (laserBeam != null)
		{
			laserBeam.SetLaserTarget(victim);
			
		}
	}
	
	
	
	public bool IsMissileInbound()
	{
		if ( (missileTrailList == null) || (missileTrailList.Count < 1) )
			return false;
		
		return true;
	}
	
	/// <summary>
	/// The argument is ignored. Only an inactive target becomes vulnerable, and calling this in any
	/// other state does nothing.
	/// </summary>
	public void SetVulnerable(bool bVulnerable)
	{
		if (state == TargetState.inactive)
		{
			SetState(TargetState.vulnerable);	
		}	
	}	
	
	public void SetProtected(bool isProtected)
	{
		if (isProtected == true)
		{	
			aquisitionLocked = false;
			// Any locks are returned before the state changes. SetState releases them again, which
			// is harmless because TargetRemoved is called repeatedly throughout.
			thePlayer.TargetRemoved(this);//we are definitely trying to aquire return the lock to the pool of available ones...
			SetState(TargetState.underProtection);
		}
		else
		{
			if (state == TargetState.underProtection)
			{
				SetState(TargetState.vulnerable);
			}
		}
	}		
		
	public Vector3 GetPosition()
	{
		return gameObject.transform.position;	
	}
	
	//When hit, this returns how long in ms we have left until the missile collision event.
	public int GetTimeToDestructionMS()
	{
		int timeToExplosion = 0;
		
		timeToExplosion = gameTrack.GetTimeToNextMS(explosionGranularity);	
		return timeToExplosion;
	}
	
	public void SetThePlayer(PlayerMovement player)
	{
		thePlayer = player;
	}
	
	
	public int GetTotalHitsToDestroy()
	{
	
		int totalHitsToDestroy = hitsOnHullRequired;
		
		//count up any shield hits
		if (shieldHitLevels != null)
		{	
			foreach(int numShieldHits in shieldHitLevels)
			{
				totalHitsToDestroy += numShieldHits;
			}
		}
		
		return totalHitsToDestroy;
	}
	
		
	public void Reset()
	{
		lastShotPerfect = false;

		// This is the total of the hull and every shield level, minus one, floored at 0. For
		// example, shields {2,3} with a hull of 1 give 5 hits in total, so this stores 4.
		totalHitsUntilLast = Mathf.Max(0, GetTotalHitsToDestroy() - 1); 
		
		if (hitLevels != null)
		{
			hitLevels.Clear();
			// The hull always goes in at index 0. Each level is clamped to at least 1, so a zero
			// or negative entry still costs one hit.
			hitLevels.Add(Mathf.Max(1, hitsOnHullRequired));
			
			//add our special hit levels if we have them
			if (shieldHitLevels != null)
			{	
				foreach(int numShieldHits in shieldHitLevels)
				{
					// Shields are appended after the hull, so the last entry in the array becomes
					// the first shield to be hit.
					hitLevels.Add(Mathf.Max(1, numShieldHits));
				}
			}
		}
		
		SetState(TargetState.vulnerable);
	}
	
	bool Initialise()
	{
		if (!initialised)
		{	
		    // This disables OnGUI layout passes. The drawing uses GUI.DrawTexture with explicit
		    // rects only.
		    useGUILayout = false;//avoid layout computatons in this object(MonoBehaviour)
			if (hitLevels == null)
			{
				hitLevels = new List<int>();	
			}
			
			if (settings == null)
			{
				settings = Settings.Get();
		
				if (settings == null)
				{
					UnityEngine.Debug.LogError("Target " + name + " could not find the global setings!");	
				}			
			}
			
					
			if(gameTrack == null)
			{
				gameTrack = GameTrack.Get();
		
				if (gameTrack == null)
				{
					UnityEngine.Debug.LogError("Target " + name + " could not find the GameTrack!");	
				}			
			}	
			
			if (thePlayer == null)
			{
				thePlayer = PlayerMovement.FindPlayerMovement(PlayerNumber.playerOne);
			}
					
			Reset();
			
		    // Initialisation counts as done only once settings, an initialised GameTrack and the
		    // player all exist. Until then, every Update retries, and each retry runs Reset again.
		    if ( (settings != null) && (gameTrack != null) && gameTrack.IsInitialised && (thePlayer != null) )	
			{	
				if (missileTrailList == null)
				{
					missileTrailList = new List<MissileTrail>();	
				}
				else
				{
					DestroyAllMissiles();
				}
						
				initialised = true;	
			}     
		}
		
		return initialised;
	}
	
	void Start () {
		if (!Initialise())
		{
			return;	
		}	
	}
	
	int GetCurrentHitsRequiredForCurrentShield()
	{
		if ( (hitLevels != null) && (hitLevels.Count > 0) )
		{
			// hitLevels is consumed from the end: index 0 holds the hull count and later entries
			// hold the shield levels, so the last element is the outermost shield still standing.
			int shieldIndex = Mathf.Max(0, hitLevels.Count - 1);
			return hitLevels[shieldIndex];
		}
		
		return 0;
	}
	
	int GetCurrentHitsRequiredInTotal()
	{
		if ( (hitLevels != null) && (hitLevels.Count > 0) )
		{
			int shieldIndex = Mathf.Max(0, hitLevels.Count - 1);
			
			//total the hits to the last one
			int totalHits = 0;
			while(shieldIndex > 0)
			{
				totalHits += hitLevels[shieldIndex--];	
			}
			
			return totalHits + hitLevels[shieldIndex];
		}
		
		return 0;
	}
	
	public int GetCurrentShieldLevel()
	{
		return hitLevels.Count;	
	}
	
	bool NewHit_IsShieldDepleted()
	{
		// In debug accent mode a hit never depletes anything, so locks can stack without the
		// target ever breaking.
		if (debugAccents == true)
			return false;
		
		bool shieldBreak = false;
		
		if ( (hitLevels != null) && (hitLevels.Count > 0) )
		{
			int shieldIndex = Mathf.Max(0, hitLevels.Count - 1);
			// This decrements the current shield level in place. The level is removed once it
			// reaches zero, which exposes the next level or, after index 0 goes, means the target
			// is destroyed.
			int hitsAfterThisOne = (hitLevels[shieldIndex] -= 1);	
			if (hitsAfterThisOne < 1)
			{
				hitLevels.RemoveAt(shieldIndex);
				shieldBreak = true;
			}
		}
		
		return shieldBreak;
	}
	
	void Update () {
		if (!Initialise())
		{
			return;	
		}	
		
		// The comparison uses UnityEngine.Object's implicit bool conversion, so this returns when
		// there is no main camera.
		if (Camera.main == false)
		{
			return;	
		}
		
		Vector3 screenPos = Platform.SceneCamera.WorldToScreenPoint(transform.position);
		if (state == TargetState.locked)
		{
			//check i that the lock was designated, but not fired on by the player.  Check to see if they pulled off of one of the locks.  	
			int numLocksOnTarget = thePlayer.CountLocks(this);
			
			// If the player now holds fewer locks on this target than it can take, capped by the
			// player's lock limit, the lock is dropped back to vulnerable so it can be designated
			// again.
			if ( (numLocksOnTarget < Mathf.Min(thePlayer.MaxLocks, GetCurrentHitsRequiredInTotal())) || debugAccents)
			{		
				SetState(TargetState.vulnerable);	
			}	
		}		
		
		//consider automatic locking request.
		if ( (state == TargetState.vulnerable) && autoTarget)
		{
			bool bLocksAvailable = thePlayer.LocksAvailableForPassive() || debugAccents;
			if (bLocksAvailable)
			{
				SetState(TargetState.aquiring);	
			}
		}
		//consider the current shooting position and determine if we should attempt to lock.
		else if ( (state == TargetState.vulnerable) && thePlayer.IsReticleVisible() && (aquisitionLocked == false) )
		{
			Vector2 firingAreaScreenPos    = thePlayer.GetFiringPosition2D();
			
			//we are going to have to convert the screen coordinates differently if rendering is scaled...
			float fRenderMinY = Platform.RenderHeight;

			// The y value is flipped against the render height before conversion, because screen
			// space has its origin at the bottom and GUI/firing space has it at the top.
			Vector2 targetVector     = new Vector2(screenPos.x, (fRenderMinY - screenPos.y));
			Vector2 scaledTargetPos = Platform.ConvertRendererToScreen(targetVector);
			
			float diffAngle = Vector2.Distance(firingAreaScreenPos, scaledTargetPos);
			float scaledTolerance = Platform.ScalePixelsToScreen(designationTolerance);
			
			if (diffAngle < scaledTolerance)
			{
				//keep trying to aquire lock until it acheived or the target vanishes
				//mass bomber isn't as picky as fast attack missiles seemed to need to be...
				if (isAggressive)
				{

					
					bool bLocksAvailable = thePlayer.LocksAvailableForAgressive();
					if (bLocksAvailable)
					{
						SetState(TargetState.aquiring);	
					}
				}
				else
				{
					bool bLocksAvailable = thePlayer.LocksAvailableForPassive();
					if (bLocksAvailable)
					{
						SetState(TargetState.aquiring);	
					}
				}
			}
		}
	
		// A negative z means the target is behind the camera and will not come back into view. Any
		// locks or pending acquisition are released so the player's lock pool is not held.
		if (screenPos.z < 0.0f)//the target is behind the scene camera
		{
			//the player might have missed the target before archiving lock (it'll never come around again...)bring it back to vulnerable
			if ((thePlayer.CountLocks(this) > 0) || (state == TargetState.designated) || (state == TargetState.aquiring) || (state == TargetState.locked))
			{
				thePlayer.TargetRemoved(this);	//free up the lock from this target
				SetState(TargetState.vulnerable);
			}
		}
	
	}	
	
	public void OnGUI()
	{
		if ( ((Camera.main == null) || (thePlayer == null)))
		{
			return;			
		}
		
		if (gameTrack.HUDVisibility == false)
			return;
		
		if (gameTrack.IsPaused())
			return;

		Rect buttonRect = new Rect();
		
		Vector3 screenPos = Platform.SceneCamera.WorldToScreenPoint(transform.position);
		Vector2 guiPoint = Platform.WorldToScreenForGUI(transform.position);

		float size = Screen.height / 20.0f;

		buttonRect.height = buttonRect.width = size;
		buttonRect.center = guiPoint;
		
		int numLocksOnTarget = thePlayer.CountLocks(this);
		if ((state == TargetState.aquiring) || numLocksOnTarget > 0 )
		{		
			if (numLocksOnTarget > 0 && screenPos.z > 0.0f)
			{
				{
					GUI.DrawTexture(buttonRect, settings.targetSettings.lockedTexture);
					if (settings.targetSettings.stackingTexture != null)
					{
						Rect extraLocks = buttonRect;
						float xIncrement = buttonRect.width * .1f;
						float yIncrement = buttonRect.height * .1f;
						// Every lock past the first draws one more frame, 10% larger on each side
						// than the one before, so stacked locks show as concentric rings.
						for(int i = 1; i < numLocksOnTarget; ++i)
						{
							extraLocks.x -= xIncrement;
							extraLocks.y -= yIncrement;
							extraLocks.width += xIncrement * 2.0f;
							extraLocks.height += yIncrement * 2.0f;

							
							GUI.DrawTexture(extraLocks, settings.targetSettings.stackingTexture);
						}
					}
					
				}
			}
			
			
			if (state == TargetState.aquiring && (gameTrack.IsReloading == false) )
			{
				float growth = 0.0f;	
				
				float totalTime = gameTrack.DurationOfNextBarMS();
				float multiplierToMax = 8.0f;
				
				// The locking callback is installed only once per acquisition. Locked() uninstalls
				// it and clears the flag.
				if (lockingCallbackInstalled == false)
				{
					GameTrack.InstallEventHandler(lockingGranularity, Locked);
					lockingCallbackInstalled = true;
				}
				
				switch(lockingGranularity)
				{
				case MIDITools.EBarFraction.whole:
					// The ring shrinks toward the beat. At the start of a beat, growth is about 8
					// times size, and it falls to 0 as the boundary arrives. For example, with a
					// 2000 ms bar, quarter granularity and 250 ms to go, growth is 8*size*250/500
					// = 4*size.
					growth = (multiplierToMax * size) * (gameTrack.TimeToNextBarMS() / totalTime);
					break;	
				case MIDITools.EBarFraction.half:
					growth = (multiplierToMax * size) * (gameTrack.TimeToNextHalfMS() / (totalTime * 0.5f));
					break;	
				case MIDITools.EBarFraction.quarter:
					growth = (multiplierToMax * size) * (gameTrack.TimeToNextQuarterMS() / (totalTime * .25f));
					break;	
				case MIDITools.EBarFraction.eighth:
					growth = (multiplierToMax * size) * (gameTrack.TimeToNextEighthMS() / (totalTime * .125f));
					break;	
				case MIDITools.EBarFraction.twelfth:
					growth = (multiplierToMax * size) * (gameTrack.TimeToNextTwelfthMS() / (totalTime * (1.0f/12.0f)));
					break;
				case MIDITools.EBarFraction.sixteenth:
					growth = (multiplierToMax * size) * (gameTrack.TimeToNextSixteenthMS() / (totalTime * (1.0f/16.0f)));
					break;	
				case MIDITools.EBarFraction.twentyfourth:
					growth = (multiplierToMax * size) * (gameTrack.TimeToNextTwentyfourthMS() / (totalTime * (1.0f/24.0f)));
					break;	
				case MIDITools.EBarFraction.thirtysecond:
					growth = (multiplierToMax * size) * (gameTrack.TimeToNextThirtysecondMS() / (totalTime * (1.0f/32.0f)));
					break;	
				}
				
				buttonRect.width 	= size + growth;
				buttonRect.height 	= size + growth;
				buttonRect.center 	= guiPoint;
				
				if (screenPos.z > 0.0f)
					GUI.DrawTexture(buttonRect, settings.targetSettings.designatedTexture);
			}			
			
		}
		
 	}
	
	//This method will be called from the damagable object when the target is destroyed
	public void CollisionDestroyed()
	{
		GameTrack.UninstallEventHandler(explosionGranularity, WeaponImpact);
	    thePlayer.TargetRemoved(this);
		if (missileTrailList != null)
		{
			DestroyAllMissiles();
		}
		
		SetState(TargetState.destroyed);		
		if (DestroyedByPlayerEvents != null)
		{
			DestroyedByPlayerEvents(this);
		}
	}
	
	private void DestroyAllMissiles()
	{
		if (missileTrailList != null)
		{
			foreach(MissileTrail missile in missileTrailList)
			{
				if (missile != null)
				{
					GameObject.DestroyImmediate(missile.gameObject);	
				}		
			}
			missileTrailList.Clear();
		}
	}
	
	private void WeaponImpact()
	{
		Settings settings = Settings.Get();
		
		//we are destroyed or have received a hit...
		GameTrack.UninstallEventHandler(explosionGranularity, WeaponImpact);
		thePlayer.TargetRemoved(this);

		//transform has to be still alive at this point as we reference it for the endpoint
		if (missileTrailList != null)
		{
			foreach(MissileTrail missile in missileTrailList)
			{
				if (missile)
				{
					Transform launchPoint = thePlayer.GetMissileLaunchPoint(missile.hardpointIndex);
					missile.SetImpactAndLaunchPoints_UseHardpoint(transform, launchPoint);	
				}
			}
		}	

		if (laserBeam != null)
		{
			laserBeam.SetImpactPoint(transform);	
			
		}
		
		//determine if debugging mode is inside of here somewhere
		if (NewHit_IsShieldDepleted())
		{
			//shield depleted, we either have destroyed the thing or have broken a shield level
			if (hitLevels.Count < 1)
			{
				//destroyed...this is always the end
				SetState(TargetState.destroyed);
				
				if ( (settings.enemySettings.attackScream != null) && (settings.enemySettings.attackScream.isPlaying))
				{
					settings.enemySettings.attackScream.Stop();	
				}
						
				
				if (DestroyedByPlayerEvents != null)
				{
					DestroyedByPlayerEvents(this);
				}	
			}
			else
			{
				//shield only destroyed, we are vulnerable still
				//turn off markings as if we are destroyed, since we don't then notify the player
				//this is the special visual for breakting through a "shield"
				if (ShieldsHitAndRemovedEvents != null)
				{
					ShieldsHitAndRemovedEvents(this);
				}
				SetState( TargetState.vulnerable);	
			}
		}
		else
		{
			//shield undepleted only, we are still vulnerable
			// don't remove visuals, though we do notify the target we've been hit
			//which may cause a visual update in the model
			SetState( TargetState.vulnerable);
			
			//don't notify the player for the last hull shot		
			if (hitLevels.Count > 1)
			{
				if (ShieldsHitNotRemovedEvents != null)
				{
					ShieldsHitNotRemovedEvents(this);
				}
			}
		}
			
		//This needs to be inside because the target may be destroyed by an accending wave of locks.
		if (missileTrailList != null)
		{
			DestroyAllMissiles();
		}
		
		
		//hit the target with this missile	
		if ( (HitByPlayerEvents != null) && (hitLevels.Count > 0) )
		{
			HitByPlayerEvents(this);		
		}
			
	}//weapon impact
	
	public float DamageAmount()
	{
		
		float dmg = 0.0f;
		// Damage is read only from hitLevels[0], the hull. With hull 4 and 1 hit left it gives 1 -
		// 1/4 = 0.75. While shields remain, that entry still holds the full hull count, so the
		// result stays 0.
		if (hitLevels.Count > 0 && totalHitsUntilLast > 0)
		{
			
		    int shieldIndex = 0;
			int hits = hitLevels[shieldIndex];
			dmg = 1.0f - ( (float)hits / (float)Mathf.Max(1, hitsOnHullRequired));
			
		}
		return dmg;
	}
	
	void OnDisable()
	{
		// If this target was disabled mid-acquisition, the shared flag is freed so other targets
		// can still acquire.
		if (state == TargetState.aquiring)
		{
			aquisitionLocked = false;
		}
		
		if (thePlayer != null)
		{
			thePlayer.TargetRemoved(this);	
		}		
		
		// A switched-off target is not locked or fired on; the lock and fire handlers are installed
		// again when it is next acquired and locked.
		GameTrack.UninstallEventHandler(lockingGranularity, Locked);
		lockingCallbackInstalled = false;
		PlayerMovement.UninstallWeaponFiredEvent(MissileLaunch);
	}
	
	void OnDestroy()
	{
		GameTrack.UninstallEventHandler(explosionGranularity, WeaponImpact);
	}
	
	void MissileLaunch()
	{
		//only launch if the engines aren't reloading..
		if (gameTrack.IsReloading == false)
		{
			SetState(TargetState.waitingForExplosion);
			thePlayer.TargetFiredOn(this);	
		
			int timeToExplosion = 0;
			// WeaponImpact runs on the next explosionGranularity boundary, and the missile's
			// flight time below is measured to that same boundary, so the visuals land with the
			// hit.
			GameTrack.InstallEventHandler(explosionGranularity, WeaponImpact);
			timeToExplosion = gameTrack.GetTimeToNextMS(explosionGranularity);
			
			lastShotPerfect = false;
			
			//not too soon, open a timing window if that is specified
			if (timeToExplosion > 200)
			{
				//chance to launch missiles on a random wing/hardpoint
				thePlayer.MissileFired();
				int hardpoint = 0;
				Transform wing = thePlayer.GetNextMissileLaunchPoint(out hardpoint);
				
				missileTrailList.Add(MissileTrail.Create(hardpoint, wing.position, timeToExplosion));
				// Parenting the missile to the target means that destroying or disabling the
				// target also affects its missiles.
				missileTrailList[missileTrailList.Count - 1].transform.parent = transform;
			}
			else
			{
				thePlayer.LaserFired();
				
				lastShotPerfect = true;
				
				laserBeam = LaserBeam.Create(thePlayer.transform, transform);	
			}
			
			// Fire is handled once per lock. Without this, the next fire event would launch again
			// at the same target.
			PlayerMovement.UninstallWeaponFiredEvent(MissileLaunch);
		}
	}

	public TargetState SetState(TargetState newState)
	{
		TargetState oldState = state;
		
		// Entering protection detaches everything. Locks are returned, missiles are hidden, and
		// fire and impact handlers are removed, so nothing lands while the target is protected.
		if (newState == TargetState.underProtection)
		{
			//we aren't supposed to fire here and hit ourselves - "protect" onto ourselves
			if (oldState == TargetState.locked)
			{
				thePlayer.TargetRemoved(this);//free up the lock from the other target we might be aimed at...
			}
			
			//either we are locked or not, set any missiles into a non-moving mode
			if ((missileTrailList != null) && (missileTrailList.Count > 0) )
			{
				foreach(MissileTrail trail in missileTrailList)
				{
					if (trail != null)
					{
						trail.Hide();	
					}
				}
			}
			
			//these are safe as we'll need to explicitly ask to have them reinstalled in a passive mode...
			thePlayer.TargetRemoved(this);//free up the lock, in this case we might not be waiting for an explosion...
			PlayerMovement.UninstallWeaponFiredEvent(MissileLaunch);
			GameTrack.UninstallEventHandler(explosionGranularity, WeaponImpact);	
		
			//remove still active aquisitions
			aquisitionLocked = false;	
		}

		
		if (oldState != newState)
		{
			
			// Leaving acquisition cancels the pending lock. Locked() itself has already removed
			// the handler.
			if (oldState == TargetState.aquiring)
			{
				aquisitionLocked = false;
				GameTrack.UninstallEventHandler(lockingGranularity, Locked);
				lockingCallbackInstalled = false;
			}
			
			// A lock is released when the target leaves locked for anything other than vulnerable,
			// or when a shot is committed. Going from locked back to vulnerable is the pull-off
			// case, which Update detects after the player has already dropped the lock.
			if ((oldState == TargetState.locked && newState != TargetState.vulnerable) //we have fired on it
				|| (newState == TargetState.waitingForExplosion) //we have missed but shot through the target
				) 
			{
				//free up the lock
				thePlayer.TargetUnlocked(this);
			}
			
			// An acquisition that ends in anything but locked gives its slot back to the player.
			if ( (oldState == TargetState.aquiring) && (newState != TargetState.locked) )
			{
				//we decided not to take this lock - so free it up to the pool available
				thePlayer.TargetUnAquired(this);
			}
			
			
			if (newState == TargetState.locked && oldState != TargetState.locked)
			{
				thePlayer.TargetLocked(this);
				//listen for the player to fire on this lock to get the right of way
				PlayerMovement.InstallWeaponFiredEvent(MissileLaunch);
				
				//we can aquire another lock now..
				aquisitionLocked = false;
			}
			
			if (newState == TargetState.aquiring && oldState != TargetState.aquiring)
			{
				aquisitionLocked = true;
				thePlayer.TargetAquired(this);
			}
			
			//free up missile slots in the player so that others can attach to this target
			//this might already be called for destroyed_and_performing_action
			if (newState == TargetState.missed || newState == TargetState.destroyed || newState == TargetState.destroyed_but_performing_action)
			{
				//free up the lock and don't listen for effects...
				thePlayer.TargetRemoved(this);
				PlayerMovement.UninstallWeaponFiredEvent(MissileLaunch);
				GameTrack.UninstallEventHandler(explosionGranularity, WeaponImpact);		

				//only provide this feedback when we actually get rid of it...
				if (newState == TargetState.destroyed || newState == TargetState.destroyed_but_performing_action)
				{
					//perform any end of target end logic through these scripts that are wired to us
					if (triggerOnDestroy != null)
					{
						triggerOnDestroy.Invoke();						
					}			
				}	
			}
		}
		
		state = newState;
		
		return oldState;
	}
	
	private void Locked()
	{
		// The lock completes on the first lockingGranularity boundary after acquisition began, and
		// the handler is removed so that later boundaries do not relock.
		GameTrack.UninstallEventHandler(lockingGranularity, Locked);
		lockingCallbackInstalled = false;
		if (LockedByPlayerEvents != null)
		{
			LockedByPlayerEvents();
		}
		
		SetState(TargetState.locked);
		Settings.PlayLockonSound(lockingGranularity);
	}
}
