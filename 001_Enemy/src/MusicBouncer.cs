using UnityEngine;
using System.Collections.Generic;
using MIDI;

[AddComponentMenu("Scripts/ZenraVik/Scenery/MusicBouncer")] 
public class MusicBouncer : MonoBehaviour
{
  public MIDISequencer sequencer;
  public byte note;
  public float speed = 10.0f;
  public float magnitude = 1.0f;
  public float amplitudeThreshold = 0.1f;
  
  private float amplitude;

  private Vector3 originalLocalPosition;
  
  private class ChildBouncer
  {
    public Transform child;
    public Vector3 originalLocalPosition;
    public ChildBouncer(Transform t, Vector3 olp)
    {
      child = t;
      originalLocalPosition = olp;
    }
  }
  private List<ChildBouncer> childBouncers;
  
  private void AddAndRecurseChildren(Transform t)
  {
    int num = t.childCount;
    // Leaf transforms add nothing, so recursion ends there.
    if(num > 0) // Do nothing in the self call
    {
      for(int i = 0; i < num; ++i)
      {
        Transform child = t.GetChild(i);
        // Every descendant at any depth is recorded with its starting local position, so offsets
        // are applied from fixed bases and never accumulate.
        childBouncers.Add(new ChildBouncer(child, child.localPosition));
        AddAndRecurseChildren(child);
      }
    }
  }

	// Use this for initialization
	void Start ()
  {
    originalLocalPosition = transform.localPosition;
    childBouncers = new List<ChildBouncer>();
    AddAndRecurseChildren(transform);
    
    if(sequencer)
    {
      MIDIEntry me = sequencer.GetEntry(note);
      if(me!=null)
      {
        // Only subscribes if the sequencer has an entry for this note, otherwise it never bounces.
        me.NoteOn += OnNoteOn;
      }
    }
	}
  
  void OnNoteOn()
  {
    amplitude = 1.0f;
  }
	
	// Update is called once per frame
	void Update ()
  {
    GameTrack gt = GameTrack.Get();
    if(gt)
    {
      // Paused frames skip the decay too, so the bounce resumes where it stopped.
      if(gt.IsPaused() == true)
        return;
    }
    
    Vector3 shake = (Vector3.up) * Mathf.SmoothStep(0.0f, 1.0f, (amplitude))*magnitude;
    transform.localPosition = originalLocalPosition + shake;
    
    // A y scale of zero makes this infinite.
    float posForChildInvScale = 1.0f / transform.localScale.y;

    foreach(ChildBouncer c in childBouncers)
    {
      // At the moment, compensate for ourselves only - if we're upscaled we want to scale the amount of bounce enough that
      // it looks the same as the original, otherwise it gets pronounced for bounces too.
      c.child.localPosition = c.originalLocalPosition + shake * posForChildInvScale;
    }
    
    // e.g. speed 10 empties a full hit in 0.1 s.
    amplitude = Mathf.Max(0.0f, amplitude - Time.deltaTime*speed);
	}
}
