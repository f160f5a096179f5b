/*
 * Invokes a UnityEvent when one sequencer note starts or ends. Both NoteOn and NoteOff are
 * subscribed, and triggerWithNoteON decides which of the two actually invokes the events.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using MIDI;

public class MIDIEventTrigger : MonoBehaviour {

	[Tooltip("The MIDISequencer that will drive these events.")]
	public MIDISequencer sequencer;

	[Tooltip ("The MIDI note number that will trigger these events, use 'Trigger With Note ON' to trigger as note is first played")]
	public byte note;

	[Tooltip ("List of events to trigger when the note is encountered in the MIDI sequencer")]
	public UnityEvent eventsToTrigger;

	[Tooltip ("Specifies whether the event is triggered as the note is first played, or at the end of the note's duration")]
	public bool triggerWithNoteON = true;

	/// <summary>
	/// Kept so OnDestroy detaches the handlers from the same entry they were added to.
	/// </summary>
	private MIDIEntry entry;

	void OnNoteOn()
	{
		if (triggerWithNoteON) {
			if (eventsToTrigger != null) {
				eventsToTrigger.Invoke ();
			}
		}
	}

	void OnNoteOff()
	{
		if (!triggerWithNoteON) {
			if( eventsToTrigger != null ) {
				eventsToTrigger.Invoke ();
			}
		}
	}


	// Use this for initialization
	void Start () {
	
		if (sequencer) {
			entry = sequencer.GetEntry (note);
			if (entry != null) {
				entry.NoteOn += OnNoteOn;
				entry.NoteOff += OnNoteOff;
			}
		}
	}

	void OnDestroy () {
		if (entry != null) {
			entry.NoteOn -= OnNoteOn;
			entry.NoteOff -= OnNoteOff;
			entry = null;
		}
	}

}
