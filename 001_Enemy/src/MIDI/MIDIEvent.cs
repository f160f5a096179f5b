/*
 * Declares three MIDI event kinds; MIDI_NoteOn has value zero and is the default.
 */
namespace MIDI
{
	public enum MIDIEvent
	{
		MIDI_NoteOn,
		MIDI_NoteOff,
		MIDI_VelocityChange
	}
}
