/*
 * Declares MIDI event categories; eMIDIEvent_MAX has value 4, which equals the number of members
 * before it.
 */
namespace MIDIParserEngine
{
	public enum EMIDIEventType
	{
		eMIDIEvent_Normal,
		eMIDIEvent_Meta,
		eMIDIEvent_SysEx,
		eMIDIEvent_EndOfTrack,
		eMIDIEvent_MAX,
	}
}
