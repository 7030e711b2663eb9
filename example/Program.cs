// The start: plays Unity's part for the game on the engine stand-in. It builds the scene, then
// reads typed commands, one a line, until quit or the end of input; after each command two
// seconds pass and one status line is printed.
using System;
using System.Globalization;
using System.Linq;
using HFramework;
using UnityEngine;

namespace ShapeWalker.Example
{
	/// <summary>
	/// Holds the scene and reads commands from standard input; Run turns each command into a call
	/// on the scene or on Publisher, and Contact picks the platform for the commands that touch
	/// one.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Seconds of simulated time that pass after each accepted command, and once after the
		/// scene is built.
		/// </summary>
		private const float COMMAND_TIME = 2f;

		public static void Main()
		{
			// Code that formats or parses numbers with the default culture then uses the invariant
			// one, with a dot as the decimal point, whatever the machine's settings.
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			var scene = Scene.Build();
			// The first level loads during the frames after Build, so time must pass before Status
			// can read the current shape.
			Host.Seconds(COMMAND_TIME);
			Console.WriteLine(scene.Status);
			string line;
			// ReadLine gives null at the end of input, which ends the loop just like quit does;
			// the line is trimmed first, so "  quit " also stops, and a blank line is skipped with
			// no time passing.
			while ((line = Console.ReadLine()?.Trim()) != null && line != "quit")
			{
				if (line.Length == 0)
					continue;
				Console.WriteLine("> " + line);
				var error = Run(scene, line);
				// A rejected command prints its message and lets no time pass, so the scene stays
				// as it was.
				if (error != null)
				{
					Console.WriteLine(error);
					continue;
				}
				Host.Seconds(COMMAND_TIME);
				Console.WriteLine(scene.Status);
			}
		}

		/// <summary>
		/// Runs one command; returns what does not fit, or null.
		/// </summary>
		private static string Run(Scene scene, string line)
		{
			// Splits into at most two parts, the command word and the rest, so "dev a b" has the
			// argument "a b".
			var words = line.Split(' ', 2);
			var argument = words.Length > 1 ? words[1].Trim() : null;
			// TryParse gives false for a null argument, so a bare command has no number.
			var hasNumber = float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out var number);
			// Only dev takes words; any other command whose argument is not a number is refused
			// here, while "tap 5" passes and the 5 is dropped.
			if (argument != null && !hasNumber && words[0] != "dev")
				return "not a number: " + argument;
			// The cast cuts toward zero, so "2.7" picks 2 and "-0.5" picks 0; wait reads the float
			// itself instead.
			int? index = hasNumber ? (int)number : (int?)null;
			switch (words[0])
			{
				case "tap":
					scene.Tap();
					return null;
				case "land":
				case "under":
					// Any platform fits a landing; under makes Land touch the platform from below.
					return Contact(scene, index, p => true, words[0], p => scene.Land(p, words[0] == "under"));
				case "spikes":
					// A platform fits when either kind of spikes lies on it; the hit goes to the
					// first of them that Augments returns.
					return Contact(scene, index, p => scene.Augments(p, Placement.Augment.SPIKES, Placement.Augment.FLAT_SPIKES).Any(), "spikes",
						p => scene.HitSpikes(scene.Augments(p, Placement.Augment.SPIKES, Placement.Augment.FLAT_SPIKES)[0]));
				case "heart":
					return Contact(scene, index, p => scene.Augments(p, Placement.Augment.HEART).Any(), "heart", p => scene.PassHeart(scene.Augments(p, Placement.Augment.HEART)[0]));
				case "miss":
					if (!scene.Flying)
						return "the tip is not flying";
					scene.Miss();
					return null;
				case "corner":
					if (index == null || index < 0 || index >= scene.Corners.Length)
						return "corner takes the index of a corner, 0 to " + (scene.Corners.Length - 1);
					var corner = scene.Corners[index.Value];
					// Only a corner that has a child circle collider marked as a trigger is
					// accepted; the message calls every other corner not concave.
					if (!corner.GetComponentsInChildren<CircleCollider2D>().Any(c => c.isTrigger))
						return "corner " + index + " is not a concave corner";
					if (!scene.Flying)
						return "the tip is not flying";
					// The tip leaves the corner at the same position where it enters, the corner's
					// own.
					scene.PassCorner(corner, corner.Position);
					return null;
				case "next":
					Publisher.Next();
					return null;
				case "restart":
					Publisher.Restart();
					return null;
				case "bonus":
					Publisher.Bonus();
					return null;
				case "revive":
					Publisher.Continue();
					return null;
				case "window":
					// The overlay's state is read while the Settings window is open, and then the
					// window closes again.
					Publisher.OpenWindow("Settings");
					Console.WriteLine("shadow overlay " + (scene.ShadowDisplay.activeSelf ? "shown" : "hidden"));
					Publisher.CloseWindow();
					return null;
				case "quitbutton":
					Publisher.HideQuitButton();
					Console.WriteLine("quit button " + (scene.QuitButton.activeSelf ? "shown" : "hidden"));
					return null;
				case "dev":
					// dev passes its raw text on; a false result means there is no action of that
					// name.
					return Publisher.RunDevAction(argument) ? null : "no dev action " + argument;
				case "wait":
					if (!hasNumber)
						return "wait takes seconds";
					Host.Seconds(number);
					return null;
				default:
					return "unknown command: " + line;
			}
		}

		/// <summary>
		/// A contact with platform N, or with the next platform after the tip's that fits.
		/// </summary>
		private static string Contact(Scene scene, int? index, Func<Placement, bool> fits, string what, Action<Placement> contact)
		{
			var platforms = scene.Platforms;
			if (index != null && (index < 0 || index >= platforms.Count))
				return "no platform " + index + "; platforms are 0 to " + (platforms.Count - 1);
			// The search starts after the platform the tip stands on.
			var from = scene.Tip.CurrentPlatform.Index;
			// With no index, platforms are tried in ring order from the next one: with 5 platforms
			// and the tip on 3, the order is 4, 0, 1, 2 and last 3 itself.
			var platform = index != null ? platforms[index.Value]
				: Enumerable.Range(1, platforms.Count).Select(i => platforms[(from + i) % platforms.Count]).FirstOrDefault(fits);
			// A given index is checked with fits too, and the flying check comes after, so a wrong
			// platform is reported even while the tip rests.
			if (platform == null || !fits(platform))
				return "no " + what + " on " + (index == null ? "any platform" : "platform " + index);
			if (!scene.Flying)
				return "the tip is not flying";
			contact(platform);
			return null;
		}
	}
}
