/*
 * Fires one of several Animator triggers for a sequencer note, choosing it by the note's current
 * velocity. Start sorts the selections by threshold and subscribes to the event picked by
 * eventType. Each callback reads the entry's velocity and fires the first trigger whose threshold
 * it meets.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using MIDI;

public class MIDIAnimSelector : MonoBehaviour {

	[Serializable]
	public class AnimSelection
	{
		public string triggerName;
		public int velocityThreshold;
	}

	public Animator animator;

	public AnimSelection[] animSelections;

	public MIDISequencer sequencer;
	public byte note;
	public MIDIEvent eventType;

	byte currentVelocity;


	void UpdateAnim()
	{

		MIDIEntry entry = sequencer.GetEntry (note);
		if (entry != null) {
			currentVelocity = entry.velocity;
		}

		if (animator && animSelections != null) {

			foreach( AnimSelection sel in animSelections )
			{
				// Thresholds are sorted highest first, so the first match is the highest one
				// reached. With thresholds 100, 50 and 0, a velocity of 70 fires the 50 trigger.
				// If no threshold is met, nothing fires.
				if( currentVelocity >= sel.velocityThreshold )
				{
					animator.SetTrigger( sel.triggerName );
					break;
				}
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
				currentVelocity = entry.velocity;
				UpdateAnim ();
			}
		}
	}


	// Use this for initialization
	void Start () {
		
		if (animSelections != null && animSelections.Length > 0) {
			// Negating CompareTo gives descending order, which the first-match loop in UpdateAnim
			// depends on.
			Array.Sort(animSelections, delegate(AnimSelection s1, AnimSelection s2) { return -(s1.velocityThreshold.CompareTo(s2.velocityThreshold)); });
		}
	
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
