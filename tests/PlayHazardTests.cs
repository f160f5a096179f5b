/*
 * Checks hazards that can destroy the ship on a running test track: an incoming missile, shield
 * loss during the repair time, a glob thrown by a wave enemy, and a charged laser. Each test
 * starts with Play.Start and sets the hazard up through Settings and the Play helpers. It then
 * steps time with EngineHost and checks the ship's IsDestroyed, the alert sound and the track's
 * game-over state, with no engine errors logged.
 */
using Enemy;
using MIDITools;
using UnityEngine;
using Xunit;
using ZenraVik;

public class PlayHazardTests : EngineTest
{
	[Fact]
	public void AnIncomingMissileWarnsHitsOnceAndIsNotAlsoHandledAsAMiss()
	{
		Play.Start();
		var alert = Settings.Get().hazardSettings.hazardAlertSound = Play.Sound("Alert", 1);
		var missile = Play.Add<Projectile>("Missile", Play.ship.transform.parent);
		missile.gameObject.AddComponent<Target>();
		missile.SetThePlayer(Play.ship);
		// One frame lets the missile start before it is launched.
		EngineHost.RunFrame();
		missile.Launch(new Vector3(0, 0, 20), new Vector3(0, 0, 10), 500, 500, 500);
		EngineHost.RunSeconds(1.2f);
		// The alert plays while the missile closes in; by the hit at 1.7 s it has stopped.
		Assert.True(alert.isPlaying);
		Assert.False(Play.ship.IsDestroyed);

		EngineHost.RunSeconds(0.5f);
		Assert.True(Play.ship.IsDestroyed);
		Assert.False(alert.isPlaying);
		// After the hit the missile stays where it was for the next 0.3 s, rather than carrying on
		// as a miss would.
		Vector3 where = missile.transform.localPosition;
		EngineHost.RunSeconds(0.3f);
		Assert.Equal(where, missile.transform.localPosition);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void EachHitOutsideTheRepairTimeCostsAShieldAndTheLastEndsTheTrack()
	{
		var track = Play.Start();
		Platform.SetCurrentDifficulty(GameDifficulty.normalDifficulty);
		Play.ship.ShipDestroyed();
		Play.ship.ShipDestroyed();
		// The second hit lands in the same frame as the first, and the ship is still invulnerable
		// 2.1 s later; the two hits after that also fall within that span.
		EngineHost.RunSeconds(2.1f);
		Assert.True(Play.ship.IsInvulnerable);
		Play.ship.ShipDestroyed();
		EngineHost.RunSeconds(1);
		Play.ship.ShipDestroyed();
		Assert.False(track.IsGameOver());
		// Only a hit after a further 3.1 s ends the track.
		EngineHost.RunSeconds(3.1f);
		Play.ship.ShipDestroyed();
		Assert.True(track.IsGameOver());
		Assert.Empty(EngineHost.Errors);
	}

	// The glob's template sits off its launcher's gather point, so the copy keeps that offset under it.
	[Fact]
	public void AGlobLaunchedByAnEnemyHitsTheShipAndCostsAShield()
	{
		var track = Play.Start();
		var glob = Play.Prefab<Target>("Glob").gameObject.AddComponent<GlobProjectile>();
		glob.transform.position = new Vector3(0, 20, 0);
		var drone = PlayWaveTests.Drone();
		var launch = Play.Add<InfrontLaunchAction>("Attack", drone.transform);
		launch.theGlobPrefabArray = new[] { glob };
		launch.gatherPoint = Play.ship.transform.parent;
		// Build-up and launch take an eighth of a bar each and the attack a quarter;
		// OnHoldingAction starts the launch while the drone holds its place in the wave.
		launch.launchDuration = launch.buildUpDuration = EBarFraction.eighth;
		launch.attackDuration = EBarFraction.quarter;
		launch.gameObject.AddComponent<OnHoldingAction>().actionToTrigger = launch;
		PlayWaveTests.Wave<Conga>("Wave", Play.Add<WaveManager>("Manager", new GameObject("Level").transform).transform, 2, drone);
		EngineHost.RunSeconds(4.9f);
		Assert.False(Play.ship.IsDestroyed);
		EngineHost.RunSeconds(0.3f);
		Assert.True(Play.ship.IsDestroyed);
		// One glob hit costs a shield but does not end the track.
		Assert.False(track.IsGameOver());
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void AChargedLaserThatHasFiredNoLongerSoundsTheAlert()
	{
		Play.Start();
		var alert = Settings.Get().hazardSettings.hazardAlertSound = Play.Sound("Alert", 1);
		// The laser gets a firing material; one made without a shader is enough here.
		Settings.Get().enemySettings.firingLaserMaterial = new Material((Shader)null);
		var drone = PlayWaveTests.Drone();
		var charge = Play.Add<ChargeAndFireAction>("Attack", drone.transform);
		charge.gameObject.AddComponent<OnHoldingAction>().actionToTrigger = charge;
		PlayWaveTests.Wave<Conga>("Wave", Play.Add<WaveManager>("Manager", new GameObject("Level").transform).transform, 2, drone);
		EngineHost.RunSeconds(4.3f);
		// At 4.3 s the laser is charging and the alert plays. By 4.7 s it has fired and hit, and
		// the alert has stopped.
		Assert.True(alert.isPlaying);
		Assert.False(Play.ship.IsDestroyed);
		EngineHost.RunSeconds(0.4f);
		Assert.True(Play.ship.IsDestroyed);
		Assert.False(alert.isPlaying);
		Assert.Empty(EngineHost.Errors);
	}
}
