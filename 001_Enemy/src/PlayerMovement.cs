/*
 * Steers one player's ship each frame. The flight stick is smoothed into an offset within the
 * track's movement radius and turned into banking, while the weapon stick moves a firing reticle
 * that fires through statically registered weapon callbacks once targets are locked. Shields are
 * kept per difficulty: a hit starts a destroyed phase and then an invulnerable phase, both
 * measured in bar time through the game track's tempo map, and the game ends when shields run out.
 * Three target lists share an eight-slot limit, rumble intensities build up and decay each frame,
 * and hazard beeps follow track events. Start must run before Update moves or targets, because it
 * creates the target lists and fetches the settings and game track.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using MIDITools;
using ZenraVik;

[AddComponentMenu ("Scripts/ZenraVik/Player/PlayerMovement")]
public class PlayerMovement : MonoBehaviour
{
	/// <summary>
	/// Signature of the weapon callbacks that a successful fire invokes. All of them are held in
	/// one static multicast field that every PlayerMovement instance shares.
	/// </summary>
	public delegate void Player1WeaponFired();

	/// <summary>
	/// Awake fills this with the instance whose playerNumber is playerOne. Otherwise
	/// FindPlayerMovement fills it lazily.
	/// </summary>
	[HideInInspector]
	static public PlayerMovement playerOne = null;

	/// <summary>
	/// Awake puts every instance whose playerNumber is not playerOne here, so any value other than
	/// playerOne counts as player two.
	/// </summary>
	[HideInInspector]
	static public PlayerMovement playerTwo = null;

	/// <summary>
	/// Returns the cached static for the requested player. On a cache miss it scans every loaded
	/// PlayerMovement and caches the first one with a matching playerNumber. If none matches, the
	/// static stays null and null is returned, so the scan runs again on the next call.
	/// </summary>
	static public PlayerMovement FindPlayerMovement( PlayerNumber playerNumber = PlayerNumber.playerOne )
	{
		PlayerMovement returnValue = PlayerMovement.playerOne;
		if (playerNumber == PlayerNumber.playerOne)
		{
			if (PlayerMovement.playerOne == null)
			{
				PlayerMovement[] allPlayers = GameObject.FindObjectsOfType<PlayerMovement>();
				foreach (PlayerMovement checkPlayer in allPlayers)
				{
					if (checkPlayer.playerNumber == PlayerNumber.playerOne)
					{
						PlayerMovement.playerOne = checkPlayer;
						break;
					}
				}
				returnValue = PlayerMovement.playerOne;
			}
			else
			{
				returnValue = PlayerMovement.playerOne;
			}
		}
		else
		{
			if (PlayerMovement.playerTwo == null)
			{
				PlayerMovement[] allPlayers = GameObject.FindObjectsOfType<PlayerMovement>();
				foreach (PlayerMovement checkPlayer in allPlayers)
				{
					if (checkPlayer.playerNumber == PlayerNumber.playerTwo)
					{
						PlayerMovement.playerTwo = checkPlayer;
						break;
					}
				}
				returnValue = PlayerMovement.playerTwo;
			}
			else
			{
				returnValue = PlayerMovement.playerTwo;
			}
		}
		return returnValue;
	}

	/// <summary>
	/// Chooses which static slot Awake fills and which ribbon proximity GetRibbonChargeRate reads.
	/// </summary>
	[Header("_Player Assignment_")]
	[Tooltip("The id of this player")]
	public PlayerNumber playerNumber;

	[Header("Reticle settings")]
	[Tooltip("The reticle object")]
	public Reticle theReticle;
	[Tooltip("Time the fuse stays on after leaving a ribbon, helps make the fuse more visible on fast tracks like KatyB")]
	public float ribbonFuseDelay = 0.25f;
	/// <summary>
	/// Copied into repeatFireTimer after each fire attempt that passes the checks. The fire button
	/// then does nothing until that timer has counted down to zero.
	/// </summary>
	[Tooltip("Delay in seconds before the weapons can be fired again")]
	public float repeatFireDelay = 0.5f;
	[Tooltip("Scale of the reticle on screen")]
	public float scaleReticle = 1.0f;
	/// <summary>
	/// Clamped to 0..1 on each targeting frame and used as the fraction of the gap to the firing
	/// target that the reticle closes per 60 fps frame.
	/// </summary>
	[Tooltip("Determines how sensitive the movement of the targetting reticle is")]
	public float sensitivity = 0.2f;

	[Header("Ship destruction settings")]
	[Tooltip("The ship's main explosion sound")]
	public AudioSource shipExplosion = null;
	/// <summary>
	/// Converted to seconds by the tempo map at the moment of destruction, so its real length
	/// depends on the tempo at that point. Start replaces a value with zero bars and zero beats by
	/// one bar.
	/// </summary>
	[Tooltip("Duration of the ship's destroyed phase, before returning in it's invulnerable state")]
	public BarTime destroyedDuration = new BarTime(1, 0, 0.0f);
	/// <summary>
	/// Converted to seconds in Repaired the same way, measured from the bar time at which the ship
	/// reappears.
	/// </summary>
	[Tooltip("Duration of the ship's invulnerable state, after which, it is back in danger")]
	public BarTime invulnerableDuration = new BarTime(0, 2, 0.0f);
	private bool initialised = false;
	/// <summary>
	/// Shared by every instance. ClearWeaponStatus sets it to null after each fire, disengage or
	/// disable, so a callback only lasts until the next of those.
	/// </summary>
	private static Player1WeaponFired weaponFiredHandlers;
	/// <summary>
	/// Remaining shields. They are drawn as icons, reduced by one in ShipDestroyed, and capped
	/// every Update at ShieldLevelMax for the current difficulty.
	/// </summary>
	private int shieldLevelCurrent;
	/// <summary>
	/// When set, HandlePlayerMovement cuts its smoothing fraction to a tenth, so the ship follows
	/// the stick far more slowly.
	/// </summary>
	private bool entangled;
	/// <summary>
	/// Set by DisableControl and cleared only in Start. While it is true, Update skips targeting,
	/// ribbon and flare handling, and OnGUI draws nothing.
	/// </summary>
	private bool controlDisabled = false;
	/// <summary>
	/// Seconds left on the inform and alert warnings. Update counts each one down and cancels that
	/// warning when it reaches zero.
	/// </summary>
	private float hazardAlertTimer;
	private float hazardInformTimer;
	/// <summary>
	/// Objects that have raised each warning level. CancelHazardFrom ends a level early once its
	/// last caller has withdrawn.
	/// </summary>
	private List<GameObject> hazardAlertCallersActive;
	private List<GameObject> hazardInformCallersActive;

	[Header("Maximum rumble intensities for controller")]
    public float rumbleIntensityLowFreq = 1.0f;
	public float rumbleIntensityHighFreq = 1.0f;
	public float rumbleIntensityLeftTrigger = 1.0f;
	public float rumbleIntensityRightTrigger = 1.0f;

	/// <summary>
	/// Motor intensities built up during the current frame. The setters can only raise them, and
	/// HandleRumble divides them down after sending them.
	/// </summary>
	private float m_fRumbleIntensityLF;
	private float m_fRumbleIntensityHF;
	private float m_fRumbleIntensityLT;
	private float m_fRumbleIntensityRT;

	ElectricArc theRibbonArc = null;
	private GameTrack gameTrack;
	/// <summary>
	/// Taken from the game track while a reticle is assigned, and reset to unit scale and zero
	/// offset otherwise. They map the weapon stick into screen pixels.
	/// </summary>
	private Vector2 reticleExtentScale = new Vector2(1.0f, 1.0f);
	private Vector2 reticleCentreOffset = new Vector2(0.0f, 0.0f);
	/// <summary>
	/// Only stored and returned by the pulse-fraction accessors.
	/// </summary>
	private EBarFraction lastEnemyWavesFraction = EBarFraction.quarter;
	
	[Header("Movement smoothing")]
	[Tooltip("how much the movement in the centre of play is allowed, lower values slow movement in this region down.)" )]
	public float movementSmoothing = 0.4f;
	[Tooltip("Slows the movement down around the circumference, 1.0 being full speed.. 0.0 would stop it completely.")]
	public float circumferentialResistanceCoefficient = 0.4f;
	
	/// <summary>
	/// Renderers under this object that were on active objects when Start ran. HideShip disables
	/// all of them; ShowShip re-enables all except the ribbon arc's line renderer, whose visibility
	/// the arc controls itself.
	/// </summary>
	private Renderer[] hiddenRenderers;
	
	[Tooltip("On return from destuction, how often do we flash ship to indicate invulnerability")]
	public float pulsesPerBeat = 2;
	/// <summary>
	/// Flare animation value. It falls by one per second but never below the multiplier-based
	/// target or the current accuracy, and ShipDestroyed resets it to zero.
	/// </summary>
	private float capacitiveFlare = 0;
	private ShipModel theModel;
	private ShipModelManager theShipManager;
	
	/// <summary>
	/// Seconds left in the destroyed phase. IsDestroyed is simply this value being positive, and
	/// Update calls Repaired when it runs out.
	/// </summary>
	private float destroyedTimer = 0.0f;
	/// <summary>
	/// Seconds left in the invulnerable phase. While it runs, Update blinks the ship and
	/// ShipDestroyed ignores hits.
	/// </summary>
	private float invulnerableTimer = 0.0f;
	
	[Tooltip("The multiplier at which the 'flare' of the ship starts to open out, flare is complete at x8 multiplier. (the speed of opening can be controlled via the flareExponent value.")]
	[Range(1, 7)]
	public int flareStartMultiplier = 2;
	[Tooltip("This value allows a non-linear flaring to occur.  It's the value the flare is 'raised' to, ie:    0.5 = square-root or arrives at full flare much sooner.  1.0 = no scaling. arrives at full flare linearly.")]
	[Range(0.1f, 3.0f)]
	public float flareExponent = 1.0f;

	/// <summary>
	/// ShieldLevelMax chooses among these three by difficulty. Any other difficulty gets 1.
	/// </summary>
	[Tooltip("Number of shields the player has for normal difficulty")]
	public int shieldLevelNormal = 3;
	[Tooltip("Number of shields the player has for advanced difficulty")]
	public int shieldLevelAdvanced = 3;
	[Tooltip("Number of shields the player has for master difficulty")]
	public int shieldLevelMaster = 1;

	/// <summary>
	/// desiredStickPos is the flight stick, possibly mirrored. smoothedStickPos chases it and,
	/// scaled by the track's movement radius, becomes the local offset. lastStickPos copies
	/// smoothedStickPos after each frame and feeds the next frame's damping.
	/// </summary>
	private Vector2 desiredStickPos;
	private Vector2 lastStickPos;
	private Vector2 smoothedStickPos;
	private Quaternion smoothedRotation;
	/// <summary>
	/// Local pose captured in Start. Steering offsets and rotations are applied on top of it each
	/// frame instead of building up.
	/// </summary>
	private Vector3 objectBasePosition;
	private Quaternion objectBaseRotation;

	private PlayerScore playerScore;

	[Header("Health bar settings")]
	[Tooltip("Length of time before health bar begins to fade out")]
	public float healthBarDisplayTime = 3.0f;
	[Tooltip("Length of time health bar takes to fade out")]
	public float healthBarFadeTime = 1.0f;
	[Tooltip("Lost health point flash duration")]
	public float healthLostFlashDuration = 2.0f;
	[Tooltip("Health bar offset from player in pixels")]
	public Vector2 healthBarOffset = new Vector2( 64, -38 );
	[Tooltip("Health point icon")]
	public Texture2D healthBarIcon;
	[Tooltip("Spacing between health icons in pixels")]
	public float healthIconSpacing = 25.0f;
	[Tooltip("Missile launch points")]
	public Transform[] missileLaunchNodes;
	[Tooltip("Laser launch points")]
	public Transform[] laserLaunchNodes;
	private int missileLaunchIndex;
	private int laserLaunchIndex;
	/// <summary>
	/// healthDisplayTimer keeps the bar fully visible, then healthFadeTimer fades it, while
	/// lostHealthTimer drives the red flash. All three tick inside DrawShields, so they only
	/// advance while the shields are being drawn.
	/// </summary>
	private float healthDisplayTimer;
	private float healthFadeTimer;
	private float lostHealthTimer;
	/// <summary>
	/// Controls reticle visibility. It is reset to targetIdleTimeout whenever the weapon stick
	/// moves or any lock is held, and counted down on each targeting frame. The reticle shows while
	/// it is above 0.01, and when it expires the firing point snaps to screen centre.
	/// </summary>
	private float fIdleTimeout = 0.0f;
	private float repeatFireTimer = 0.0f;
	/// <summary>
	/// Set by the weapon callbacks during a fire so that the matching sound plays. Cleared together
	/// with the handlers afterwards.
	/// </summary>
	private bool missileFired;
	private bool laserFired;
	
	/// <summary>
	/// Instantiated in Start from the settings prefab as a separate root object, and placed by
	/// SetRibbonFuseNode.
	/// </summary>
	private GameObject ribbonFuse;
	
	private Settings settings;
	
	/// <summary>
	/// Value from 0 to 1 that can only rise through the Accuracy setter. Update drains it once the
	/// hold delay has passed and zeroes it while the ship is destroyed.
	/// </summary>
	private float accuracy = 0.0f;
	private float accuracyTimer = 0.0f;
	
	private Vector3 ribbonArcNodePosition = Vector3.zero;
	/// <summary>
	/// Capacitor most recently reported through the callbacks below. With none, the charge reads as
	/// 1 and the capacitor counts as overcharged.
	/// </summary>
	private Capacitor shieldLossCapacitor = null;
	private bool ribbonInvulnerability = false;
	
	/// <summary>
	/// Found by exact child name in Initialise. Lights are gathered from the fuse, including
	/// inactive ones.
	/// </summary>
	private ParticleSystem fuseSparksPS = null;
	private ParticleSystem fuseGlowPS = null;
	private Light[] fuseLights = null;
	/// <summary>
	/// Fuse power envelope. It jumps up to the current accuracy and falls at four units per second
	/// once accuracy drops.
	/// </summary>
	private float emissionRateTimer = 0.0f;
	
	private Vector3 v3TargetOffset = new Vector3( 0.0f, 0.0f, 0.0f );
	
	/// <summary>
	/// The firing target and the smoothed reticle position that chases it, both in screen pixels
	/// around screen centre.
	/// </summary>
	private Vector2 v2FiringTarget = new Vector2( 0.0f, 0.0f );
	private Vector2 v2FiringPosition = new Vector2( 0.0f, 0.0f );
	
	private const int MAX_TARGET_ALLOCATIONS = 8;	// We need to be able to issue 8 release events at once when the user releases the trigger.
	
	/// <summary>
	/// Acquired targets wait for a lock, locked targets will be fired on, and death-row targets
	/// have already been fired on. Acquired plus locked may not exceed MAX_TARGET_ALLOCATIONS, and
	/// a non-empty death row blocks firing and new passive or aggressive locks. A target can appear
	/// more than once in a list, which is why the removal loops repeat.
	/// </summary>
	private List<Target> targetsLocked;
	private List<Target> targetsAquired;
	private List<Target> targetsOnDeathRow;
	
	
	public AudioSource missileFireSound = null;
	
	[Tooltip("Rumblage to apply on target lock.")]
	public Rumblage targetLockRumble = null;

	/// <summary>
	/// Cleared by a fire that passes the checks, and set again only on a frame when neither fire
	/// nor disengage is pressed, so holding the button fires once.
	/// </summary>
	bool triggerPrimed = true;

	private Vector2 playerAxis = Vector2.zero;

	/// <summary>
	/// State for the random roll jitter in ApplyPitchAndRoll.
	/// </summary>
	float m_fLastSmoothedStickPositionX;
	float m_fRandomJitter, m_fRandomTarget;

	/// <summary>
	/// Pattern that HandleRumble applies again each frame while rumbleFrames is still above zero.
	/// </summary>
	private Rumblage currentRumblage = null;
	private int rumbleFrames = 0;
	/// <summary>
	/// Falls by one per second but is pushed up by large gaps between the stick and the ship, which
	/// lifts the damping factor for big moves.
	/// </summary>
	private float movementAmount = 0;

	private float nextJitterTime = 0;

	public float targetIdleTimeout = 2.0f;


	#region Weapon integration

	/// <summary>
	/// Static event wrapper over weaponFiredHandlers, used by the install and uninstall helpers.
	/// </summary>
	private static event Player1WeaponFired Player1WeaponFiredEvents
	{
		add { weaponFiredHandlers += value; }
		remove { weaponFiredHandlers -= value; }
	}

	public bool Entangled
	{
		get { return entangled; }
		set { entangled = value; }
	}

	/// <summary>
	/// Make this ship temporarily unfireable / guidable
	/// </summary>
	public void DisableControl()
	{
		// Each target is released with SetVulnerable(true) before the lists are cleared. The null
		// checks cover calls made before Start has created the lists.
		controlDisabled = true;

		if (targetsAquired != null)
		{
			foreach (Target target in targetsAquired)
			{
				target.SetVulnerable(true);
			}
			targetsAquired.Clear();
		}

		if (targetsLocked != null)
		{
			foreach (Target target in targetsLocked)
			{
				target.SetVulnerable(true);
			}
			targetsLocked.Clear();
		}

		if (targetsOnDeathRow != null)
		{
			foreach (Target target in targetsOnDeathRow)
			{
				target.SetVulnerable(true);
			}
			targetsOnDeathRow.Clear();
		}

		// Drops weapon callbacks and pending fire flags, then silences both hazard warnings.
		ClearWeaponStatus();

		CancelHazardAlert();
		CancelHazardInform();
		
		// Zeroing the idle timeout keeps the reticle hidden. Control is re-enabled only by Start.
		fIdleTimeout = 0.0f;

		if (theReticle != null)
		{
			theReticle.gameObject.SetActive(false);
		}
	}

	public int MaxLocks
	{
		get { return MAX_TARGET_ALLOCATIONS; }
	}

	public void MissileFired()
	{
		missileFired = true;
	}

	public void LaserFired()
	{			
		laserFired = true;
	}

	/// <summary>
	/// Resets both fire flags and removes every installed weapon callback, including those that
	/// other instances rely on, because the handler field is static.
	/// </summary>
	private void ClearWeaponStatus()
	{
		missileFired = false;
		laserFired = false;
		weaponFiredHandlers = null;
	}

	/// <summary>
	/// Adds a callback that runs on the next fire that passes the checks. Because the handlers are
	/// cleared after that fire, a callback has to be installed again for every shot.
	/// </summary>
	static public void InstallWeaponFiredEvent(Player1WeaponFired callback)
	{
		Player1WeaponFiredEvents += callback;
	}

	static public void UninstallWeaponFiredEvent(Player1WeaponFired callback)
	{
		Player1WeaponFiredEvents -= callback;
	}
	/// <summary>
	/// The setter clamps to 0..1 and ignores any value that is not higher than the current one. A
	/// rise restarts the hold from degradeAccuracyDelay in the score settings. Example: at 0.6,
	/// setting 0.4 does nothing, while setting 0.8 stores 0.8 and restarts the hold.
	/// </summary>
	public float Accuracy 
	{ 
		get
		{ 
			return accuracy; 
		}
		set
		{
			float newAccuracy = Mathf.Clamp01(value);

			if (newAccuracy > accuracy)
			{
				accuracy = newAccuracy;
				accuracyTimer = Settings.Get ().scoreSettings.degradeAccuracyDelay;
			}
		}
	}
	
	/// <summary>
	/// Goes through the missile nodes in turn and returns the chosen index through hardpointIndex,
	/// so GetMissileLaunchPoint can find the same node later. With three nodes, successive calls
	/// give 0, 1, 2, 0. With no nodes it returns this transform and index 0.
	/// </summary>
	public Transform GetNextMissileLaunchPoint(out int hardpointIndex)
	{
		Transform result = transform;
		hardpointIndex = 0;
		if (missileLaunchNodes != null && missileLaunchNodes.Length > 0)
		{
			hardpointIndex = missileLaunchIndex % missileLaunchNodes.Length;
			result = missileLaunchNodes[hardpointIndex];
			missileLaunchIndex++;
			missileLaunchIndex %= missileLaunchNodes.Length;
		}
		return result;
	}

	/// <summary>
	/// Maps any hardpoint onto a node by modulo, so hardpoint 4 with three nodes gives node 1.
	/// Without nodes it returns this transform.
	/// </summary>
	public Transform GetMissileLaunchPoint(int hardpoint)
	{
		Transform result = transform;
		if (missileLaunchNodes != null && missileLaunchNodes.Length > 0)
		{
			result = missileLaunchNodes[ hardpoint % missileLaunchNodes.Length ];
		}
		return result;
	}

	/// <summary>
	/// Goes through the laser nodes in turn, the same way the missile nodes are chosen, and falls
	/// back to this transform when there are none.
	/// </summary>
	public Transform GetLaserLaunchPoint()
	{
		Transform result = transform;
		if (laserLaunchNodes != null && laserLaunchNodes.Length > 0)
		{
			result = laserLaunchNodes[laserLaunchIndex % laserLaunchNodes.Length];
			laserLaunchIndex++;
			laserLaunchIndex %= laserLaunchNodes.Length;
		}
		return result;
	}
	
	public void SetArcDirtyFlag()
	{
		if (theRibbonArc != null)
		{
			theRibbonArc.SetDirtyFlag();
		}
	}
	
	/// <summary>
	/// Ignored while the ship is destroyed, so the arc stays hidden through the destroyed phase.
	/// </summary>
	public void RibbonArcActive(bool isActive)
	{
		if (theRibbonArc != null && !IsDestroyed)
		{
			theRibbonArc.MakeVisible(isActive);
		}
	}
	
	public EBarFraction GetCurrentPulseFraction()
	{
		return lastEnemyWavesFraction;
	}
	
	public void SetCurrentPulseFraction(EBarFraction fraction)
	{
		lastEnemyWavesFraction = fraction;
	}
	
	public GameTrack GetGameTrack()
	{
		return gameTrack;
	}

	#endregion

	#region vibration

	/// <summary>
	/// Merges a pattern into this frame's intensities only. PlayRumblage instead keeps applying a
	/// pattern for a number of frames.
	/// </summary>
	public void Rumble(Rumblage theRumble)
	{
		SetRumbleLF(theRumble.lowFrequency);
		SetRumbleHF(theRumble.highFrequency);
		SetRumbleLT(theRumble.leftTrigger);
		SetRumbleRT(theRumble.rightTrigger);
	}

	/// <summary>
	/// Each setter keeps the larger of the new and the current value, so several sources in one
	/// frame do not add up.
	/// </summary>
	public void SetRumbleLF(float fIntensity)
	{
		m_fRumbleIntensityLF = Mathf.Max(fIntensity, m_fRumbleIntensityLF);
	}

	public void SetRumbleHF(float fIntensity)
	{
		m_fRumbleIntensityHF = Mathf.Max(fIntensity, m_fRumbleIntensityHF);
	}

	public void SetRumbleLT(float fIntensity)
	{
		m_fRumbleIntensityLT = Mathf.Max(fIntensity, m_fRumbleIntensityLT);
	}	
		
	public void SetRumbleRT(float fIntensity)
	{
		m_fRumbleIntensityRT = Mathf.Max(fIntensity, m_fRumbleIntensityRT);
	}

	#endregion

	/// <summary>
	/// Reads the game track's ribbon proximity for this ship's player slot. Any playerNumber other
	/// than playerOne reads the player-two value.
	/// </summary>
	public float GetRibbonChargeRate() 
	{
		float ribbonChargeRate = 0.0f;
		if (playerNumber == PlayerNumber.playerOne)
		{
			ribbonChargeRate = gameTrack.RibbonProximityPlayerOne;
		}
		else
		{
			ribbonChargeRate = gameTrack.RibbonProximityPlayerTwo;
		}
		return ribbonChargeRate;
	}

	#region shields
	
	public bool IsDestroyed
	{
		get
		{
			return destroyedTimer > 0.0f;
		}
	}
	
	public bool IsInvulnerable
	{
		get
		{
			return invulnerableTimer > 0.0f;
		}
	}
	
	/// <summary>
	/// Blinks the ship at eight times pulsesPerBeat cycles per beat of the current tempo, hiding it
	/// for the first half of each cycle. Example: a 500 ms beat with pulsesPerBeat 2 gives 8 × 2 /
	/// 0.5 = 32 cycles per second. Real time since startup is used, so time scale does not affect
	/// the blink.
	/// </summary>
	private void PulseShip()
	{
		float beatDurationMs = gameTrack.tempoMap.GetBeatDurationAtTimeMS(gameTrack.musicTime);
		float beatDuration = beatDurationMs / 1000.0f;
		float renderFrequency = 8.0f * (pulsesPerBeat / beatDuration);
		float pulseT = Mathf.Repeat(Time.realtimeSinceStartup * renderFrequency, 1.0f);
		if (pulseT < 0.5f)
		{
			HideShip();
		}
		else
		{
			ShowShip();
		}
	}
	
	/// <summary>
	/// Disables every cached renderer and, once the ship model manager is initialised, hides its
	/// model as well.
	/// </summary>
	private void HideShip()
	{
		if (hiddenRenderers != null)
		{
			foreach (Renderer aRenderer in hiddenRenderers)
			{
				if (aRenderer != null)
				{ 
					aRenderer.enabled = false;
				}
			}
		}
		if (theShipManager != null && theShipManager.IsInitialised())
		{
			theShipManager.HideShip();
		}
	}
	
	/// <summary>
	/// Leaves the arc's line renderer alone, so showing the ship does not reveal a ribbon arc that
	/// should stay hidden.
	/// </summary>
	private void ShowShip()
	{
		if (hiddenRenderers != null)
		{
			Renderer arcLineRenderer = theRibbonArc != null ? theRibbonArc.GetLineRenderer() : null;
			foreach (Renderer aRenderer in hiddenRenderers)
			{
				if (aRenderer != arcLineRenderer)
				{
					aRenderer.enabled = true;
				}
			}
		}
		
		if (theShipManager != null && theShipManager.IsInitialised())
		{
			theShipManager.ShowShip();
		}
	}
	
	public void RemoveBonusAndMultiplier()
	{
		if (playerScore)
		{
			playerScore.LostBonus();
		}
	}

	#region ShieldsLoss
	
	/// <summary>
	/// Reports full charge, 1, when no capacitor has been reported.
	/// </summary>
	public float ShieldLossCapacitorChargeEx
	{
		get
		{
			float capacitorCharge = 1.0f;
			if (shieldLossCapacitor != null)
			{
				capacitorCharge = shieldLossCapacitor.GetChargeEx();
			}
			return capacitorCharge;
		}
	}
	
	public bool IsRibbonPresent()
	{
		return shieldLossCapacitor != null && shieldLossCapacitor.IsRibbonPresent;
	}
	
	public bool ShieldLossCapacitorIsActive()
	{
		return (shieldLossCapacitor != null) && shieldLossCapacitor.IsActive();
	}
	
	/// <summary>
	/// The capacitor callbacks only record which capacitor is current. Calling this with no
	/// argument clears it.
	/// </summary>
	public void ShieldLossCapacitorInactive(Capacitor shieldLossCap = null)
	{
		shieldLossCapacitor = shieldLossCap;
	}
	
	public void ShieldLossCapacitorUpdate(Capacitor shieldLossCap)
	{
		shieldLossCapacitor = shieldLossCap;
	}
	
	public bool ShieldLossCapacitorIsOvercharged()
	{
		return shieldLossCapacitor == null || shieldLossCapacitor.IsOvercharged();
	}
	
	public bool ShieldLossCapacitorIsCharging()
	{
		return shieldLossCapacitor != null && shieldLossCapacitor.IsCharging();
	}
	
	public bool ShieldLossCapacitorIsDischarged()
	{
		return shieldLossCapacitor != null && shieldLossCapacitor.IsDischarged();
	}
	
	/// <summary>
	/// A drained capacitor counts as a hit and goes through ShipDestroyed, which applies its own
	/// destroyed and invulnerable checks.
	/// </summary>
	public void ShieldLossCapacitorDrained(Capacitor shieldLossCap)
	{
		shieldLossCapacitor = shieldLossCap;
		ShipDestroyed();
	}
	
	public bool RibbonInvunerability 
	{
		get
		{
			return ribbonInvulnerability;
		}
		set
		{
			ribbonInvulnerability = value;
		}
	}
	
	/// <summary>
	/// These effect helpers use player one's effect managers and do nothing in the tutorial scene.
	/// </summary>
	private void ShieldsHit(Settings settings)
	{
		if (settings.playerOne.shieldTakesHitManager != null && !Platform.IsSceneTutorial())
		{
			settings.playerOne.shieldTakesHitManager.CreateExplosion(transform.position, Vector3.forward);
		}
	}
	
	private void ShieldsLost(Settings settings)
	{
		if (settings.playerOne.shieldRemovedManager != null && !Platform.IsSceneTutorial())
		{
			settings.playerOne.shieldRemovedManager.CreateExplosion(transform.position, Vector3.forward);
		}
	}
	
	/// <summary>
	/// The game over on master difficulty sits inside the manager check, so it only happens when a
	/// hull-hit manager is set and the scene is not the tutorial.
	/// </summary>
	private void ShieldHit(Settings settings)
	{
		if (settings.playerOne.hullTakesHitManager != null && !Platform.IsSceneTutorial())
		{
			settings.playerOne.hullTakesHitManager.CreateExplosion(transform.position, Vector3.forward);
			if (Platform.GetCurrentDifficulty() == GameDifficulty.masterDifficulty)
			{
				gameTrack.GameOver ();
			}
		}	
	}
	
	/// <summary>
	/// Outside the tutorial, losing a shield is handled as ship destruction.
	/// </summary>
	private void ShieldLost()
	{
		if (!Platform.IsSceneTutorial())
		{
			ShipDestroyed();
		}
	}

	#endregion

	#region health
	
	/// <summary>
	/// Restarts the full-visibility period of the health bar. A hit also starts the red flash for
	/// the lost shield.
	/// </summary>
	private void ShowHealthBar(bool resultOfHit)
	{
		healthDisplayTimer = healthBarDisplayTime;
		if (resultOfHit)
		{
			lostHealthTimer = healthLostFlashDuration;
		}
	}
	
	private int ShieldLevelMax()
	{
		int shieldLevelMaxValue = 1;
		switch (Platform.GetCurrentDifficulty())
		{
			case GameDifficulty.normalDifficulty:
			{
				shieldLevelMaxValue = shieldLevelNormal;
				break;
			}
			case GameDifficulty.advancedDifficulty:
			{
				shieldLevelMaxValue = shieldLevelAdvanced;
				break;
			}
			case GameDifficulty.masterDifficulty:
			{
				shieldLevelMaxValue = shieldLevelMaster;
				break;
			}
		}
		return shieldLevelMaxValue;
	}

	public Texture2D GetSkullTexture()
	{
		return playerScore.skullTexture;
	}
	#endregion
	
	/// <summary>
	/// Releases every held target back to vulnerable, empties all three lists and drops the weapon
	/// callbacks. The lists are not null-checked here, so Start must already have run.
	/// </summary>
	public void DisengageAllTargets()
	{
		foreach (Target target in targetsAquired)
		{
			target.SetVulnerable(true);
		}
		foreach (Target target in targetsLocked)
		{
			target.SetVulnerable(true);
		}
		foreach (Target target in targetsOnDeathRow)
		{
			target.SetVulnerable(true);
		}
		targetsAquired.Clear();
		targetsLocked.Clear();
		targetsOnDeathRow.Clear();

		ClearWeaponStatus();
	}
	
	/// <summary>
	/// Does nothing while the ship is already destroyed or invulnerable, so repeated hits during
	/// recovery cost no shields. Otherwise it takes one shield, plays feedback, starts the
	/// destroyed timer, hides the reticle and the ship, drops all targets and removes the score
	/// bonus. Outside chillout difficulty a shield count below 1 ends the game; on chillout the
	/// shields are refilled instead.
	/// </summary>
	public void ShipDestroyed()
	{
		if (!IsDestroyed && !IsInvulnerable)
		{
			shieldLevelCurrent -= 1;
			
			Settings bostonsBigGun = Settings.Get();
			if (bostonsBigGun)
			{
				PlayRumblage(bostonsBigGun.playerOne.destroyedRumble);
			}
			
			shipExplosion.Play();
			capacitiveFlare = 0.0f;
			
			// Bar time converted to seconds at the current tempo. For example, one bar of four 500
			// ms beats gives 2000 ms, which is 2 seconds.
			destroyedTimer = gameTrack.tempoMap.GetDeltaTimeMS(gameTrack.GetBarTime(), destroyedDuration) / 1000.0f;
			fIdleTimeout = 0.0f;
			theReticle.gameObject.SetActive(false);
			DisengageAllTargets();
			HideShip();

			if (bostonsBigGun)
			{
				if (playerNumber == PlayerNumber.playerOne)
				{
					bostonsBigGun.playerOne.explosionManager.CreateExplosion(transform.position, Vector3.forward);
				}
				else
				{
					bostonsBigGun.playerOne.explosionManager.CreateExplosion(transform.position, Vector3.forward);
				}
			}
			
			RemoveBonusAndMultiplier();
			if (Platform.GetCurrentDifficulty() != GameDifficulty.chilloutDifficulty)
			{
				if (shieldLevelCurrent < 1)
				{
					gameTrack.GameOver();
				}
			}
			else
			{
				shieldLevelCurrent = ShieldLevelMax();
			}
			
			ShowHealthBar(true);
		}
	}
	
	/// <summary>
	/// Only shows the health bar. The shield count itself is set in Start and ShipDestroyed.
	/// </summary>
	public void RestoreShields()
	{
		ShowHealthBar(false);
	}
	
	
	/// <summary>
	/// Called by Update when the destroyed timer runs out. It shows the ship and starts the
	/// invulnerable timer, during which Update blinks the ship.
	/// </summary>
	public void Repaired()
	{
		ShowShip();
		invulnerableTimer = gameTrack.tempoMap.GetDeltaTimeMS(gameTrack.GetBarTime(), invulnerableDuration) / 1000.0f;
		ShowHealthBar(false);
	}
	#endregion
	
	/// <summary>
	/// Replaces any pattern already running. HandleRumble decrements the frame count before
	/// applying it, so a pattern of n frames is applied on n − 1 frames, and a pattern of one frame
	/// is not applied at all.
	/// </summary>
	public void PlayRumblage( Rumblage rum )
	{
		currentRumblage = rum;
		rumbleFrames = rum.frames;
	}

	/// <summary>
	/// Collidable-tagged objects count as a hit. For Coin-tagged objects, the first Collectable
	/// found from the struck collider upward is destroyed, a pickup effect is parented here for one
	/// second, and the Collectable callback receives this player and the base collectable score.
	/// </summary>
	private void OnCollisionEnter(Collision col)
	{
		if (col.gameObject.tag == "Collidable")
		{
			ShipDestroyed ();
		}
		else if (col.gameObject.tag == "Coin")
		{
			// Look for an otherwise unwanted Collectable component
			for (Transform parent = col.transform; parent != transform.root; parent = parent.transform.parent)
			{
				Collectable collectable = parent.GetComponent<Collectable>();
				if (collectable)
				{
					GameObject.Destroy(collectable.gameObject);
					break;
				}
			}

			int bonus = Settings.GetBaseScoreCollectable();
			Settings settings = Settings.Get ();
			if (settings)
			{
				bonus = Settings.GetBaseScoreCollectable();
				
				if (settings.scoreSettings.collectedObjectEffect != null)
				{
					GameObject collectedObject = (GameObject)GameObject.Instantiate (settings.scoreSettings.collectedObjectEffect);
					collectedObject.name = this.name + "'s collection effect";
					collectedObject.transform.parent = transform;
					collectedObject.transform.localPosition = Vector3.zero;
					GameObject.Destroy (collectedObject, 1.0f);
				}
				
			}
			Collectable.IssueCallback(playerNumber, bonus);
		}
	}

	private void OnCollisionStay(Collision col)
	{
	}

	private void OnCollisionExit(Collision col)
	{
	}
	
	/// <summary>
	/// Last flight-stick reading, after the possible x mirror in GetStickAxis. It is zero when
	/// there is no controller.
	/// </summary>
	public Vector2 PlayerAxis
	{
		get
		{
			return playerAxis;
		}
	}
	
	/// <summary>
	/// Get position of the ship without any player steering taken into account
	/// </summary>
	/// <returns>position of player with no steering modifications</returns>
	public Vector3 GetRootPosition()
	{
		return transform.parent.position;
	}
	
	/// <summary>
	/// Get rotation of the ship without any player steering taken into account
	/// </summary>
	/// <returns>rotation of player with no steering modifications</returns>
	public Quaternion GetRootRotation()
	{
		return transform.parent.rotation;
	}

	/// <summary>
	/// Get position of this player
	/// </summary>
	/// <returns>position of player</returns>
	public Vector3 GetPlayerPosition()
	{
		return transform.position;
	}

	/// <summary>
	/// Get rotation of this player
	/// </summary>
	/// <returns>rotation of player</returns>
	public Quaternion GetPlayerRotation()
	{
		return transform.rotation;
	}

	/// <summary>
	/// Normalised vector that represents how hard this player is pulling towards an edge
	/// </summary>
	/// <returns>normalised vector in the xy plane</returns>
	public Vector3 GetShipsMovementDirection()
	{
		return smoothedStickPos.normalized;
	}
	
	/// <summary>
	/// The magnitude of how hard this player is pulling towards an edge
	/// </summary>
	/// <returns>magnitude (invariably in range [0..1])</returns>
	public float GetShipsMovementMagnitude()
	{
		return smoothedStickPos.magnitude;
	}

	/// <summary>
	/// Registers this instance in the static slot for its player number and clears the shared
	/// weapon callbacks.
	/// </summary>
	void Awake()
	{	
		if (playerNumber == PlayerNumber.playerOne)
		{
			playerOne = this;
		}
		else
		{
			playerTwo = this;
		}
		ClearWeaponStatus();
	}

	/// <summary>
	/// Maps fuse power onto particle and light settings. At or below 0.01, emission and lights are
	/// off; above that, spark speed and rate rise with the square of the clamped power, and a power
	/// above 1 adds a speed burst. Example: power 0.5 gives speed 1 + 2 × 0.25 = 1.5 and rate 100 +
	/// 900 × 0.25 = 325; power 2 gives speed 1 + 2 + 3 = 6 and rate 1000.
	/// </summary>
	private void SetFuseParameters(float power)
	{
		float powerClamped = Mathf.Clamp01(power);
		float powerSquared = powerClamped * powerClamped;
		bool doFunkyFuseExceed = power > 1.0f;
		bool isVisible = power > 0.01f;
		if (fuseSparksPS != null)
		{
			float rateOverTime = 100.0f;
			float speedMultiplier = 1.0f;
			float sizeMultiplier = 0.004f;
			
			ParticleSystem.MainModule psm = fuseSparksPS.main;
			ParticleSystem.EmissionModule emm = fuseSparksPS.emission;
			if (isVisible)
			{
				speedMultiplier += 2.0f * powerSquared + (doFunkyFuseExceed ? 3.0f : 0.0f);
				rateOverTime += 900.0f * powerSquared;
			}
			emm.enabled = isVisible;
			psm.startSpeedMultiplier = speedMultiplier;
			emm.rateOverTimeMultiplier = rateOverTime;
			psm.startSizeMultiplier = sizeMultiplier;
		}
		
		// Glow size runs from 0.05 at zero power to 1.0 at full power.
		if (fuseGlowPS != null)
		{
			float cutOffPower = 0.05f;
			ParticleSystem.MainModule psm = fuseGlowPS.main;
			ParticleSystem.EmissionModule emm = fuseGlowPS.emission;
			emm.enabled = isVisible;
			cutOffPower += powerClamped * 0.95f;
			psm.startSizeMultiplier = cutOffPower;
		}
		
		if (fuseLights != null)
		{
			for (int index = 0; index < fuseLights.Length; ++index)
			{
				Light aLight = fuseLights[index];
				// Lights are switched only when their state differs from the wanted visibility.
				if (aLight != null && aLight.gameObject.activeInHierarchy != isVisible)
				{
					aLight.gameObject.SetActive(isVisible);
				}
			}
		}
	}
	
	/// <summary>
	/// Shows or hides the arc, then either kills the fuse at once or drives its power from
	/// accuracy. The envelope rises straight to accuracy but falls at 4 per second, and power above
	/// 0.95 becomes 2 to trigger the burst. Example: envelope 0.8, accuracy 0 and a 0.05 s frame
	/// give 0.6. The fuse is switched on once power passes 0.01 and is only switched off by an
	/// instant kill.
	/// </summary>
	public void OnOrOffRibbon(bool isOnRibbon, float accuracy, bool fuseKillInstant)
	{
		if (theRibbonArc)
		{
			theRibbonArc.MakeVisible(isOnRibbon);
		}
		if (ribbonFuse)
		{
			if (fuseKillInstant)
			{
				if (ribbonFuse.activeInHierarchy)
				{
					ribbonFuse.SetActive(false);
				}
				SetFuseParameters(0.0f);
			}
			else
			{
				emissionRateTimer = Mathf.Clamp01(Mathf.Max(emissionRateTimer - Time.deltaTime * 4.0f, accuracy));
				float power = emissionRateTimer;
				if (power > 0.95f)
				{
					power = 2.0f;
				}
				if (!ribbonFuse.activeInHierarchy && power > 0.01f)
				{
					ribbonFuse.SetActive(true);
				}
				SetFuseParameters(power);
			}
		}
	}
	
	public void ScoreTheRibbon(float ribbonAccuracy)
	{
		if (playerScore != null)
		{
			playerScore.ScoreRibbonAccuracy(ribbonAccuracy);
		}
	}

	public void SetRibbonArcNode(Vector3 ribbonArcPos)
	{
		ribbonArcNodePosition = ribbonArcPos;
	}
	
	public void SetRibbonFuseNode(Vector3 ribbonFusePos)
	{
		if (ribbonFuse != null)
		{
			ribbonFuse.transform.position = ribbonFusePos;
		}
	}
	
	#region Score
	
	public void AddToScore(float addition)
	{
		if (playerScore)
		{
			playerScore.AddToCurrentScore(addition);
		}
	}

	/// <summary>
	/// Truncates the score to an int, and returns zero without a PlayerScore.
	/// </summary>
	public int GetScore()
	{
		int score = 0;
		if (playerScore)
		{
		    score = (int) playerScore.GetScore();
		}
		return score;
	}

	public int GetStars()
	{
		int starCount = 0;
		if (playerScore)
		{
		    starCount = playerScore.GetStars();
		}
		return starCount;
	}
	
	#endregion

	/// <summary>
	/// Order matters here: the fuse must exist before OnOrOffRibbon resets it and before Initialise
	/// searches its children, and the game track must be fetched before the arc's driver is chosen
	/// from it.
	/// </summary>
	void Start()
	{
		controlDisabled = false;
		Cursor.visible = false;
		shieldLossCapacitor = null;
		settings = Settings.Get ();
		if (settings && settings.playerOne.fuse != null)
		{
			ribbonFuse = GameObject.Instantiate(settings.playerOne.fuse);
			ribbonFuse.name = this.name + "'s ribbon fuse";
		}
		// Starts with the fuse hidden and its power at zero.
		OnOrOffRibbon(false, 0.0f, true);
		
		if (gameTrack == null)
		{
			gameTrack = GameTrack.Get();
		}
		// Searches inactive children as well, and gives the score component a reference back to
		// this object.
		playerScore = GetComponentInChildren<PlayerScore>(true);
		if (playerScore != null)
		{
			playerScore.PlayerMovement = this;
		}

		theRibbonArc = GetComponent<ElectricArc>();
		
		if (theRibbonArc != null)
		{
			// The arc follows the ribbon track when there is one, and the main track otherwise.
			if (gameTrack.theRibbonTrack)
			{
				theRibbonArc.driver = gameTrack.theRibbonTrack;
			}
			else
			{
				theRibbonArc.driver = gameTrack.theMainTrack;
			}
		}
		
		objectBasePosition = transform.localPosition;
		objectBaseRotation = transform.localRotation;
		smoothedStickPos = new Vector2(0,0);
		smoothedRotation = Quaternion.identity;
		lastStickPos = new Vector2(0,0);
		
		targetsLocked = new List<Target>();
		targetsAquired = new List<Target>();
		targetsOnDeathRow = new List<Target>();
		
		m_fRumbleIntensityLF = 0.0f;
		m_fRumbleIntensityHF = 0.0f;
		m_fRumbleIntensityLT = 0.0f;
		m_fRumbleIntensityRT = 0.0f;
		
		// A duration of zero bars and zero beats is replaced by one bar, whatever its third field
		// holds.
		if (destroyedDuration.bar == 0 && destroyedDuration.beat == 0)
		{
			destroyedDuration = new BarTime(1, 0, 0.0f);
		}
		triggerPrimed = true;
		// Collects only renderers on objects that are active now, so renderers on objects that are
		// inactive at this point are never hidden or shown by the blink.
		hiddenRenderers = GetComponentsInChildren<Renderer>();
		
		// Starts with full shields for the current difficulty.
		shieldLevelCurrent = ShieldLevelMax();
		RestoreShields();
		
		Initialise ();
	}

	/// <summary>
	/// One-time setup shared by Start and Update, which returns true once it has run. Fuse particle
	/// systems are matched by exact name, so renamed children leave the fuse effects unset.
	/// </summary>
	bool Initialise()
	{
		if (!initialised)
		{
			theShipManager = GetComponentInChildren<ShipModelManager>();
			// Turns off the GUI layout pass. OnGUI here draws only into fixed rectangles.
			useGUILayout = false;
			missileLaunchIndex = 0;
			laserLaunchIndex = 0;
			hazardAlertCallersActive = new List<GameObject>();
			hazardInformCallersActive = new List<GameObject>();
			ClearWeaponStatus();
			
			if (ribbonFuse)
			{
				ParticleSystem [] fusePSChildren = ribbonFuse.gameObject.GetComponentsInChildren<ParticleSystem>(true);
				foreach (ParticleSystem aFusePS in fusePSChildren)
				{
					if (aFusePS.name == "001_FuseSparks")
					{
						fuseSparksPS = aFusePS;
					}
					else if (aFusePS.name == "001_FuseGlow")
					{
						fuseGlowPS = aFusePS;
					}
				}
				fuseLights = ribbonFuse.gameObject.GetComponentsInChildren<Light>(true);
			}
			// With these clamped, the final controller intensities stay within 0..1 whenever the
			// accumulated values do.
			rumbleIntensityLowFreq = Mathf.Clamp01 (rumbleIntensityLowFreq);
			rumbleIntensityHighFreq = Mathf.Clamp01 (rumbleIntensityHighFreq);
			rumbleIntensityLeftTrigger = Mathf.Clamp01 (rumbleIntensityLeftTrigger);
			rumbleIntensityRightTrigger = Mathf.Clamp01 (rumbleIntensityRightTrigger);

			initialised = true;
		}
		return initialised;
	}
	
	#region Hazards
	
	/// <summary>
	/// Both beep methods are installed as GameTrack event handlers at the configured hazard
	/// frequency.
	/// </summary>
	private void PlayHazardInformBeep()
	{
		Settings settings = Settings.Get ();
		if (settings && settings.hazardSettings.hazardInformSound)
		{
			settings.hazardSettings.hazardInformSound.Play ();
		}
	}
	
	private void PlayHazardAlertBeep()
	{
		Settings settings = Settings.Get ();
		if (settings && settings.hazardSettings.hazardAlertSound)
		{
			settings.hazardSettings.hazardAlertSound.Play ();
		}
	}
	
	/// <summary>
	/// Removes one occurrence of the caller. The level is only cancelled when no callers remain, so
	/// overlapping hazards keep the warning going, and a caller added twice must cancel twice.
	/// </summary>
	public void CancelHazardFrom(GameObject caller, bool isAlertLevel)
	{
		if (isAlertLevel)
		{
			hazardAlertCallersActive.Remove(caller);
			if (hazardAlertCallersActive.Count < 1)
			{
				CancelHazardAlert();
			}
		}
		else
		{
			hazardInformCallersActive.Remove(caller);
			if (hazardInformCallersActive.Count < 1)
			{
				CancelHazardInform();
			}
		}
	}
	
	/// <summary>
	/// Resets the timer, stops the sound, uninstalls the beep handler and forgets all callers.
	/// Nothing happens without Settings.
	/// </summary>
	private void CancelHazardInform()
	{
		Settings settings = Settings.Get();
		if (settings)
		{
			hazardInformTimer = 0.0f;
			if (settings.hazardSettings.hazardInformSound)
			{
				settings.hazardSettings.hazardInformSound.Stop();
			}
			GameTrack.UninstallEventHandler (settings.hazardSettings.hazardInformFrequency, PlayHazardInformBeep);
			hazardInformCallersActive.Clear ();
		}
	}
	
	private void CancelHazardAlert()
	{
		Settings settings = Settings.Get();
		if (settings)
		{
			hazardAlertTimer = 0.0f;
			if (settings.hazardSettings.hazardAlertSound)
			{
				settings.hazardSettings.hazardAlertSound.Stop();
			}
			GameTrack.UninstallEventHandler (settings.hazardSettings.hazardAlertFrequency, PlayHazardAlertBeep);
			hazardAlertCallersActive.Clear ();
		}
	}
	
	
	
	/// <summary>
	/// Uninstalling before installing leaves a single beep handler when a warning is raised again.
	/// Each trigger restarts the timer from the current bar time, so the warning lasts from the
	/// most recent trigger.
	/// </summary>
	public void TriggerHazard(GameObject callingObject, bool isAlertLevel)
	{
		Settings settings = Settings.Get();
		if (settings)
		{
			if (isAlertLevel)
			{
				GameTrack.UninstallEventHandler(settings.hazardSettings.hazardAlertFrequency, PlayHazardAlertBeep);
				GameTrack.InstallEventHandler(settings.hazardSettings.hazardAlertFrequency, PlayHazardAlertBeep);
				// Duration of the configured bar fraction at the current position, converted to
				// seconds.
				hazardAlertTimer = gameTrack.tempoMap.GetFractionMillisecondDuration(gameTrack.GetBarTime(), settings.hazardSettings.hazardAlertTime) / 1000.0f;
				hazardAlertCallersActive.Add(callingObject);
			}
			else
			{
				GameTrack.UninstallEventHandler(settings.hazardSettings.hazardInformFrequency, PlayHazardInformBeep);
				GameTrack.InstallEventHandler(settings.hazardSettings.hazardInformFrequency, PlayHazardInformBeep);
				hazardInformTimer = gameTrack.tempoMap.GetFractionMillisecondDuration(gameTrack.GetBarTime(), settings.hazardSettings.hazardInformTime) / 1000.0f;
				hazardInformCallersActive.Add(callingObject);
			}
		}
	}
	#endregion

	/// <summary>
	/// Gives the arc a start point 0.2 units ahead of the ribbon node along the ship's forward,
	/// plus the ship position.
	/// </summary>
	void HandleRibbon()
	{
		if (theRibbonArc != null)
		{
			theRibbonArc.UpdateFromPlayer(ribbonArcNodePosition + transform.forward * 0.2f, transform.position);
		}
	}

	/// <summary>
	/// Turns multiplier and progress into a flare value from 0 to 1. With flareStartMultiplier 2,
	/// multiplier 5 and progress 0.5 give (5 − 2 + 0.5) / 6 ≈ 0.58. flareExponent bends that value,
	/// and the displayed flare never drops below the bent value or the current accuracy, falling at
	/// one per second otherwise. The trail width uses the unbent value.
	/// </summary>
	void HandleScore()
	{
		if (playerScore != null)
		{
			float multiplierProximity = playerScore.Multiplier - flareStartMultiplier;
			float multiplierProgress = multiplierProximity + playerScore.Progress;
			// The Range attribute keeps flareStartMultiplier at 7 or below, so the divisor is at
			// least 1.
			multiplierProgress /= (8 - flareStartMultiplier);
			multiplierProgress = Mathf.Clamp01(multiplierProgress);

			if (theShipManager && theShipManager.IsInitialised())
			{
				float timeDelta = Time.deltaTime;
				float tweakedFlare = Mathf.Pow(multiplierProgress, flareExponent);
				capacitiveFlare = Mathf.Max(tweakedFlare, Mathf.Max(capacitiveFlare - timeDelta, accuracy));
				theShipManager.SetAnimationFloat("Flare", capacitiveFlare);
				theShipManager.SetTrailWidth( multiplierProgress );
			}
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		// Each frame runs in this order: initialise, activate the ship model, cap the shields,
		// then stop unless the track is playing. After that it advances the destroyed and
		// invulnerable timers, handles pause, accuracy and hazard timers, moves and targets while
		// alive, and finishes with rumble.
		if (!initialised && !Initialise())
		{
			return;
		}
		// Activates the selected ship model once the platform and the manager are both ready. Once
		// theModel is set, later frames skip this.
		if (Platform.IsReady () && theModel == null && theShipManager != null && theShipManager.IsInitialised())
		{
			ShipIDs shipID = Platform.GetCurrentShip ();
			theModel = theShipManager.ActivateShip(shipID);
		}
		// Caps shields every frame, so a change of difficulty cannot leave more shields than it
		// allows.
		shieldLevelCurrent = Mathf.Min(shieldLevelCurrent, ShieldLevelMax());
		if (Platform.GetCurrentPhase() != GamePhase.trackPlaying || gameTrack.IsGameOver())
		{
			return;
		}
		
		Controller playerOneController = Platform.GetPlayer1Controller();
	
		// When the destroyed timer runs out, Repaired sets the invulnerable timer in the same
		// frame, and the block below starts blinking the ship straight away.
		if (destroyedTimer > 0.0f)
		{
			destroyedTimer -= Time.deltaTime;
			if (destroyedTimer <= 0.0f)
			{
				destroyedTimer = 0.0f;
				Repaired();
			}
		}
		if (invulnerableTimer > 0.0f)
		{	
			invulnerableTimer -= Time.deltaTime;
			if (invulnerableTimer <= 0.0f)
			{
				invulnerableTimer = 0.0f;
				ShowShip();
			}
			else
			{
				PulseShip();
			}
		}
		
		// While paused or not playing, the fuse, arc and reticle are hidden, rumble is set to zero
		// and the update stops here. Accuracy, hazard timers and rumble decay freeze, but the
		// destroyed and invulnerable timers above keep running.
		if (gameTrack)
		{
			if (gameTrack.IsPaused() || !gameTrack.IsPlaying())
			{
				OnOrOffRibbon(false, 0.0f, true);
				if (theRibbonArc != null)
				{
					theRibbonArc.MakeVisible(false);
				}
				if (theReticle != null)
				{
					theReticle.gameObject.SetActive(false);
				}
				if (playerOneController != null)
				{
					// Each time the pause menu is up, we kill rumble
					playerOneController.Vibrate(0.0f, 0.0f, 0.0f, 0.0f);
				}
				return;
			}
		}
		
		// While destroyed, the fuse and arc are hidden and rumble is zeroed every frame.
		// HandleRumble at the end of the frame still sends the accumulated intensities afterwards.
		if (IsDestroyed)
		{
			OnOrOffRibbon(false, 0.0f, true);
			if (theRibbonArc != null)
			{
				theRibbonArc.MakeVisible(false);
			}
			if (playerOneController != null)
			{
				playerOneController.Vibrate(0.0f, 0.0f, 0.0f, 0.0f);
			}
		}
		
		// Accuracy holds for the delay set by the Accuracy setter, then drains at
		// drainAccuracyRate per second down to zero.
		if (IsDestroyed)
		{
			accuracyTimer = 0.0f;
			accuracy = 0;
		}
		else if (accuracyTimer <= 0.0f)
		{
			accuracy = Mathf.Max (0, accuracy - Time.deltaTime * Settings.Get ().scoreSettings.drainAccuracyRate);
		}
		else
		{
			accuracyTimer -= Time.deltaTime;
		}
		
		if (hazardInformTimer > 0.0f)
		{
			hazardInformTimer -= Time.deltaTime;
			if (hazardInformTimer <= 0.0f)
			{
				CancelHazardInform ();
			}
		}
		if (hazardAlertTimer > 0.0f)
		{
			hazardAlertTimer -= Time.deltaTime;
			if (hazardAlertTimer <= 0.0f)
			{
				hazardAlertTimer = 0.0f;
				CancelHazardAlert ();
			}
		}
		
		// Movement runs whenever the ship is not destroyed, even with control disabled. Targeting,
		// ribbon and flare run only with control enabled.
		if (!IsDestroyed)
		{
			HandlePlayerMovement (playerOneController);
			
			if (!controlDisabled)
			{
				HandlePlayerTargettingNormally (playerOneController);
				
				HandleRibbon();
				
				HandleScore();
			}
		}
		HandleRumble(playerOneController);
		
	}
		
	/// <summary>
	/// Applies the current pattern again while frames remain, sends the scaled intensities, then
	/// divides each one by at least 1.6 and snaps values below 0.1 to zero. Example, on frames of
	/// 16 ms or less: 1.0 falls to 0.625, 0.39, 0.24, 0.15 and then to zero. Longer frames divide
	/// harder; at 0.05 s the divisor is 5. Without a controller nothing decays.
	/// </summary>
	private void HandleRumble(Controller controller)
	{
		rumbleFrames = Mathf.Max(0, rumbleFrames - 1);
		if (rumbleFrames > 0)
		{
			SetRumbleHF(currentRumblage.highFrequency);
			SetRumbleLF(currentRumblage.lowFrequency);
			SetRumbleLT(currentRumblage.leftTrigger);
			SetRumbleRT(currentRumblage.rightTrigger);
		}

		if (controller != null)
		{

			float lowFreq = m_fRumbleIntensityLF * rumbleIntensityLowFreq;
			float highFreq = m_fRumbleIntensityHF * rumbleIntensityHighFreq;
			float lt = m_fRumbleIntensityLT * rumbleIntensityLeftTrigger;
			float rt = m_fRumbleIntensityRT * rumbleIntensityRightTrigger;
			controller.Vibrate( lowFreq, highFreq, lt, rt );

			m_fRumbleIntensityLF /= Mathf.Max(1.6f, 100.0f * Time.deltaTime);
			if (m_fRumbleIntensityLF < 0.1f)
			{
				m_fRumbleIntensityLF = 0.0f;
			}
			
			m_fRumbleIntensityHF /= Mathf.Max(1.6f, 100.0f * Time.deltaTime);
			if (m_fRumbleIntensityHF < 0.1f)
			{
				m_fRumbleIntensityHF = 0.0f;
			}
			
			m_fRumbleIntensityLT /= Mathf.Max(1.6f, 100.0f * Time.deltaTime);
			if (m_fRumbleIntensityLT < 0.1f)
			{
				m_fRumbleIntensityLT = 0.0f;
			}

			m_fRumbleIntensityRT /= Mathf.Max(1.6f, 100.0f * Time.deltaTime);
			if (m_fRumbleIntensityRT < 0.1f)
			{
				m_fRumbleIntensityRT = 0.0f;
			}
		}
	}
		
	/// <summary>
	/// Draws one icon per remaining shield, stepping right by the scaled spacing. In-world, the
	/// icons show while the display or fade timer runs or with fewer than two shields, scaled to
	/// the screen against a 1920×1080 reference, and fading shrinks them as well. In the score HUD
	/// they always show, scale between 1 and 1.5, and move half an icon down and one spacing left.
	/// It must be called from OnGUI.
	/// </summary>
	public void DrawShields(Vector2 screenPos, bool scoreHUD)
	{
		Vector2 scaleFactor;
		if (scoreHUD)
		{
			scaleFactor = new Vector2( Mathf.Clamp( Screen.width / 1920.0f, 1.0f, 1.5f ), Mathf.Clamp( Screen.height / 1080.0f, 1.0f, 1.5f ) );
		}
		else
		{
			scaleFactor = new Vector2( Screen.width / 1920.0f, Screen.height / 1080.0f );
		}
		if (healthBarIcon != null)
		{
			if (healthDisplayTimer > 0.0f || healthFadeTimer > 0.0f || shieldLevelCurrent < 2 || scoreHUD)
			{
				Color oldGUIColour = GUI.color;
				Vector2 shieldOffset = new Vector2(healthIconSpacing * scaleFactor.x, 0.0f);
				float healthBarAlpha = 1.0f;
				
				if (!scoreHUD)
				{
					if (healthDisplayTimer > 0.0f)
					{
						healthDisplayTimer -= Time.deltaTime;
						if (healthDisplayTimer <= 0.0f)
						{
							healthFadeTimer = healthBarFadeTime;
						}
					}
					else if (healthFadeTimer > 0.0f)
					{
						// SmoothStep of the remaining fraction fades the alpha from 1 to 0 as the
						// fade timer runs out.
						healthBarAlpha = Mathf.SmoothStep(0.0f, 1.0f, healthFadeTimer / healthBarFadeTime);
						healthFadeTimer -= Time.deltaTime;
					}
				}
				
				GUI.color = new Color(1.0f, 1.0f, 1.0f, healthBarAlpha);
				Rect iconPos = new Rect();
				iconPos.width = healthBarIcon.width * healthBarAlpha * scaleFactor.x;
				iconPos.height = healthBarIcon.height * healthBarAlpha * scaleFactor.y;
				
				if (scoreHUD)
				{
					screenPos.y += iconPos.height * 0.5f;
					screenPos -= shieldOffset;
				}
				
				iconPos.center = screenPos;
				for (int i=0; i < shieldLevelCurrent; ++i)
				{
					GUI.DrawTexture(iconPos, healthBarIcon);
					iconPos.center += shieldOffset;
				}
				// The red flash is drawn in the slot just after the remaining icons, where the
				// lost shield was, and fades linearly over healthLostFlashDuration.
				if (lostHealthTimer > 0.0f)
				{
					lostHealthTimer -= Time.deltaTime;
					float overlayAlpha = lostHealthTimer / healthLostFlashDuration;
					GUI.color = new Color(1.0f, 0.0f, 0.0f, overlayAlpha);
					GUI.DrawTexture(iconPos, healthBarIcon);
				}
				
				// restore original GUI colour
				GUI.color = oldGUIColour;
			}
		}
	}
	
	/// <summary>
	/// Pulses the warning text with the sound's playback position, as a fraction of the clip. The
	/// back layer grows by up to a quarter and fades out across the clip, while a front layer at
	/// base size moves from red toward white. The banner box is one screen height wide and a tenth
	/// high. Its centre sits one box height above screen centre with dropText, and half a box
	/// otherwise.
	/// </summary>
	private void DisplayHazardText(string localisationTag, AudioSource theSound, bool dropText)
	{

		Rect bannerBox = new Rect();
		float boxSize = Screen.height / 10.0f;
		bannerBox.width = Screen.height;
		bannerBox.height = boxSize;
		float beatPhase = theSound.time / theSound.clip.length;
		bannerBox.center = new Vector2(Screen.width / 2.0f, Screen.height / 2.0f - (dropText ? boxSize : boxSize * 0.5f));

		GUIStyle style = new GUIStyle();

		Color alertColor = new Color(1.0f, 0.1f, 0.0f, 0.7f);
		int fontSize = Screen.height / 30;

		
		style.font = playerScore.scoreFont;
		style.fontSize = fontSize + (int)(fontSize * 0.25f * beatPhase);
		style.normal.textColor = alertColor * new Color(0.5f, 0.5f, 0.5f, 1.0f - beatPhase);
		style.alignment = TextAnchor.MiddleCenter;
		GUI.Label(bannerBox, Platform.GetTranslation(localisationTag), style);
		
		// Fake bold effect
		style.fontSize = fontSize;
		style.normal.textColor = Color.Lerp(alertColor, Color.white, beatPhase);
		style.alignment = TextAnchor.MiddleCenter;
		GUI.Label(bannerBox, Platform.GetTranslation(localisationTag), style);
	}
	
	/// <summary>
	/// Draws nothing when a HUD_Switch is inactive, the track is paused or control is disabled.
	/// Otherwise it shows each hazard banner while its sound plays and its timer runs, then draws
	/// the shield icons at the ship's screen position plus the scaled offset. The y value is
	/// flipped because GUI coordinates grow downward.
	/// </summary>
	void OnGUI()
	{
		HUD_Switch hudSwitch = GetComponent<HUD_Switch>();
		if (hudSwitch != null && !hudSwitch.IsActive) 
		{
			return;
		}
		if (gameTrack != null && gameTrack.IsPaused())
		{
			return;
		}
		if (controlDisabled)
		{
			return;
		}
	
		Settings settings = Settings.Get();
		if (settings)
		{
			if (settings.hazardSettings.hazardInformSound && settings.hazardSettings.hazardInformSound.isPlaying)
			{
				if (gameTrack && Camera.main != null && hazardInformTimer > 0.0f)
				{
					DisplayHazardText("IDS_WARNING", settings.hazardSettings.hazardInformSound, true);
				}
			}
			if (settings.hazardSettings.hazardAlertSound && settings.hazardSettings.hazardAlertSound.isPlaying)
			{
				if (Camera.main != null && hazardAlertTimer > 0.0f)
				{
					DisplayHazardText("IDS_INCOMING", settings.hazardSettings.hazardAlertSound, false);
				}
			}
		}
		Vector2 scorePosOffset = healthBarOffset;
		scorePosOffset.x *= Screen.width / 1920.0f;
		scorePosOffset.y *= Screen.height / 1080.0f;
		
		// Shield icons - above player
		Vector2 shieldScreenPos;
		Vector2 overlayScreenPos = GetScreenPosition();
		shieldScreenPos = new Vector2(overlayScreenPos.x, Screen.height - GetScreenPosition().y) + scorePosOffset;
		DrawShields(shieldScreenPos, false);
	}
	
	// Target lock tracking
	
	public int TargetAllocations
	{
		// Death-row targets do not count toward the limit.
		get
		{
			return targetsAquired.Count + targetsLocked.Count;
		}
	}
	
	public int DeathRowCount
	{
		get
		{
			return targetsOnDeathRow.Count;
		}
	}
	
	/// <summary>
	/// Accepts a target only while acquired plus locked is below eight. A rejected target is not
	/// stored.
	/// </summary>
	public bool TargetAquired( Target target )
	{
		bool result = false;
		if (TargetAllocations < MAX_TARGET_ALLOCATIONS)
		{
			targetsAquired.Add( target );
			result = true;
		}
		return result;
	}
	
	/// <summary>
	/// Removes every copy of the target and reports whether there was any.
	/// </summary>
	public bool TargetUnAquired( Target target )
	{
		bool result = false;
		while (targetsAquired.Remove(target))
		{
			result = true;
		}
		return result;
	}
	
	public int CountLocks( Target target )
	{
		int count = 0;
		for (int index = 0; index < targetsLocked.Count; ++index)
		{
			Target locked = targetsLocked[index];
			if (locked == target)
			{
				++count;
			}
		}
		return count;
	}
	
	/// <summary>
	/// Only a target that is already acquired can lock. One copy moves from acquired to locked, so
	/// the total number of allocations stays the same, and the lock rumble plays.
	/// </summary>
	public bool TargetLocked( Target target )
	{
		bool success = false;
		if (targetsAquired.Remove( target ))
		{
			targetsLocked.Add( target );
			this.Rumble(targetLockRumble);	// tell the player that he just got lock on jimmy.
			success = true;
		}
		return success;
	}

	/// <summary>
	/// Removes a single copy, unlike TargetUnlocked, which removes every copy and returns how many
	/// there were.
	/// </summary>
	public bool RemoveLock( Target target )
	{
		bool success = targetsLocked.Remove( target );
		return success;
	}

	/// <summary>
	/// Let the system know that we're firing on this target so that we don't lock on to it any more.
	/// Call this just prior to firing.
	/// </summary>
	public void TargetFiredOn( Target target )
	{
		// Add it to the fire queue, but allow it to remain so long as we're holding down the fire button.
		targetsOnDeathRow.Add( target );
	}
	
	public int TargetUnlocked( Target target )
	{
		int count = 0;
		while (targetsLocked.Remove(target))
		{
            ++count;
		}
		return count;
	}
	
	/// <summary>
	/// Removes every copy from all three lists, because each empty loop repeats until Remove
	/// returns false. The null checks allow calls before Start.
	/// </summary>
	public void TargetRemoved( Target target )
	{
		if (targetsAquired != null)
		{
			while (targetsAquired.Remove(target));
		}
		if (targetsLocked != null)
		{
			while (targetsLocked.Remove(target));
		}
		if (targetsOnDeathRow != null)
		{
			while (targetsOnDeathRow.Remove(target));
		}
	}
	
	#region Audio Firing Sounds
	/// <summary>
	/// Restarts the missile sound unless it started less than 0.1 s ago, so rapid volleys do not
	/// cut it off on every shot.
	/// </summary>
	private void PlayMissileFiredSound()
	{
		if (missileFireSound != null)
		{
			if (!missileFireSound.isPlaying || missileFireSound.time > 0.1f)
			{
				missileFireSound.Play();
			}
		}
	}
	
	/// <summary>
	/// Plays the laser sound from player one's settings, and only when that sound has a clip
	/// assigned.
	/// </summary>
	private void PlayLaserFiredSound()
	{
		if (settings != null)
		{
			AudioSource fireSound = null;
			fireSound = settings.playerOne.laserSound;
			
			if ((fireSound != null) && (fireSound.clip != null))
			{
				fireSound.Play();
			}
		}
	}
	#endregion
	
	/// <summary>
	/// Position of ship without the effect of reticle movement
	/// </summary>
	/// <returns>position without steering</returns>
	public Vector2 GetOffsetPosition()
	{
		// Local x and y of the steered ship: the base position plus the smoothed stick times the
		// track's movement radius, which is the same offset HandlePlayerMovement applies.
		return new Vector2(objectBasePosition.x, objectBasePosition.y) + smoothedStickPos * gameTrack.PlayerMovementRadius;
	}

	public Vector3 GetPositionWithoutSteering()
	{
		// Adds the local base offset directly to the parent's world position, ignoring the
		// parent's rotation and scale.
		return transform.parent.position + objectBasePosition;
	}
	
	public Vector2 GetRendererPosition()
	{
		// Screen point of the ship from the scene camera. GetScreenPosition then has the platform
		// convert it from renderer coordinates to screen coordinates.
		Vector3 rendererPosition = Platform.SceneCamera.WorldToScreenPoint(transform.position);
		return new Vector2(rendererPosition.x, rendererPosition.y);
	}
	
	public Vector2 GetScreenPosition()
	{
		return Platform.ConvertRendererToScreen(GetRendererPosition());
	}
	
	/// <summary>
	/// Provides the player's requested movement direction with some mitigation to steer towards an edge 
	/// </summary>
	/// <returns> player axis steering (-1 to 1 = left to right) </returns>
	Vector2 GetStickAxis(Controller controller)
	{
		// Samples the route now and 32 units of music time ahead. If that direction points against
		// the camera's forward, stick x is mirrored so that left and right still match the screen.
		playerAxis = Vector2.zero;
		
		if (controller != null)
		{
			Vector3 position = gameTrack.myRoute.GetPosition_INGAME(gameTrack.musicTime);
			Vector3 routeFuturePosition = gameTrack.myRoute.GetPosition_INGAME(gameTrack.musicTime + 32); 
			Vector3 centreLineTransformDelta = (routeFuturePosition - position).normalized;
			
			Vector3 cameraDirection = Camera.main.transform.forward;
			float dotBias = Vector3.Dot(centreLineTransformDelta, cameraDirection);
			
			playerAxis = controller.FlightStick;
			
			// reverse x if required
			if (dotBias < 0.0f)
			{
				playerAxis.x = -playerAxis.x;
			}
		}
		return playerAxis;
	}
	
	/// <summary>
	/// Applies a pitch / roll effect based on where the player is steering towards an edge 
	/// </summary>
	private void ApplyPitchAndRoll()
	{
		// The turn value is ten times this frame's change in smoothed x, plus half of a random
		// jitter that fades near the edge. Its size, clamped to 1, drives the Turn animation and a
		// roll of up to 45 degrees through SmoothStep of its 1.5th power; pitch stays zero.
		// Example: x moving 0.05 in a frame with no jitter gives 0.5, so SmoothStep(0.354) ≈ 0.29
		// of 45 degrees, about 13 degrees.
		float delta = smoothedStickPos.x - m_fLastSmoothedStickPositionX;
		
		// At high speeds (near track edge) we minimise random jitter
		float jitterRamp = 1.0f - Mathf.Clamp01 (smoothedStickPos.magnitude);
		
		// Generate some pseudo time-random jitter when it can be seen
		if (Time.timeSinceLevelLoad > nextJitterTime)
		{
			m_fRandomTarget = UnityEngine.Random.Range(-1.0f, 1.0f);
			nextJitterTime = Time.timeSinceLevelLoad + UnityEngine.Random.Range(0.25f, 1.0f);		// Add some randomness to the timings
		}
		
		// Lerp on random to provide simulated stream of alternating positive and negative jitter
		m_fRandomJitter = Mathf.Lerp (m_fRandomJitter, m_fRandomTarget, 0.1f) * jitterRamp;
		
		// Create a turn value from the speed of movement combined with slight jitter
		delta = 0.5f * m_fRandomJitter + delta * 10.0f;
		
		float turn = Mathf.Sign(delta);
		
		float clampedDelta = Mathf.Clamp01(Mathf.Abs(delta));
		if (theShipManager && theShipManager.IsInitialised())
		{
			theShipManager.SetAnimationFloat("Turn", turn * clampedDelta);
		}
		
		m_fLastSmoothedStickPositionX = smoothedStickPos.x;
		
		float zRotation = Mathf.SmoothStep(0.0f, 1.0f, Mathf.Clamp01(Mathf.Pow(clampedDelta, 1.5f))) * turn;
		float xRotation = 0.0f;
		Quaternion newRotation = Quaternion.Euler(xRotation * -45.0f, 0.0f, zRotation * -45.0f);
		
		// Eases a quarter of the way toward the new tilt each frame, whatever the frame time, and
		// applies it on top of the base rotation.
		smoothedRotation = Quaternion.Slerp(smoothedRotation, newRotation, 0.25f);
		
		transform.localRotation = smoothedRotation * objectBaseRotation;
		
	}
	
	/// <summary>
	/// Damping is a SmoothStep between the minimum and maximum damping by the last stick magnitude,
	/// raised to dampingRate, then lifted by movementAmount for big stick jumps. The lerp fraction
	/// is movementSmoothing times damping scaled to a 60 fps frame, floored by the edge term and
	/// cut to a tenth when entangled. Example: smoothing 0.4 and damping 1 at 60 fps close 0.4 of
	/// the gap each frame.
	/// </summary>
	private void HandlePlayerMovement(Controller controller)
	{
		desiredStickPos = GetStickAxis(controller);
		
		// another 0..1 dependancy is the old stick
		float gameTime = Time.deltaTime / (1.0f/60.0f);
		float dampingFactor = Mathf.SmoothStep(settings.playerOne.minDamping, settings.playerOne.maxDamping, lastStickPos.magnitude);
		dampingFactor = Mathf.Pow(dampingFactor, settings.playerOne.dampingRate);		// slap on an exponent
		
		// largeMovementFactor :
		movementAmount = Mathf.Max( settings.playerOne.largeMovementBias * (desiredStickPos - smoothedStickPos).magnitude, movementAmount - Time.deltaTime );
		dampingFactor = Mathf.Clamp01(Mathf.Max(movementAmount, dampingFactor));	// clamps to 0/1
		
		// ensemble of weighting factors that determines smoothing
		float smoothing = movementSmoothing * Mathf.Clamp01(dampingFactor * gameTime);
		float circumferenceDiminish = (circumferentialResistanceCoefficient * Mathf.Pow((desiredStickPos.magnitude * lastStickPos.magnitude), 4.0f));
		smoothing = Mathf.Max(smoothing, circumferenceDiminish);
		
		
		if (entangled)
		{
			smoothing *= 0.1f;
		}
		
		
		smoothedStickPos = Vector2.Lerp(smoothedStickPos, desiredStickPos, smoothing);
		lastStickPos = smoothedStickPos;
		
		// Rebuilt from the base position every frame, so offsets never build up.
		transform.localPosition = objectBasePosition + new Vector3(smoothedStickPos.x, smoothedStickPos.y) * gameTrack.PlayerMovementRadius; 
		
		
		
		// set rotation anims
		ApplyPitchAndRoll();	
		
	}

	/// <summary>
	/// When the idle time runs out, both the target and the reticle position snap to screen centre.
	/// While idle this happens every frame, which holds the reticle at centre.
	/// </summary>
	private void UpdateTargetTimeout()
	{
		Vector2 centre = new Vector2( Screen.width / 2.0f, Screen.height / 2.0f );

		fIdleTimeout = fIdleTimeout - Time.deltaTime;

		// Release the target lock if timed out
		if (fIdleTimeout < 0.0f)
		{
			fIdleTimeout = 0.0f;
			v2FiringTarget = centre;
			v2FiringPosition = v2FiringTarget;
		}
	}

	Vector2 GetPlayerWeaponStickPosition(Controller controller)
	{
		Vector2 axisPlayer = Vector2.zero;
		if (controller != null)
		{
			// Check for defence against new controllers
			axisPlayer = controller.WeaponStick;
		}
		return axisPlayer;
	}

	/// <summary>
	/// Holding any lock counts as moving, which keeps the reticle visible. Otherwise the weapon
	/// stick must be more than about 0.03 from centre.
	/// </summary>
	bool HasPlayerMovedReticleWithStick(Controller controller)
	{
		bool hasMovedReticle = targetsLocked.Count > 0;
		if (controller != null)
		{	
			Vector2 stick = controller.WeaponStick;
			hasMovedReticle |= stick.sqrMagnitude > 0.001f;
		}
		return hasMovedReticle;
	}

	bool HasPlayerGotAController(Controller controller)
	{
		bool hasController = (controller != null);
		return hasController;
	}

	/// <summary>
	/// Maps the weapon stick through the track's reticle scale and offset into pixels, half a
	/// screen height per unit around screen centre, and moves the reticle toward that point. It
	/// then handles disengage and fire, and finally shows or hides the reticle. Example: on
	/// 1920×1080 with unit scale and no offset, stick (1, 0) targets (960 + 540, 540) = (1500,
	/// 540).
	/// </summary>
	void HandlePlayerTargettingNormally(Controller controller)
	{
		Vector2 centre = new Vector2( Screen.width / 2.0f, Screen.height / 2.0f );
		
		UpdateTargetTimeout();
		
		if (HasPlayerMovedReticleWithStick(controller))
		{
			fIdleTimeout = targetIdleTimeout;
		}

		if (HasPlayerGotAController(controller))
		{
			v2FiringTarget = GetPlayerWeaponStickPosition(controller);
		}

		v2FiringTarget.y = v2FiringTarget.y * (-1);
		
		// Reuse the same scaling factors that are used to transform the player's position into actual on screen terms
		if (theReticle != null)
		{
			reticleExtentScale = gameTrack.ReticleExtentScale;
			reticleCentreOffset = gameTrack.ReticleCentreOffset;
		}
		else
		{
			reticleExtentScale = new Vector2(1.0f, 1.0f);
			reticleCentreOffset = new Vector2(0.0f, 0.0f);
		}
		
		Vector2 targetDelta = new Vector2( (v2FiringTarget.x * reticleExtentScale.x + reticleCentreOffset.x), (v2FiringTarget.y * reticleExtentScale.y - reticleCentreOffset.y)) * (float)Screen.height * 0.5f;
		
		v2FiringTarget = centre + targetDelta;		// Need to scale up to actual screen space (eg retina).
		
		sensitivity = Mathf.Clamp01(sensitivity);
		float gameTime = Time.deltaTime / (1.0f/60.0f);
		// At sensitivity 0.2 and 60 fps, a fifth of the gap closes each frame. A frame of 1/12 s
		// or longer jumps straight to the target, because Lerp clamps its fraction at 1.
		v2FiringPosition = Vector2.Lerp(v2FiringPosition, v2FiringTarget, sensitivity * gameTime);
		
		if (repeatFireTimer > 0.0f)
		{
			repeatFireTimer -= Time.deltaTime;
		}
		
		
		bool disengagePressed = false;
		bool firePressed = false;
		if (controller != null)
		{
			if (controller.DisengagePressed)
			{
				disengagePressed = true;
			}
			if (controller.FirePressed)
			{
				firePressed = true;
			}			
		}
		
		// Disengage takes priority over fire when both are pressed.
		if (disengagePressed)
		{
			DisengageAllTargets();
		}
		else if (firePressed)
		{
			// Fires only when the repeat delay has passed, at least one lock exists, the trigger
			// has been released since the last shot, and nothing from the previous volley is still
			// on death row.
			if (repeatFireTimer <= 0.0f && 
			    targetsLocked.Count > 0 && 
			    triggerPrimed && 
			    targetsOnDeathRow.Count == 0)
			{
				// The handlers report what they launched through MissileFired and LaserFired, and
				// that decides which sounds play. The delay and the trigger priming are used up
				// even when no handlers are installed.
				if (weaponFiredHandlers != null)
				{	
					weaponFiredHandlers();
					if (missileFired)
					{
						PlayMissileFiredSound();
					}
					if (laserFired)
					{
						PlayLaserFiredSound();
					}
					ClearWeaponStatus();
				}
				repeatFireTimer = repeatFireDelay;
				triggerPrimed = false;
			}
		}
		else
		{	
			triggerPrimed = true;
		}
		
		v3TargetOffset.y = 0.0f;
		
		
		// With an inactive HUD_Switch, the reticle keeps its previous state, although the firing
		// logic above has already run.
		HUD_Switch hudSwitch = GetComponent<HUD_Switch>();
		if (hudSwitch != null && !hudSwitch.IsActive) 
		{
			return;
		}
		
		if (theReticle != null)
		{
			if (IsReticleVisible() )
			{
				theReticle.gameObject.SetActive(true);
				theReticle.Scale = scaleReticle;
				theReticle.ScreenPosition = v2FiringPosition;
				theReticle.NumMissilesAllocated = TargetAllocations;
			}
			else
			{
				theReticle.gameObject.SetActive(false);
			}
		}
	}	

	/// <summary>
	/// Mirrors the reticle's y against the screen height.
	/// </summary>
	public Vector3 GetReticlePosition()
	{
		Vector2 reticlePosition = theReticle.ScreenPosition;
		Vector3 inverted = new Vector3( reticlePosition.x, Screen.height - reticlePosition.y, 0.0f );
		return inverted;
	}
	
	/// <summary>
	/// Mirrors y in the same way, then scales from screen to render resolution. For example, a 1920
	/// screen width and a 1280 render width scale x by two thirds.
	/// </summary>
	public Vector3 GetReticlePositionRenderSpace()
	{
		Vector2 reticlePosition = theReticle.ScreenPosition;
		Vector3 inverted = new Vector3( reticlePosition.x, Screen.height - reticlePosition.y, 0.0f );
		Vector3 renderResScale = new Vector3( Platform.RenderWidth / (float)Screen.width, Platform.RenderHeight / (float)Screen.height, 1.0f );

		return new Vector3( inverted.x * renderResScale.x, inverted.y * renderResScale.y, inverted.z );
	}

	public bool IsReticleVisible()
	{
		return ( fIdleTimeout > 0.01f );
	}

	/// <summary>
	/// Frees one slot by releasing the first non-aggressive target, checking acquired targets
	/// before locked ones. The break straight after Remove ends each loop before its enumerator
	/// moves again, which List would refuse after the list has changed.
	/// </summary>
	private void RemovePassiveTargetLock()
	{
		bool bFoundPassiveLock = false;
		foreach ( Target target in targetsAquired )
		{
			if ( !target.IsAggressive )
			{
				targetsAquired.Remove (target);
				target.SetVulnerable (true);
				bFoundPassiveLock = true;
				break;
			}
		}
		
		if (!bFoundPassiveLock)
		{
			foreach( Target target in targetsLocked )
			{
				if (!target.IsAggressive)
				{
					targetsLocked.Remove(target);
					target.SetVulnerable (true);
					bFoundPassiveLock = true;
					break;
				}
			}
		}
	}

	/// <summary>
	/// A passive target needs a free slot and an empty death row.
	/// </summary>
	public bool LocksAvailableForPassive()
	{
		return TargetAllocations < MAX_TARGET_ALLOCATIONS && DeathRowCount == 0;
	}

	/// <summary>
	/// An aggressive target may evict one passive target when all eight slots are taken. With eight
	/// aggressive allocations, or anything on death row, no lock is available.
	/// </summary>
	public bool LocksAvailableForAgressive()
	{
		bool available = false;
		if ( DeathRowCount == 0 )
		{
			if ( TargetAllocations < MAX_TARGET_ALLOCATIONS )
			{
				available = true;
			}
			else
			{
				RemovePassiveTargetLock();
				if (TargetAllocations < MAX_TARGET_ALLOCATIONS)
				{
					available = true;
				}
			}
		}
		return available;
	}

	/// <summary>
	/// Returns the smoothed reticle position, not the raw target.
	/// </summary>
	public Vector2 GetFiringPosition2D()
	{
		Vector2 position = new Vector2( v2FiringPosition.x, v2FiringPosition.y );
		return position;
	}
	
	public Vector3 GetFiringPosition3D()
	{
		Vector3 position = new Vector3( v2FiringPosition.x, v2FiringPosition.y, 0.0f );
		return position;
	}
	
}
