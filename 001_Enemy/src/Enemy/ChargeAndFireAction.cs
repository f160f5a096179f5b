using UnityEngine;
using MIDITools;

namespace Enemy
{
	/// <summary>
	/// Charges a laser at the player's offset position for a bar fraction, then checks whether the
	/// player is inside the danger radius when the charge ends. Runs only while the unit is holding
	/// and not destroyed.
	/// </summary>
	public class ChargeAndFireAction : BaseAction
	{		
		/// <summary>
		/// Converted to seconds at trigger time from the tempo map at the current bar, so a tempo
		/// change mid-charge does not alter a charge already started.
		/// </summary>
		public EBarFraction chargeDuration = MIDITools.EBarFraction.quarter;
		// not limited by game track time signature -- granted resolution there
		private float chargeDurationS = 1f;
		/// <summary>
		/// Counts down from chargeDurationS; the laser fires when it drops below 0.05 seconds and
		/// the action completes once it reaches zero or below.
		/// </summary>
		private float chargeTimerS = 1f;
		/// <summary>
		/// Radius of circle of danger from laser, in pixels.
		/// </summary>
		[Tooltip("Radius of circle of danger from laser, in pixels.")]
		public float dangerRadius = 100f;
		/// <summary>
		/// Damage dealt to player in damage points on laser contact.
		/// </summary>
		[Range(1,100)]
		[Tooltip("Damage dealt to player in damage points on laser contact.")]
		public int damageToPlayer = 3;
		/// <summary>
		/// The child particle system shown when gathering charge to fire
		/// note this is a child under the EnemyUnit handle
		/// </summary>
		public ParticleSystem chargeGather;
		/// <summary>
		/// Per-trigger instance of the chargeGather prefab, so the prefab itself is never moved or
		/// played.
		/// </summary>
		private ParticleSystem ourChargeGather;
		/// <summary>
		/// The laser line renderer.
		/// </summary>
		private LineRenderer chargeLaser;
		/// <summary>
		/// The laser material.
		/// </summary>
		private Material material;
		/// <summary>
		/// Fallback width, used only when no Settings object is found at Start.
		/// </summary>
		private float laserWidth = 0.015f;
		/// <summary>
		/// The firing point.
		/// </summary>
		private Vector2 firingPoint;
		/// <summary>
		/// Keeps the firing sound to one play per charge; cleared on every trigger.
		/// </summary>
		private bool hasFired;
		
		
		/// <summary>
		/// Also displays the GUI sprite for our "target" if this is a firing lazer.
		/// </summary>
		public void OnGUI()
		{
			// get the game track for logic.
			GameTrack gameTrack = GameTrack.Get ();
			
			// sanity!
			if(gameTrack && IsRunning && !gameTrack.IsPaused())
			{
				// Drawn only while running and unpaused, so the target marker disappears as soon
				// as the action completes.
				Rect targetZone = new Rect();
				
				// half the size of a circle?
				float dangerRadiusPixels = ZenraVik.Platform.ScalePixelsToScreen(dangerRadius);
				
				// danger radius is a colour coded circle of quite high resolution (256x256) so we need bigger.
				float widthmr = dangerRadiusPixels * 4f;

				// set target zone dimensions on screen
				targetZone.height = widthmr;
				// The square side is four times the scaled radius, so the drawn circle texture can
				// be larger than the real hit area; for a radius of 100 the side is 400 before
				// scaling.
				targetZone.width = widthmr;

				// Get the firing position in screen coords then covert to screen points (ZenraVik style)
				Vector3 fPos = new Vector3(firingPoint.x, firingPoint.y);
				// firingPoint is stored relative to the game track, so it is rotated and then
				// translated by the track's current pose each frame. The marker follows the moving
				// track rather than staying fixed in world space.
				fPos = gameTrack.GetCurrentOrientation() * fPos;
				// Rotation must come before translation, or the offset would be rotated about the
				// world origin.
				fPos += gameTrack.GetCurrentPosition();

				// make it relative to the screen
				Vector3 wRelPos = ZenraVik.Platform.SceneCamera.WorldToScreenPoint(fPos);

				// Flip the Y coordinate system as GUI expects the origin of Y to be top of the screen. 
				Vector2 wFlipY = new Vector2(wRelPos.x, ZenraVik.Platform.RenderHeight - wRelPos.y); 

				// Finally convert to ZenraVik style coordinates, axes in proportion to screen size and origin at center.
				targetZone.center = ZenraVik.Platform.ConvertRendererToScreen(wFlipY);

				// get the settings to find out the texture to use
				Settings settings = Settings.Get();
				// With no Settings the marker is skipped silently, but the laser logic still runs.
				if(settings != null)
				{
					// draw the target sprite
					GUI.DrawTexture(targetZone, settings.enemySettings.laserTargetTexture);
				}
			}
		}//OnGUI
		
		/// <summary>
		/// Overrides the "Trigger" method to add functionality for this action.
		/// </summary>
		public override void Trigger ()
		{
			// The duration is computed before the phase check below, so the timer is reset even
			// when the action declines to fire.
			GameTrack gameTrack = GameTrack.Get();
			if(gameTrack)
			{
				// get the duration of charge in seconds
				chargeDurationS = gameTrack.tempoMap.GetFractionMillisecondDuration(gameTrack.GetBarTime(), chargeDuration) / 1000f;
				chargeTimerS = chargeDurationS;
			}
			
			// we are triggering, but we might not want to do our action...
			if(theEnemyUnit.IsDestroyed() || theEnemyUnit.Phase != MovementPhase.holding || theEnemyUnit.IsDestroyedButPerformingAction())
			{
				// nothing doing, not our time.
				return;
			}
			
			// prep stuff
			if(chargeGather != null)
			{
				// all you gotta do is like get him up (_ _)
				if(ourChargeGather != null)
				{
					Object.Destroy(ourChargeGather.gameObject);
				}
				ourChargeGather = Object.Instantiate(chargeGather) as ParticleSystem;
				// Placed once at the unit here and re-placed every Update, because the unit can
				// move during the charge.
				ourChargeGather.transform.position = theEnemyUnit.transform.position;
				ourChargeGather.Play();
			}
			// The aim point is captured once at trigger time; the player can dodge by moving away
			// from it before the charge ends.
			firingPoint = theEnemyUnit.GetPlayer().GetOffsetPosition();
			// Marks the player as under threat from this object; cancelled in Update when the
			// action completes, or if the unit leaves holding or is destroyed.
			theEnemyUnit.GetPlayer().TriggerHazard(gameObject, true);
			hasFired = false;

			// it will always call super ...
			base.Trigger ();
		}
		/// <summary>
		/// Overrides the "State machine" Start method to add functionality for this action.
		/// </summary>
		public override void Start ()
		{
			// The base Start must run first so that theEnemyUnit and the state fields are set up
			// before use.
			base.Start ();
	
			// Adds a new LineRenderer on every Start, so Start must run only once per object.
			chargeLaser = gameObject.AddComponent<LineRenderer>();
			// Two points: index 0 is the enemy end and index 1 is the target end.
			chargeLaser.positionCount = 2;
			
			Settings settings = Settings.Get();
			if(settings != null)
			{
				material = settings.enemySettings.chargingLaserMaterial;
			
				laserWidth = settings.enemySettings.laserScannerWidth;
			}
			
			// assign laser line renderer attributes
			chargeLaser.startWidth = chargeLaser.endWidth = laserWidth;
			chargeLaser.material = material;
			chargeLaser.startColor = chargeLaser.endColor = Color.white;
			
			hasFired = false;
		}
		/// <summary>
		/// Overrides the "State machine" Stop method to add functionality for this action.
		/// </summary>
		public override void Disable ()
		{
			base.Disable ();
			
			// Hides the laser as soon as the action is disabled, even partway through a charge.
			chargeLaser.enabled = false;
		}
		/// <summary>
		/// Overrides the "Monobehaviour" Update method to add functionality for this action.
		/// </summary>
		public override void Update ()
		{
			base.Update ();
			
			// get the game track for logic.
			GameTrack gameTrack = GameTrack.Get ();
			// Returning before the timer is decremented freezes the charge while paused.
			if(gameTrack && gameTrack.IsPaused())
			{
				// no need while paused...
				return;
			}
			
			
			if(IsRunning)
			{
				// sanity check!
				if(theEnemyUnit.IsDestroyed() || theEnemyUnit.Phase != MovementPhase.holding || theEnemyUnit.IsDestroyedButPerformingAction())
				{
					// get out of jail for free card!
					actionState = ActionState.completedAction;
					chargeLaser.enabled = false;
					// Withdraws the hazard raised in Trigger, so the player does not keep a
					// warning for a unit that can no longer fire.
					theEnemyUnit.GetPlayer().CancelHazardFrom(gameObject, true);
				}
				else
				{
				
				Settings settings = Settings.Get();
				
				if(gameTrack)
				{
					
						// Here settings is dereferenced without a null check, unlike in Start and
						// OnGUI. The charging material is reapplied every frame because the firing
						// branch below swaps it out.
						material = settings.enemySettings.chargingLaserMaterial;
						chargeLaser.material = material;
					
					// decrement charge timer
					chargeTimerS -= Time.deltaTime;
					
					// The timer goes through three bands: above 0.25 s the laser tapers inward,
					// from 0.25 s to 0.05 s it flares with the firing material, and below 0.05 s
					// the hit is resolved.
					if(chargeTimerS > 0)
					{
						// 0 up to 1 charge timer
						float chargeRemaining = chargeTimerS / chargeDurationS;
	
						if(chargeLaser.enabled == false)
						{
							// get our laser dots joined up
							chargeLaser.enabled = true;
						}
						
						// football end of laser:
						chargeLaser.SetPosition(0, theEnemyUnit.transform.position);
						
						// sniper end laser
						Vector3 fPos = new Vector3(firingPoint.x, firingPoint.y);
						fPos = gameTrack.GetCurrentOrientation() * fPos;
						fPos += gameTrack.GetCurrentPosition();
						// The same track-relative transform as in OnGUI, so the marker and the
						// laser end stay aligned.
						chargeLaser.SetPosition(1, fPos);
						
						// init with specific laser width
						float laserWidthStart = laserWidth;
						// init with some wider width to taper from
						float laserWidthEnd = laserWidth * 6f;
						// we want a quick smooth transition as the charge builds up
						float contractedWidth = Mathf.Lerp(laserWidthEnd, laserWidthStart, chargeRemaining);
						
						// just squash it like a rubber band to increase precision.
						chargeLaser.startWidth = chargeLaser.endWidth = contractedWidth;
						
						// if we have the little guy that accumulates, lets make sure he's in our enemy unit position
						if(ourChargeGather != null)
						{
							// Keeps the particle effect on the unit while the unit moves.
							ourChargeGather.gameObject.transform.position = theEnemyUnit.transform.position;
						}
						
						// boom!
						if(chargeTimerS < 0.05f)
						{
							// invoke any effects due to our unit now shooting
							theEnemyUnit.OnShoot();
							
							// hide the gatherings
							if(ourChargeGather != null)
							{
								// Deactivated here; the instance is destroyed on the next trigger
								// before a new one is created.
								ourChargeGather.gameObject.SetActive(false);
							}
							
							// charge laser is off
							chargeLaser.enabled = false;
							
							// what is our current player position?
							Vector2 playerPos = theEnemyUnit.GetPlayer().GetRendererPosition();
							
							// where did we fire?
							Vector3 wRelPos = ZenraVik.Platform.SceneCamera.WorldToScreenPoint(fPos);
							// Unlike OnGUI, no Y flip is applied here; this assumes
							// GetRendererPosition uses the same bottom-left origin as
							// WorldToScreenPoint.
							Vector2 wFlipY = new Vector2(wRelPos.x, wRelPos.y);
							
							// distance from firing point to resulting player position
							float distanceFromTargetSqr = (playerPos - wFlipY).sqrMagnitude;
							
							// hit? compare against the squared danger radius
							float dangerR = ZenraVik.Platform.ScalePixelsToScreen(dangerRadius);
							// Squared distances avoid a square root. With a scaled radius of 50,
							// any distance below 50 (squared distance below 2500) counts as a hit.
							if(distanceFromTargetSqr < dangerR * dangerR)
							{
								// hit the player with whatever armaments we're packing!
								theEnemyUnit.GetPlayer().ShipDestroyed();
								theEnemyUnit.GetPlayer().CancelHazardFrom(gameObject, true);

								// no further need for us now
								actionState = ActionState.completedAction;
								// On a miss the action stays running, and it completes through the
								// timer-expired branch on a later frame.
								chargeLaser.enabled = false;
								
								// invoke any other actions that are being held up by our firing splendidness!
								TriggerAction(actionToTrigger);
							}
							
						}
						else if(chargeTimerS < 0.25f)
						{
							// Runs from 1 down to 0.2 across this band. For example, a timer of
							// 0.125 s gives 0.5, so the squared width factor is 0.25.
							float firingRemaining = chargeTimerS / 0.25f;
							// The exponent is 2, not 3, so the width shrinks quadratically toward
							// the hit. At 0.25 s the width is 30 times the scanner width.
							float firingRemainingCube = Mathf.Pow(firingRemaining, 2f);
							
							// sounds...
							if(hasFired == false)
							{
								if(settings.enemySettings.firingLaserSound != null)
								{
									// Set only when a sound exists, so with no clip the check runs
									// every frame at no cost.
									hasFired = true;
									settings.enemySettings.firingLaserSound.Play();
								}
							}
							
							// laser increase...
							float maxWidth = 30f * Settings.Get().enemySettings.laserScannerWidth;
							float width = maxWidth * firingRemainingCube;
							
							material = settings.enemySettings.firingLaserMaterial;
							chargeLaser.material = material;
							// Writes to the shared material asset returned by .material after
							// assigning it, so the change affects every user of
							// firingLaserMaterial.
							chargeLaser.material.SetFloat("_InvFade", 3f);
							chargeLaser.material.SetFloat("_EmissionGain", Mathf.SmoothStep(0f, 1f, firingRemaining));
							
							chargeLaser.startWidth = chargeLaser.endWidth = width;
							
							// just go normal here...
							// football end of laser:
							chargeLaser.SetPosition(0, theEnemyUnit.transform.position);
							
							// sniper end laser
							chargeLaser.SetPosition(1, fPos);
						}
					}
					else
					{
						// mission complete!
						actionState = ActionState.completedAction;
						theEnemyUnit.GetPlayer().CancelHazardFrom(gameObject, true);
						// Reached when the timer runs out without a hit, either because the player
						// dodged or because a frame skipped past the 0.05 s window.
						chargeLaser.enabled = false;
						
						// invoke any other actions that are being held up by our firing splendidness!
						TriggerAction(actionToTrigger);	
					}
				}
				
				}//Phase Check!
			}
		}//Update
		
		/// <summary>
		/// The action to trigger after completion of this one.
		/// </summary>
		public BaseAction actionToTrigger;
	}//ChargeAndFireAction
}
