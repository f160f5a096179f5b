/*
 * Turns a sequencer note's velocity into controller rumble through PlayerMovement. On each
 * VelocityChange while the track is not paused, the velocity becomes a 0..1 fraction. That
 * fraction either scales a four-channel Rumblage pattern or sets a constant low- or high-frequency
 * rumble.
 */
using UnityEngine;
using MIDI;

public class MIDIRumblage : MonoBehaviour
{
	public enum RumbleFrequency
	{
		lowFrequency,
		highFrequency,
	}

	public RumbleFrequency frequency;
	public PlayerMovement playerMovement;

	public MIDISequencer sequencer;
	public byte note;

	// A rumble pattern can be used instead if you want
	[Tooltip("Rumble pattern to apply to this event")]
	public Rumblage rumblage;
	[Tooltip("Use 4 channel rumble pattern rather than frequency")]
	public bool useRumblage;

	Rumblage activeRumblage;

	byte currentVelocity;

	GameTrack gameTrack;

	MIDIEntry subscribedEntry;



	void OnVelocityChange()
	{

		// No rumble updates are sent while the track is paused.
		if (sequencer && gameTrack && !gameTrack.IsPaused()) {
			MIDIEntry entry = sequencer.GetEntry (note);
			if (entry != null) {
				currentVelocity = entry.velocity;

				// Velocity 1, the entry's reset value, maps to 0, and 127 maps to 126/127. A
				// velocity of 0 would give -1/127 and is clamped to 0.
				float fraction = Mathf.Clamp01( (float)(currentVelocity-1) / 127.0f );
				
				if( useRumblage )
				{
					// activeRumblage is created once in Start and rewritten on each call, so the
					// stored rumblage pattern keeps its unscaled values.
					activeRumblage.highFrequency = rumblage.highFrequency*fraction;
					activeRumblage.lowFrequency = rumblage.lowFrequency*fraction;
					
					activeRumblage.leftTrigger = rumblage.leftTrigger*fraction;
					activeRumblage.rightTrigger = rumblage.rightTrigger*fraction;

					activeRumblage.frames = rumblage.frames;

					playerMovement.PlayRumblage( activeRumblage );
				}
				else
				{
					// Simply set normal/constant rumble
					if( frequency == RumbleFrequency.lowFrequency )	{ playerMovement.SetRumbleLF( fraction ); }
					else												{ playerMovement.SetRumbleHF( fraction ); }
				}
			}
		}
	}


	// Use this for initialization
	void Start () {
		
		if (sequencer) {

			gameTrack = GameTrack.Get();

			MIDIEntry entry = sequencer.GetEntry (note);
			if (entry != null) {
				entry.VelocityChange += OnVelocityChange;
				subscribedEntry = entry;
				currentVelocity = 1;
			}

			activeRumblage = new Rumblage ();
	
		}
	}
	
	void OnDestroy () {
		if (subscribedEntry != null) {
			subscribedEntry.VelocityChange -= OnVelocityChange;
			subscribedEntry = null;
		}
	}

	// Update is called once per frame
	void Update () {
	
	
	
	}
}
