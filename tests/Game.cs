using System;
using System.IO;
using HFramework;
using ShapeWalker.Example;
using UnityEngine;
using Xunit;

// Static events, the engine's scene and PlayerPrefs are shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShapeWalker.Tests
{
	/// <summary>
	/// Starts the game as the start program does, with PlayerPrefs in a temporary file and the
	/// printed lines kept for the tests to read.
	/// </summary>
	public static class Game
	{
		private static readonly StringWriter log = new StringWriter();

		static Game()
		{
			Environment.SetEnvironmentVariable("SHAPEWALKER_PREFS", Path.Combine(Path.GetTempPath(), "shapewalker-tests-" + Environment.ProcessId + ".txt"));
			Console.SetOut(log);
		}

		public static string Log => log.ToString();

		public static Scene Start(int level = 0)
		{
			Host.Clear();
			Publisher.Reset();
			PlayerPrefs.SetInt(ShapeManager.TAG_LEVEL_INDEX, level);
			log.GetStringBuilder().Clear();
			var scene = Scene.Build();
			Host.Seconds(1);
			return scene;
		}

		public static void Jump(this Scene scene)
		{
			scene.Tap();
			Host.Frames(10);
		}

		/// <summary>
		/// A jump that hits the shape, and the flight back.
		/// </summary>
		public static void Fail(this Scene scene)
		{
			scene.Jump();
			scene.Miss();
			Host.Seconds(2);
		}

		public static int Count(string text) => Log.Split(text).Length - 1;
	}
}
