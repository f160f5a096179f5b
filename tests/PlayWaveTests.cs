/*
 * Tests enemy waves that follow MIDI bar times along the track, on top of the scene that
 * Play.Start builds. Wave puts a movement of type T onto a MIDITrigger under the given parent,
 * gives it three straight Linear paths and one bar for each phase, and assigns it a single unit
 * template. Drone makes that template: an inactive-holder object carrying a Target and a Grunt.
 * Each test calls Play.Start first, builds its waves, steps time, then asserts on unit phases,
 * activity, target states and score events.
 */
using Enemy;
using MIDITools;
using UnityEngine;
using Xunit;

public class PlayWaveTests : EngineTest
{
	static Linear Line(string name, Vector3 from, Vector3 to)
	{
		var line = Play.Add<Linear>(name);
		line.startPosition = from;
		line.endPosition = to;
		return line;
	}

	// A wave under parent triggered at the bar: one bar each to enter, hold and leave along short lines ahead of the ship.
	internal static T Wave<T>(string name, Transform parent, int bar, BaseUnit unit) where T : BaseMovement
	{
		var trigger = Play.Add<MIDITrigger>(name, parent);
		// Bar 2, beat 1 is 2000 ms at this tempo.
		trigger.eventTriggerTime = new BarTime(bar, 1, 0);
		var wave = trigger.gameObject.AddComponent<T>();
		wave.introPath = Line("In", new Vector3(0, 10, 40), new Vector3(0, 0, 20));
		wave.holdingPath = Line("Hold", new Vector3(-1, 0, 20), new Vector3(1, 0, 20));
		wave.outroPath = Line("Out", Vector3.zero, new Vector3(0, 20, 0));
		// One bar is 2000 ms, so a wave triggered at bar 2 enters until 4000 ms, holds until 6000
		// ms and leaves until 8000 ms.
		wave.introDuration = wave.holdingDuration = wave.outroDuration = new BarTime(1, 0, 0);
		wave.unitAssignments = new[] { unit };
		return wave;
	}

	// A unit template sitting well off the wave's paths.
	internal static Grunt Drone()
	{
		var go = Play.Prefab<Target>("Drone").gameObject;
		// x = 50 keeps the template clear of every path.
		go.transform.position = new Vector3(50, 0, 0);
		return go.AddComponent<Grunt>();
	}

	[Fact]
	public void AWaveEntersHoldsAttacksAndLeavesOnItsBarsRidingAlongTheTrack()
	{
		var track = Play.Start();
		var glob = Play.Prefab<Target>("Glob").gameObject.AddComponent<GlobProjectile>();
		var drone = Drone();
		var launch = Play.Add<InfrontLaunchAction>("Attack", drone.transform);
		launch.theGlobPrefabArray = new[] { glob };
		// Shots gather at the player root, which is where the test later looks for them.
		launch.gatherPoint = Play.ship.transform.parent;
		launch.gameObject.AddComponent<OnHoldingAction>().actionToTrigger = launch;
		var level = new GameObject("Level").transform;
		var wave = Wave<Conga>("Wave", Play.Add<WaveManager>("Manager", level).transform, 2, drone);
		EngineHost.RunFrame();
		var unit = wave.GetComponentInChildren<Grunt>(true);
		// At 1.9 s the wave has not yet been triggered at 2000 ms. The loop then waits up to ten
		// frames for the unit to appear.
		EngineHost.RunSeconds(1.9f);
		Assert.False(unit.gameObject.activeSelf);
		for (int i = 0; i < 10 && !unit.gameObject.activeSelf; i++)
		{
			EngineHost.RunFrame();
		}
		EngineHost.RunFrame();
		Assert.Equal(MovementPhase.intro, unit.Phase);
		Assert.InRange(unit.transform.localPosition.x, -1.1f, -0.9f);
		// The wave rides the track: its position matches the track's current position.
		Assert.InRange((wave.transform.position - track.GetCurrentPosition()).magnitude, 0f, 0.01f);
		Assert.InRange(unit.transform.position.z - Play.ship.transform.position.z, 35f, 45f);

		EngineHost.RunSeconds(2.5f);
		Assert.Equal(MovementPhase.holding, unit.Phase);
		var shot = Play.ship.transform.parent.GetComponentInChildren<GlobProjectile>();
		Assert.NotNull(shot);
		// Stops on the first frame the ship is destroyed, or at 7000 ms. The assert expects the
		// stop between 6000 and 6200 ms.
		while (!Play.ship.IsDestroyed && track.musicTime < 7000)
		{
			EngineHost.RunFrame();
		}
		Assert.InRange(track.musicTime, 6000, 6200);
		Assert.False(shot.gameObject.activeSelf);
		EngineHost.RunSeconds(1.5f);
		Assert.Equal(MovementPhase.outro, unit.Phase);
		Assert.True(unit.gameObject.activeSelf);
		EngineHost.RunSeconds(0.5f);
		Assert.False(unit.gameObject.activeSelf);
		// A unit that leaves without being shot counts as missed.
		Assert.Equal(Target.TargetState.missed, unit.GetComponent<Target>().State);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void AWaveShotDownStartsItsFollowUpOnTheNextHalfBar()
	{
		var track = Play.Start();
		var manager = Play.Add<WaveManager>("Manager", new GameObject("Level").transform).transform;
		var first = Wave<Conga>("First", manager, 2, Drone());
		var phase = first.phaseControl = Play.Add<WavePhaseControl>("Next", manager);
		// The follow-up may start no later than bar 8. Its own trigger is bar 9, and it stays
		// inactive until the first wave is shot down.
		phase.expiryTime = new BarTime(8, 1, 0);
		var next = Wave<Loiter>("Second", phase.transform, 9, Drone());
		next.idleMovementAmount = 0;
		next.gameObject.SetActive(false);
		EngineHost.RunSeconds(4);
		Play.Aim();
		EngineHost.RunSeconds(0.5f);
		EngineHost.TapKey(KeyCode.Space);
		EngineHost.RunSeconds(0.6f);
		var unit = first.GetComponentInChildren<Grunt>(true);
		Assert.True(unit.IsDestroyed());
		Assert.True(next.gameObject.activeSelf);
		// The shot lands at about 5.1 s, and the next half-bar boundary is 6000 ms, which is bar
		// 4, beat 1.
		Assert.Equal("4.1.000", next.GetComponent<MIDITrigger>().eventTriggerTime.ToString());
		var follower = next.GetComponentInChildren<Grunt>(true);
		// At about 5.9 s the follower is not yet out; at about 6.0 s it is.
		EngineHost.RunSeconds(0.8f);
		Assert.False(follower.gameObject.activeSelf);
		EngineHost.RunSeconds(0.1f);
		Assert.True(follower.gameObject.activeSelf);
		Assert.InRange((next.transform.position - track.GetCurrentPosition()).magnitude, 0f, 0.01f);
		Assert.Empty(EngineHost.Errors);
	}

	// A VIP who is shielded only while escorted, and has no escorts at all, is open to fire once its action runs.
	[Fact]
	public void AVipWithoutEscortsIsOpenToFireOnceItHolds()
	{
		Play.Start();
		var drone = Drone();
		var escorts = Play.Add<EntourageAction>("Escorts", drone.transform);
		escorts.vulnerableIfAlone = true;
		escorts.endingVulnerableTime = new BarTime(0, 0, 0);
		escorts.gameObject.AddComponent<OnHoldingAction>().actionToTrigger = escorts;
		var wave = Wave<Conga>("Wave", Play.Add<WaveManager>("Manager", new GameObject("Level").transform).transform, 2, drone);
		// The drone holds from 4000 ms, so at 4.5 s its entourage action has run.
		EngineHost.RunSeconds(4.5f);
		Assert.NotEqual(Target.TargetState.underProtection, wave.GetComponentInChildren<Target>().State);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void AnEmptySlotInACongaLeavesAGapInItsTiming()
	{
		Play.Start();
		var wave = Wave<Conga>("Wave", Play.Add<WaveManager>("Manager", new GameObject("Level").transform).transform, 2, Drone());
		// The middle slot is null, and with quarter separation the slots are 500 ms apart. The
		// third unit therefore enters at 2000 + 2 × 500 = 3000 ms.
		wave.unitAssignments = new[] { wave.unitAssignments[0], null, wave.unitAssignments[0] };
		wave.unitSeparation = EBarFraction.quarter;
		EngineHost.RunSeconds(2.9f);
		// The null slot makes no unit, so index 1 is the one from the third slot.
		var last = wave.GetComponentsInChildren<Grunt>(true)[1];
		Assert.False(last.gameObject.activeSelf);
		EngineHost.RunSeconds(0.2f);
		Assert.True(last.gameObject.activeSelf);
		Assert.Equal(MovementPhase.intro, last.Phase);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void AStaticEnemyShotDownScoresItsHitsAndKillOnceAndGoes()
	{
		Play.Start();
		var enemy = Play.Target(5000, 1).gameObject.AddComponent<StaticEnemy>();
		int hits = 0, kills = 0, bonus = 0;
		StaticEnemy.EnemyUnitHitByP1Events += score => hits += score;
		StaticEnemy.EnemyUnitDestroyedByP1Events_ += score => { kills++; bonus = score; };
		Play.Aim();
		EngineHost.RunSeconds(1);
		EngineHost.TapKey(KeyCode.Space);
		EngineHost.RunSeconds(0.5f);
		int score = Settings.GetBaseScoreImperfect();
		// One shield plus the hull gives two hits, and the kill bonus equals their sum.
		Assert.Equal(2 * score, hits);
		Assert.Equal(1, kills);
		Assert.Equal(2 * score, bonus);
		Assert.False(enemy.gameObject.activeSelf);
		Assert.Empty(EngineHost.Errors);
	}
}
