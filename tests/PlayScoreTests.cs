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
		Platform.AddToBaseScore(10000);

		Collectable.IssueCallback(PlayerNumber.playerOne, 3000);
		Assert.Equal(0.3f, score.Progress, 3);
		Play.ship.ShipDestroyed();
		Assert.Equal(0.6f, drop.volume, 3);
		Assert.True(drop.isPlaying);
		Assert.Equal(0f, score.Progress);
		Assert.Equal(2, Play.ship.GetStars());

		Collectable.IssueCallback(PlayerNumber.playerOne, 25000);
		Assert.Equal(3, score.Multiplier);
		Assert.Equal(28000, Play.ship.GetScore());
		Collectable.IssueCallback(PlayerNumber.playerOne, 1000);
		Assert.Equal(31000, Play.ship.GetScore());
		Assert.Equal(3, Play.ship.GetStars());
		Play.ship.AddToScore(20000);
		Assert.Equal(5, Play.ship.GetStars());
		Assert.Equal(5, score.Multiplier);

		Play.ship.RemoveBonusAndMultiplier();
		Assert.Equal(3, score.Multiplier);
		Assert.Equal(1f, drop.volume);
		Assert.Empty(EngineHost.Errors);
	}
}
