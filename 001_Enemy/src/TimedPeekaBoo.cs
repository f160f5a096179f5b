using UnityEngine;
using MIDITools;

/// <summary>
/// Toggles renderers only, never the objects, so the children keep running while hidden; visibility
/// flips whenever music time crosses triggerTime.
/// </summary>
public class TimedPeekaBoo : MonoBehaviour
{
  public BarTime triggerTime;
  public bool hideInitially;
  
  private bool initialised;
  private int triggerTimeMS;
  private GameTrack gameTrack;
  private bool triggeredFlag;
  
  void OnEnable()
  {
    // Runs before Start, so the initial state applies before the track may be ready.
    SetVisibilityOfObjects(!hideInitially);
  }
  
  void SetVisibilityOfObjects(bool visible)
  {
    // Each direct child is handled with its whole subtree.
    for(int i = 0; i < transform.childCount; ++i)
    {
      Transform child = transform.GetChild(i);
      
      // for each child, set any and all renderers to visible.
      Renderer[] rends = child.GetComponentsInChildren<Renderer>();
      foreach(Renderer r in rends)
        r.enabled = visible;
    }
    
    // have to do the above loop otherwise the child's renderers get set recursively!
    Renderer[] rendsTotal = GetComponents<Renderer>();
    foreach(Renderer r in rendsTotal)
      r.enabled = visible;
  }
  
  bool Initialise()
  {
    triggeredFlag = false;
    if(gameTrack == null)
    {
      gameTrack = GameTrack.Get ();
    }

    // Until the track reports it is initialised the tempo map is not used, and Update keeps
    // retrying.
    if(gameTrack != null && gameTrack.IsInitialised == true)
    {      
      triggerTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(triggerTime);    
      initialised = true;
    }
    return(initialised);
  }
  
	// Use this for initialization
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
    
    if(gameTrack.musicTime >= triggerTimeMS)
    {
      if(triggeredFlag == false)
      {
        SetVisibilityOfObjects(hideInitially);
        triggeredFlag = true;
      }
    }
    else
    {
      // Re-arms when music time moves back before the trigger, and the initial state is
      // restored here.
      if(triggeredFlag == true)
        SetVisibilityOfObjects(!hideInitially);
      triggeredFlag = false;
    }
  }
}
