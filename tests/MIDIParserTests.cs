using System.Collections.Generic;
using System.IO;
using MIDIParserEngine;
using Xunit;

public class MIDIParserTests
{
	// A format-0 file with 480 ticks a quarter: tempo, time signature and three notes.
	static readonly byte[] track = {
		0x00, 0xFF, 0x51, 0x03, 0x07, 0xA1, 0x20,       // 500000 us a quarter (120 BPM)
		0x00, 0xFF, 0x58, 0x04, 0x03, 0x02, 0x18, 0x08, // 3/4
		0x00, 0x90, 0x3C, 0x64,                         // C4 on at 0
		0x83, 0x60, 0x80, 0x3C, 0x40,                   // off after 480 ticks (500 ms)
		0x00, 0x90, 0x3E, 0x50,                         // D4 on at 500 ms
		0x81, 0x70, 0x80, 0x3E, 0x40,                   // off after 240 ticks (250 ms)
		0x00, 0x90, 0x3C, 0x64,                         // C4 again at 750 ms
		0x87, 0x40, 0x80, 0x3C, 0x40,                   // off after 960 ticks (1000 ms)
		0x00, 0xFF, 0x2F, 0x00 };

	static string WriteFile(byte[] trackBytes)
	{
		return MusicRig.Midi(Path.GetTempPath(), Path.GetRandomFileName(), trackBytes);
	}

	[Fact]
	public void ReadsEventsNotesAndUniqueNotes()
	{
		var parser = new MIDIParser();
		Assert.True(parser.ProcessMIDI(WriteFile(track), 100));

		Assert.Equal(8, parser.NumEvents);
		Assert.Equal(0x51, parser.eventList[0].uCommand);
		Assert.Equal(500000, parser.eventList[0].note);
		Assert.Equal(new byte[] { 3, 4, 0x18, 8 }, parser.eventList[1].acData);

		Assert.Equal(3, parser.NumNoteDurations);
		Assert.Equal(new[] { 0, 500, 750 }, parser.noteDurations.ConvertAll(n => n.startTimeMS));
		Assert.Equal(new[] { 500, 250, 1000 }, parser.noteDurations.ConvertAll(n => n.durationMS));
		Assert.Equal(0x50, parser.noteDurations[1].velocity);

		Assert.Equal(2, parser.NumUniqueNotes);
		Assert.Equal(new byte[] { 0x3C, 0x3E }, parser.uniqueNotes.ConvertAll(n => n.note));
	}

	[Fact]
	public void WithoutTempoEventTheDefaultBPMTimesTheNotes()
	{
		var parser = new MIDIParser();
		Assert.True(parser.ProcessMIDI(WriteFile(new byte[] { 0x00, 0x90, 0x3C, 0x64, 0x83, 0x60, 0x80, 0x3C, 0x40, 0x00, 0xFF, 0x2F, 0x00 }), 60));
		Assert.Equal(1000, parser.noteDurations[0].durationMS);
	}

	[Fact]
	public void ATruncatedTrackIsRefused()
	{
		var parser = new MIDIParser();
		Assert.False(parser.ProcessMIDI(WriteFile(new byte[] { 0x00, 0x90, 0x3C }), 120));
	}

	// A format-1 file as sequencers write it: a tempo track (120 BPM, 60 from bar 2), then a note track with a
	// port meta event, a sysex, running status and note-ons of velocity 0 as note-offs: D4 and C4 from 500 ms.
	[Fact]
	public void ReadsATempoTrackAndANoteTrackInRunningStatus()
	{
		byte[] tempo = { 0x00, 0xFF, 0x51, 0x03, 0x07, 0xA1, 0x20, 0x8F, 0x00, 0xFF, 0x51, 0x03, 0x0F, 0x42, 0x40, 0x00, 0xFF, 0x2F, 0x00 };
		byte[] notes = { 0x00, 0xFF, 0x21, 0x01, 0x00, 0x00, 0xF0, 0x05, 0x7E, 0x7F, 0x09, 0x01, 0xF7,
			0x83, 0x60, 0x90, 0x3E, 0x64, 0x83, 0x60, 0x3E, 0x00, 0x00, 0x3C, 0x50, 0x83, 0x60, 0x3C, 0x00, 0x00, 0xFF, 0x2F, 0x00 };
		var file = new List<byte> { 0x4D, 0x54, 0x68, 0x64, 0, 0, 0, 6, 0, 1, 0, 2, 0x01, 0xE0 };
		foreach (byte[] t in new[] { tempo, notes })
		{
			file.AddRange(new byte[] { 0x4D, 0x54, 0x72, 0x6B, 0, 0, 0, (byte)t.Length });
			file.AddRange(t);
		}
		string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		File.WriteAllBytes(path, file.ToArray());

		var parser = new MIDIParser();
		Assert.True(parser.ProcessMIDI(path, 100));
		Assert.Equal(new[] { 500, 1000 }, parser.noteDurations.ConvertAll(n => n.startTimeMS));
		Assert.Equal(new[] { 500, 500 }, parser.noteDurations.ConvertAll(n => n.durationMS));
		Assert.Equal(new[] { 1, 1 }, parser.uniqueNotes.ConvertAll(n => n.occurances));
	}
}
