/*
 * Checks the rules the jobs depend on: outline geometry, placement order and position, smoothed
 * paths, lives, progress and level loading. Most tests start a scene and then give Shape.Current a
 * hand-built square through Square, which rebuilds the shape's placements and corners. The rest
 * drive the scene the way JobTests do and read lives, platforms and the log.
 */
using System;
using System.Linq;
using HFramework;
using ShapeWalker.Editor;
using ShapeWalker.Example;
using UnityEngine;
using Xunit;

namespace ShapeWalker.Tests
{
	/// <summary>
	/// The rules the jobs rest on.
	/// </summary>
	public class RuleTests
	{
		/// <summary>
		/// Builds data for part of one segment, with Start and End as fractions of it and empty
		/// behaviour and augment arrays.
		/// </summary>
		private static Placement.PlacementData At(int segment, float start, float end) =>
			new Placement.PlacementData { Segment = segment, Start = start, End = end, Behaviours = new Placement.BehaviourParameter[0], Augments = new Placement.AugmentParameter[0] };

		/// <summary>
		/// A square of side 4 around the origin, points clockwise from the top left.
		/// </summary>
		private static Shape Square(float radius, params Placement.PlacementData[] placements)
		{
			var data = ScriptableObject.CreateInstance<ShapeData>();
			data.Points = new[] { new Vector2(-2, 2), new Vector2(2, 2), new Vector2(2, -2), new Vector2(-2, -2) }
				.Select(p => new ShapeData.Point { Position = p, Radius = radius }).ToArray();
			// When no placements are given, the square still gets one on the first half of segment
			// 0.
			data.Placements = placements.Length > 0 ? placements : new[] { At(0, 0, .5f) };
			// Assigning Data rebuilds the current shape, so the returned Shape already reflects
			// the square.
			Shape.Current.Data = data;
			return Shape.Current;
		}

		[Theory]
		[InlineData(0f, 16f, -2f)]
		[InlineData(1f, 13.657f, -1f)]
		public void PerimeterRunsRoundTheClosedOutline(float radius, float perimeter, float centre)
		{
			var scene = Game.Start();
			var shape = Square(radius);
			// With radius 0 the perimeter is 4 × 4 = 16. With radius 1, each side keeps 2 straight
			// units and each corner adds √2, so 8 + 4 × 1.414 ≈ 13.657. The first corner also
			// moves in by the radius, from (-2, 2) to (-1, 1).
			Assert.Equal(perimeter, shape.Perimeter, 3);
			Assert.True(new Vector2(centre, -centre) == scene.Corners[0].Position);
		}

		[Theory]
		[InlineData(0, true)]
		[InlineData(3, false)]
		public void CornersAreConvexOrConcaveByTheOutlinesTurn(int index, bool convex)
		{
			var corner = Game.Start(1).Corners[index];
			// A convex corner shows its first child and lies on the shape's collider; a concave
			// corner shows its second child and does not.
			Assert.Equal(convex, corner.transform.GetChild(0).gameObject.activeSelf);
			Assert.Equal(!convex, corner.transform.GetChild(1).gameObject.activeSelf);
			Assert.Equal(convex, Physics2D.OverlapPoint(corner.Position, 1 << Scene.SHAPE_LAYER) != null);
		}

		[Fact]
		public void TraveledDistanceFollowsTheOutlineForward()
		{
			Game.Start();
			var shape = Square(0, At(0, 0, .5f), At(0, .5f, 1), At(1, 0, .5f));
			Placement a = shape.Placements[0], b = shape.Placements[1], c = shape.Placements[2];
			// a and b share segment 0, so their distance is the straight line between their
			// middles. From a to c the path turns at corner (2, 2), and from c back to a it runs
			// the rest of the 16-unit loop.
			Assert.Equal(Vector2.Distance(a.Middle, b.Middle), shape.GetTraveledDistance(a, b), 4);
			var aToC = Vector2.Distance(a.Middle, new Vector2(2, 2)) + Vector2.Distance(new Vector2(2, 2), c.Middle);
			Assert.Equal(aToC, shape.GetTraveledDistance(a, c), 4);
			Assert.Equal(16 - aToC, shape.GetTraveledDistance(c, a), 4);
		}

		[Theory]
		[InlineData(0, -1.11f, 2f, 1f, 0f)]
		[InlineData(2, 1.11f, -2f, -1f, 0f)]
		public void PlacementSitsOnItsSegmentPartOfTheUsableLength(int segment, float x, float y, float rightX, float rightY)
		{
			Game.Start();
			var placement = Square(0, At(segment, .2f, .7f)).Placements[0];
			// Segment 2 runs right to left, so this placement mirrors segment 0's position and its
			// right vector points along -x.
			Assert.True(new Vector2(x, y) == (Vector2)placement.transform.position);
			Assert.True(new Vector2(rightX, rightY) == (Vector2)placement.transform.right);
			Assert.Equal(1.85f, placement.RealLength, 4);
		}

		[Fact]
		public void PlacementsAreOrderedBySegmentThenStart()
		{
			Game.Start();
			var shape = Square(0, At(1, .5f, .6f), At(0, .6f, .7f), At(1, .1f, .2f), At(0, .1f, .2f));
			// Placements are sorted by segment and then by start, whatever order the data lists
			// them in.
			Assert.Equal(new[] { (0, .1f), (0, .6f), (1, .1f), (1, .5f) }, shape.Placements.Select(p => (p.Data.Segment, p.Data.Start)));
		}

		[Theory]
		[InlineData(3, 0, 3)]
		[InlineData(3, 1, 5)]
		[InlineData(4, 2, 13)]
		public void SmoothPathSubdividesAndKeepsItsEnds(int points, int subdivisions, int count)
		{
			// The points zig-zag between y 0 and 1. Each subdivision doubles the spans and keeps
			// the ends: 3 points give 2 spans, one subdivision makes 4 spans and 5 points, and 4
			// points with two subdivisions give 3 × 4 + 1 = 13.
			var path = Enumerable.Range(0, points).Select(i => new Vector2(i, i % 2)).ToArray();
			var smooth = SmoothPath.Create(path, subdivisions);
			Assert.Equal(count, smooth.Length);
			Assert.Equal(path[0], smooth[0]);
			Assert.Equal(path[points - 1], smooth[count - 1]);
		}

		[Fact]
		public void SmoothPathRefusesNegativeSubdivisionsAndUniformifyWeighsNeighbours()
		{
			Assert.Throws<ArgumentOutOfRangeException>(() => SmoothPath.Create(new Vector2[2], -1));
			// The middle point becomes half itself plus half its neighbours' average: 0.5 × (1, 1)
			// + 0.5 × (1, 0) = (1, 0.5). The end points stay where they are.
			var uniform = SmoothPath.Uniformify(new[] { new Vector2(0, 0), new Vector2(1, 1), new Vector2(2, 0) });
			Assert.Equal(new[] { new Vector2(0, 0), new Vector2(1, .5f), new Vector2(2, 0) }, uniform);
		}

		/// <summary>
		/// A short flight returns along one arc, a long one along the line, which shortens as the
		/// tip sees past its points.
		/// </summary>
		[Theory]
		[InlineData(3)]
		[InlineData(60)]
		public void ReturnFlightEndsAtTheLaunchPoint(int flightFrames)
		{
			var scene = Game.Start();
			var launch = scene.Tip.Position;
			var line = scene.Tip.transform.parent.GetComponentInChildren<LineRenderer>();
			scene.Tap();
			Host.Frames(flightFrames);
			var points = line.positionCount;
			scene.Miss();
			Host.Frames(10);
			// Ten frames after the miss, the line has fewer points than it had at the miss, unless
			// the flight lasted under ten frames; at the end only two points remain.
			Assert.True(flightFrames < 10 || line.positionCount < points);
			Host.Seconds(3);
			Assert.True(Vector2.Distance(launch, scene.Tip.Position) < .01f);
			Assert.Equal(2, line.positionCount);
		}

		[Theory]
		[InlineData("top", 3)]
		[InlineData("under", 2)]
		[InlineData("spikes", 2)]
		[InlineData("shape, then top", 3)]
		public void TipLandsOnlyOnAPlatformsTopAndSpikesResolveAtOnce(string contact, int lives)
		{
			var scene = Game.Start();
			var platform = scene.Platforms[3];
			scene.Jump();
			// Spikes cost a life immediately, before any frame runs; the other contacts are
			// settled over the next two frames.
			if (contact == "spikes")
				scene.HitSpikes(scene.Augments(platform, Placement.Augment.SPIKES).Single());
			else if (contact == "shape, then top")
				scene.Miss();
			if (contact != "spikes")
				scene.Land(platform, contact == "under");
			Assert.Equal(contact == "spikes" ? 2 : 3, scene.RegularLives);
			Host.Frames(2);
			Assert.Equal(lives, scene.RegularLives);
			// Only the cases that keep all three lives mark the platform as visited.
			Assert.Equal(lives == 3, platform.Visited);
		}

		[Fact]
		public void RegularLivesGoFirstAndTheGameIsLostAtNone()
		{
			var scene = Game.Start();
			// With two bonus lives, three fails empty the regular lives without a loss. Two more
			// fails use up the bonus lives, and only then does LoseGame appear, once, after five
			// life_lost events.
			Publisher.Bonus();
			for (int i = 0; i < 3; i++)
				scene.Fail();
			Assert.Equal((0, 2), (scene.RegularLives, scene.BonusLives));
			Assert.DoesNotContain("LoseGame", Game.Log);
			scene.Fail();
			Assert.Equal(1, scene.BonusLives);
			scene.Fail();
			Assert.Equal(0, scene.BonusLives);
			Assert.Equal(1, Game.Count("LoseGame"));
			Assert.Equal(5, Game.Count("life_lost"));
		}

		[Fact]
		public void LivesStopAtFiveAndResetsAreSilent()
		{
			var scene = Game.Start();
			for (int i = 0; i < 3; i++)
				Walker.AddHealth();
			// Lives stop at five: the third AddHealth changes nothing and plays no sound.
			Assert.Equal(5, scene.RegularLives);
			Assert.Equal(2, Game.Count("PlaySfx(HEALTH_UP)"));
			// Restart resets lives to three without a loss sound or a life_lost event.
			Publisher.Restart();
			Host.Seconds(2);
			Assert.Equal(3, scene.RegularLives);
			Assert.Equal(0, Game.Count("HEALTH_DOWN"));
			Assert.Equal(0, Game.Count("life_lost"));
		}

		[Fact]
		public void ProgressBarLerpsUpwardAndSnapsDown()
		{
			var scene = Game.Start();
			Func<int, float> progress = i => Shape.Current.GetTraveledDistance(Shape.Current.StartPoint, scene.Platforms[i]) / Shape.Current.Perimeter;
			scene.Jump();
			scene.Land(scene.Platforms[2]);
			Host.Frames(2);
			// Two frames after landing, the bar has started upward but is still short of its
			// target; it reaches the target after two seconds. Landing back on an earlier platform
			// sets the lower value at once.
			Assert.InRange(scene.Progress.value, .001f, progress(2) - .01f);
			Host.Seconds(2);
			Assert.Equal(progress(2), scene.Progress.value, 3);
			scene.Jump();
			scene.Land(scene.Platforms[1]);
			Host.Frames(2);
			Assert.Equal(progress(1), scene.Progress.value, 3);
		}

		[Fact]
		public void LevelIndexWrapsAfterTheLastLevel()
		{
			var scene = Game.Start(2);
			scene.Jump();
			scene.Land(Shape.Current.FinishPoint);
			Host.Frames(2);
			// Finishing level 2, the last of the three levels, saves index 0.
			Assert.Equal(0, PlayerPrefs.GetInt(ShapeManager.TAG_LEVEL_INDEX));
		}

		[Fact]
		public void NextLevelLoadsOnlyWhenEveryUnloadStepHasFinished()
		{
			Game.Start();
			var loads = 0;
			Action held = null;
			// The unload handler adds a step that only stores its finish callback, so the load
			// waits until held is called.
			ShapeManager.OnBeforeLevelLoad += () => loads++;
			ShapeManager.OnLevelUnload += (finish, add) => add(() => held = finish);
			Publisher.Restart();
			Host.Seconds(2);
			Assert.Equal(0, loads);
			held();
			Host.Frames(2);
			Assert.Equal(1, loads);
		}
	}
}
