/*
 * Exercises each job of the game end to end through the scene that Game.Start builds. A test picks
 * the saved level, drives taps, landings, misses and publisher calls, and advances time with Host.
 * It then checks scene objects, PlayerPrefs and the lines printed to the console. Game.Start
 * clears the host, the publisher and the log every time, so each test begins from a fresh scene
 * and reads only its own output.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DefaultNamespace;
using HFramework;
using ShapeWalker.Example;
using Gameplay = HFramework.API.HApi.Gameplay;
using ShapeWalker.Editor;
using ShapeWalker.Managers;
using ShapeWalker.PlacementBehaviours;
using UnityEngine;
using Xunit;

namespace ShapeWalker.Tests
{
	/// <summary>
	/// One test a job, through the scene the start builds.
	/// </summary>
	public class JobTests
	{
		/// <summary>
		/// Passed to SoundManager.Play, which matches a clip by the member's name: FINISH has a
		/// clip of that name, while NO_SUCH_SOUND has none and gets null back.
		/// </summary>
		private enum Sound { FINISH, NO_SUCH_SOUND }

		[Fact]
		public void StartBuildsTheSavedLevel()
		{
			// Level 1 is saved before the scene builds, so the start loads it instead of the first
			// level; its data title is Moving On.
			var scene = Game.Start(1);
			var shape = Shape.Current;
			Assert.Equal("Moving On", shape.Data.Title);
			Assert.Equal(Enumerable.Range(0, 6), scene.Platforms.Select(p => p.Index));
			Assert.Same(shape.StartPoint, scene.Tip.CurrentPlatform);
			// The tip waits 0.6 units from the start platform's middle, along that platform's up
			// vector. Unity's Vector2 == compares within a small tolerance, not exactly.
			Assert.True(shape.StartPoint.Middle + (Vector2)shape.StartPoint.transform.up * .6f == scene.Tip.Position);
			Assert.Equal(5, scene.Corners.Length);
			Assert.Equal(8 * 3, scene.Inside.GetComponent<MeshFilter>().mesh.triangles.Length);
			// The point (0, 1) lies inside level 1's outline, so some collider on the shape layer
			// must cover it.
			Assert.NotNull(Physics2D.OverlapPoint(new Vector2(0, 1), 1 << Scene.SHAPE_LAYER));
			// The shadow's scale is 1.1 times 10; the last argument compares to three decimals.
			Assert.Equal(10 * 1.1f, scene.ShadowDisplay.transform.localScale.x, 3);
			Assert.Equal(0f, scene.Title.GetComponent<CanvasGroup>().alpha);
			Assert.Contains("Gameplay.SetCurrentLevel(1)", Game.Log);
			Assert.Contains("Gameplay.PlayMusic(MUSIC)", Game.Log);
		}

		[Fact]
		public void TapStartsTheGameAndLaunchesTheTip()
		{
			var scene = Game.Start();
			var start = scene.Tip.Position;
			scene.Jump();
			Assert.Contains("Gameplay.StartGame()", Game.Log);
			Assert.True(scene.Flying);
			// Moving more than 0.5 units in ten frames shows the tip was really launched, not only
			// marked as flying.
			Assert.True(Vector2.Distance(start, scene.Tip.Position) > .5f);
		}

		[Fact]
		public void QuitButtonHiddenOnceComesBackAndTheNextTapIsTheLast()
		{
			var scene = Game.Start();
			scene.Jump();
			scene.Land(scene.Platforms[1]);
			Host.Seconds(2);
			// Hiding the quit button after the first landing still leaves it shown here. The
			// checks that follow show one more flight works and the tap after it launches nothing.
			Publisher.HideQuitButton();
			Assert.True(scene.QuitButton.activeSelf);
			scene.Jump();
			Assert.True(scene.Flying);
			scene.Land(scene.Platforms[2]);
			Host.Seconds(2);
			scene.Jump();
			Assert.False(scene.Flying);
		}

		[Fact]
		public void LandingOnTopVisitsThePlatformAndAdvancesTheProgress()
		{
			var scene = Game.Start();
			var platform = scene.Platforms[2];
			scene.Jump();
			scene.Land(platform);
			Host.Seconds(2);
			Assert.True(platform.Visited);
			Assert.Same(platform, scene.Tip.CurrentPlatform);
			// Progress is the distance along the outline from the start platform to this one,
			// divided by the perimeter.
			Assert.Equal(Shape.Current.GetTraveledDistance(Shape.Current.StartPoint, platform) / Shape.Current.Perimeter, scene.Progress.value, 3);
			Assert.Contains("PlaySfx(COLLISION_PLATFORM)", Game.Log);
			Assert.False(scene.Tutorial.activeSelf);
		}

		[Fact]
		public void FailedFallCostsALifeAndFliesTheTipBack()
		{
			var scene = Game.Start();
			var launch = scene.Tip.Position;
			// Tap plus a full second, instead of Jump, so the tip is well away from the launch
			// point when it misses.
			scene.Tap();
			Host.Seconds(1);
			scene.Miss();
			Host.Frames(2);
			// Two frames after the miss the life is already gone, while the tip is still flying
			// back.
			Assert.Equal(2, scene.RegularLives);
			Assert.Contains("SendAnalyticsEvent(life_lost, HBI, st1=gameplay, lives=2)", Game.Log);
			Assert.Contains("PlaySfx(HEALTH_DOWN)", Game.Log);
			Host.Seconds(3);
			// Three more seconds bring the tip to within 0.01 of the launch point, after which it
			// can jump again.
			Assert.True(Vector2.Distance(launch, scene.Tip.Position) < .01f);
			scene.Jump();
			Assert.True(scene.Flying);
		}

		[Fact]
		public void LastLifeLosesTheGameRestartAndReviveGiveThreeLives()
		{
			var scene = Game.Start();
			// Three failed jumps use up the three starting lives.
			for (int i = 0; i < 3; i++)
				scene.Fail();
			Assert.Contains("Gameplay.LoseGame()", Game.Log);
			scene.Jump();
			Assert.False(scene.Flying);
			Publisher.Restart();
			Host.Seconds(2);
			Assert.Equal(3, scene.RegularLives);
			for (int i = 0; i < 3; i++)
				scene.Fail();
			// Continue after a second loss restores three lives with no wait, and taps launch the
			// tip again.
			Publisher.Continue();
			Assert.Equal(3, scene.RegularLives);
			scene.Jump();
			Assert.True(scene.Flying);
		}

		[Fact]
		public void FinishSavesTheNextLevelAndNextLoadsIt()
		{
			var scene = Game.Start();
			scene.Jump();
			scene.Land(Shape.Current.FinishPoint);
			Host.Seconds(2);
			// Finishing level 0 saves index 1 at once, before Next is called.
			Assert.Equal(1, PlayerPrefs.GetInt(ShapeManager.TAG_LEVEL_INDEX));
			Assert.True(scene.Glow.activeSelf);
			// The finish title is in capitals, while the data title checked after Next is in mixed
			// case.
			Assert.Equal("FIRST STEPS", scene.Title.text);
			Assert.Contains("PlaySfx(FINISH)", Game.Log);
			Assert.Contains("Gameplay.EndLevel()", Game.Log);
			Publisher.Next();
			Host.Seconds(2);
			Assert.Equal("Moving On", Shape.Current.Data.Title);
		}

		[Fact]
		public void PassingAHeartGivesALife()
		{
			var scene = Game.Start();
			scene.Jump();
			// Level 0's third platform carries exactly one heart, or Single throws; its child sits
			// 0.5 × 2.3 up.
			var heart = scene.Augments(scene.Platforms[2], Placement.Augment.HEART).Single();
			Assert.Equal(.5f * 2.3f, heart.transform.GetChild(0).localPosition.y, 4);
			scene.PassHeart(heart);
			Host.Frames(2);
			Assert.Equal(4, scene.RegularLives);
			// Unity's overloaded == makes a destroyed object equal null, so this checks the heart
			// was destroyed.
			Assert.True(heart == null);
			Assert.True(scene.Tip.GetComponentInChildren<ParticleSystem>().isPlaying);
			Assert.Contains("PlaySfx(HEALTH_UP)", Game.Log);
			Assert.Contains("SendAnalyticsEvent(life_gained, HBI, st1=gameplay, lives=4)", Game.Log);
		}

		[Fact]
		public void BonusAdGivesTwoBonusLives()
		{
			var scene = Game.Start();
			// The bonus reward arrives without a tap; five frames are enough for two bonus lives
			// and visible bonus hearts.
			Publisher.Bonus();
			Host.Frames(5);
			Assert.Equal(2, scene.BonusLives);
			Assert.Contains(scene.BonusHearts, h => h.color != Color.clear);
			var log = Game.Log;
			// The events must come in this order: enabled, clicked, then finished, with five lives
			// in all (three regular plus two bonus).
			Assert.True(log.IndexOf("add_life_enabled") < log.IndexOf("add_life_clicked"));
			Assert.True(log.IndexOf("add_life_clicked") < log.IndexOf("add_life_finished, HBI, st1=bonus, lives=5"));
		}

		[Fact]
		public void PlatformBehavioursRunUntilTheFirstCollision()
		{
			var scene = Game.Start(1);
			Placement moving = scene.Platforms[1], scaling = scene.Platforms[2], flicking = scene.Platforms[3];
			var position = moving.transform.position;
			var length = scaling.RealLength;
			var anchor = flicking.transform.GetChild(0).gameObject;
			// Level 1's flicking platform: Duration 1 shown, Speed 2 hidden.
			var changes = new List<(float time, bool shown)>();
			// Steps one frame at a time until 6.5 seconds of game time, recording each flip of the
			// anchor's active state with its time.
			for (var shown = anchor.activeSelf; Time.time < 6.5f; Host.Frame())
				if (anchor.activeSelf != shown)
					changes.Add((Time.time, shown = anchor.activeSelf));
			Assert.True(changes.Count >= 3);
			for (var i = 1; i < changes.Count; i++)
				Assert.Equal(changes[i].shown ? 2f : 1f, changes[i].time - changes[i - 1].time, 1);
			Assert.True(position != moving.transform.position);
			Assert.NotEqual(length, scaling.RealLength);
			Assert.Equal(1f, moving.GetComponent<Moving>().Speed);
			Assert.Equal(2f, scaling.GetComponent<Scaling>().Speed);
			scene.Jump();
			scene.Land(moving);
			Host.Frames(2);
			// Landing on the moving platform removes its Moving component within two frames, which
			// ends the behaviour.
			Assert.Null(moving.GetComponent<Moving>());
		}

		[Fact]
		public void TheTipPassesThroughAConcaveCornerButNotIntoTheShape()
		{
			var scene = Game.Start(1);
			var corner = scene.Corners[3];
			scene.Jump();
			// Passing the concave corner at its own position costs no life and the tip keeps
			// flying; passing at (0, 1), inside the shape, costs one.
			scene.PassCorner(corner, corner.Position);
			Host.Frames(2);
			Assert.Equal(3, scene.RegularLives);
			Assert.True(scene.Flying);
			scene.PassCorner(corner, new Vector2(0, 1));
			Host.Frames(2);
			Assert.Equal(2, scene.RegularLives);
		}

		[Theory]
		[InlineData(0, 0)]
		[InlineData(1, 0)]
		[InlineData(2, 1)]
		public void ColourPresetSwitchesEveryTwoLevels(int level, int preset)
		{
			var scene = Game.Start(level);
			// The expected colour is the preset's PLATFORM_DEFAULT entry; levels 0 and 1 use
			// preset 0, and level 2 uses preset 1.
			var expected = scene.Colors.presets[preset].values.First(v => v.key == "PLATFORM_DEFAULT").value;
			Assert.Equal(expected, scene.Platforms[1].GetComponentInChildren<SpriteRenderer>().color);
		}

		[Fact]
		public void SoundsVaryInPitchAndFallBackToTheSoundPlayer()
		{
			var scene = Game.Start();
			var source = SoundManager.Play(Sound.FINISH);
			// Each play picks a pitch between 0.95 and 1.05; the NotEqual check rests on the
			// random pitch not being exactly 1.
			Assert.InRange(source.pitch, .95f, 1.05f);
			Assert.NotEqual(1f, source.pitch);
			// Once audio fails, playback falls back to the scene's sound player source, which is
			// given the clip and plays it.
			Publisher.AudioFails = true;
			source = SoundManager.Play(Sound.FINISH);
			Assert.Same(scene.SoundPlayerSource, source);
			Assert.Equal("FINISH", source.clip.name);
			Assert.True(source.isPlaying);
			// A hundred plays show the pitch range holds on every call.
			for (int i = 0; i < 100; i++)
				Assert.InRange(SoundManager.Play(Sound.FINISH).pitch, .95f, 1.05f);
			Assert.Null(SoundManager.Play(Sound.NO_SUCH_SOUND));
		}

		[Fact]
		public void DevActionsJumpLevels()
		{
			Game.Start();
			// A dev action named after a level loads it. SKIP then moves on, wrapping from the
			// last level to the first and saving index 0.
			Assert.True(Publisher.RunDevAction("Sharp Turn"));
			Host.Seconds(2);
			Assert.Equal("Sharp Turn", Shape.Current.Data.Title);
			Assert.True(Publisher.RunDevAction("SKIP"));
			Host.Seconds(2);
			Assert.Equal("First Steps", Shape.Current.Data.Title);
			Assert.Equal(0, PlayerPrefs.GetInt(ShapeManager.TAG_LEVEL_INDEX));
		}

		[Fact]
		public void ShadowHidesWhileAWindowShows()
		{
			var scene = Game.Start();
			// The shadow is hidden while a window is open and shown again once it closes.
			Publisher.OpenWindow("Settings");
			Assert.False(scene.ShadowDisplay.activeSelf);
			Publisher.CloseWindow();
			Assert.True(scene.ShadowDisplay.activeSelf);
		}

		[Fact]
		public void RemoveAdsHidesWhileTheBottomBarShowsIfItWasVisible()
		{
			var scene = Game.Start();
			scene.Jump();
			scene.Land(Shape.Current.FinishPoint);
			Host.Seconds(2);
			// The remove-ads button is hidden on the finish screen and shown again after Next.
			Assert.False(scene.RemoveAds.activeSelf);
			Publisher.Next();
			Host.Seconds(2);
			Assert.True(scene.RemoveAds.activeSelf);
			// Once turned off by hand, the button stays off through a loss and a new start,
			// because it returns only if it was visible.
			scene.RemoveAds.SetActive(false);
			Gameplay.LoseGame();
			Gameplay.StartGame();
			Assert.False(scene.RemoveAds.activeSelf);
		}

		[Theory]
		[InlineData(0, true)]
		[InlineData(1, false)]
		public void TutorialShowsOnTheFirstLevelOnly(int level, bool shown)
		{
			var scene = Game.Start(level);
			// Level 0 has a tutorial object; on other levels the reference is null.
			Assert.Equal(shown, scene.Tutorial != null);
			if (shown)
				Assert.True(scene.Tutorial.GetComponent<Animation>()["Tap"].normalizedTime > 0);
			scene.Jump();
			scene.Land(scene.Platforms[1]);
			Host.Seconds(2);
			Assert.True(scene.Platforms[1].Visited);
		}

		[Fact]
		public void TallScreenMovesTheCornerButtons()
		{
			var scene = Game.Start();
			// On the test screen the left corner fixer sits at (40, 40).
			Assert.Equal(new Vector2(40, 40), ((RectTransform)scene.FixerLeft.transform).anchoredPosition);
		}

		[Fact]
		public void FlickerChangesTheGroupsAlpha()
		{
			var scene = Game.Start();
			var alpha = scene.Flicker.alpha;
			// Thirty frames change the group's alpha, which stays between 0 and 1.
			Host.Frames(30);
			Assert.NotEqual(alpha, scene.Flicker.alpha);
			Assert.InRange(scene.Flicker.alpha, 0f, 1f);
		}

		[Fact]
		public void LevelListJoinsTheTitlesAndReportsAnUntitledLevel()
		{
			Game.Start();
			// The private output field holds the level titles, each followed by a comma.
			var output = typeof(LevelListGenerator).GetField("output", BindingFlags.Instance | BindingFlags.NonPublic);
			Assert.Equal("First Steps,Moving On,Sharp Turn,", output.GetValue(Resources.FindObjectsOfTypeAll<LevelListGenerator>()[0]));
			var untitled = ScriptableObject.CreateInstance<ShapeData>();
			untitled.name = "Untitled";
			var generator = new GameObject("List").AddComponent<LevelListGenerator>();
			// A new generator gets a list whose only level has no title; after one frame it logs
			// an error naming that level.
			typeof(LevelListGenerator).GetField("levels", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(generator, new System.Collections.Generic.List<ShapeData> { untitled });
			Host.Frames(1);
			Assert.Contains("Error: Level Untitled has no title", Game.Log);
		}

		[Fact]
		public void NewShapeDataIsATriangleAndResizes()
		{
			var data = ScriptableObject.CreateInstance<ShapeData>();
			// A new ShapeData starts as a three-point triangle.
			Assert.Equal(new[] { new Vector2(-1, 0), new Vector2(0, 1), new Vector2(1, 0) }, data.Points.Select(p => p.Position));
			// Growing to four points keeps the existing ones and adds one at the origin.
			data.ResizePoints(4);
			Assert.Equal(new Vector2(-1, 0), data.Points[0].Position);
			Assert.Equal(Vector2.zero, data.Points[3].Position);
			data.ResizePlacements(2);
			Assert.Equal(2, data.Placements.Length);
		}
	}
}
