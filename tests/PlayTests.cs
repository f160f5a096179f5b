/*
 * Builds the smallest playable scene in the engine host and drives it frame by frame to check song
 * timing, flight, the camera, ribbons and target locking. Play keeps the track and ship in static
 * fields that every helper shares, so Start must run before Target, which reads the track's route.
 * Ribbon is the exception: it is called before Start so that the first frame runs the ribbon's
 * Start along with the rest. Each test then advances time with RunFrame or RunSeconds and
 * simulated keys, asserts on states and counts, and finishes by requiring that no errors were
 * logged.
 */
using System.IO;
using UnityEngine;
using Xunit;
using ZenraVik;

// The smallest scene a track plays in: platform, settings, camera, the track (song, tempo map, route) and a ship on it.
public static class Play
{
	/// <summary>
	/// Set by Start and overwritten by each later call, so helpers and tests always see the scene
	/// built most recently.
	/// </summary>
	public static GameTrack track;
	public static PlayerMovement ship;

	// 120 BPM in 4/4: a beat is 500 ms, a bar 2000 ms.
	static string TempoMIDI()
	{
		return MusicRig.Midi(Path.GetTempPath(), Path.GetRandomFileName(),
			0x00, 0xFF, 0x51, 0x03, 0x07, 0xA1, 0x20, 0x00, 0xFF, 0x58, 0x04, 0x04, 0x02, 0x18, 0x08, 0x00, 0xFF, 0x2F, 0x00);
	}

	/// <summary>
	/// A null parent leaves the new object at the scene root.
	/// </summary>
	public static T Add<T>(string name, Transform parent = null) where T : Component
	{
		var go = new GameObject(name);
		go.transform.parent = parent;
		return go.AddComponent<T>();
	}

	// A template for Instantiate, active itself under an inactive holder, as a prefab is.
	public static T Prefab<T>(string name) where T : Component
	{
		// Components under an inactive parent are not active in the hierarchy, so the template's
		// own Awake and Start do not run while it sits here.
		var holder = new GameObject("Prefab");
		holder.SetActive(false);
		return Add<T>(name, holder.transform);
	}

	public static AudioSource Sound(string name, float seconds)
	{
		var s = Add<AudioSource>(name);
		// The clip length sets the song length: 44100 samples per second, so the default 20
		// seconds gives 882000 samples per channel.
		s.clip = AudioClip.Create(name, (int)(44100 * seconds), 2, 44100, false);
		return s;
	}

	// A ribbon along the tunnel at the given point of its rim (x, y in radii), from startMS for durationMS.
	public static Ribbon Ribbon(int startMS, int durationMS, float x, float y)
	{
		// An existing manager is reused, so several ribbons made in one test share it.
		var manager = Object.FindObjectOfType<RibbonManager>() ?? Add<RibbonManager>("Ribbons");
		manager.lineMaterial = new Material((Shader)null);
		var go = new GameObject("Ribbon");
		go.SetActive(false);
		go.transform.parent = manager.transform;
		var spline = go.AddComponent<CurvySpline>();
		// Five points at z 0, 0.25, 0.5, 0.75 and 1 with the same x and y make a straight spline
		// along the tunnel's axis.
		for (int i = 0; i < 5; i++)
		{
			spline.Add(new Vector3(x, y, i / 4f));
		}
		var ribbon = go.AddComponent<Ribbon>();
		// Times are in music milliseconds, so Ribbon(1000, 6000, …) is live from 1 s to 7 s.
		ribbon.musicTimeMS = startMS;
		ribbon.durationMS = durationMS;
		return ribbon;
	}

	// A target standing on the route where the ship will be at timeMS.
	public static Target Target(int timeMS, params int[] shields)
	{
		var target = Add<Target>("Target");
		// Needs the route, so Start must have run first.
		target.transform.position = track.myRoute.GetPosition_INGAME(timeMS);
		// No shield values gives an empty array.
		target.shieldHitLevels = shields;
		return target;
	}

	// Holds the weapon stick a touch off centre, which wakes the reticle at the middle of the screen.
	public static void Aim()
	{
		InControl.InputManager.ActiveDevice.GetControl(InControl.InputControlType.RightStickDown).SetValue(0.05f);
	}

	// Builds the scene and starts the song; the first frame runs the objects' Start.
	public static GameTrack Start(int seconds = 20)
	{
		// The track database is registered as a host resource before any other object is made.
		var database = new GameObject("TrackDatabase");
		database.AddComponent<TrackDatabase>();
		EngineHost.SetResource("TrackDatabase", database);
		Add<Platform>("Platform").gameObject.AddComponent<TestPlatform>();
		var settings = Add<Settings>("Settings");
		settings.playFieldSettings = new[] { new PlayfieldSettings() };
		settings.playerOne.explosionManager = Add<ExplosionManager>("Explosions");
		var camera = Add<Camera>("Main_Camera");
		camera.tag = "MainCamera";
		camera.targetTexture = new RenderTexture(1920, 1080, 24, RenderTextureFormat.ARGB32);
		Add<UnityEngine.UI.RawImage>("SceneRenderImage");
		Add<HUD>("HUD");

		track = Add<GameTrack>("Environment");
		track.theMainTrack = Sound("Song", seconds);
		var parser = new MIDIParserEngine.MIDIParser();
		string midi = TempoMIDI();
		parser.ProcessMIDI(midi, 120);
		// The temporary file is deleted once the parser has read it, because the events stay in
		// parser.eventList.
		File.Delete(midi);
		track.tempoMap = new MIDITools.TempoMap();
		track.tempoMap.Create(parser.eventList, 120);
		var route = track.myRoute = new GameRouteEngine.Route(track);
		// With the first segment this makes seconds * 2 segments (40 for the default 20 s). Each
		// new segment is chained to the one before it, and it must be added to segmentList because
		// the next pass reads it back as segmentList[i - 1].
		route.CreateFirstSegment_EDITOR();
		for (int i = 1; i < seconds * 2; i++)
		{
			var segment = new GameRouteEngine.RouteSegment(track, route.routeSpline, route.segmentList[i - 1], 500000);
			segment.AddToSpline(route.routeSpline);
			segment.UpdateEnd(route.routeSpline);
			route.segmentList.Add(segment);
		}

		var root = Add<TrackSplineFollower>("Player");
		var go = new GameObject("Ship");
		go.SetActive(false);
		go.transform.parent = root.transform;
		ship = go.AddComponent<PlayerMovement>();
		go.AddComponent<ElectricArc>();
		ship.shipExplosion = Sound("Explosion", 1);
		var reticle = ship.theReticle = Add<Reticle>("Reticle", go.transform);
		// One 64x64 texture serves for every reticle image, including all eight missile slots on
		// the next line.
		var image = reticle.reticleTexture = reticle.outerWhite = reticle.outerBlack = reticle.radarSweepTexture = reticle.allMissilesAllocatedTexture = new Texture2D(64, 64);
		reticle.reticleMissileSlots = new Texture[] { image, image, image, image, image, image, image, image };
		Add<PlayerScore>("Score", go.transform);
		go.SetActive(true);
		// The tracking camera is added last, after the player it follows exists.
		camera.gameObject.AddComponent<TrackingCamera>();

		// The first frame runs every Start. Only then is the track started, and a second frame
		// lets the music clock begin.
		EngineHost.RunFrame();
		track.StartTrack();
		EngineHost.RunFrame();
		return track;
	}
}

public class PlayTests : EngineTest
{
	[Fact]
	public void TheSongClocksBeatsAndTheShipFliesTheRouteUnderTheStick()
	{
		var track = Play.Start();
		int quarters = 0, bars = 0;
		// Handlers are installed after Start, so they count only the next five seconds.
		GameTrack.InstallEventHandler(MIDITools.EBarFraction.quarter, () => quarters++);
		GameTrack.InstallEventHandler(MIDITools.EBarFraction.whole, () => bars++);
		EngineHost.RunSeconds(5);
		Assert.InRange(track.musicTime, 4950, 5050);
		// At 500 ms a beat, quarters fall at 0, 500, … 4500 (10 events) and bars fall at 0, 2000
		// and 4000 (3 events), which puts 5000 ms in bar 3.
		Assert.Equal(10, quarters);
		Assert.Equal(3, bars);
		Assert.Equal(3, track.GetCurrentBarTime().bar);

		var root = Play.ship.transform.parent;
		// From 80 units at about 5 s to about 96 units at 6 s, the route advances about 16 units
		// per second.
		Assert.InRange(root.position.z, 76f, 84f);
		Assert.Equal(0f, Play.ship.transform.localPosition.x);
		EngineHost.PressKey(KeyCode.RightArrow);
		EngineHost.RunSeconds(1);
		Assert.InRange(Play.ship.transform.localPosition.x, 0.4f, 0.53f);
		Assert.InRange(root.position.z, 92f, 100f);
		// The camera is expected to stay within 0.5 to 1.5 units of the player root.
		Assert.InRange((Camera.main.transform.position - root.position).magnitude, 0.5f, 1.5f);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void TheCameraTurnsTowardItsFirstLookAtEventAsTheEventNears()
	{
		Play.Start();
		var target = new GameObject("Sight").transform;
		// The point sits 30 units to the side of where the ship will be at 4000 ms.
		target.position = Play.track.myRoute.GetPosition_INGAME(4000) + new Vector3(30, 0, 0);
		var camera = Play.Add<TrackingCamera>("EventCamera");
		// Bar 3, beat 1 is 4000 ms, the same moment the sight was placed for.
		camera.cameraEvents = new[] { new CameraEvent { eventType = CameraEventType.lookAt, finalPositionTime = new MIDITools.BarTime(3, 1, 0), durationIfPath = new MIDITools.BarTime(), lookAtPosition = target } };
		// At 3.8 s the event is still 200 ms away, yet the camera must already face within 10
		// degrees of the sight.
		EngineHost.RunSeconds(3.8f);
		Assert.InRange(Vector3.Angle(camera.transform.forward, target.position - camera.transform.position), 0f, 10f);
		Assert.Empty(EngineHost.Errors);
	}
}

public class PlayRibbonTests : EngineTest
{
	[Fact]
	public void OnTheRibbonScoresAndOffItDrainsTheCapacitorAndCostsAShield()
	{
		// Made before Start so the first frame starts it; x = 1 puts it on the right side of the
		// rim, where the right arrow steers.
		Play.Ribbon(1000, 6000, 1, 0);
		var track = Play.Start();
		EngineHost.PressKey(KeyCode.RightArrow);
		EngineHost.RunSeconds(3);
		Assert.True(Play.ship.Accuracy > 0.5f);
		Assert.True(Play.ship.GetScore() > 0);
		Assert.False(Play.ship.IsDestroyed);

		EngineHost.ReleaseKey(KeyCode.RightArrow);
		// Steering off the ribbon fills the shield-loss capacitor within 0.5 s, and after 2 s more
		// the ship is destroyed, but the track is not over.
		EngineHost.PressKey(KeyCode.LeftArrow);
		EngineHost.RunSeconds(0.5f);
		Assert.True(Play.ship.ShieldLossCapacitorIsActive());
		Assert.False(Play.ship.IsDestroyed);
		EngineHost.RunSeconds(2);
		Assert.True(Play.ship.IsDestroyed);
		Assert.False(track.IsGameOver());
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void EveryArrowFrameOfTheRibbonGuideLiesInsideTheTexture()
	{
		Play.Add<Camera>("Camera").tag = "MainCamera";
		var guide = Play.Add<RibbonGuide>("Guide");
		guide.ringMaterial = guide.arrowMaterial = new Material((Shader)null);
		for (int frame = 0; frame < 17; frame++)
		{
			EngineHost.RunFrame();
			Vector2[] uv = guide.GetComponent<MeshFilter>().mesh.uv;
			// Checks only the mesh's last four UVs, on each of 17 frames.
			for (int i = uv.Length - 4; i < uv.Length; i++)
			{
				Assert.InRange(uv[i].x, 0f, 1f);
				Assert.InRange(uv[i].y, 0f, 1f);
			}
		}
		Assert.Empty(EngineHost.Errors);
	}
}

public class PlayTargetTests : EngineTest
{
	[Fact]
	public void ATargetLocksOnTheBeatAndTheShotDestroysIt()
	{
		Play.Start();
		var target = Play.Target(4000);
		bool destroyed = false;
		target.DestroyedByPlayerEvents += t => destroyed = true;
		Play.Aim();
		EngineHost.RunSeconds(0.5f);
		// Half a second after aiming, the target is locked once.
		Assert.Equal(Target.TargetState.locked, target.State);
		Assert.Equal(1, Play.ship.CountLocks(target));

		// The tap fires within the same call, so the state and the death-row count change before
		// any more time runs.
		EngineHost.TapKey(KeyCode.Space);
		Assert.Equal(Target.TargetState.waitingForExplosion, target.State);
		Assert.Equal(1, Play.ship.DeathRowCount);
		EngineHost.RunSeconds(0.5f);
		Assert.True(destroyed);
		Assert.Equal(Target.TargetState.destroyed, target.State);
		Assert.Equal(0, Play.ship.DeathRowCount);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void AShieldedTargetStacksALockForEveryHitAndOneVolleyBreaksShieldAndHull()
	{
		Play.Start();
		// For shield level 2 the test expects three stacked locks within 1.5 s. One tap then
		// breaks the shield exactly once and destroys the target.
		var target = Play.Target(5000, 2);
		int shieldsBroken = 0;
		target.ShieldsHitAndRemovedEvents += t => shieldsBroken++;
		Play.Aim();
		EngineHost.RunSeconds(1.5f);
		Assert.Equal(3, Play.ship.CountLocks(target));
		Assert.Equal(Target.TargetState.locked, target.State);

		EngineHost.TapKey(KeyCode.Space);
		EngineHost.RunSeconds(0.5f);
		Assert.Equal(1, shieldsBroken);
		Assert.Equal(Target.TargetState.destroyed, target.State);
		Assert.Empty(EngineHost.Errors);
	}

	static void Acquire(Target target)
	{
		// Runs at most 50 frames and stops as soon as acquiring begins. It does not fail if
		// acquiring never starts; the later asserts catch that.
		for (int i = 0; i < 50 && target.State != Target.TargetState.aquiring; i++)
		{
			EngineHost.RunFrame();
		}
	}

	// Protected or switched off while being acquired, a target is not locked on the beat; switched on again, it is.
	[Fact]
	public void ATargetProtectedOrSwitchedOffWhileBeingAcquiredIsNotLockedOnTheBeat()
	{
		Play.Start();
		var target = Play.Target(4000);
		Play.Aim();
		Acquire(target);
		target.SetProtected(true);
		EngineHost.RunSeconds(0.5f);
		Assert.Equal(Target.TargetState.underProtection, target.State);
		Assert.Equal(0, Play.ship.CountLocks(target));

		target.SetProtected(false);
		Acquire(target);
		target.gameObject.SetActive(false);
		EngineHost.RunSeconds(0.5f);
		Assert.Equal(Target.TargetState.aquiring, target.State);
		target.gameObject.SetActive(true);
		EngineHost.RunSeconds(0.5f);
		Assert.Equal(Target.TargetState.locked, target.State);
		Assert.Equal(1, Play.ship.CountLocks(target));
		Assert.Empty(EngineHost.Errors);
	}

	// A target switched off while locked is not fired on with the other locks, and one destroyed before its shot lands takes no hit.
	[Fact]
	public void AVolleyPassesOverATargetSwitchedOffWhileLockedAndMissesOneDestroyedInFlight()
	{
		Play.Start();
		// The two targets stand 500 ms apart on the route, so both lock within 1.5 s.
		var gone = Play.Target(5000);
		var target = Play.Target(5500);
		Play.Aim();
		EngineHost.RunSeconds(1.5f);
		Assert.Equal(new[] { Target.TargetState.locked, Target.TargetState.locked }, new[] { gone.State, target.State });
		// Switched off after locking, this target keeps its lock, and the tap sends a shot only at
		// the other target, leaving one entry on death row.
		gone.gameObject.SetActive(false);
		EngineHost.TapKey(KeyCode.Space);
		Assert.Equal(new[] { Target.TargetState.locked, Target.TargetState.waitingForExplosion }, new[] { gone.State, target.State });
		Assert.Equal(1, Play.ship.DeathRowCount);

		bool hit = false;
		target.DestroyedByPlayerEvents += t => hit = true;
		// The target is destroyed while the shot is still on its way, so no destroyed-by-player
		// event may fire.
		Object.Destroy(target.gameObject);
		EngineHost.RunSeconds(0.5f);
		Assert.False(hit);
		Assert.Empty(EngineHost.Errors);
	}
}
