/*
 * These tests check the spline and path components against simple straight or right-angled
 * layouts. They cover a music-timed route follower, the route's segment index, an MF_Spline built
 * from a CurvySpline, enemy paths, a bar-timed follower and a transform modifier channel. Expected
 * values are worked out from the music time or the layout and compared through Near within a
 * tolerance.
 */
using MIDITools;
using UnityEngine;
using Xunit;

public class SplineTests : EngineTest
{
	/// <summary>
	/// Points are added in the given order, which is the order the built splines follow.
	/// </summary>
	static CurvySpline Curvy(GameObject host, params Vector3[] points)
	{
		var curvy = host.AddComponent<CurvySpline>();
		foreach (var p in points)
		{
			curvy.Add(p);
		}
		return curvy;
	}

	/// <summary>
	/// Near compares by distance, so one tolerance covers all three axes; 0.01 is the default.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
	{
		Assert.True((expected - actual).magnitude < tolerance, "expected " + expected + " got " + actual);
	}

	[Fact]
	public void AFollowerRidesTheRouteInStepWithTheMusic()
	{
		var track = MusicRig.Track();
		var rider = new GameObject("rider").AddComponent<TrackSplineFollower>();
		var scout = new GameObject("scout").AddComponent<TrackSplineFollower>();
		scout.offsetTime = 300;

		EngineHost.RunSeconds(0.5f);
		// The route is 24 units long along z and lasts 1500 ms, so the rider sits at musicTime ×
		// 24 / 1500: at 500 ms that is z = 8. The scout's offsetTime of 300 puts it 300 ms further
		// on, at z = 12.8.
		Near(new Vector3(0, 0, track.musicTime * 24f / 1500f), rider.transform.localPosition);
		Near(new Vector3(0, 0, (track.musicTime + 300) * 24f / 1500f), scout.transform.localPosition);
		Near(Vector3.forward, rider.transform.localRotation * Vector3.forward);
		EngineHost.RunSeconds(1.5f);
		// After two seconds in total the music is past the route's 1500 ms, and the rider is held
		// at the end, z = 24.
		Near(new Vector3(0, 0, 24), rider.transform.localPosition);
	}

	[Fact]
	public void TheRouteTakesAnySegmentIndexInItsList()
	{
		var route = MusicRig.Track().myRoute;
		Assert.Equal(1500000, route.DurationMicroseconds);
		Assert.Same(route.segmentList[2], route.ActiveSegment);
		// Index 1 and then index 0 are both accepted, while 3 and -1 lie outside the three-entry
		// list and leave the index at 0.
		route.SetActiveSegmentIndex(1);
		route.SetActiveSegmentIndex(0);
		Assert.Equal(0, route.activeSegmentIndex);
		route.SetActiveSegmentIndex(3);
		route.SetActiveSegmentIndex(-1);
		Assert.Same(route.segmentList[0], route.ActiveSegment);
		// A third segment starting at z = 16 is consistent with three segments of 8 units making
		// up the 24-unit route.
		Assert.Equal(new Vector3(0, 0, 16), route.segmentList[2].startNode.position);
	}

	[Fact]
	public void AnMFSplinePassesThroughTheCurvyPointsAndClampsOrWrapsBeyondThem()
	{
		var host = new GameObject("path");
		var curvy = Curvy(host, new Vector3(0, 0, 0), new Vector3(0, 0, 10), new Vector3(10, 0, 10), new Vector3(10, 0, 20));
		var spline = host.AddComponent<MF_Spline>();
		spline.BuildFromCurvy(curvy);

		// With four control points the spline reaches them at t = 0, 1/3, 2/3 and 1, so 1/3 lands
		// exactly on (0, 0, 10).
		Assert.Equal(4, spline.ControlPointCount);
		Near(new Vector3(0, 0, 0), spline.GetPosition(0f));
		Near(new Vector3(0, 0, 10), spline.GetPosition(1f / 3f));
		Near(new Vector3(10, 0, 20), spline.GetPosition(1f));
		// On an open spline a t past 1, such as 1.5, clamps to the last point.
		Near(new Vector3(10, 0, 20), spline.GetPosition(1.5f));
		Near(curvy.Interpolate(0.5f), spline.GetPosition(0.5f));
		Near(Vector3.forward, spline.GetOrientation(0f) * Vector3.forward);

		Vector3 position = Vector3.zero;
		Quaternion rotation = Quaternion.identity;
		spline.GetPositionAndOrientation(0.4f, ref position, ref rotation);
		Near(spline.GetPosition(0.4f), position);
		Near(spline.GetOrientation(0.4f) * Vector3.forward, rotation * Vector3.forward);
		// The up check uses a looser 0.1 tolerance than the default 0.01.
		Near(Vector3.up, rotation * Vector3.up, 0.1f);

		// Closing the curvy and rebuilding makes t wrap with period 1: 1.25 matches 0.25, and t =
		// 1 returns to the first point.
		curvy.IsClosed = true;
		spline.BuildFromCurvy(curvy);
		Near(spline.GetPosition(0.25f), spline.GetPosition(1.25f));
		Near(new Vector3(0, 0, 0), spline.GetPosition(1f));
	}

	[Fact]
	public void AnEnemySplineIsParkedUntilBuiltThenSamplesItsCurve()
	{
		var host = new GameObject("path");
		var curvy = Curvy(host, new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(20, 0, 0), new Vector3(30, 0, 0));
		var path = host.AddComponent<Enemy.Spline>();
		Vector3 position = Vector3.zero;
		Quaternion rotation = Quaternion.identity;
		path.GetPositionAndOrientation(0.5f, ref position, ref rotation);
		// Before any frame has run the path is not built and reports the parked position (0, 0,
		// -10000) whatever fraction is asked for.
		Assert.Equal(new Vector3(0, 0, -10000), position);

		EngineHost.RunFrame();
		path.GetPositionAndOrientation(0.5f, ref position, ref rotation);
		// After one frame the straight line along x is built: halfway is (15, 0, 0), it faces +x,
		// and the source curvy is disabled.
		Near(new Vector3(15, 0, 0), position);
		Near(Vector3.right, rotation * Vector3.forward);
		Assert.False(curvy.enabled);
		Assert.InRange(path.GetFractionAtClosestPointEx(new Vector3(15, 0, 0)), 0.49f, 0.51f);
	}

	[Fact]
	public void AnObjectFollowsItsSplineOnlyBetweenItsBarTimes()
	{
		var track = MusicRig.Track();
		var host = new GameObject("glider");
		host.transform.position = new Vector3(0, 5, 0);
		Curvy(host, new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(20, 0, 0), new Vector3(30, 0, 0));
		var glider = host.AddComponent<SplineFollowInTime>();
		// With bars of 2000 ms, bar 2 beat 1 falls at 2000 ms and bar 3 at 4000 ms.
		glider.startTime = new BarTime(2, 1);
		glider.endTime = new BarTime(3, 1);

		EngineHost.RunSeconds(1.9f);
		// At 1.9 s the start time has not been reached, so the object is left exactly where it was
		// placed.
		Assert.Equal(new Vector3(0, 5, 0), host.transform.position);
		EngineHost.RunSeconds(1.1f);
		// At 3.0 s the object is halfway through its 2000 ms window: (3000 − 2000) × 30 / 2000 =
		// 15 along the 30-unit curve.
		Near(new Vector3((track.musicTime - 2000) * 30f / 2000f, 0, 0), host.transform.position);
		EngineHost.RunSeconds(1.5f);
		// At 4.5 s, past the end time, it stays in the last half unit of the curve.
		Assert.InRange(host.transform.position.x, 29.5f, 30f);
	}

	[Fact]
	public void ALinearPathFacesAlongItselfToTheVeryEnd()
	{
		var line = new GameObject("line").AddComponent<Enemy.Linear>();
		line.startPosition = new Vector3(0, 0, 0);
		line.endPosition = new Vector3(10, 0, 0);
		Vector3 position = Vector3.zero;
		Quaternion rotation = Quaternion.identity;
		line.GetPositionAndOrientation(0.25f, ref position, ref rotation);
		Assert.Equal(new Vector3(2.5f, 0, 0), position);
		Near(Vector3.right, rotation * Vector3.forward);
		// Even at t = 1 the orientation still points along the path.
		Near(Vector3.right, line.GetOrientationEx(1f) * Vector3.forward);
		line.endPosition = line.startPosition;
		// With start and end at the same place the line has no direction, and identity is
		// returned.
		Assert.Equal(Quaternion.identity, line.GetOrientationEx(0.5f));
	}

	[Fact]
	public void ATransformChannelBlendsBetweenItsEntriesInBarTimeOrder()
	{
		var track = MusicRig.Track();
		// The translation entries are given out of order, but they are used in BarTime order:
		// right by 1 at 2000 ms, then up by 2 at 4000 ms.
		var channel = new XFormModifierChannel { translationEntryArray = new[] {
			new XFormModifierChannel.XFormEntry { dirOrAxis = Vector3.up, magOrAng = 2f, timeOfCompletion = new BarTime(3, 1) },
			new XFormModifierChannel.XFormEntry { dirOrAxis = Vector3.right, magOrAng = 1f, timeOfCompletion = new BarTime(2, 1) } },
			rotationEntryArray = new[] { new XFormModifierChannel.XFormEntry { dirOrAxis = Vector3.up, magOrAng = 90f, timeOfCompletion = new BarTime(2, 1) } } };
		EngineHost.RunFrame();
		channel.Start();

		EngineHost.RunSeconds(1f);
		channel.Update();
		float t = track.musicTime / 2000f;
		// In the first span the translation grows as t squared along x: at 1000 ms, t = 0.5 gives
		// (0.25, 0, 0). The rotation grows linearly to 90° within 1°.
		Near(new Vector3(t * t, 0, 0), channel.CurrentTranslation);
		Assert.InRange(Quaternion.Angle(Quaternion.identity, channel.CurrentRotation), 90f * t - 1f, 90f * t + 1f);

		EngineHost.RunSeconds(1.5f);
		channel.Update();
		t = (track.musicTime - 2000) / 2000f;
		// Between the two entries both direction and magnitude are lerped: at 3000 ms, t = 0.5
		// gives Lerp(right, up, 0.5) × 1.5.
		Near(Vector3.Lerp(Vector3.right, Vector3.up, t) * Mathf.Lerp(1f, 2f, t), channel.CurrentTranslation);

		EngineHost.RunSeconds(2f);
		channel.Update();
		// Once the last completion time has passed, the final translation (0, 2, 0) and the 90°
		// rotation hold.
		Near(new Vector3(0, 2, 0), channel.CurrentTranslation);
		Assert.InRange(Quaternion.Angle(Quaternion.identity, channel.CurrentRotation), 89.9f, 90.1f);
	}

	[Fact]
	public void AClosedEnemySplineClosesItsLoopLikeItsCurvy()
	{
		var host = new GameObject("loop");
		var curvy = Curvy(host, new Vector3(0, 0, 0), new Vector3(0, 0, 10), new Vector3(10, 0, 10), new Vector3(10, 0, 0));
		curvy.IsClosed = true;
		var path = host.AddComponent<Enemy.Spline>();
		EngineHost.RunFrame();
		// At 0.875 the point lies on the closing segment back to the start, which only exists when
		// the loop is closed.
		Near(curvy.Interpolate(0.875f), path.GetPositionEx(0.875f));
	}
}
