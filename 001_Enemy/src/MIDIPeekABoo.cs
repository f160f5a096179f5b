using UnityEngine;
using MIDI;

public class MIDIPeekABoo : MonoBehaviour {

	public MIDISequencer sequencer;		// Sequencer object that will send MIDI events
	public byte note;					// The MIDI note to be listened for

	public bool hideInitially;			// Should the object initially be hidden?

	private MIDIEntry subscribedEntry;


	/// <summary>
	/// This runs on each enable, so a re-enabled object is hidden again until the next note on.
	/// </summary>
	void OnEnable()
	{
		// Hide object initially if set...
		if (hideInitially) {
			SetVisibilityOfObjects (false);
		}
	}

	void SetVisibilityOfObjects( bool visible )
	{
		// Renderers on every descendant and on this object itself are toggled, but only Renderer
		// components, so colliders and scripts stay active.
		for (int i = 0; i < transform.childCount; i++) {
			Transform child = transform.GetChild(i);
			Renderer[] rs = child.GetComponentsInChildren<Renderer>();
			foreach( Renderer r in rs )
			{
				r.enabled = visible;
			}
		}
		Renderer[] renderers = this.GetComponents<Renderer>();
		foreach( Renderer renderer in renderers )
		{
			renderer.enabled = visible;
		}
	}


	void OnNoteOn()
	{
		SetVisibilityOfObjects (true);
	}

	void OnNoteOff()
	{
		SetVisibilityOfObjects (false);
	}


	// Use this for initialization
	void Start () {
		
		if (sequencer) {
			MIDIEntry entry = sequencer.GetEntry (note);
			if (entry != null) {
				entry.NoteOn += OnNoteOn;
				entry.NoteOff += OnNoteOff;
				subscribedEntry = entry;
			}
		}
	}

	void OnDestroy () {
		if (subscribedEntry != null) {
			subscribedEntry.NoteOn -= OnNoteOn;
			subscribedEntry.NoteOff -= OnNoteOff;
			subscribedEntry = null;
		}
	}
}
