/*
 * Turns a required Target into a DLC secret that reports to the platform layer. Initialise retries
 * from Update until the Target and player one's PlayerMovement are both found, and hooks Destroyed
 * onto the Target's player-destroyed event. OnEnable reports an encounter. While the Target waits
 * to explode, Update pins the victim position to this object. On destruction it plays the optional
 * sound, adds baseScore to player one, and reports the current track ID with secretID.
 * RegisterSecret is a separate entry point that adds the secret for the current track.
 */
using UnityEngine;

[RequireComponent(typeof(Target))] 
public class DLCSecret : MonoBehaviour
{
  [Tooltip("An optional sound effect... thing abracadabra twingleedee type thing!")]
  public AudioSource stupidSecretFoundSound;
  [Tooltip("Base score for destroying this secret!")]
  public float baseScore = 500.0f;
  
  [Tooltip("The secret ID, integer, MUST be unique.")]
  public int secretID = 1; 
  
  Target target;
  PlayerMovement playerMovement;
  
  bool initialised;
  
  public void RegisterSecret()
  {
    ZenraVik.Platform.AddDLCSecret(ZenraVik.Platform.GetCurrentTrackID(), secretID);
  }
  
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
    ZenraVik.Platform.DLCSecretEncounter();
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
    // Unsubscribing first means a second destruction event does not score or report again.
    theTarget.DestroyedByPlayerEvents -= Destroyed;
    
    if((stupidSecretFoundSound != null) && (stupidSecretFoundSound.clip != null))
    {
      stupidSecretFoundSound.Play();
    }
    
    playerMovement.AddToScore(baseScore);

    ZenraVik.Platform.DLCSecretDestroyed(ZenraVik.Platform.GetCurrentTrackID(), secretID);
  }
}
