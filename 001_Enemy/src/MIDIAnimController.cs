/*
 * Drives an Animator parameter from one sequencer note. Start subscribes to the single event
 * chosen by eventType, and each callback then either sets the named trigger or writes the note's
 * velocity as a float.
 */
using UnityEngine;
using UnityEngine.UI;

using MIDI;


public class MIDIAnimController : MonoBehaviour {

	public enum AnimParameter {
		ANIM_Float,
		ANIM_Int,
		ANIM_Bool,
		ANIM_Trigger,
	}

	public Animator animator;
	public string animParameterName;
	public AnimParameter animParameter;

	public MIDISequencer sequencer;
	public byte note;
	public MIDIEvent eventType;

	byte currentVelocity;


	void UpdateAnim()
	{
		if (animator) {
			switch (animParameter) {
			case AnimParameter.ANIM_Trigger:
				animator.SetTrigger (animParameterName);
				break;
			case AnimParameter.ANIM_Float:
				// Velocity is scaled to 0..1, so 127 gives 1.0 and 64 gives about 0.5. ANIM_Int
				// and ANIM_Bool fall to default and set nothing.
				animator.SetFloat (animParameterName, (float)currentVelocity / 127.0f);
				break;
			default:
				break;
			}
		}
	}


	void OnNoteOn()
	{
		UpdateAnim ();
	}

	void OnNoteOff()
	{
		UpdateAnim ();
	}

	void OnVelocityChange()
	{
		if (sequencer) {
			MIDIEntry entry = sequencer.GetEntry (note);
			if (entry != null) {
				// Only this handler refreshes currentVelocity; the note on and note off handlers
				// reuse the last stored value.
				currentVelocity = entry.velocity;
				UpdateAnim ();
			}
		}
	}


	// Use this for initialization
	void Start () {
		if (sequencer) {
			MIDIEntry entry = sequencer.GetEntry (note);
			if (entry != null) {
				switch (eventType) {
				case MIDIEvent.MIDI_NoteOn:
					entry.NoteOn += OnNoteOn;
					break;
				case MIDIEvent.MIDI_NoteOff:
					entry.NoteOff += OnNoteOff;
					break;
				case MIDIEvent.MIDI_VelocityChange:
					entry.VelocityChange += OnVelocityChange;
					break;
				default:
					break;
				}
			}
		}
	}
	
	// Update is called once per frame
	void Update () {



	}
}
