/*
 * Hides every descendant at start, then at a bar time shows them and starts their AudioSources,
 * once only.
 */
using UnityEngine;
using MIDITools;

[AddComponentMenu("Scripts/ZenraVik/SceneAnimation/TimeTrigger")] 
public class TimeTrigger : MonoBehaviour
{
  public BarTime triggerTime;
  private int triggerTimeMS;
  private GameTrack gameTrack;
  private Transform[] childTransforms;
  private bool triggeredFlag;
  
  void Start()
  {
    gameTrack = GameTrack.Get();
    // GameTrack must already exist when Start runs.
    triggerTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(triggerTime);
    
    // hide our children
    childTransforms = GetComponentsInChildren<Transform>();
    foreach(Transform t in childTransforms)
    {
      // GetComponentsInChildren includes this transform, so it is skipped to keep this object
      // active.
      if(t != transform)
        t.gameObject.SetActive(false);
    }
    triggeredFlag = false;
  }
  
  void Update()
  {
    // check for trigger
    if(gameTrack.musicTime >= triggerTimeMS && !triggeredFlag)
    {
      // The flag is never cleared, so rewinding music time does not hide or replay anything.
      triggeredFlag = true;
      // show our children and let em go
      foreach(Transform t in childTransforms)
      {
        if(t != transform)
        {
          t.gameObject.SetActive(true);
          AudioSource[] aSources = t.GetComponents<AudioSource>();
          foreach(AudioSource a in aSources){a.Play();}
          
          AudioSource[] aSourcesC = t.GetComponentsInChildren<AudioSource>();
          foreach(AudioSource a in aSourcesC){a.Play();}
        }
      }
    }
  }
}
