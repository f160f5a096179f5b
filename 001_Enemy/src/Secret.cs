/*
 * Turns a required Target into a track secret that reports to the platform layer. Initialise
 * retries from Update until the Target and player one's PlayerMovement are both found, and hooks
 * Destroyed onto the Target's player-destroyed event. OnEnable reports an encounter. While the
 * Target waits to explode, Update pins the victim position to this object. On destruction it
 * spawns the optional explosion, plays the optional sound, adds baseScore to player one, and
 * reports the TrackSecret.
 */
using UnityEngine;

[RequireComponent(typeof(Target))] 
public class Secret : MonoBehaviour
{
  [Tooltip("An optional sound effect... thing abracadabra twingleedee type thing!")]
  public AudioSource stupidSecretFoundSound;
  [Tooltip("The secret ID, assigned from the ZenraVik -> 'Add track secrets to database' menu option")]
  public TrackDatabase.TrackSecret secret;
  [Tooltip("Set this to specify a custom explostion")]
  public ExplosionManager explosionManager;
  [Tooltip("Base score for destroying this secret!")]
  public float baseScore = 500.0f;
  
  Target target;
  PlayerMovement playerMovement;
  
  bool initialised;
  
  bool Initialise()
  {
    if(target == null)
    {
      target = GetComponent<Target>();
      if(target == null)
      {
        Debug.LogError(string.Format("No Target found for {0}, despite one being required in this object", name));
      }
      else
      {
        // Removing before adding keeps the handler subscribed once even if this runs again.
        target.DestroyedByPlayerEvents -= Destroyed;
        target.DestroyedByPlayerEvents += Destroyed;
      }
    }
    
    if(playerMovement == null)
    {
      playerMovement = PlayerMovement.FindPlayerMovement(PlayerNumber.playerOne);
    }
    
    if(target != null && playerMovement != null)
    {
      initialised = true;
    }
    return(initialised);
  }
  
  void OnEnable()
  {
    ZenraVik.Platform.SecretEncounter();
  }
  
  void Start ()
  {
    Initialise();
  }
  
  void Update ()
  {
    if(initialised == false)
    {
      if(Initialise() == false)
        return;
    }

    if(target != null && target.State == Target.TargetState.waitingForExplosion)
    {
      target.SetVictimPosition(Vector3.up, transform.position);
    }
  }
  
  void Destroyed(Target theTarget)
  {
    // Unsubscribing first stops a repeat event from scoring or reporting twice.
    theTarget.DestroyedByPlayerEvents -= Destroyed;
    
    if(explosionManager != null)
    {
      // The explosion is created only when a custom ExplosionManager is assigned.
      explosionManager.CreateExplosion(transform.position, Vector3.forward);
    }
    
    if((stupidSecretFoundSound != null) && (stupidSecretFoundSound.clip != null))
    {
      stupidSecretFoundSound.Play();
    }
    
    playerMovement.AddToScore(baseScore);

    ZenraVik.Platform.SecretDestroyed(secret);
  }
}
