/*
 * Places an object on the game route at a bar time and fires its animators once the music reaches
 * a related time. Start runs as a coroutine. It finds the GameTrack on the object named
 * "Environment" and waits frame by frame for the route. It then converts triggerTime to
 * milliseconds and derives separate placement and animation times from the two offsets. Update
 * does nothing until Start has collected the Animators. After that it sets the animator trigger
 * once.
 */
using UnityEngine;
using System.Collections;
using System;
using MIDITools;

[AddComponentMenu("Scripts/ZenraVik/Scenery/ExternalObject")]
public class ExternalObject : MonoBehaviour
{
	public BarTime triggerTime; 
  public int positionOffsetMS; 
  public int animationOffsetMS;
  
  public string animTrigger = "PlayAnim";
	
  private int musicTimeMS;
  private int positionTimeMS;
	private int animationTimeMS;
  
  private bool hasTriggered;
	private GameTrack gameTrack;
	private Animator[] anims; 
   
  private Vector3 worldPosition;
  private Quaternion worldOrientation; 
   
	// Use this for initialization
	IEnumerator Start () 
  { 
    hasTriggered = false;
    
    if(gameTrack == null)
    {
      GameObject go = GameObject.Find("Environment");
      if(go == null)
      {
        Debug.LogError("This script requires that the GameTrack object be called 'Environment'");
        yield return null;
      }
      else
      {
        gameTrack = go.GetComponent<GameTrack>();
        if(gameTrack == null)
        {
          Debug.LogError("The 'Environment' object doesn't have a GameTrack script attached");
          yield return null;
        }
      }
    }

    // Waits frame by frame until the route is ready.
    while(!gameTrack.myRoute.IsInitialised_INGAME())
    {
      yield return null;
    }
    
    musicTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(triggerTime);
    // Offsets move placement later and animation earlier: a trigger at 10000 ms with
    // positionOffsetMS 500 and animationOffsetMS 200 places the object at 10500 ms and animates at
    // 9800 ms.
    positionTimeMS = musicTimeMS + positionOffsetMS;
		animationTimeMS = musicTimeMS - animationOffsetMS;

    worldPosition = gameTrack.myRoute.GetPosition_INGAME(positionTimeMS);
    worldOrientation = gameTrack.myRoute.GetOrientation_INGAME(positionTimeMS);
    
    // The existing transform acts as an offset from the route point and heading.
    transform.position += worldPosition;
    transform.rotation = worldOrientation*transform.rotation;
    
    anims = GetComponentsInChildren<Animator>();
    
  }
	
	// Update is called once per frame
	void Update () 
	{
		// anims stays null until Start finishes, so the trigger cannot fire before the object has
		// been placed.
		if(anims != null && !hasTriggered && gameTrack.musicTime > animationTimeMS)
		{
			hasTriggered = true;
			foreach(Animator a in anims)
			{
				a.SetTrigger(animTrigger);
			}
		}
	}


}
