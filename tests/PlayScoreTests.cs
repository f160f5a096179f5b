/*
 * Tests scoring during play on a track begun with Play.Start: the multiplier and its progress,
 * stars measured against the track's base score, and three ways the world changes the score or
 * shield, namely shooting a secret, picking up a coin dropped by a wave unit and flying into a
 * collidable object. Each test drives the game through its own entry points (collect callbacks,
 * ship methods, a key, engine time) and then reads PlayerScore and the ship.
 */
using Enemy;
using UnityEngine;
using Xunit;
using ZenraVik;

public class PlayScoreTests : EngineTest
{
	[Fact]
	public void ScoreRaisesTheMultiplierALostShieldHalvesItAndStarsFollowTheTrackTotal()
	{
		Play.Start();
		var score = Play.ship.GetComponentInChildren<PlayerScore>();
		var drop = Settings.Get().scoreSettings.multiplierDroppedSound = Play.Sound("Drop", 1);
		// The track's base score is 10000; progress and stars are both measured against it.
		Platform.AddToBaseScore(10000);

		Collectable.IssueCallback(PlayerNumber.playerOne, 3000);
		// 3000 points against the 10000 base read as progress 0.3.
		Assert.Equal(0.3f, score.Progress, 3);
		Play.ship.ShipDestroyed();
		// Losing the shield plays the drop sound at 0.6 volume and empties progress.
		Assert.Equal(0.6f, drop.volume, 3);
		Assert.True(drop.isPlaying);
		Assert.Equal(0f, score.Progress);
		Assert.Equal(2, Play.ship.GetStars());

		Collectable.IssueCallback(PlayerNumber.playerOne, 25000);
		Assert.Equal(3, score.Multiplier);
		// The 25000 is added at the multiplier then in force, 1, giving 28000, and raises the
		// multiplier to 3, so the next 1000 adds 3000 for 31000.
		Assert.Equal(28000, Play.ship.GetScore());
		Collectable.IssueCallback(PlayerNumber.playerOne, 1000);
		Assert.Equal(31000, Play.ship.GetScore());
		Assert.Equal(3, Play.ship.GetStars());
		// 20000 more lifts stars to 5 and the multiplier to 5.
		Play.ship.AddToScore(20000);
		Assert.Equal(5, Play.ship.GetStars());
		Assert.Equal(5, score.Multiplier);

		// Dropping the bonus and multiplier takes the multiplier from 5 to 3 and puts the drop
		// sound back to full volume.
		Play.ship.RemoveBonusAndMultiplier();
		Assert.Equal(3, score.Multiplier);
		Assert.Equal(1f, drop.volume);
		Assert.Empty(EngineHost.Errors);
	}

	// A secret with its own explosion blows up once, when it is shot down, and scores its base.
	[Fact]
	public void ASecretShotDownExplodesOnceAndScores()
	{
		Play.Start();
		// A target worth 4000 gets a Secret whose explosions come from its own manager.
		var secret = Play.Target(4000).gameObject.AddComponent<Secret>();
		var bangs = secret.explosionManager = Play.Add<ExplosionManager>("SecretBangs");
		bangs.maximumExplosions = 3;
		bangs.visualEffectSources = new[] { new ExplosionManager.VisualEffectSource { lifeSpan = 5f, prefab = new GameObject("Bang") } };
		// Counts the manager's transforms minus its own, which leaves the explosions it has
		// spawned.
		System.Func<int> exploding = () => bangs.GetComponentsInChildren<Transform>().Length - 1;
		Play.Aim();
		EngineHost.RunSeconds(0.5f);
		Assert.Equal(0, exploding());
		// Space fires; half a second later exactly one explosion exists and the score has risen.
		EngineHost.TapKey(KeyCode.Space);
		EngineHost.RunSeconds(0.5f);
		Assert.Equal(1, exploding());
		Assert.True(Play.ship.GetScore() > 0);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void ACoinDroppedByAHoldingWaveUnitFliesIntoTheShipAndScoresTheCollectableBase()
	{
		Play.Start();
		// Ship and coin both carry colliders so the pickup can register.
		Play.ship.gameObject.AddComponent<Collider>();
		var coin = Play.Prefab<Collectable>("Coin");
		coin.tag = "Coin";
		coin.gameObject.AddComponent<Collider>();
		var drone = PlayWaveTests.Drone();
		var drop = Play.Add<CoinDropAction>("Drop", drone.transform);
		drop.theCollectable = coin;
		drop.gameObject.AddComponent<OnHoldingAction>().actionToTrigger = drop;
		var wave = PlayWaveTests.Wave<Conga>("Wave", Play.Add<WaveManager>("Manager", new GameObject("Level").transform).transform, 2, drone);
		// The unit holds beside the ship, so its coin flies in onto the ship's ring.
		var path = Play.Add<Linear>("Path");
		// Equal start and end points make a path that holds the unit still at x 2.
		path.startPosition = path.endPosition = new Vector3(2, 0, 0);
		wave.introPath = wave.holdingPath = wave.outroPath = path;
		// No score by 4 s; by 4.5 s the coin's base has been scored and no Collectable is left.
		EngineHost.RunSeconds(4);
		Assert.Equal(0, Play.ship.GetScore());
		EngineHost.RunSeconds(0.5f);
		Assert.Equal(Settings.GetBaseScoreCollectable(), Play.ship.GetScore());
		Assert.Null(Object.FindObjectOfType<Collectable>());
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void AnObjectTaggedCollidableInTheShipsWayCostsAShield()
	{
		var track = Play.Start();
		Play.ship.gameObject.AddComponent<Collider>();
		var rock = Play.Add<Collider>("Rock");
		rock.tag = "Collidable";
		// The rock sits on the route at the 2000 ms mark, so the ship is intact at 1.5 s and
		// destroyed by 2.5 s.
		rock.transform.position = track.myRoute.GetPosition_INGAME(2000);
		EngineHost.RunSeconds(1.5f);
		Assert.False(Play.ship.IsDestroyed);
		EngineHost.RunSeconds(1);
		Assert.True(Play.ship.IsDestroyed);
		Assert.Empty(EngineHost.Errors);
	}
}
