using MIDITools;
using UnityEngine;
using Xunit;

public class PlayBossTests : EngineTest
{
	static T Timed<T>(string name, Transform parent, int bar) where T : Component
	{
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
		Vector3 ahead = Play.track.myRoute.GetPosition_INGAME(5000) + Vector3.up * 0.5f;
		defeated = 0;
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
		var nodes = NodeBoss(50);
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
		var nodes = NodeBoss(100);
		EngineHost.RunSeconds(2.1f);
		Shoot();
		Assert.True(nodes[0].IsDestroyed);
		Assert.Equal(Target.TargetState.vulnerable, nodes[1].GetComponent<Target>().State);
		EngineHost.RunSeconds(2.8f);
		Assert.True(nodes[1].gameObject.activeSelf);
		EngineHost.RunSeconds(0.2f);
		Assert.False(nodes[1].gameObject.activeSelf);
		Assert.False(nodes[1].IsDestroyed);
		Assert.Equal(0, defeated);
		Assert.Empty(EngineHost.Errors);
	}
}
