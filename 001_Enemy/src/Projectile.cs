/*
 * Drives an enemy missile through a timed sequence. Launch moves it from its launch point to a
 * holding position, it wobbles there in time with the music, and then it flies along a three-point
 * spline toward a predicted position of the player's ship. When the attack timer ends, a
 * screen-space distance check either destroys the ship or starts a short miss phase that carries
 * the flight on past the camera. A 20-slot ring buffer of recent local positions feeds the line
 * trail. SetThePlayer must run before Launch, and the object needs a parent because positions are
 * kept relative to it.
 */
using UnityEngine;
using System;

[System.Serializable]
public class Projectile : MonoBehaviour {

	float invulnerableTimer;
	bool orphaned;
	
	ObjectTrail objectTrail;

	public ExplosionManager explosionManager;
	[Tooltip("Interpolation value from last position to player's position. In theory, 0.0 will never catch player... 1.0 will ALWAY")]
	public float trackingSpeed = 0.03f;
	[Tooltip("Distance relative to screen size, of the collision radius")]
	public float rangeTolerance = 0.3f;
	[Tooltip("Damage dealt to player in damage points on laser contact.")]
	[Range(1, 100)]
	public int damageToPlayer = 1;
	[Tooltip ("How much of the launch duration is spent before the projectile is targettable. This prevents the hover reticle over laumch vehicle exploit")]
	public float invulnerableFraction = 0.25f;
	
	ProjectilePhase phase;
	Target target;
	PlayerMovement thePlayer;
	float movementTimerS;
	float launchDurationS;
	float buildUpDurationS;
	float attackDurationS;
	/// <summary>
	/// This is both the size of the trail ring buffer and the number of LineRenderer points.
	/// </summary>
	const int maxTrailRecordings = 20;
	int currentTrailPositionCount;
	int currentTrailPositionMarker;
	Vector3[] trailPositions;

	Vector3 launchPoint;
	Vector3 holdingPosition;
	Transform holdTransform;
	Vector3 holdingOffsetFromParent;
	bool missileActive;
	MF_Spline thePath;
	LineRenderer theTrail;
	Vector3 nominatedShipPositionLocal;
	Renderer[] renderers;
	AudioSource[] sounds;
	float randomOffset;
	Quaternion originalLocalRotation;

	/// <summary>
	/// An object that is already inactive is destroyed now; otherwise the flag makes HideMissile
	/// destroy it when the current flight ends.
	/// </summary>
	public void Orphaned()
	{
		orphaned = true;
		if (!isActiveAndEnabled)
		{
			DestroyImmediate (this.gameObject);
		}
	}

	/// <summary>
	/// Writes at the marker and advances it with wraparound, so marker 19 moves to 0. The count
	/// stops at 20, and the trail is drawn only once the buffer has been filled.
	/// </summary>
	void AddTrailPosition(Vector3 position)
	{
		trailPositions[currentTrailPositionMarker] = position;
		currentTrailPositionMarker = (currentTrailPositionMarker + 1) % maxTrailRecordings;
		currentTrailPositionCount = Mathf.Clamp(currentTrailPositionCount + 1, 0, maxTrailRecordings);
	}

	void HideMissile()
	{
		if (target)
		{
			target.SetState (Target.TargetState.inactive);
		}

		if (theTrail != null)
		{
			theTrail.enabled = false;
		}

		if (objectTrail != null)
		{
			objectTrail.Hide();
		}

		if (renderers != null)
		{
			foreach(Renderer ren in renderers)
			{
				ren.enabled = false;
			}
		}

		if (sounds != null)
		{
			foreach(AudioSource aux in sounds)
			{
				aux.Stop();
			}
		}
		missileActive = false;
		if (objectTrail) objectTrail.enabled = missileActive;

		// An orphaned missile is removed as soon as it is hidden instead of waiting for another
		// launch.
		if (orphaned)
		{
			DestroyImmediate(this.gameObject);
		}
	}

	void ShowMissile()
	{
		if (theTrail != null)
		{
			theTrail.enabled = true;

		}

		if (objectTrail != null)
		{
			objectTrail.Show();
		}
		
		if (renderers != null)
		{
			foreach(Renderer ren in renderers)
			{
				ren.enabled = true;
			}
		}
		if (sounds != null)
		{
			foreach(AudioSource aux in sounds)
			{
				aux.Play();
			}
		}
		missileActive = true;
		if (objectTrail)
			objectTrail.enabled = missileActive;
		// The missile starts protected; Update removes the protection once invulnerableTimer
		// expires.
		target.SetProtected(true);
	}

	void Awake()
	{
		phase = ProjectilePhase.idle;
		originalLocalRotation = transform.localRotation;
		renderers = GetComponentsInChildren<Renderer>();
		sounds = GetComponentsInChildren<AudioSource>();
		objectTrail = GetComponent<ObjectTrail>();
	}

	/// <summary>
	/// Durations arrive in milliseconds and each gets 0.001 s added, so 2000 ms becomes 2.001 s.
	/// With the default invulnerableFraction of 0.25, the missile cannot be targeted for about 0.5
	/// s. Each call subscribes Destroyed to the target, and DestroyedNoExplosion removes that
	/// subscription.
	/// </summary>
	public void Launch(Vector3 launchPos, Vector3 holdAt, int durationMS, int buildUpDurationMS, int attackDurationMS, Transform holdRelativeToThis = null)
	{
		holdTransform = holdRelativeToThis;

		target.DestroyedByPlayerEvents += Destroyed;
		
		launchPoint = launchPos;
		holdingPosition = holdAt;

		if (holdRelativeToThis != null)
		{
			// The offset is kept so Update can hold the missile at a fixed point relative to a
			// moving transform.
			holdingOffsetFromParent = holdAt - holdRelativeToThis.position;
		}
		else
		{
			holdingOffsetFromParent = Vector3.zero;
		}

		launchDurationS = 0.001f + durationMS / 1000.0f;
		invulnerableTimer = invulnerableFraction * launchDurationS;
		buildUpDurationS = 0.001f + buildUpDurationMS / 1000.0f;
		attackDurationS = 0.001f + attackDurationMS / 1000.0f;
		movementTimerS = launchDurationS;
		phase = ProjectilePhase.launching;
		if (target)
		{
			target.SetState(Target.TargetState.underProtection);
		}
		
		randomOffset = UnityEngine.Random.Range(0.0f, Mathf.PI * 2.0f);
		// This is the first predicted ship position in the parent's frame; Update eases it toward
		// the live position every frame.
		nominatedShipPositionLocal = thePlayer.GetPlayerPosition() - transform.parent.position;
		transform.localPosition = launchPoint;
		target.Reset();
		// The LineRenderer trail has its points zeroed, while an ObjectTrail is instead cleared to
		// the launch position.
		if (theTrail != null && objectTrail == null)
		{						
			for(int i=0; i<maxTrailRecordings; i++)
			{				
				theTrail.SetPosition(i, Vector3.zero);
			}
		}
		else if (objectTrail != null)
		{
			objectTrail.Clear(launchPos);
		}
		if (trailPositions != null)
		{		
			for(int i=0; i<trailPositions.Length; i++)
			{
				trailPositions[i] = Vector3.zero;
			}
		}
		var anim = GetComponentInChildren<Animator>();
		if (anim != null)
		{
			anim.SetTrigger("Attack");
		}
		ShowMissile();
	}
	
	public bool IsDestroyed()
	{
		return target.State == Target.TargetState.destroyed;
	}

	// Use this for destroying the missile without a player collision event ()
	public void DestroyedNoExplosion()
	{
		target.DestroyedByPlayerEvents -= Destroyed;
		phase = ProjectilePhase.destroyed;
		// Resetting these means the next launch starts with an empty trail, which is not drawn
		// until 20 new positions have been recorded.
		currentTrailPositionCount = 0;
		currentTrailPositionMarker = 0;
		thePlayer.TargetRemoved(target);
		HideMissile();
	}
	
	/// <summary>
	/// Handles the target's destroyed-by-player event and also a confirmed hit. It adds an
	/// explosion, when an ExplosionManager is set, and cancels the hazard before the shared
	/// teardown.
	/// </summary>
	public void Destroyed(Target target)
	{		
		if (explosionManager)
		{
			explosionManager.CreateExplosion(transform.position, Vector3.forward);
		}
		thePlayer.CancelHazardFrom(gameObject, true);
		ZenraVik.Platform.ProjectileDestroyed();

		DestroyedNoExplosion();
	}

	public void SetThePlayer(PlayerMovement player)
	{
		target = GetComponent<Target>();
		thePlayer = player;
		if (target)
		{
			target.SetThePlayer(thePlayer);
		}
	}

	public PlayerMovement GetThePlayer()
	{
		return thePlayer;
	}

	void Start()
	{
		useGUILayout = false;
		
		var player = GetThePlayer();
		// For player two, each material read back through the renderer with the glow enemy name
		// plus Unity's instance suffix is swapped for the configured replacement.
		if(player && player.playerNumber == PlayerNumber.playerTwo && Settings.Get().playerTwo.enemyMaterial != null)
		{
			SkinnedMeshRenderer[] matRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
			
			foreach(SkinnedMeshRenderer smr in matRenderers)
			{
				Material[] m = smr.materials;
				bool foundMatch = false;
				for(int i = 0; i < m.Length ; i++)
				{
					if(m[i].name == "Glow_Enemy (Instance)")
					{
						m[i] = Settings.Get().playerTwo.enemyMaterial;
						foundMatch = true;
					}
				}
				
				if(foundMatch)
				{
					smr.materials = m;
				}
			}
			
			
			MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
			
			foreach(MeshRenderer mr in meshRenderers)
			{
				Material[] m = mr.materials;
				bool foundMatch = false;
				for(int i = 0; i < m.Length ; i++)
				{
					if(m[i].name == "Glow_Enemy (Instance)")
					{
						m[i] = Settings.Get().playerTwo.enemyMaterial;
						foundMatch = true;
					}
				}
				
				if(foundMatch)
				{
					mr.materials = m;
				}
			}
			
		}

		target = GetComponent<Target>();
		target.IsAggressive = true;
		thePath = gameObject.AddComponent<MF_Spline>();
		// Update sets the control points on every attack frame, so only the count matters here.
		thePath.CreateFromScratch(3, false);	// create at 3 one dimensional control points
		if (objectTrail == null)
		{
			theTrail = gameObject.AddComponent<LineRenderer>();
			theTrail.material = Settings.Get().enemySettings.missileTrailMaterial;
			theTrail.positionCount = maxTrailRecordings;
			for(int i=0; i<maxTrailRecordings; i++)
			{
				theTrail.SetPosition(i, Vector3.zero);
			}
			theTrail.startColor = theTrail.endColor = Color.white;
			theTrail.startWidth = Settings.Get().enemySettings.missileTrailWidth;
			theTrail.endWidth = 0.0f;
			theTrail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			theTrail.receiveShadows = false;
		}
		else
		{
			objectTrail.gameObject.SetActive(false);
		}
		trailPositions = new Vector3[maxTrailRecordings];
		currentTrailPositionMarker = 0;
		
		if (explosionManager == null)
		{
			var settings = Settings.Get();
			if (settings && settings.enemySettings.explosionManager != null)
			{
				explosionManager = settings.enemySettings.explosionManager;
			}
		}
		
		missileActive = true;
		if (objectTrail) objectTrail.enabled = missileActive;
		
		// If Start runs before any Launch, the missile stays hidden until it is launched; a launch
		// made earlier leaves it visible.
		if (phase != ProjectilePhase.launching)
		{
			HideMissile();
		}

		ZenraVik.Platform.ProjectileEncounter();
	}

	// Triggers the hurt events as the missile gets close to the player's ship
	bool IsAHit()
	{
		bool isAHit = false;
		// Both positions are projected to screen space and depth is dropped, so the hit test is a
		// 2D distance in pixels.
		Vector3 vectorToPlayer = Camera.main.WorldToScreenPoint(thePlayer.GetPlayerPosition());
		Vector3 vectorFromTarget = Camera.main.WorldToScreenPoint(transform.position);
		vectorToPlayer.z = 0.0f;
		vectorFromTarget.z = 0.0f;
		float vectorSquare = (vectorToPlayer - vectorFromTarget).sqrMagnitude;

		// square the threshold value once rather than doing a magnitude check ^2 each time
		float thresholdSquare = rangeTolerance * Screen.height * rangeTolerance * Screen.height;
		
		// With rangeTolerance 0.3 on a screen 1080 pixels tall, the radius is 324 pixels, so a hit
		// needs a squared distance below 104976. A player who is already destroyed is not hit
		// again.
		if (vectorSquare < thresholdSquare && !thePlayer.IsDestroyed)
		{
			thePlayer.ShipDestroyed();
			isAHit = true;
		}

		return isAHit;
	}

	void OnGUI()
	{
		GameTrack gt = GameTrack.Get();
		Settings settings = Settings.Get();
		
		if (settings && settings.hazardSettings.incomingThreatOverlay != null && gt != null && !gt.IsPaused())
		{
			// isPlaying stays true only while each assigned alert or inform sound is playing; a
			// sound that is not assigned does not block drawing.
			bool isPlaying = true;
			
			if (settings.hazardSettings.hazardAlertSound && !settings.hazardSettings.hazardAlertSound.isPlaying)
			{
				isPlaying = false;
			}
			else if (settings.hazardSettings.hazardInformSound && !settings.hazardSettings.hazardInformSound.isPlaying)
			{
				isPlaying = false;
			}
			if (phase == ProjectilePhase.attack) {
				if (isPlaying)
				{
					Rect area = new Rect();										
					Vector2 screenPos = ZenraVik.Platform.WorldToScreenForGUI( transform.position );					
					
					// The overlay is a square one tenth of the screen height, for example 108
					// pixels on a 1080-pixel screen, centred on the missile.
					float s = Screen.height / 10.0f;
					
					area.height = area.width = s;
					area.center = screenPos;
					
					GUI.DrawTexture(area, settings.hazardSettings.incomingThreatOverlay);
				}
			}
			
		}
	}
	
	void Update()
	{
		GameTrack gt = GameTrack.Get();

		// Returning here freezes every timer while the game is paused, because all of them are
		// decremented below.
		if (gt && gt.IsPaused())
		{
			return;
		}

		if (missileActive)
		{
			// Counts down from the share of the launch time set in Launch, and protection is
			// lifted on the frame it reaches zero.
			if (invulnerableTimer > 0.0f)
			{
				invulnerableTimer -= Time.deltaTime;
				if (invulnerableTimer <= 0.0f)
				{
					target.SetProtected(false);
				}
				else
				{
					target.SetProtected(true);
				}
			}
		}
		else if (orphaned)
		{
			HideMissile();
		}

		// Movement runs for any missile that is not orphaned, even while hidden, but for an
		// orphaned one only while it is still flying.
		if (missileActive || !orphaned)
		{
			// trackingSpeed is the lerp factor applied each frame. At 0.03 the prediction closes
			// 3% of the gap per frame, so it trails a fast-moving ship.
			nominatedShipPositionLocal = Vector3.Lerp(nominatedShipPositionLocal, thePlayer.GetPlayerPosition() - transform.parent.position, trackingSpeed);
			target = GetComponent<Target>();
			if (target)
			{
				target.SetVictimPosition(Vector3.up, transform.position);
			}

			if (holdTransform != null)
			{
				holdingPosition = holdTransform.position + holdingOffsetFromParent;
			}

			float fraction = 0.0f;
			switch(phase)
			{	
			case ProjectilePhase.missed:
				if (target)
				{
					target.SetState(Target.TargetState.inactive);
				}

				// Project out a few meters in the direction the missile was heading and then move it there to make it appear to shoot past our nose
				int recent = (maxTrailRecordings + (currentTrailPositionMarker - 1)) % maxTrailRecordings;
				// Adding maxTrailRecordings before the modulo keeps the index from going negative,
				// since C# % keeps the sign. With the marker at 0, recent is 19 and oldRecent is
				// 18.
				int oldRecent = (maxTrailRecordings + (currentTrailPositionMarker - 2)) % maxTrailRecordings;
				Vector3 recentPosition = trailPositions[recent];
				Vector3 oldRecentPosition = trailPositions[oldRecent];
				// Extends the path by the last step, so the missile keeps its speed and direction
				// as it shoots past.
				Vector3 nextPosition = recentPosition + (recentPosition - oldRecentPosition);
				AddTrailPosition(nextPosition);
				
				if (theTrail && currentTrailPositionCount == maxTrailRecordings)
				{						
					for(int i=0; i<maxTrailRecordings; i++)
					{
						// Point 0 gets the newest position and higher points go further back in
						// time; each local position is turned into world space through the parent.
						recent = (maxTrailRecordings + (currentTrailPositionMarker - (i+1))) % maxTrailRecordings;
						
						theTrail.SetPosition(i, transform.parent.position + transform.parent.rotation * trailPositions[recent]);
					}
				}				
				transform.localPosition = nextPosition;
				break;

			case ProjectilePhase.launching:
				// movementTimerS counts down from launchDurationS, so fraction falls from 1 to 0
				// and the missile slides from launchPoint to holdingPosition.
				if (launchDurationS > 0.001f)
				{
					fraction = movementTimerS / launchDurationS;
				}
				else
				{
					fraction = 1.0f;
				}
				transform.localPosition = Vector3.Lerp(holdingPosition, launchPoint, fraction);
				break;
				
			case ProjectilePhase.buildUp:
				{
					if (buildUpDurationS > 0.001f)
					{
						fraction = movementTimerS / buildUpDurationS;
					}
					else
					{
						fraction = 1.0f;
					}

	                float beatPeriod = 1.0f;
	                if (gt)
	                {
    	                // The bar duration is converted to seconds and sets how many wobble cycles
    	                // fit into the build-up.
    	                beatPeriod = gt.tempoMap.GetBarDurationAtTimeMS(gt.musicTime) / 1000.0f;
                    }

					// As fraction goes from 1 to 0, the phase sweeps 4π times beatPeriod, so a bar
					// of 2 seconds gives four full cycles.
					float sine = Mathf.Sin(randomOffset + fraction * (float)Mathf.PI * 4.0f * beatPeriod);
		
					Vector3 offset = new Vector3(sine * 1.3f, sine * 1.1f, sine * 3.1f);
					// Scaling by 0.01 keeps the wobble to at most 0.031 units on any axis.
					transform.localPosition = holdingPosition + offset * 0.01f;
				}
				break;
				
			case ProjectilePhase.attack:
				{
					if (attackDurationS > 0.001f)
					{
						fraction = movementTimerS / attackDurationS;
					}
					else
					{
						fraction = 1.0f;
					}
					
					Vector3 shipPosition = nominatedShipPositionLocal;
					// The middle control point starts halfway between the hold point and the ship
					// and is then pushed sideways to bend the path.
					Vector3 arcTopMostHeight = (shipPosition + holdingPosition) * 0.5f;
					
					// The sign picks the bend side from whether the ship lies right or left of the
					// hold point. The dot product with the camera's forward direction flips and
					// scales it according to how the player faces relative to the camera.
					float direction = Mathf.Sign(shipPosition.x - holdingPosition.x);
					direction *= Vector3.Dot(thePlayer.transform.forward, Camera.main.transform.forward);
	
					float arcSideSpan = (shipPosition - holdingPosition).magnitude * 0.5f;
					Vector3 sideAdjust = Vector3.Cross((shipPosition - holdingPosition).normalized, Vector3.up) * direction * Settings.Get().enemySettings.missileArcAmount * arcSideSpan;
					
					thePath.SetControlPoint(0, holdingPosition);
					thePath.SetControlPoint(1, arcTopMostHeight - sideAdjust);
					thePath.SetControlPoint(2, shipPosition);
	
					// The spline parameter is 1 - fraction, so as the timer counts down the
					// missile runs from the hold point at 0 to the predicted ship position at 1.
					Vector3 pos = thePath.GetPosition(1.0f - fraction);
					var rot = thePath.GetOrientation(1.0f - fraction);

					AddTrailPosition(pos);
					
					if (theTrail && currentTrailPositionCount == maxTrailRecordings)
					{						
						for(int i=0; i<maxTrailRecordings; i++)
						{
							recent = (maxTrailRecordings + (currentTrailPositionMarker - (i+1))) % maxTrailRecordings;
							
							theTrail.SetPosition(i, transform.parent.position + transform.parent.rotation * trailPositions[recent]);
						}
					}
					
					transform.localPosition = pos;
					transform.rotation = rot * originalLocalRotation;
				
					// If the ship is destroyed by other means, the missile switches to the miss
					// path for one second and then removes itself.
					if (thePlayer.IsDestroyed)
					{
						phase = ProjectilePhase.missed;
						movementTimerS = 1.0f;
					}
				}

				break;

			default:
				if(target) {
					target.SetState(Target.TargetState.inactive);
				}
				break;

			}

			// When a timer runs out, the phase advances: launching goes to buildUp and then to
			// attack. Attack ends in either a hit or a 0.5-second miss, and a finished miss tears
			// the missile down without an explosion.
			if (movementTimerS > 0.0f)
			{
				movementTimerS -= Time.deltaTime;

				if (movementTimerS < 0.0f)
				{
					movementTimerS = 0.0f;
					
					switch(phase)
					{
					case ProjectilePhase.missed:
						DestroyedNoExplosion();
						break;

					case ProjectilePhase.launching:
						phase = ProjectilePhase.buildUp;
						movementTimerS = buildUpDurationS;
						break;
						
					case ProjectilePhase.buildUp:
						phase = ProjectilePhase.attack;
						movementTimerS = attackDurationS;
						// The hazard is raised only when the attack run begins, and Destroyed
						// cancels it again.
						thePlayer.TriggerHazard(this.gameObject, true);
						break;
						
					case ProjectilePhase.attack:
						if (IsAHit())
						{
							Destroyed(GetComponent<Target>());
							HideMissile();	
						}
						else
						{
							// Our prediction was wrong...
							phase = ProjectilePhase.missed;
							movementTimerS = 0.5f;
						}
						break;

					default:
						break;
					}

				}
			}
		}
	}
}
