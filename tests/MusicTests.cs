/*
 * Tests the music timing layer: MIDI files are written into a per-test temp folder, parsed by
 * MIDIParser, turned into TempoMap conversions between bars and milliseconds, and played against a
 * GameTrack whose clock is its main AudioSource. MusicRig builds that track and the files;
 * DataFolderTest points Application.dataPath at the fresh folder so the relative paths components
 * are given resolve into it, then restores and deletes it. Time-driven tests advance EngineHost in
 * steps on either side of a bar line (2000 ms for bar 2 at 120 BPM in 4/4) to show an effect
 * starts neither early nor late.
 */
using System.Collections.Generic;
using System.IO;
using GameRouteEngine;
using MIDI;
using MIDIParserEngine;
using MIDITools;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

// A playing track: the song on an AudioSource, a tempo map, and a route of straight 8-unit segments of 500 ms each.
static class MusicRig
{
	/// <summary>
	/// The timing events feed the tempo map; with none, Create gets 120 as its tempo, so a quarter
	/// lasts 500 ms and a bar 2000 ms, the timing the tests below count on.
	/// </summary>
	public static GameTrack Track(int segments = 3, params MIDIParserEngine.MIDIEvent[] timing)
	{
		var env = new GameObject("Environment");
		var audio = env.AddComponent<AudioSource>();
		// A stereo clip of 44100 * 60 samples at 44100 Hz, sixty seconds, so the song never ends
		// within a test.
		audio.clip = AudioClip.Create("song", 44100 * 60, 2, 44100, false);
		var ribbon = env.AddComponent<AudioSource>();
		var track = env.AddComponent<GameTrack>();
		track.theMainTrack = audio;
		track.theRibbonTrack = ribbon;
		track.tempoMap = new TempoMap();
		track.tempoMap.Create(new List<MIDIParserEngine.MIDIEvent>(timing), 120);
		// The route begins with its first segment; each pass of the loop chains one more segment
		// to the previous one, so segments = 3 gives three in segmentList.
		var route = track.myRoute = new Route(track);
		route.CreateFirstSegment_EDITOR();
		for (int i = 1; i < segments; i++)
		{
			var segment = new RouteSegment(track, route.routeSpline, route.segmentList[i - 1], 500000);
			// The new segment is added to the spline before its end is updated against it.
			segment.AddToSpline(route.routeSpline);
			segment.UpdateEnd(route.routeSpline);
			route.segmentList.Add(segment);
		}
		// The song starts last, once the route is complete, so the track's clock runs from zero
		// when the test advances time.
		audio.Play();
		return track;
	}

	// A format-0 file of 480 ticks a quarter holding the given track bytes, written as name under folder.
	public static string Midi(string folder, string name, params byte[] trackBytes)
	{
		// The track length is written as a single byte after three zeros, so this holds only for
		// track bytes under 256 in length; a longer array would wrap.
		var bytes = new List<byte> { 0x4D, 0x54, 0x68, 0x64, 0, 0, 0, 6, 0, 0, 0, 1, 0x01, 0xE0, 0x4D, 0x54, 0x72, 0x6B, 0, 0, 0, (byte)trackBytes.Length };
		bytes.AddRange(trackBytes);
		string path = Path.Combine(folder, name);
		File.WriteAllBytes(path, bytes.ToArray());
		return path;
	}
}

/// <summary>Application.dataPath points at a fresh folder for each test.</summary>
public abstract class DataFolderTest : EngineTest
{
	/// <summary>
	/// A random name under the temp path gives each test a new, empty folder.
	/// </summary>
	protected readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
	/// <summary>
	/// Field initializers run before the constructor body, so this keeps the dataPath in force
	/// before it is overwritten; Dispose puts it back.
	/// </summary>
	readonly string dataPath = Application.dataPath;

	protected DataFolderTest()
	{
		Directory.CreateDirectory(dir);
		Application.dataPath = dir;
	}

	public override void Dispose()
	{
		Application.dataPath = dataPath;
		// The folder is deleted with every file the test wrote into it before the engine is reset.
		Directory.Delete(dir, true);
		base.Dispose();
	}
}

public class MusicTests : DataFolderTest
{

	// 120 BPM in 4/4, then at bar 3 (tick 3840, 4000 ms) 60 BPM in 3/4.
	static readonly byte[] tempoTrack = {
		0x00, 0xFF, 0x51, 0x03, 0x07, 0xA1, 0x20, 0x00, 0xFF, 0x58, 0x04, 0x04, 0x02, 0x18, 0x08,
		0x00, 0x90, 0x3C, 0x64, 0x83, 0x60, 0x80, 0x3C, 0x40,
		0x9A, 0x20, 0xFF, 0x51, 0x03, 0x0F, 0x42, 0x40, 0x00, 0xFF, 0x58, 0x04, 0x03, 0x02, 0x18, 0x08,
		0x00, 0xFF, 0x2F, 0x00 };

	// Note 60 from 1000 to 1500 ms at velocity 100.
	static readonly byte[] noteTrack = { 0x87, 0x40, 0x90, 0x3C, 0x64, 0x83, 0x60, 0x80, 0x3C, 0x40, 0x00, 0xFF, 0x2F, 0x00 };

	[Fact]
	public void AMidiFileGivesATempoMapShapedByItsTempoAndMeterChanges()
	{
		var parser = new MIDIParser();
		Assert.True(parser.ProcessMIDI(MusicRig.Midi(dir, "tempo.mid", tempoTrack), 120));
		var map = new TempoMap();
		map.Create(parser.eventList, 120);

		Assert.Equal(4, map.timingList.Count);
		// Bar 3 starts at 4000 ms, two 4/4 bars of 2000 ms at 120 BPM; bar 3 then holds three 1000
		// ms beats at 60 BPM, so bar 4 starts at 7000 ms and its beat 2 at 8000.
		Assert.Equal(new[] { 4000, 7000, 8000 }, new[] { map.GetMillisecondTimeFromBarTime(new BarTime(3, 1)), map.GetMillisecondTimeFromBarTime(new BarTime(4, 1)), map.GetMillisecondTimeFromBarTime(new BarTime(4, 2)) });
		// 1250 ms is two and a half 500 ms beats into bar 1: beat 3 and half a beat, shown as 500.
		Assert.Equal("1.3.500", map.GetBarTimeAtMicroseconds(1250000).ToString());
		// 7500 ms is 500 ms past bar 4, half a 1000 ms beat at 60 BPM.
		Assert.Equal("4.1.500", map.GetBarTimeAtMicroseconds(7500000).ToString());
		// Meter and tempo both switch exactly at 4000 ms; 3999 still reads the old ones.
		Assert.Equal(new[] { 4, 3, 120, 60 }, new[] { map.GetBeatPerBarAtTime(3999), map.GetBeatPerBarAtTime(4000), map.GetBPMAtTime(3999), map.GetBPMAtTime(4000) });

		// A beat rolls into the next bar after 4 beats before the change and after 3 beats past it.
		Assert.Equal("3.1.000", map.AddBarTimeToBarTime(new BarTime(2, 4), new BarTime(0, 1)).ToString());
		// Beat 3 of bar 3 plus a beat rolls into bar 4, since bar 3 has only three beats.
		Assert.Equal("4.1.000", map.AddBarTimeToBarTime(new BarTime(3, 3), new BarTime(0, 1)).ToString());
		// Two beats back from bar 4 land on beat 2 of the three-beat bar 3.
		Assert.Equal("3.2.000", map.SubtractBarTimeFromBarTime(new BarTime(4, 1), new BarTime(0, 2)).ToString());
		// One bar on from 2.1 is 2000 ms at 120 BPM; one bar on from 3.1 is a 3/4 bar at 60 BPM,
		// 3000 ms; one beat back from 4.1 is a 60 BPM beat, 1000 ms.
		Assert.Equal(new[] { 2000, 3000, 1000 }, new[] { map.GetDeltaTimeMS(new BarTime(2, 1), new BarTime(1, 0)), map.GetDeltaTimeMS(new BarTime(3, 1), new BarTime(1, 0)), map.GetBackwardsDeltaTimeMS(new BarTime(4, 1), new BarTime(0, 1)) });
		var onBeat = new BarTime(3, 2);
		// A time already on a quarter stays where it is.
		map.SnapTo(onBeat, EBarFraction.quarter);
		Assert.Equal("3.2.000", onBeat.ToString());
	}

	// 120 BPM in 4/4; at bar 3 beat 3 (5000 ms) 60 BPM, and two beats later (7000 ms, bar 4) 120 BPM again.
	[Fact]
	public void ATempoChangeBetweenBarsCountsOnFromItsBeat()
	{
		var parser = new MIDIParser();
		Assert.True(parser.ProcessMIDI(MusicRig.Midi(dir, "midbar.mid", 0x00, 0xFF, 0x51, 0x03, 0x07, 0xA1, 0x20, 0x00, 0xFF, 0x58, 0x04, 0x04, 0x02, 0x18, 0x08,
			0xA5, 0x40, 0xFF, 0x51, 0x03, 0x0F, 0x42, 0x40, 0x87, 0x40, 0xFF, 0x51, 0x03, 0x07, 0xA1, 0x20, 0x00, 0xFF, 0x2F, 0x00), 120));
		var map = new TempoMap();
		map.Create(parser.eventList, 120);

		// The tempo halves at 5000 ms, in the middle of bar 3: 6000 ms is one 60 BPM beat later,
		// beat 4, and from 7000 ms (bar 4) beats are 500 ms again, so 7500 ms is beat 2.
		Assert.Equal("3.4.000", map.GetBarTimeAtMicroseconds(6000000).ToString());
		Assert.Equal("4.2.000", map.GetBarTimeAtMicroseconds(7500000).ToString());
		Assert.Equal(7000, map.GetMillisecondTimeFromBarTime(new BarTime(4, 1)));
	}

	[Fact]
	public void ReadingALayoutFileKeepsTheObjectsAssignedToNotesStillInIt()
	{
		// Notes 50, 40, 50 and 45, each a quarter long.
		MusicRig.Midi(dir, "layout.mid", 0x00, 0x90, 0x32, 0x64, 0x83, 0x60, 0x80, 0x32, 0x40, 0x00, 0x90, 0x28, 0x64, 0x83, 0x60, 0x80, 0x28, 0x40,
			0x00, 0x90, 0x32, 0x64, 0x83, 0x60, 0x80, 0x32, 0x40, 0x00, 0x90, 0x2D, 0x64, 0x83, 0x60, 0x80, 0x2D, 0x40, 0x00, 0xFF, 0x2F, 0x00);
		var track = new GameObject("Environment").AddComponent<GameTrack>();
		var rock = new GameObject("rock");
		var tree = new GameObject("tree");

		// Note 50 is in the file and keeps its rock; note 99 is not, so its tree entry is dropped.
		var objects = new TrackObjectsEngine.ObjectManager { midiFilePath = "/layout.mid", listOfObjects = new List<TrackObjectsEngine.ObjectReference> {
			new TrackObjectsEngine.ObjectReference { uNoteAssignment = 50, prefabObject = rock, bMaintainUpright = true },
			new TrackObjectsEngine.ObjectReference { uNoteAssignment = 99, prefabObject = tree } } };
		objects.ProcessMIDIFile(track);
		// Afterwards the list holds one entry per distinct note in the file, ascending, though the
		// file plays 50, 40, 50, 45.
		Assert.Equal(new byte[] { 40, 45, 50 }, objects.listOfObjects.ConvertAll(o => o.uNoteAssignment));
		Assert.Same(rock, objects.GetPrefabForNote(50));
		// An entry added for a note new to the list carries no prefab.
		Assert.Null(objects.GetPrefabForNote(40));
		Assert.Null(objects.GetPrefabForNote(99));
		// The upright flag survives only on the entry that was kept.
		Assert.True(objects.ShouldRemainUpright(50));
		Assert.False(objects.ShouldRemainUpright(40));

		var placement = new GameObject("waves").AddComponent<Enemy.PlacementTool>();
		placement.layoutMIDIFile = "/layout.mid";
		placement.listOfObjects = new List<Enemy.EnemyWaveReference> { new Enemy.EnemyWaveReference { uNoteAssignment = 45, prefabObject = tree, description = "drones" } };
		// The wave placement tool applies the same rule to its list, and kept entries keep their
		// description.
		placement.ProcessMIDIFile(track);
		Assert.Equal(new byte[] { 40, 45, 50 }, placement.listOfObjects.ConvertAll(o => o.uNoteAssignment));
		Assert.Same(tree, placement.GetPrefabForNote(45));
		// Index 1 is note 45 once the list is sorted.
		Assert.Equal("drones", placement.listOfObjects[1].description);
		Assert.Null(placement.GetPrefabForNote(50));
	}

	static MIDISequencer Sequencer(string path)
	{
		var sequencer = new GameObject("sequencer").AddComponent<MIDISequencer>();
		sequencer.parser = new MIDIParser();
		// The parser is filled before BuildEntryList, which builds the sequencer's entries from
		// it.
		sequencer.parser.ProcessMIDI(path, 120);
		sequencer.BuildEntryList();
		return sequencer;
	}

	[Fact]
	public void ANoteShowsAPeekABooObjectWhileItPlays()
	{
		MusicRig.Track();
		var sequencer = Sequencer(MusicRig.Midi(dir, "notes.mid", noteTrack));
		var shape = new GameObject("shape");
		// The object stays inactive while its fields are set, so the peek-a-boo's startup sees its
		// sequencer, note and hideInitially together.
		shape.SetActive(false);
		var renderer = shape.AddComponent<MeshRenderer>();
		var peek = shape.AddComponent<MIDIPeekABoo>();
		peek.sequencer = sequencer;
		peek.note = 60;
		peek.hideInitially = true;
		shape.SetActive(true);

		// Note 60 plays from 1000 to 1500 ms: hidden at 900, shown at 1200, hidden again at 1700.
		EngineHost.RunSeconds(0.9f);
		Assert.False(renderer.enabled);
		EngineHost.RunSeconds(0.3f);
		Assert.True(renderer.enabled);
		EngineHost.RunSeconds(0.5f);
		Assert.False(renderer.enabled);
	}

	[Fact]
	public void ANoteEntryFollowsTheClockForwardAndBack()
	{
		var entry = new MIDIEntry(60) { noteList = new List<MIDINote> {
			new MIDINote { note = 60, velocity = 100, startTimeMS = 1000, durationMS = 500 },
			new MIDINote { note = 60, velocity = 50, startTimeMS = 2000, durationMS = 500 } } };
		int ons = 0, offs = 0;
		entry.NoteOn += () => ons++;
		entry.NoteOff += () => offs++;

		// At 1000 ms, the first note's own start, the entry is still off.
		entry.Update(1000);
		Assert.False(entry.on);
		entry.Update(1250);
		Assert.Equal(50, entry.velocity);
		entry.Update(1600);
		Assert.False(entry.on);
		entry.Update(2250);
		Assert.Equal(75, entry.velocity);
		// Each note has turned on once, and only the first has turned off by 2250 ms.
		Assert.Equal(new[] { 2, 1 }, new[] { ons, offs });

		// Rewound to before the first note, then played into it again.
		entry.Update(500);
		// Going back to 500 ms turns the second note off, a third off in all, and playing to 1250
		// turns the first on again.
		Assert.False(entry.on);
		entry.Update(1250);
		Assert.True(entry.on);
		Assert.Equal(new[] { 3, 2 }, new[] { ons, offs });
	}

	[Fact]
	public void ATimeEventFiresOnceAtItsBarAndAgainAfterTheSongRewinds()
	{
		var track = MusicRig.Track();
		var trigger = new GameObject("trigger").AddComponent<TimeEventTrigger>();
		trigger.triggerTime = new BarTime(2, 1);
		trigger.eventsToTrigger = new UnityEvent();
		int fired = 0;
		trigger.eventsToTrigger.AddListener(() => fired++);

		// The trigger's bar 2 is 2000 ms: nothing at 1900, one firing by 2100, none more by 3100.
		EngineHost.RunSeconds(1.9f);
		Assert.Equal(0, fired);
		EngineHost.RunSeconds(0.2f);
		Assert.Equal(1, fired);
		EngineHost.RunSeconds(1f);
		Assert.Equal(1, fired);

		// Setting the main source's time to 0 rewinds the song; the trigger fires again only when
		// the clock next reaches 2000 ms, not at 1500.
		track.theMainTrack.time = 0f;
		EngineHost.RunSeconds(1.5f);
		Assert.Equal(1, fired);
		EngineHost.RunSeconds(0.6f);
		Assert.Equal(2, fired);
	}

	// The manager starts first and takes its message over before the message's own Start.
	[Fact]
	public void AMessageShowsFromItsStartBarUntilItsEndBar()
	{
		MusicRig.Track();
		// One frame runs before the manager and message exist, so both are added to a track
		// already under way.
		EngineHost.RunFrame();
		var manager = Play.Add<MessageManager>("Messages");
		var m = Play.Add<Message>("Message", manager.transform);
		m.startTime = new BarTime(2, 1);
		m.endTime = new BarTime(3, 1);
		var text = m.objectMessage = new GameObject("Text");

		// The message shows from bar 2 to bar 3, 2000 to 4000 ms: hidden at 1900, shown at 2100,
		// hidden again at 4100.
		EngineHost.RunSeconds(1.9f);
		Assert.False(text.activeSelf);
		EngineHost.RunSeconds(0.2f);
		Assert.True(text.activeSelf);
		EngineHost.RunSeconds(2f);
		Assert.False(text.activeSelf);
	}

	[Fact]
	public void ALightingEventFadesTheLightAcrossItsBars()
	{
		MusicRig.Track();
		var lamp = new GameObject("lamp");
		var light = lamp.AddComponent<Light>();
		light.intensity = 1f;
		var fade = lamp.AddComponent<LightingEvent>();
		fade.affectedLight = light;
		fade.eventStart = new BarTime(2, 1);
		fade.duration = new BarTime(1, 0);
		fade.valueAtEnd = 0f;

		// The fade spans one bar, 2000 to 4000 ms: untouched at 1900, about halfway (0.5) at 3000,
		// near 0 by 4500.
		EngineHost.RunSeconds(1.9f);
		Assert.Equal(1f, light.intensity);
		EngineHost.RunSeconds(1.1f);
		Assert.InRange(light.intensity, 0.48f, 0.52f);
		EngineHost.RunSeconds(1.5f);
		Assert.InRange(light.intensity, 0f, 0.02f);
	}

	[Fact]
	public void ADelayedEventWaitsItsBarFractionAndHoldsWhilePaused()
	{
		var track = MusicRig.Track();
		var delay = new GameObject("delay").AddComponent<DelayEventTrigger>();
		delay.barFraction = EBarFraction.quarter;
		delay.eventsToTrigger = new UnityEvent();
		int fired = 0;
		delay.eventsToTrigger.AddListener(() => fired++);
		// A frame runs first so the delay component has started before its timer is set.
		EngineHost.RunFrame();

		// A quarter at 120 BPM is 500 ms: 400 ms pass before the pause, the second of pause adds
		// nothing, and 150 ms more crosses the remaining 100.
		delay.StartTimer_UsingBarFraction();
		EngineHost.RunSeconds(0.4f);
		track.PauseTrack(true);
		EngineHost.RunSeconds(1f);
		Assert.Equal(0, fired);
		track.ResumeTrack(true);
		EngineHost.RunSeconds(0.15f);
		Assert.Equal(1, fired);
		delay.StartTimer(0.1f);
		EngineHost.RunSeconds(0.5f);
		Assert.Equal(1, fired);
	}

	// An editor-duplicated hex mesh keeps the centre in its name before the duplicate's number.
	[Fact]
	public void ADuplicatedHexMeshIsCulledAroundTheCentreInItsName()
	{
		new GameObject("Main_Camera").AddComponent<Camera>().tag = "MainCamera";
		// The centre is read from the name despite the trailing (1): 5000 along z, far from the
		// camera left at the origin, so a single frame hides the renderer.
		var hex = new GameObject("Mesh centre at ((0,0,5000)) (1)");
		var renderer = hex.AddComponent<MeshRenderer>();
		var culling = hex.AddComponent<SceneHexCulling>();
		culling.overrideGlobal = true;
		EngineHost.RunFrame();
		Assert.False(renderer.enabled);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void ATimedPeekABooHidesAtItsBarAndShowsAgainAfterTheSongRewinds()
	{
		var track = MusicRig.Track();
		var shape = new GameObject("shape");
		var renderer = shape.AddComponent<MeshRenderer>();
		shape.AddComponent<TimedPeekaBoo>().triggerTime = new BarTime(2, 1);

		// Hidden once the clock passes bar 2 at 2000 ms; rewound to 0 and run 500 ms, the object
		// shows again.
		EngineHost.RunSeconds(2.1f);
		Assert.False(renderer.enabled);
		track.theMainTrack.time = 0f;
		EngineHost.RunSeconds(0.5f);
		Assert.True(renderer.enabled);
	}
}
