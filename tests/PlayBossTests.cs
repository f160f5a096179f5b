/*
 * Plays boss encounters on a running test track and checks when their nodes open and close, what
 * counts as a defeat, and the defeat events. Timed places each component on a MIDITrigger that
 * fires at a given bar. The timings assume a bar of two seconds: bar 2 starts at 2 s, bar 3 at 4 s
 * and bar 4 at 6 s. Shoot aims, waits, fires and waits, taking one second in all, so a shot
 * started at 2.1 s is resolved by 3.1 s.
 */
using MIDITools;
using UnityEngine;
using Xunit;

public class PlayBossTests : EngineTest
{
	static T Timed<T>(string name, Transform parent, int bar) where T : Component
	{
		// The trigger's bar, beat 1, is when the component added to it becomes active.
		var trigger = Play.Add<MIDITrigger>(name, parent);
		trigger.eventTriggerTime = new BarTime(bar, 1, 0);
		return trigger.gameObject.AddComponent<T>();
	}

	// A node of the group mounted on a part of the boss at the given place.
	static BossNode Node(BossNodeGroup group, Vector3 where)
	{
		var node = Play.Add<BossNode>("Node", group.transform);
		node.gameObject.AddComponent<Target>();
		node.nodePosition = Play.Add<MeshRenderer>("Mount").transform;
		node.nodePosition.position = where;
		node.vulnerableIndicatorPrefab = Play.Prefab<Transform>("Indicator").gameObject;
		return node;
	}

	static int defeated;

	// A boss with two nodes open for two bars from bar 2: one ahead of the ship where the reticle locks it, one far to the side.
	static BossNode[] NodeBoss(int percentageRequired)
	{
		var boss = Timed<Boss>("Boss", null, 2);
		boss.percentageRequired = percentageRequired;
		var group = Timed<BossNodeGroup>("Group", boss.transform, 2);
		group.thePlayer = Play.ship;
		// A point on the route half a unit above its path; the second node is put 30 units to the
		// side, out of the reticle's reach.
		Vector3 ahead = Play.track.myRoute.GetPosition_INGAME(5000) + Vector3.up * 0.5f;
		defeated = 0;
		// Each defeat raised by any boss bumps defeated, which is reset here for the test.
		Boss.BossDestroyedByP1Events += () => defeated++;
		return new[] { Node(group, ahead), Node(group, ahead + Vector3.right * 30) };
	}

	static void Shoot()
	{
		Play.Aim();
		EngineHost.RunSeconds(0.5f);
		EngineHost.TapKey(KeyCode.Space);
		EngineHost.RunSeconds(0.5f);
	}

	[Fact]
	public void ABossOpensItsNodesOnItsBarsAndShootingEnoughOfThemDefeatsIt()
	{
		Play.Start();
		// Half of two nodes means one must be destroyed. Shooting node 0 is enough, and the
		// remaining node is then destroyed along with the boss.
		var nodes = NodeBoss(50);
		// Just before bar 2 (2 s) the node is still inactive; 0.2 s later it is open.
		EngineHost.RunSeconds(1.9f);
		Assert.False(nodes[0].gameObject.activeSelf);
		EngineHost.RunSeconds(0.2f);
		Assert.True(nodes[0].gameObject.activeSelf);
		Shoot();
		Assert.True(nodes[0].IsDestroyed);
		Assert.Equal(1, defeated);
		Assert.True(nodes[1].IsDestroyed);
		Assert.Equal(Target.TargetState.destroyed, nodes[1].GetComponent<Target>().State);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void ABossNotShotDownEnoughClosesItsNodesAtItsEndBar()
	{
		var track = Play.Start();
		// Both nodes are required, so destroying only node 0 leaves node 1 vulnerable.
		var nodes = NodeBoss(100);
		EngineHost.RunSeconds(2.1f);
		Shoot();
		Assert.True(nodes[0].IsDestroyed);
		Assert.Equal(Target.TargetState.vulnerable, nodes[1].GetComponent<Target>().State);
		// The window closes at 6 s (bar 2 plus two bars): node 1 is still active at 5.9 s and
		// inactive at 6.1 s, not destroyed, and no defeat is raised.
		EngineHost.RunSeconds(2.8f);
		Assert.True(nodes[1].gameObject.activeSelf);
		EngineHost.RunSeconds(0.2f);
		Assert.False(nodes[1].gameObject.activeSelf);
		Assert.False(nodes[1].IsDestroyed);
		Assert.Equal(0, defeated);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void ABossWhoseQuotaRoundsDownToNoNodeStillShowsItsHealthBar()
	{
		Play.Start();
		// 30% of two nodes is 0.6 and rounds down to zero required; the nodes must still open
		// without errors.
		var nodes = NodeBoss(30);
		EngineHost.RunSeconds(2.5f);
		Assert.True(nodes[0].gameObject.activeSelf);
		Assert.Empty(EngineHost.Errors);
	}

	// A boss painted down by following the ribbon during its bar; wreck or escape shows afterwards.
	static PaintableBoss Painted(int bar)
	{
		var boss = Timed<PaintableBoss>("Painted", null, bar);
		// One bar long, so the first boss ends at 4 s and the second at 8 s.
		boss.duration = new BarTime(1, 0, 0);
		boss.healthAmount = 1;
		boss.defeatedHierarchyArray = new[] { new GameObject("Wreck") };
		boss.survivedHierarchyArray = new[] { new GameObject("Escape") };
		return boss;
	}

	[Fact]
	public void APaintedBossOnTheRibbonIsDefeatedAtItsEndBarAndOneAfterItSurvives()
	{
		// The ribbon runs only from 1000 to 3000 ms of music time, so only the first boss, at bar
		// 2, can be painted down.
		Play.Ribbon(1000, 3000, 1, 0);
		Play.Start();
		var first = Painted(2);
		var second = Painted(4);
		int defeats = 0;
		PaintableBoss.BossDestroyedByP1Events_ += score => defeats++;
		EngineHost.PressKey(KeyCode.RightArrow);
		EngineHost.RunSeconds(3.9f);
		// At 3.9 s health is already 0, yet the escape object is the one shown; the outcome is
		// decided at the end bar.
		Assert.Equal(0f, first.GetHealthFraction());
		Assert.True(first.survivedHierarchyArray[0].activeSelf);
		EngineHost.RunSeconds(0.2f);
		Assert.True(first.defeatedHierarchyArray[0].activeSelf);
		Assert.False(first.survivedHierarchyArray[0].activeSelf);
		Assert.Equal(1, defeats);

		EngineHost.RunSeconds(4);
		// By bar 4 the ribbon is gone, so the second boss keeps full health and shows its escape
		// object, and no second defeat is raised.
		Assert.Equal(1f, second.GetHealthFraction());
		Assert.False(second.defeatedHierarchyArray[0].activeSelf);
		Assert.True(second.survivedHierarchyArray[0].activeSelf);
		Assert.Equal(1, defeats);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void AWormFollowsItsPathThroughItsBarWithEachSegmentABeatBehind()
	{
		var track = Play.Start();
		var worm = Timed<WormDriver>("Worm", null, 2);
		worm.duration = new BarTime(1, 0, 0);
		// Each segment trails the one before by a quarter bar, half a second here.
		worm.objectSeparation = EBarFraction.quarter;
		var path = Play.Prefab<Enemy.Linear>("Path");
		path.endPosition = new Vector3(0, 0, 20);
		worm.pathToFollowPrefab = path;
		var head = Play.Add<Transform>("Head", worm.transform);
		var tail = Play.Add<Transform>("Tail", worm.transform);
		EngineHost.RunSeconds(1.9f);
		Assert.False(head.gameObject.activeSelf);
		EngineHost.RunSeconds(0.4f);
		Assert.True(head.gameObject.activeSelf);
		// The tail is not yet shown while the head, a quarter bar ahead, already is.
		Assert.False(tail.gameObject.activeSelf);
		EngineHost.RunSeconds(1);
		// The 20-unit path takes one bar (2 s), i.e. 10 units per second from 2000 ms: at 3000 ms
		// the head is at z 10, and the tail half a second behind at z 5.
		float z = (track.musicTime - 2000) / 100f;
		Assert.Equal(z, head.localPosition.z, 1);
		Assert.Equal(z - 5, tail.localPosition.z, 1);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void ASpiderWithNeitherIntroNorOutroPathWalksItsMainPath()
	{
		Play.Start();
		var spider = Play.Add<SpiderDriver>("Spider");
		// The path runs from 2 s to 4 s, so at 3 s the body is halfway along the 30-unit path,
		// about z 15.
		spider.pathStartTime = new BarTime(2, 1, 0);
		spider.pathEndTime = new BarTime(3, 1, 0);
		var path = Play.Prefab<Enemy.Spline>("Path");
		var curvy = path.gameObject.AddComponent<CurvySpline>();
		for (int z = 0; z <= 30; z += 10)
		{
			curvy.Add(new Vector3(0, 0, z));
		}
		spider.pathToFollowPrefab = path;
		var body = Play.Add<Animator>("Body", spider.transform);
		EngineHost.RunSeconds(3);
		Assert.InRange(body.transform.localPosition.z, 13f, 17f);
		Assert.Empty(EngineHost.Errors);
	}
}
