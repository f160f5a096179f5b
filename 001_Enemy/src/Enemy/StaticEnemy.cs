/*
 * Turns a required Target component into a scoring enemy. In Start it subscribes to the Target's
 * hit and destroyed events, finds player one's movement and, unless one was assigned, picks an
 * explosion manager from Settings by effectType. Each hit adds a perfect or imperfect score to a
 * running bonus and raises the static hit event. On destruction it adds a kill score, raises the
 * hit event and then the destroyed event with the accumulated bonus, deactivates itself and
 * reports to the platform. OnEnable resets the bonus and registers the encounter.
 */
using UnityEngine;
using MIDITools;
using ZenraVik;

namespace Enemy
{
    [RequireComponent (typeof (Target))]
    public class StaticEnemy : MonoBehaviour
    {
        private Target target;
        private PlayerMovement playerMovement;
        /// <summary>
        /// Set only when Start found both the Target and a PlayerMovement; Update does nothing
        /// until then.
        /// </summary>
        private bool initialised;

        [Tooltip("An optional sound effect... thing abracadabra twingleedee type thing!")]
        public AudioSource stupidSecretFoundSound;

        public enum EffectType {enemy, miniboss, groundunit}
        [Tooltip("Select which of the effects are most relevant, the ordinary enemy ones (eg Explosion_Manager) or the mini-boss versions (as specified in Settings.EnemySettings)")]
        public EffectType effectType;

        [Tooltip("Set this to override the selected type above with a custom explosion")]
        public ExplosionManager explosionManager;

        public delegate void EnemyUnitDestroyedByPlayerOne (int bonusScoreForKill);
        public delegate void EnemyUnitHitByPlayerOne (int scoreForHit);
        public static event EnemyUnitDestroyedByPlayerOne EnemyUnitDestroyedByP1Events_;
        public static event EnemyUnitHitByPlayerOne EnemyUnitHitByP1Events;

        /// <summary>
        /// The events are static, so subscribers outlive every enemy instance until this clears
        /// them all.
        /// </summary>
        public static void ClearCallbacks() {EnemyUnitDestroyedByP1Events_ = null; EnemyUnitHitByP1Events = null;}
        
        

        /// <summary>
        /// Sum of every hit score plus the kill score for the current life of this enemy, reset in
        /// OnEnable.
        /// </summary>
        private int currentBonusScore;

        [Tooltip("Base score for destroying this enemy!")]
        public float baseScore = 500;

        void Awake()
        {
            target = GetComponent <Target>();
            currentBonusScore = 0;
        }

        public bool IsDestroyed() {return target && target.State == Target.TargetState.destroyed;}

        /// <summary>
        /// Refuses to show an enemy that is already destroyed; with no Target it leaves the active
        /// state unchanged.
        /// </summary>
        public void Show(bool show)
        {
            if (target)
            {
                if (show && target.State != Target.TargetState.destroyed)
                    gameObject.SetActive(true);
                else
                    gameObject.SetActive(false);
            }
        }

        public void Missed()
        {
            if (target)
            {
                target.SetState(Target.TargetState.missed);
            }
        }

        public void Hit(Target targetSource)
        {
        
            Settings settings = Settings.Get();
            if (settings)
            {
                if(settings.enemySettings.hitEffectManager != null)
                {
                    //Do fancy stuffs when enemies are hit here
                    settings.enemySettings.hitEffectManager.CreateExplosion(transform.position, Vector3.forward);
                }
            }

            // Imperfect is the default, and the Target's last shot decides whether the perfect
            // score replaces it.
            int bonusScoreForHit = Settings.GetBaseScoreImperfect();

            if(target && target.LastShotPerfect)
                bonusScoreForHit = Settings.GetBaseScorePerfect();
            
            if(EnemyUnitHitByP1Events != null) EnemyUnitHitByP1Events(bonusScoreForHit);

            currentBonusScore += bonusScoreForHit;

        }

        void Destroyed(Target theTarget)
        {
            if(explosionManager != null)
                explosionManager.CreateExplosion(transform.position, Vector3.forward);

            // Unsubscribing here keeps a later destroyed event from re-running the kill logic on
            // this enemy.
            theTarget.DestroyedByPlayerEvents -= Destroyed;
        
            if(stupidSecretFoundSound != null && stupidSecretFoundSound.clip != null)
                stupidSecretFoundSound.Play ();

            int bonusScoreForKill = Settings.GetBaseScoreImperfect();

            if(target && target.LastShotPerfect)
                bonusScoreForKill = Settings.GetBaseScorePerfect();
            
            if(EnemyUnitHitByP1Events != null) EnemyUnitHitByP1Events(bonusScoreForKill);            

            //add one time per kill - scaled score for consistency
            currentBonusScore += bonusScoreForKill;

            // Carries the whole accumulated bonus; for example, if two hits scored 50 each and the
            // kill scored 100, listeners receive 200.
            if(EnemyUnitDestroyedByP1Events_ != null) EnemyUnitDestroyedByP1Events_(currentBonusScore);



            gameObject.SetActive(false);                

            ZenraVik.Platform.EnemyDestroyedEx();
        
        }


        public void Start()
        {
            if (target)
            {
                // Removing before adding leaves exactly one subscription even if Start runs
                // against a Target that already holds these handlers.
                target.HitByPlayerEvents -= Hit;
                target.HitByPlayerEvents += Hit;
                target.DestroyedByPlayerEvents -= Destroyed;
                target.DestroyedByPlayerEvents += Destroyed;
            }
        
            if(playerMovement == null)
                playerMovement = PlayerMovement.FindPlayerMovement(PlayerNumber.playerOne);
            
            if(explosionManager == null)
            {
                Settings settings = Settings.Get();
            
                if(settings != null)
                {
                    // An effect type without a matching case leaves explosionManager null, and
                    // Destroyed then skips the explosion.
                    switch(effectType)
                    {
                        case EffectType.enemy : explosionManager = settings.enemySettings.explosionManager; break;
                        case EffectType.miniboss : explosionManager = settings.enemySettings.explosionManagerMiniboss; break;
                        case EffectType.groundunit : explosionManager = settings.enemySettings.explosionManagerGroundUnit; break;
                    }         
                }
            }

            if(target != null && playerMovement != null)
                initialised = true;

        }

        public void SetVulnerable()
        {
            if(target)
            {
                target.SetVulnerable(true);
            }           
        }

        void OnEnable()
        {
            currentBonusScore = 0;

            ZenraVik.Platform.EnemyEncounterEx();
            // Reports the most this enemy can be worth, taken from GetTotalScoreBase, each time it
            // is enabled.
            ZenraVik.Platform.AddToBaseScore(GetTotalScoreBase());

            SetVulnerable();

        }

        void Update()
        {
            if(!initialised)
                return;

            if(target != null)
            {
                // Keeps the Target's victim position at this enemy while it waits for its
                // explosion.
                if(target.State == Target.TargetState.waitingForExplosion)
                {
                    target.SetVictimPosition(Vector3.up, transform.position);
                }
            }
        }

        /// <summary>
        /// Multiplies the hits needed to destroy the Target by the base score, then doubles the
        /// result; for example, 3 hits at a base of 100 give 600. With no Target it returns 0.
        /// </summary>
        public int GetTotalScoreBase()
        {            
            int total = 0;
            int attempts = 0;                             

            if(target)
            {
                total = target.GetTotalHitsToDestroy() * Settings.GetBaseScoreBase();                
            }

            total *= 2;
        
            total += attempts;

            return total;
        }
    }
}
