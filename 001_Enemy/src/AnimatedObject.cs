/*
 * Plays the Animators under this object in step with the music, using a MIDITrigger's event time
 * converted to milliseconds through the GameTrack tempo map. Initialise is retried every frame
 * from Update until the GameTrack is initialised and a MIDITrigger is found; it can also move the
 * object onto the route once. Update then compares the game's music time with the trigger time. On
 * the first frame past that time it fires the animator trigger and pauses playback. On later
 * frames it sets the animation position directly from the elapsed time. If music time falls back
 * before the trigger, it stops playback and re-arms.
 */
using UnityEngine;
using MIDITools;

[AddComponentMenu("Scripts/ZenraVik/Scenery/AnimatedObject")] 
public class AnimatedObject : MonoBehaviour
{
  public bool placementByTool = true;
  public string stateName = "MyState";
  public string triggerName = "PlayAnim";
  public bool looping;
  public BarTime cycleDuration = new BarTime(1, 0, 0.0f);
  public EBarFraction cycleOffset = EBarFraction.none;
  
  public MIDITrigger midiTrigger;
  public OffsetBarTime offsetPositionBy;
  public float eventFraction;
  
  private int cycleDurationMS;
  private int cycleOffsetMS;
  private int triggerTimeMS;
  private bool triggered;
  
  private bool initialised;
  private GameTrack gameTrack;
  private Animator[] anims;

  private float t;
  
  bool Initialise()
  {
    if(gameTrack == null)
    {
      gameTrack = GameTrack.Get();
    }
    
    if(anims == null)
    {
      anims = GetComponentsInChildren<Animator> ();
    }
    if(midiTrigger == null)
    {
      midiTrigger = GetComponent<MIDITrigger> ();
    }

    if(gameTrack != null && gameTrack.IsInitialised && midiTrigger != null)
    {   
      BarTime eventTime = midiTrigger.eventTriggerTime.CopyOf();
      
      triggerTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(eventTime); 
      cycleDurationMS = gameTrack.tempoMap.GetDeltaTimeMS(eventTime, cycleDuration);
      cycleOffsetMS = gameTrack.tempoMap.GetFractionMillisecondDuration(eventTime, cycleOffset);
      
      // Starts the cycle early by a fraction of its length: with a 2000 ms cycle and eventFraction
      // 0.25, animation begins 500 ms before the MIDI event, so the event lands a quarter of the
      // way in.
      triggerTimeMS -= (int)(((float)(cycleDurationMS))*eventFraction);
    
      // just in case the user has defined a different offset to the object
      // we account for this by offsetting the position.
      
      if(placementByTool == false)
      {
        // The route position and orientation are applied on top of the current transform, so the
        // object's own placement acts as an offset from the route; this runs once because
        // initialised is set afterwards.
        int placementTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(midiTrigger.eventTriggerTime);
        if(offsetPositionBy.enabled == true)
        {
          BarTime placementBarTime;
          if(offsetPositionBy.addOrSubtract == EBarArithmetic.addBarTime)
            placementBarTime = gameTrack.tempoMap.AddBarTimeToBarTime(midiTrigger.eventTriggerTime, offsetPositionBy.barTime);
          else
            placementBarTime = gameTrack.tempoMap.SubtractBarTimeFromBarTime(midiTrigger.eventTriggerTime, offsetPositionBy.barTime);
            
          placementTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(placementBarTime);
        }
        
        Vector3 p = gameTrack.myRoute.GetPosition_INGAME(placementTimeMS);
        Quaternion o = gameTrack.myRoute.GetOrientation_INGAME(placementTimeMS);
        transform.position += p;
        transform.rotation = o * transform.rotation;
      }
      initialised = true;
    }
    // False until both the GameTrack is initialised and a MIDITrigger exists; Update keeps calling
    // this and does nothing else until then.
    return(initialised);
  }
  
  public void HasBeenPlacedByTool()
  {
    placementByTool = true;
  }
  
  /// <summary>
  /// Same placement time as the one worked out in Initialise, but only returned in milliseconds;
  /// nothing is moved.
  /// </summary>
  public int GetOffsetTime(GameTrack gameTrack, MIDITrigger trigger)
  {
    int placementTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(trigger.eventTriggerTime);
    if(offsetPositionBy.enabled == true)
    {
      BarTime placementBarTime;
      if(offsetPositionBy.addOrSubtract == EBarArithmetic.addBarTime)
        placementBarTime = gameTrack.tempoMap.AddBarTimeToBarTime(trigger.eventTriggerTime, offsetPositionBy.barTime);
      else
        placementBarTime = gameTrack.tempoMap.SubtractBarTimeFromBarTime(trigger.eventTriggerTime, offsetPositionBy.barTime);
        
      placementTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(placementBarTime);
    }
    return(placementTimeMS);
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
    
    // Negative before the trigger time, so the else branch handles rewinding before it.
    int elapsedTime = gameTrack.musicTime - triggerTimeMS;
    if(elapsedTime > -1)
    {
      int cycleTimeMS = (int)elapsedTime;
      if(triggered == false)
      {
        triggered = true;
        // if we just turned on, fire the trigger
        foreach(Animator anim in anims)
        {
          // this is a crummy way of only firing th trigger if it has never been fired...
          // I suppose there is a way of querying the animator for this info in the animator controller, but this works.
          if(anim.gameObject.activeSelf == true)
            anim.SetTrigger(triggerName);
          
          // Speed is zeroed so the animator does not advance by itself; later frames position the
          // state explicitly with Play.
          anim.speed = 0.0f;
        }
      }
      else
      {
        if(looping == false)
        {
          // A non-looping animation holds paused once a full cycle has elapsed.
          if(cycleTimeMS >= cycleDurationMS)
          {
            // keep pausing our animations to prevent them looping
            foreach(Animator anim in anims)
            {
              anim.speed = 0.0f;
            }
            return;
          }
        }
        
        int sName = Animator.StringToHash(stateName);
        cycleTimeMS += cycleOffsetMS;
        // Wraps into one cycle: duration 1000 ms, offset 250 ms, elapsed 1900 ms gives 2150 % 1000
        // = 150, so t = 0.15.
        cycleTimeMS %= cycleDurationMS;
        t = (float)cycleTimeMS / (float)(cycleDurationMS);
        foreach(Animator anim in anims)
        {
          // unpause
          anim.speed = 1.0f;
          
          // force update time as it gets paused after every trigger
          if(anim.gameObject.activeSelf == true && anim.HasState(0, sName) == true)
          {
            // Normalized time t on layer 0 places the state at that point in the cycle.
            anim.Play(sName, 0, t);
          }
        }
      }
    }
    else
    {
      if(triggered == true)
      {
        // Clearing the flag lets the trigger fire again when music time passes the trigger once
        // more.
        triggered = false;
        // if we just gone out of bounds turn off and reset our clocks.
        foreach(Animator anim in anims)
        {
          if(anim.gameObject.activeSelf == true)
            anim.StopPlayback();
        }
      }
    }
  }
}
