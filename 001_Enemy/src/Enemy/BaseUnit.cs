/*
 * Base MonoBehaviour for an enemy that eases toward positions and rotations set from outside,
 * rolls when turning, gets knocked back when hit, and reports hit and kill scores through static
 * events. Awake caches the sibling Target and every active BaseAction beneath the unit. Start
 * wires Target events to Hit, Destroyed, ShieldHit, ShieldRemoved and Targetted, checks which
 * animator triggers exist, and hooks a music-timed idle callback and the wave manager's retreat
 * event. Each Update then blends the transform toward the desired pose and scales any damage smoke
 * trail by the Target's damage. Missed and Destroyed both remove the idle callback and disable
 * every cached action.
 */
using UnityEngine;

/// <summary>
/// Assists in the control and managemnt of enemy units. Viz the data exchanges.
/// </summary>

namespace Enemy
{
	// the wave manager induces controlled movement on all enemies within a wave group.
	[System.Serializable]
	public abstract class BaseUnit : MonoBehaviour
	{
		[Tooltip("Overrides rotations and turns the unit to face the player during the holding phase")]
		public bool rotateToFacePlayer;

		// these are the locations that the object wants to go next
		Vector3 localPositionDesired = Vector3.zero;
		Quaternion localRotationDesired = Quaternion.identity;

		#region death notifications

		/// <summary>
		/// Both notifications are static events, so handlers added by any unit stay attached across
		/// all instances until ClearCallbacks sets them to null.
		/// </summary>
		public delegate void EnemyUnitDestroyedByPlayerOne(int bonusScoreForKill);
		public static event EnemyUnitDestroyedByPlayerOne EnemyUnitDestroyedByP1Events_;
		public delegate void EnemyUnitHitByPlayerOne(int scoreForHit);
		public static event EnemyUnitHitByPlayerOne EnemyUnitHitByP1Events;
		#endregion

		[Tooltip("Should the enemy flash when they are targetted")]
		public bool flashWhenTargetted;

        int durationTillExitMS;
        public int DurationTillExit { get { return durationTillExitMS; } set { durationTillExitMS = value; } }

		/// <summary>
		/// External control for state machine and other functionality.
		/// </summary>
		public void SetAggressive()
		{
			// Forwards to the Target cached in Awake; a unit with no Target component has none to
			// set.
			target.IsAggressive = true;
		}

        [Tooltip("Defines the amount of roll the unit will use when following curves")]
        public float rollAmount = 20f;

        public enum EffectType
        {
            enemy,
            miniboss,
            groundunit
        };

        [Tooltip("Select which of the effects are most relevant, the ordinary enemy ones (eg Explosion_Manager) or the mini-boss versions (as specified in Settings.EnemySettings)")]
        public EffectType effectType = EffectType.enemy;

        [HideInInspector]
        public ExplosionManager explosionManager;
        DebrisManager debrisManager;

        [Tooltip("The prefab of the effect to use for the damage trail on this unit")]
        public GameObject damageSmoketrailPrefab;
        GameObject damageSmoketrail;
        float damageSmokeTrailRotation;
        /// <summary>
        /// Tells each cached KamikazeAttackAction that has not yet reached completedAction that the
        /// player was destroyed; entries that are not kamikaze actions give null from the cast and
        /// are skipped.
        /// </summary>
        void TriggerKamikazeeActions()
        {
            if (actionArray != null)
            {
                foreach (var action in actionArray)
                {
                    var kamikaze = action as KamikazeAttackAction;
                    if (kamikaze != null && kamikaze.GetState() != BaseAction.ActionState.completedAction)
                    {
                        kamikaze.PlayerDestroyed();
                    }
                }
            }
        }
        /// <summary>
        /// Orphaned runs before Disable on each action, so an override still sees the action's
        /// current state before Disable moves it to completedAction.
        /// </summary>
        void DisableAllActions()
        {
            if (actionArray != null)
            {
                foreach (var action in actionArray)
                {
                    if (action != null)
                    {
                        action.Orphaned();
                        action.Disable();
                    }
                }
            }
        }

		[HideInInspector]
		public bool dummyUnit;

        [HideInInspector]
		public PlayerMovement thePlayer=null;

        // what phase of the movement are we in (idle, intro, holding...)
        protected MovementPhase thePhase;
        protected MovementPhase thePreviousPhase;

        [HideInInspector]
		public int introDurationMS;
		[HideInInspector]
		public int holdingDurationMS;
		[HideInInspector]
		public int outroDurationMS;

        /// <summary>
        /// Forwards a collision kill to the Target, which raises whatever follows from it; it does
        /// nothing when there is no Target.
        /// </summary>
        public void CollisionDestroyed()
        {
            if (target != null)
            {
                target.CollisionDestroyed();
            }
        }

        /// <summary>
        /// Adds the Target's hit count times the base score, doubled, to a flat collectable score
        /// when a CoinDropAction sits anywhere below the unit. With 3 hits and a base score of 100,
        /// the result is 3 * 100 * 2 = 600, plus the collectable score if coins drop.
        /// </summary>
        public int GetTotalScoreBase()
        {
	        int Score = 0;
	        int CollectableScore = 0;
	        
			// Without a Target the hit part stays zero, so the result is only the collectable
			// score or zero.
			if(target)
			{
				// score for destroying enemy - flat
				Score += target.GetTotalHitsToDestroy() * Settings.GetBaseScoreBase();		// this means a large enemy should give us more score

				// no difference between 1st or 2nd shots
				Score = Score * 2;	
			}
	        
			// if this unit carries and collectable, it should diminish your potential score
            CoinDropAction coinDrop = GetComponentInChildren<CoinDropAction>();
			// The collectable score is added to the total here, not subtracted.
			if(coinDrop!=null)
				CollectableScore = Settings.GetBaseScoreCollectable();
	        
	        return Score + CollectableScore;
        }

        public bool IsRetreating
        {
            get { return retreating; }
        }

        /// <summary>
        /// Measures retreat progress from 0 to 1. With retreatDuration of 1 s, Retreat sets the
        /// timer to 1 for a fraction of 0, and Update counts the timer down to 0 for a fraction of
        /// 1. A unit that has never retreated also reads 1, because its timer starts at zero.
        /// </summary>
        public float RetreatFraction
        {
            get { return Mathf.Clamp01(1f - retreatTimer / retreatDuration); }
        }

        /// <summary>
        /// Since the events are static, this is the only place in the class that removes every
        /// subscriber at once.
        /// </summary>
        public static void ClearCallbacks()
        {
            EnemyUnitDestroyedByP1Events_ = null;
            EnemyUnitHitByP1Events = null;
        }

		/// <summary>
		/// Caches the Target and the actions here so that Start and the hit callbacks can use them;
		/// knockBack and the bonus score begin at zero.
		/// </summary>
		private void Awake()
		{
			target = GetComponent<Target>();

			knockBack = 0f;
			currentBonusScore = 0;

            // GetComponentsInChildren leaves out inactive children, so actions on disabled objects
            // at this point are never disabled or orphaned later.
            actionArray = GetComponentsInChildren<BaseAction>();
        }

		/// <summary>
		/// Retreat this instance. Sets phase to 'outro' and the unit to retreating if is is not already retreating. Also sets up 
		/// the retreat time (this is somewhat outwith the control of state machine)
		/// </summary>
		public void Retreat()
		{
			// Only the first call has any effect: later calls do not restart the timer or change
			// the phase again while retreating stays true.
			if(!retreating)
			{
 				Phase = MovementPhase.outro;
                retreatTimer = retreatDuration;
				retreating = true;
			}
		}

        /// <summary>
        /// Stored here and reset to false in Start; nothing in this class reads it, so it only
        /// records the flag for other code.
        /// </summary>
        bool isBeingExternallyDriven;
        public bool IsBeingExternallyDriven {  get { return isBeingExternallyDriven; } set { isBeingExternallyDriven = value; } }

        /// <summary>
        /// shootsAnimPresent is set in Start only if an active, initialised animator has a trigger
        /// with this name, so calls made before Start do nothing.
        /// </summary>
        public void OnShoot()
        {
            if (animators != null && shootsAnimPresent)
            {
                foreach (Animator animator in animators)
                {
                    if (animator.runtimeAnimatorController != null)
                    {
                        animator.SetTrigger(shootsID);
                    }
                }
            }
        }

        /// <summary>
        /// The trigger is fired only on animators whose layer 0 holds a state with the hashed name,
        /// and the same hash is then used as the trigger parameter. Passing foundFlag as false
        /// skips every animator.
        /// </summary>
        public void PlayAnimation(string animName, bool foundFlag = true)
        {
            if (animators != null)
            {
                if (foundFlag)
                {
                    foreach (Animator animator in animators)
                    {
                        if (animator.runtimeAnimatorController != null)
                        {
                            int nID = Animator.StringToHash(animName);
                            if (animator.HasState(0, nID))
                            {
                                animator.SetTrigger(nID);
                            }
                        }
                    }
                }
            }
        }

        public int UnitIndex { get; set; }

        #region target / hit functions
        /// <summary>
        /// Gives false when there is no Target, so a unit without one never counts as destroyed.
        /// </summary>
        public bool IsDestroyed()
		{
			return target && target.State == Target.TargetState.destroyed;
		}
		
		public void SetDestroyedButPerformingAction()
		{
            if (target)
                target.SetState(Target.TargetState.destroyed_but_performing_action);
		}
		
		public bool IsDestroyedButPerformingAction()
		{
            return target && target.State == Target.TargetState.destroyed_but_performing_action;
		}

        /// <summary>
        /// A destroyed unit is never shown again, whatever the argument. A unit without a Target is
        /// left as it is.
        /// </summary>
        public void Show(bool show)
        {
            if (target)
            {
                if (show && target.State != Target.TargetState.destroyed)
                {
                    this.gameObject.SetActive(true);
                }
                else
                {
                    this.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Each set copies the old phase into thePreviousPhase; SetDesiredLocalPosition and
        /// SetDesiredLocalRotation read that copy to spot the first move out of not_yet_active.
        /// </summary>
        public MovementPhase Phase
        {
            get { return thePhase; }
            set 
            { 
                thePreviousPhase = thePhase;
                thePhase = value; 
            }
        }

		public void SetVulnerable()
		{
            if(target)
			    target.SetVulnerable(true);
		}

		public void SetProtected(bool isProtected)
		{
            if(target)
			    target.SetProtected(isProtected);
		}

		/// <summary>
		/// When a Target exists, this marks it missed, stops the idle animation pulse and disables
		/// all actions, the same cleanup Destroyed performs, but with no scoring or effects.
		/// </summary>
		public void Missed()
		{
            if (target)
            {
                target.SetState(Target.TargetState.missed);
                GameTrack.UninstallEventHandler(idleIncidentalFrequency, IdleIncidental);
                DisableAllActions();
            }
		}
        #endregion

		#region player getting

        /// <summary>
        /// Caches the player from the Target on first use; later calls return the cached value even
        /// if the Target's player changes.
        /// </summary>
        public PlayerMovement GetPlayer()
        {
        	if(thePlayer==null && target)
		        thePlayer = target.thePlayer;

            return thePlayer;
        }

        /// <summary>
        /// Searches upward from the parent, not from this object. The loop stops at the first
        /// WaveManager found, at the top of the chain, or on reaching the root, so the root is
        /// checked only when it is the direct parent.
        /// </summary>
        public WaveManager GetWaveManager()
        {
            WaveManager theWaveManager = null;
            Transform T0 = this.transform.root;
            Transform T1 = this.transform.parent;
            // do/while makes sure the parent is checked at least once before the root test; the
            // parent must not be null here.
            do
            {
                theWaveManager = T1.gameObject.GetComponent<WaveManager>();
                T1 = T1.transform.parent;
            }
            while (theWaveManager == null && T1 != null && T1 != T0);
            return theWaveManager;
        }
        #endregion

        #region animation members
        Animator[] animators;

        [Tooltip("Animation triggered when the unit is hit by the player's ordinance")]
        public string hitAnimationTrigger;
		int hitID;
		bool hitAnimPresent;

		[Tooltip("Animation triggered when the unit fires at the player.")]
		public string shootsAnimationTrigger;
		int shootsID;
		bool shootsAnimPresent;

		[Tooltip("The name of the animation to trigger on the idle pulse.")]
		public string idleIncidentalNorm;
		int idleNormID;
		bool idleNormAnimPresent;

		[Tooltip("The name of the alternate animation to trigger on the idle pulse, used occasionally to break up the regularity.")]
		public string idleIncidentalRare;
		int idleRareID;
		bool idleRareAnimPresent;

        [Tooltip("How often the idle or rare idle animation is played.")]
        public MIDITools.EBarFraction idleIncidentalFrequency = MIDITools.EBarFraction.quarter;

        [Tooltip("The 'randomness' of the rare animation.  ie  10 = 1 in 10 chance")]
        public int rareOneIn = 10;
        #endregion

        #region hit callbacks
        [Tooltip("Distance the unit will get knocked back if hit.")]
        public float knockBackDistance = 3f;

        [Tooltip("Duration of knockback in seconds.")]
        public float knockBackTime = 1f;

		/// <summary>
		/// Fired by the Target's HitByPlayerEvents. It starts a knockback, spawns a hit effect,
		/// fires the hit animation and reports the hit score.
		/// </summary>
		public void Hit(Target targetSource)
        {
            // Setting knockBack to pi starts a half sine wave in Update; a hit during a knockback
            // restarts it from the beginning.
            knockBack = 180 * Mathf.Deg2Rad;

            Settings settings = Settings.Get();
            if (settings && settings.enemySettings.hitEffectManager != null)
            {
                settings.enemySettings.hitEffectManager.CreateExplosion(transform.position, Vector3.forward);
            }

			// inform animation of the hit
			if(animators!=null && hitAnimPresent)
			{
				foreach(Animator animator in animators)
				{
					if(animator.runtimeAnimatorController != null)
					{
						animator.SetTrigger(hitID);
					}
				}
			}

			#region inform others about scoring
			// Scores the perfect value when the Target marks the last shot as perfect and the
			// imperfect value otherwise. The sum builds up in currentBonusScore so that Destroyed
			// can report the total.
			int new_score = Settings.GetBaseScoreImperfect();

			if(target && target.LastShotPerfect)
				new_score = Settings.GetBaseScorePerfect();

			if(EnemyUnitHitByP1Events!=null)
				EnemyUnitHitByP1Events(new_score);
			currentBonusScore += new_score;
			#endregion
		}

        /// <summary>
        /// Sum of every hit score reported since Start, passed to the destroyed event as the kill
        /// bonus.
        /// </summary>
        int currentBonusScore;
		
		/// <summary>
		/// Subscribed in Start only when no OnDestroyAction exists below the unit; otherwise those
		/// actions receive the destroyed event instead.
		/// </summary>
		public void Destroyed(Target target)
        {
            GameTrack.UninstallEventHandler(idleIncidentalFrequency, IdleIncidental);
            DisableAllActions();

            if (explosionManager != null)
                explosionManager.CreateExplosion(transform.position, Vector3.forward);

            if (debrisManager != null)
                debrisManager.CreateDebris(transform.position, Vector3.forward);

            #region inform others about scoring
            {
                // The killing shot is scored like an ordinary hit and added to the running total
                // before the total is reported.
                int new_score = Settings.GetBaseScoreImperfect();

                if (target && target.LastShotPerfect)
                    new_score = Settings.GetBaseScorePerfect();

                if (EnemyUnitHitByP1Events != null)
                    EnemyUnitHitByP1Events(new_score);
                currentBonusScore += new_score;
            }
			#endregion

            // Subscribers get the total of every hit score this unit gave, including the killing
            // shot.
            if (EnemyUnitDestroyedByP1Events_ != null)
                EnemyUnitDestroyedByP1Events_(currentBonusScore);

            ZenraVik.Platform.EnemyDestroyedEx();

            // cancel hazards queued in this enemy
            this.GetPlayer().CancelHazardFrom(this.gameObject, false);
            // Cancels hazards queued from this object for both values of the flag. GetPlayer must
            // return a player here, since its result is used without a check.
            this.GetPlayer().CancelHazardFrom(this.gameObject, true);

			// The unit is deactivated rather than destroyed; Show will not activate it again,
			// because its Target state is destroyed.
			this.gameObject.SetActive(false);
        }
        #endregion

        #region animation invocations

        /// <summary>
        /// Runs on the music-timed pulse installed in Start and is skipped while the object is
        /// inactive in the hierarchy.
        /// </summary>
        void IdleIncidental()
		{
			if(animators!=null && this.gameObject.activeInHierarchy)
			{
				foreach(Animator animator in animators)
				{
                    if (animator && animator.runtimeAnimatorController!=null)
					{
						// Random.Range with ints excludes the upper bound, so this picks 1 to
						// rareOneIn. With rareOneIn at 10 the rare trigger fires about 1 time in
						// 10. If the rare trigger is missing, the normal one plays instead.
						int nRandom = Random.Range (1, rareOneIn + 1);
						if (nRandom == 1 && idleRareAnimPresent)
						{
							animator.SetTrigger (idleRareID);
						}
						else if(idleNormAnimPresent)
						{
							animator.SetTrigger (idleNormID);
						}
					}
				}
			}
		}
        #endregion

        #region shield callbacks
        /// <summary>
        /// Fired when a shot hits the shield without removing it; it only pulses the ShieldEffect
        /// found in Start.
        /// </summary>
        void ShieldHit(Target targetSource)
        {
            if (shieldEffect != null)
                shieldEffect.PulseShield();
        }

        /// <summary>
        /// Passes the Target's remaining shield level to the ShieldEffect so it can show the loss.
        /// </summary>
        void ShieldRemoved(Target targetSource)
        {
            if (shieldEffect != null && target)
            {
                shieldEffect.ShieldLoss(target.GetCurrentShieldLevel());
            }
        }
        #endregion

        #region focus callbacks
        /// <summary>
        /// Subscribed only when flashWhenTargetted is set; it flashes the whole object with the
        /// flash material and duration from the enemy settings.
        /// </summary>
        void Targetted()
        {
            Settings settings = Settings.Get();
            if (settings != null && settings.enemySettings.targettedFlashMaterial)
            {
                FlashModel.FlashObject(gameObject,settings.enemySettings.targettedFlashDuration,settings.enemySettings.targettedFlashMaterial);
            }
        }
        #endregion

		// these are the locations that the object wants to go next

		public void SetDesiredLocalPosition(Vector3 localPosition)
		{
			// The first call after the phase leaves not_yet_active snaps the transform straight to
			// the target instead of easing it there. Setting thePreviousPhase clears that
			// condition, so only the first of this method and SetDesiredLocalRotation called after
			// the transition snaps.
			if(thePreviousPhase==MovementPhase.not_yet_active)
			{
				transform.localPosition = localPosition;
				thePreviousPhase = thePhase;
			}
			localPositionDesired = localPosition;
		}

		/// <summary>
		/// Uses the same one-time snap as SetDesiredLocalPosition and shares its condition, so
		/// whichever is called first uses it up.
		/// </summary>
		public void SetDesiredLocalRotation(Quaternion localRotation)
		{
			if(thePreviousPhase==MovementPhase.not_yet_active)
			{
				transform.localRotation = localRotation;
				thePreviousPhase = thePhase;
			}
			localRotationDesired = localRotation;
		}

		/// <summary>
		/// Returns the initialised flag as it stands; nothing in this class sets that flag.
		/// </summary>
		bool Initialise()
		{
			return initialised;
		}

		#region unity management

		/// <summary>
		/// target, actionArray, shieldEffect and the flags below are filled by Awake and Start and
		/// read by the callbacks.
		/// </summary>
		Target target;
		BaseAction[] actionArray;

		Vector3 currentLocalPosition;
		Vector3 lastLocalPosition;
		Quaternion currentLocalRotation;
		Quaternion lastLocalRotation;

        ShieldEffect shieldEffect;
		bool		initialised;
		bool		retreating;
		float		retreatTimer;
        /// <summary>
        /// Retreat copies this into retreatTimer, and RetreatFraction divides by it, so it must
        /// stay above zero.
        /// </summary>
        float retreatDuration = 1f; // how long it takes to retreat from the screen

		/// <summary>
		/// Units marked dummyUnit reset their fields and return early, so they never score,
		/// subscribe to events, animate or look up a wave manager.
		/// </summary>
		public void Start()
		{
            currentLocalPosition = transform.localPosition;
            lastLocalPosition = transform.localPosition;
            currentLocalRotation = transform.localRotation;
            lastLocalRotation = Quaternion.identity;

            isBeingExternallyDriven = false;
			currentBonusScore = 0;

			if(dummyUnit)
				return;	// this unit is only here to hold its settings, it should not handle hits, etc

			#region scoring
			/* we want this score as bonus if you'll kill them quickly */
			ZenraVik.Platform.AddToBaseScore(GetTotalScoreBase());
            ZenraVik.Platform.EnemyEncounterEx();
            #endregion

            #region multiplayer conversion
            {
                // For a player-two player with an enemy material set, each material instance named
                // with the Glow_Enemy base is swapped out; names carry the " (Instance)" suffix
                // because reading .materials gives instanced copies.
                PlayerMovement thePlayer = GetPlayer();
                if (thePlayer && thePlayer.playerNumber == PlayerNumber.playerTwo && Settings.Get().playerTwo.enemyMaterial != null)
                {

                    SkinnedMeshRenderer[] Skinned = GetComponentsInChildren<SkinnedMeshRenderer>();
                    foreach (var s in Skinned)
                    {
                        Material[] theirMats = s.materials;
                        bool modified = false;

                        for (int j = 0; j < theirMats.Length; j++)
                        {
                            if (theirMats[j].name == "Glow_Enemy (Instance)")
                            {
                                theirMats[j] = Settings.Get().playerTwo.enemyMaterial;
                                modified = true;
                            }
                        }

                        if (modified)
                        {
                            // .materials returns a copy of the array, so the edited array has to
                            // be assigned back for the swap to take effect.
                            s.materials = theirMats;
                        }
                    }

                    /* also if it's a meshrenderer */
                    MeshRenderer[] MRs = GetComponentsInChildren<MeshRenderer>();
                    foreach (var s in MRs)
                    {
                        Material[] theirMats = s.materials;
                        bool modified = false;

                        for (int j = 0; j < theirMats.Length; j++)
                        {
                            if (theirMats[j].name == "Glow_Enemy (Instance)")
                            {
                                theirMats[j] = Settings.Get().playerTwo.enemyMaterial;
                                modified = true;
                            }
                        }

                        if (modified)
                        {
                            s.materials = theirMats;
                        }
                    }
                }
            }
            #endregion

            #region instantiate smoketrail
            // The trail is parented to this unit and given a random roll once, which Update
            // reapplies each frame.
            if (damageSmoketrailPrefab != null)
            {
                damageSmoketrail = Instantiate(damageSmoketrailPrefab) as GameObject;
                damageSmoketrail.transform.parent = transform;
                damageSmoketrail.transform.position = Vector3.zero;
                damageSmokeTrailRotation = Random.Range(0f,360);
            }
            #endregion

            #region direct callbacks
            shieldEffect = this.GetComponent<ShieldEffect>();

            if (target)
            {
                target.HitByPlayerEvents += Hit;
                if (flashWhenTargetted)
                    target.LockedByPlayerEvents += Targetted;
                target.ShieldsHitNotRemovedEvents += ShieldHit;
                target.ShieldsHitAndRemovedEvents += ShieldRemoved;

                // Destroyed and the OnDestroyAction components are mutually exclusive handlers for
                // the same kill event.
                OnDestroyAction[] onDestroyActions = GetComponentsInChildren<OnDestroyAction>();
                if (onDestroyActions == null || onDestroyActions.Length == 0)
                    target.DestroyedByPlayerEvents += Destroyed;
                else foreach (var action in onDestroyActions)
                        target.DestroyedByPlayerEvents += action.TriggerWithTarget;
            }
            #endregion

            #region animation setup
            // find the animators associated with this game object and get animator id's
            animators = GetComponentsInChildren<Animator>();

			hitAnimPresent = false;
			shootsAnimPresent = false;
			idleNormAnimPresent = false;
			idleRareAnimPresent = false;			
			// Only animators that are active, initialised and have a controller at Start can set
			// the present flags; animators enabled later stay unchecked.
			foreach(Animator animator in animators)
			{
				if(animator.isActiveAndEnabled && animator.isInitialized && animator.runtimeAnimatorController != null)
				{
					AnimatorControllerParameter[] theParams = animator.parameters;
					foreach(AnimatorControllerParameter param in theParams)
					{
						if(param.type == AnimatorControllerParameterType.Trigger)
						{
							if(param.name == hitAnimationTrigger)
							{
								hitAnimPresent = true;
							}

							if(param.name == shootsAnimationTrigger)
							{
								shootsAnimPresent = true;
							}

							if(param.name == idleIncidentalNorm)
							{
								idleNormAnimPresent = true;
							}

							if(param.name == idleIncidentalRare)
							{
								idleRareAnimPresent = true;
							}
						}
					}
				}
			}

			// The IDs are hashed even when a trigger was not found; the present flags decide
			// whether they are ever used.
			hitID = Animator.StringToHash (hitAnimationTrigger);
			shootsID = Animator.StringToHash (shootsAnimationTrigger);
			idleNormID = Animator.StringToHash (idleIncidentalNorm);
			idleRareID = Animator.StringToHash (idleIncidentalRare);

            {
                GameTrack gameTrack = GameTrack.Get();
                // The idle pulse is not installed while the game track is reloading, so such units
                // never play idle animations.
                if (gameTrack != null && animators != null && !gameTrack.IsReloading)
                {
                    GameTrack.InstallEventHandler(idleIncidentalFrequency, IdleIncidental);
                }
            }
            #endregion

            #region wavemanager callbacks
            {
                // A unit must sit under a WaveManager here, since the result is used without a
                // null check.
                WaveManager theWaveManager = GetWaveManager();
                theWaveManager.AllEnemiesRetreat += Retreat;
            }
            #endregion

            #region explosion managers
            {
                Settings settings = Settings.Get();
                if (settings != null)
                {
                    // The effect type picks which explosion and debris managers from the enemy
                    // settings Destroyed will use.
                    switch(effectType){
                        case EffectType.enemy:
                            explosionManager = settings.enemySettings.explosionManager;
                            break;
                        case EffectType.miniboss:
                            explosionManager = settings.enemySettings.explosionManagerMiniboss;
                            break;
                        case EffectType.groundunit:
                            explosionManager = settings.enemySettings.explosionManagerGroundUnit;
                            break;
                    }
                }
            }
            #endregion

            #region debris managers
            {
                Settings settings = Settings.Get();
                if (settings != null)
                {
                    switch (effectType)
                    {
                        case EffectType.enemy:
                            debrisManager = settings.enemySettings.debrisManager;
                            break;
                        case EffectType.miniboss:
                            debrisManager = settings.enemySettings.debrisManagerMiniboss;
                            break;
                        case EffectType.groundunit:
                            debrisManager = settings.enemySettings.debrisManagerGroundUnit;
                            break;
                    }
                }
            }
            #endregion
        }

		/// <summary>
		/// Gives the change in local position over the last Update, in units per frame rather than
		/// per second.
		/// </summary>
		public Vector3 GetDirection()
		{
			return currentLocalPosition - lastLocalPosition;
		}
		
        /// <summary>
        /// Roll angle applied in the previous frame, kept so the next frame can limit how fast the
        /// roll changes.
        /// </summary>
        float lastTurnRate;
        float knockBack;
		
		public void Update()
		{
			if(dummyUnit)
				return;

			#region exit if paused
			GameTrack gameTrack = GameTrack.Get ();
			if (gameTrack && gameTrack.IsPaused()) 
				return;
			#endregion

			// The retreat timer counts down only while not paused and is held at zero, which keeps
			// RetreatFraction within 0 to 1.
			if(retreatTimer>0)
			{
				retreatTimer = retreatTimer - Time.deltaTime;
				if(retreatTimer<0)
					retreatTimer = 0;
			}

            #region interpolation
            float localPositionSubtractive = 0f;
            // knockBack falls from pi to 0 over knockBackTime seconds, and its sine rises from 0
            // to 1 and back. With knockBackTime 1, after 0.5 s knockBack is pi/2, sine is 1, and
            // the unit is pushed the full knockBackDistance of 3 along the camera's forward axis.
            if (knockBack > 0)
            {
                knockBack = Mathf.Max(0f, knockBack - Time.deltaTime * (180 * Mathf.Deg2Rad) / knockBackTime);
                localPositionSubtractive = Mathf.Sin(knockBack);
            }

            // Each frame moves 80% of the remaining gap: from 10 units away the unit is 2 away
            // after one frame and 0.4 after two. The rate is per frame, not per second.
            float interpolationFactor = 0.8f;

            lastLocalPosition = currentLocalPosition;
            currentLocalPosition = Vector3.Lerp(currentLocalPosition, localPositionDesired, interpolationFactor);

            lastLocalRotation = currentLocalRotation;
            currentLocalRotation = Quaternion.Slerp(currentLocalRotation, localRotationDesired, interpolationFactor);
            #endregion

            Quaternion turnRotation = Quaternion.identity;
            // Roll is skipped, and turnRotation left at identity, only while rotateToFacePlayer is
            // set and the phase is holding.
            if(!rotateToFacePlayer || this.Phase!=MovementPhase.holding)
            {
                #region roll calcs
                // The yaw change between frames comes back from eulerAngles in 0 to 360, so values
                // above 180 are wrapped to negative. For example, 350 becomes -10, and with
                // rollAmount 20 that is a roll target of -200.
                Vector3 eulerTurnDiff = (lastLocalRotation * Quaternion.Inverse(currentLocalRotation)).eulerAngles;
                float turnRate = eulerTurnDiff.y;
                if (turnRate > 180f)
                    turnRate = turnRate - 360f;
                turnRate = turnRate * rollAmount;
                float turnRateDelta = turnRate - lastTurnRate;
                float maxTurnAcceleration = 1f;
                // The roll may change by at most 1 degree per frame: a jump from 0 to -200 gives
                // -1 this frame, and the roll keeps moving one degree a frame until it catches up.
                float turnRateDeltaClamped = Mathf.Min(Mathf.Abs(turnRateDelta), maxTurnAcceleration) * Mathf.Sign(turnRateDelta);
                float turnRateClamped = lastTurnRate + turnRateDeltaClamped;
                lastTurnRate = turnRateClamped;
                turnRotation = Quaternion.Euler(new Vector3(0, 0, turnRateClamped));
                #endregion
            }

            // The knockback offset uses the main camera's forward axis in world terms but is added
            // to a local position, so it depends on the parent's orientation.
            transform.localPosition = currentLocalPosition + Camera.main.transform.forward * localPositionSubtractive * knockBackDistance;
            transform.localRotation = currentLocalRotation * turnRotation;

            if (target)
            {
                if (damageSmoketrail != null)
                {
                    damageSmoketrail.transform.localPosition = Vector3.zero;
                    damageSmoketrail.transform.rotation = Quaternion.Euler(new Vector3(180, 0, damageSmokeTrailRotation));
                    if (target)
                    {
                        // The trail size follows the Target's damage each frame: Particle
                        // Playground systems take precedence with scale 2 times damage, and plain
                        // ParticleSystems are used only when none exist, at half the damage.
                        ParticlePlayground.PlaygroundParticlesC[] PGPs = damageSmoketrail.GetComponentsInChildren < ParticlePlayground.PlaygroundParticlesC>();
                        if (PGPs != null && PGPs.Length > 0)
                        {
                            foreach (var pg in PGPs)
                            {
                                pg.scale = 2f * target.DamageAmount();
                            }
                        }
                        else
                        {
                            ParticleSystem[] PSs = damageSmoketrail.GetComponentsInChildren<ParticleSystem>();
                            foreach(var ps in PSs){
                                ParticleSystem.MainModule particleSystemMain = ps.main;
                                particleSystemMain.startSizeMultiplier = target.DamageAmount() * 0.5f;
                            }
                        }
                    }
                }
            }

            #region update target
            // The Target gets this unit's world position each frame after the transform has been
            // updated.
            if (target)
            {
                target.SetVictimPosition(Vector3.up, transform.position);
            }
            #endregion
        }
        #endregion
	}
}
