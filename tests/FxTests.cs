/*
 * Exercises effect scripts frame by frame through EngineHost: the explosion pool, the position
 * trail of a moving object, the facing of HUD box triangles, neighbour links after triangle
 * tessellation, and renderer copies made by the reflect scripts. Each test builds its objects from
 * scratch on the fresh engine that EngineTest gives it. Results are read from child objects, line
 * points or mesh data.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class FxTests : EngineTest
{
	[Fact]
	public void ExplosionsComeFromAFixedPoolAndReturnWhenSpent()
	{
		var manager = new GameObject("Explosions").AddComponent<ExplosionManager>();
		manager.maximumExplosions = 2;
		manager.audioSources = new AudioSource[0];
		manager.visualEffectSources = new[] { new ExplosionManager.VisualEffectSource { lifeSpan = 0.5f, prefab = new GameObject("Bang") } };
		// One frame lets the manager build its pool: one inactive child per allowed explosion, two
		// here.
		EngineHost.RunFrame();
		var pool = Enumerable.Range(0, manager.transform.childCount).Select(i => manager.transform.GetChild(i).gameObject).ToList();
		Assert.Equal(2, pool.Count);
		Assert.All(pool, bang => Assert.False(bang.activeSelf));

		// Three requests meet a pool of two. The third, at x = 3, is dropped rather than taking
		// over a live explosion, so only x = 1 and 2 are active.
		for (int i = 1; i <= 3; i++)
		{
			manager.CreateExplosion(new Vector3(i, 0, 0), Vector3.zero);
		}
		Assert.Equal(new[] { 1f, 2f }, pool.Where(bang => bang.activeSelf).Select(bang => bang.transform.position.x).OrderBy(x => x));

		// 0.6 s passes the 0.5 s lifeSpan, so every explosion has gone back to the pool inactive
		// and can be used again.
		EngineHost.RunSeconds(0.6f);
		Assert.All(pool, bang => Assert.False(bang.activeSelf));
		manager.CreateExplosion(new Vector3(5, 0, 0), Vector3.zero);
		Assert.Single(pool, bang => bang.activeSelf && bang.transform.position.x == 5f);
	}

	// A missile with a trail, and the settings the trail reads its look from.
	static GameObject Missile()
	{
		var holder = new GameObject("Settings");
		// The settings object is kept inactive while its categories are filled, then activated, so
		// the trail added after it finds them set.
		holder.SetActive(false);
		var settings = holder.AddComponent<Settings>();
		settings.menuSettings = new MenuSettings();
		settings.playerOne = new ZenraVik.PlayerSettings();
		holder.SetActive(true);

		var missile = new GameObject("Missile");
		missile.AddComponent<ObjectTrail>();
		return missile;
	}

	[Fact]
	public void AnObjectTrailRunsThroughTheLatestPositions()
	{
		var missile = Missile();
		// Twelve frames at z = 0 to 11 with ten line points: the two oldest positions fall off,
		// leaving z = 2 to 11.
		for (int z = 0; z < 12; z++)
		{
			missile.transform.position = new Vector3(0, 0, z);
			EngineHost.RunFrame();
		}
		var line = missile.GetComponentInChildren<LineRenderer>();
		Assert.Equal(10, line.positionCount);
		Assert.Equal(2f, line.GetPosition(0).z, 3);
		Assert.Equal(11f, line.GetPosition(9).z, 3);
		Assert.Equal(0.15f, line.endWidth, 3);
	}

	[Fact]
	public void AYoungObjectTrailRunsOnlyThroughThePositionsItHasSeen()
	{
		var missile = Missile();
		// Only five positions are seen here, yet point 9 exists: the ten points still run from the
		// first position, 10, to the latest, 14.
		for (int z = 10; z < 15; z++)
		{
			missile.transform.position = new Vector3(0, 0, z);
			EngineHost.RunFrame();
		}
		var line = missile.GetComponentInChildren<LineRenderer>();
		Assert.Equal(10f, line.GetPosition(0).z, 3);
		Assert.Equal(14f, line.GetPosition(9).z, 3);
	}

	/// <summary>
	/// For each triangle, the dot product of its winding normal, the cross product of two edges,
	/// with the vector from the box middle (1, 0.5, 0) to the triangle's centroid, scaled by 3. A
	/// positive value means the triangle faces away from the middle.
	/// </summary>
	static float[] Facing(Faces faces)
	{
		var box = new GameObject("Bar").AddComponent<HUD_Box>();
		box.width = 2;
		box.whichFaces = faces;
		EngineHost.RunFrame();
		var mesh = box.GetComponentInChildren<MeshFilter>().mesh;
		var v = mesh.vertices;
		var t = mesh.triangles;
		var middle = new Vector3(1, 0.5f, 0);
		return Enumerable.Range(0, t.Length / 3).Select(i => Vector3.Dot(Vector3.Cross(v[t[3 * i + 1]] - v[t[3 * i]], v[t[3 * i + 2]] - v[t[3 * i]]), v[t[3 * i]] + v[t[3 * i + 1]] + v[t[3 * i + 2]] - 3 * middle)).ToArray();
	}

	[Fact]
	public void AHudBoxFacesOutwardsInwardsOrBoth()
	{
		Assert.All(Facing(Faces.outsideFaces), d => Assert.True(d > 0));
		Assert.All(Facing(Faces.insideFaces), d => Assert.True(d < 0));
		var both = Facing(Faces.allFaces);
		// allFaces gives 12 triangles facing out and 12 facing in.
		Assert.Equal(new[] { 12, 12 }, new[] { both.Count(d => d > 0), both.Count(d => d < 0) });
	}

	/// <summary>
	/// The left, right and base neighbour links of a node, any of which may be null.
	/// </summary>
	static BinaryTriangleTree.TriNode[] Sides(BinaryTriangleTree.TriNode n)
	{
		return new[] { n.L, n.R, n.B };
	}

	[Fact]
	public void SplitTrianglesStayLinkedToTheNeighboursTheyShareAnEdgeWith()
	{
		var spline = new GameObject("Spline").AddComponent<CurvySpline>();
		spline.Add(new Vector3(-10, 0, 0.2f));
		spline.Add(new Vector3(10, 0, 0.2f));
		var grid = new GameObject("Grid").AddComponent<HexGrid>();
		grid.depth = 3;
		// Two root triangles share the edge from (-1,0,0) to (1,0,0) and are linked to each other
		// as base neighbours. The spline runs along x at z = 0.2, near that shared edge.
		var top = new BinaryTriangleTree(0, grid, spline, new Vector3(0, 0, 1), new Vector3(-1, 0, 0), new Vector3(1, 0, 0));
		var bottom = new BinaryTriangleTree(1, grid, spline, new Vector3(0, 0, -1), new Vector3(1, 0, 0), new Vector3(-1, 0, 0));
		top.SetNeighbours(null, null, bottom.Root());
		bottom.SetNeighbours(null, null, top.Root());
		int calls;
		top.Tessellate(out calls, grid);
		bottom.Tessellate(out calls, grid);

		var leaves = top.GetTriList().Concat(bottom.GetTriList()).ToList();
		// At grid depth 3 the pair tessellates into 8 leaves in total.
		Assert.Equal(8, leaves.Count);
		foreach (var leaf in leaves)
		{
			// Every neighbour link must point to another leaf that links back and shares exactly
			// two corners with it, that is a whole edge.
			var corners = new HashSet<Vector3> { leaf.vA, leaf.vB, leaf.vC };
			foreach (var side in Sides(leaf).Where(s => s != null))
			{
				Assert.Contains(side, leaves);
				Assert.Contains(leaf, Sides(side));
				Assert.Equal(2, corners.Count(c => c == side.vA || c == side.vB || c == side.vC));
			}
		}
	}

	// Either reflect script copies its object's renderer once; the copy must not reflect again.
	[Fact]
	public void AReflectionIsCopiedOnce()
	{
		var rock = new GameObject("Rock");
		rock.AddComponent<MeshRenderer>();
		rock.AddComponent<ReflectCopy>();
		var stone = new GameObject("Stone");
		stone.AddComponent<MeshRenderer>();
		stone.AddComponent<ReflectAllRenderers>();
		EngineHost.RunFrames(3);
		// Two original renderers plus one copy each make 4. A copy that reflected again would
		// raise the count over the three frames.
		Assert.Equal(4, Object.FindObjectsOfType<MeshRenderer>().Length);
	}
}
