// A plain stand-in for the publisher's SDK (HFramework): no ads, analytics or UI of its own;
// every call prints one line.
using System;
using System.Collections.Generic;
using System.Globalization;
using HFramework.API;
using HFramework.GameplayUI.BottomMenu;
using HFramework.GameplayUI.Content;
using HFramework.Strange;
using HFramework.Windows;
using UnityEngine;

namespace HFramework.API
{
	public enum AnalyticsServiceType
	{
		HBI,
	}

	public class AnalyticsParamData
	{
		private readonly string text;

		public AnalyticsParamData(string key, object value)
		{
			text = string.Format(CultureInfo.InvariantCulture, "{0}={1}", key, value);
		}

		public override string ToString()
		{
			return text;
		}
	}

	public static class HApi
	{
		private static string Name(UnityEngine.Object o)
		{
			return o == null ? "null" : o.name;
		}

		public static class Gameplay
		{
			private static AudioSource source;

			public static event Action OnGameContinue;

			public static void StartGame()
			{
				Console.WriteLine("HApi.Gameplay.StartGame()");
				BottomBar.Raise(BottomBar.Hide);
			}

			public static void EndLevel()
			{
				Console.WriteLine("HApi.Gameplay.EndLevel()");
				BottomBar.Raise(BottomBar.Show);
			}

			public static void LoseGame()
			{
				Console.WriteLine("HApi.Gameplay.LoseGame()");
				BottomBar.Raise(BottomBar.Show);
			}

			public static void SetCurrentLevel(int level)
			{
				Console.WriteLine("HApi.Gameplay.SetCurrentLevel(" + level + ")");
			}

			// No interstitial, so the level goes on at once.
			public static void NewLevel(Action onDone)
			{
				Console.WriteLine("HApi.Gameplay.NewLevel()");
				onDone?.Invoke();
			}

			public static void PlayMusic(AudioClip clip)
			{
				Console.WriteLine("HApi.Gameplay.PlayMusic(" + Name(clip) + ")");
			}

			public static AudioSource PlaySfx(AudioClip clip)
			{
				Console.WriteLine("HApi.Gameplay.PlaySfx(" + Name(clip) + ")");
				if (Publisher.AudioFails)
					throw new InvalidOperationException("HApi.Gameplay.PlaySfx: audio fails (set by the host)");
				// A scene clear destroys the source; a new one is made on the next call.
				if (source == null)
					source = new GameObject("HApi Sfx").AddComponent<AudioSource>();
				source.clip = clip;
				source.pitch = 1;
				source.Play();
				return source;
			}

			internal static void Continue()
			{
				OnGameContinue?.Invoke();
			}

			internal static void Clear()
			{
				OnGameContinue = null;
			}
		}

		public static class Utils
		{
			public static void SendAnalyticsEvent(string name, AnalyticsServiceType type, params AnalyticsParamData[] data)
			{
				string args = name + ", " + type;
				foreach (AnalyticsParamData d in data ?? new AnalyticsParamData[0])
					args += ", " + d;
				Console.WriteLine("HApi.Utils.SendAnalyticsEvent(" + args + ")");
			}

			private static Action<bool> adWatched;

			// The rewarded ad is always ready and always watched, once the host has shown it.
			public static void ShowCustomRewardAd(Action<bool> onDone)
			{
				Console.WriteLine("HApi.Utils.ShowCustomRewardAd()");
				adWatched = onDone;
			}

			internal static void FinishAd()
			{
				var done = adWatched;
				adWatched = null;
				done?.Invoke(true);
			}

			public static bool IsCustomRewardAdReady()
			{
				Console.WriteLine("HApi.Utils.IsCustomRewardAdReady()");
				return true;
			}

			public static T GetConfig<T>() where T : new()
			{
				Console.WriteLine("HApi.Utils.GetConfig(" + typeof(T).Name + ")");
				return new T();
			}
		}

		public static class Development
		{
			internal static readonly Dictionary<string, Action> Actions = new Dictionary<string, Action>();

			public static void AddCustomDevAction(string name, Action action, string category)
			{
				Console.WriteLine("HApi.Development.AddCustomDevAction(" + name + ", " + category + ")");
				Actions[name] = action;
			}
		}
	}
}

namespace HFramework.GameplayUI
{
	public class GameplayUIContextView : MonoBehaviour
	{
	}
}

namespace HFramework.GameplayUI.BottomMenu
{
	public class BottomBar : MonoBehaviour
	{
		public static event Action OnShow, OnHide, OnRestart, OnNextClick, OnBonusShow;
		public static event Action<Action<bool>> OnBonusHeartsAdRequested, OnBonusHeartsAdDisplayed;
		public static event Action<bool> OnBonusEnd;

		// Events can only be raised here, so the SDK and the host pick one by these keys.
		internal const int Show = 0, Hide = 1, Restart = 2, Next = 3, Bonus = 4;

		public void HideButtons()
		{
			Console.WriteLine("BottomBar.HideButtons()");
			OnHide?.Invoke();
		}

		internal static void Raise(int which)
		{
			switch (which)
			{
				case Show: OnShow?.Invoke(); break;
				case Hide: OnHide?.Invoke(); break;
				case Restart: OnRestart?.Invoke(); break;
				case Next: OnNextClick?.Invoke(); break;
				case Bonus:
					OnBonusShow?.Invoke();
					OnBonusHeartsAdRequested?.Invoke(ready =>
					{
						if (ready)
							OnBonusHeartsAdDisplayed?.Invoke(result => OnBonusEnd?.Invoke(result));
					});
					break;
			}
		}

		internal static void Clear()
		{
			OnShow = OnHide = OnRestart = OnNextClick = OnBonusShow = null;
			OnBonusHeartsAdRequested = OnBonusHeartsAdDisplayed = null;
			OnBonusEnd = null;
		}
	}

	public class RemoveAdsBottomButton : MonoBehaviour
	{
		public void Show(float duration, bool instant)
		{
			Set(true, duration, instant);
		}

		public void Hide(float duration, bool instant)
		{
			Set(false, duration, instant);
		}

		private void Set(bool show, float duration, bool instant)
		{
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "RemoveAdsBottomButton.{0}({1}, {2})", show ? "Show" : "Hide", duration, instant ? "true" : "false"));
			gameObject.SetActive(show);
		}
	}
}

namespace HFramework.GameplayUI.Content
{
	public class QuitButton : MonoBehaviour
	{
		public event Action OnHide;

		internal void Hide()
		{
			gameObject.SetActive(false);
			OnHide?.Invoke();
		}
	}
}

namespace HFramework.GameplayUI.Config
{
	public enum GameplayUIElementType
	{
		RemoveAdsButton,
	}

	public class GameplayUIVisibilityConfig
	{
		public GameplayUIElementVisibility GetElementVisibilityByType(GameplayUIElementType type)
		{
			return new GameplayUIElementVisibility();
		}
	}

	public class GameplayUIElementVisibility
	{
		public GameplayUIVisibilityData GetData()
		{
			return new GameplayUIVisibilityData();
		}
	}

	public class GameplayUIVisibilityData
	{
		public bool IsVisibleGameplay => true;
	}
}

namespace HFramework.Strange
{
	public class HContext
	{
		private static readonly Dictionary<Type, HContext> contexts = new Dictionary<Type, HContext>();

		public readonly InjectionBinder injectionBinder = new InjectionBinder();

		public static T GetContext<T>() where T : HContext, new()
		{
			HContext context;
			if (!contexts.TryGetValue(typeof(T), out context))
				contexts[typeof(T)] = context = new T();
			return (T)context;
		}
	}

	public class InjectionBinder
	{
		public T GetInstance<T>()
		{
			if (typeof(T) != typeof(IWindowModel))
				throw new InvalidOperationException("InjectionBinder: no binding for " + typeof(T).Name);
			return (T)(object)HFramework.Publisher.Windows;
		}
	}
}

namespace HFramework.Windows
{
	public interface IWindowModel
	{
		event Action<Window> OnWindowShow, OnWindowHide;
	}

	public class Window
	{
		public readonly string Name;

		public Window(string name)
		{
			Name = name;
		}
	}
}

namespace HFramework.Windows.Context
{
	public class WindowContext : HContext
	{
	}
}

namespace HFramework.Utils.Extensions
{
	public static class StringExtensions
	{
		public static bool IsNullOrEmpty(this string s)
		{
			return string.IsNullOrEmpty(s);
		}
	}
}

namespace HFramework
{
	// Plays the publisher's buttons and services for the start program and the tests.
	public static class Publisher
	{
		private class WindowModel : IWindowModel
		{
			public event Action<Window> OnWindowShow, OnWindowHide;

			public void Raise(Window window, bool show)
			{
				(show ? OnWindowShow : OnWindowHide)?.Invoke(window);
			}

			public void Clear()
			{
				OnWindowShow = OnWindowHide = null;
			}
		}

		private static readonly WindowModel windows = new WindowModel();
		private static Window open;

		internal static IWindowModel Windows => windows;

		public static bool AudioFails;

		public static void Next()
		{
			Console.WriteLine("BottomBar: next");
			BottomBar.Raise(BottomBar.Next);
			// The bar closes when its next button is pressed.
			BottomBar.Raise(BottomBar.Hide);
		}

		public static void Restart()
		{
			Console.WriteLine("BottomBar: restart");
			BottomBar.Raise(BottomBar.Restart);
		}

		public static void Bonus()
		{
			Console.WriteLine("BottomBar: bonus");
			BottomBar.Raise(BottomBar.Bonus);
			HApi.Utils.FinishAd();
		}

		public static void Continue()
		{
			Console.WriteLine("HApi: continue");
			HApi.Gameplay.Continue();
		}

		public static void HideQuitButton()
		{
			Console.WriteLine("QuitButton: hide");
			UnityEngine.Object.FindObjectOfType<QuitButton>()?.Hide();
		}

		public static void OpenWindow(string name)
		{
			Console.WriteLine("Window: show " + name);
			open = new Window(name);
			windows.Raise(open, true);
		}

		// Hides the window opened last.
		public static void CloseWindow()
		{
			Window window = open ?? new Window("");
			Console.WriteLine("Window: hide " + window.Name);
			open = null;
			windows.Raise(window, false);
		}

		public static bool RunDevAction(string name)
		{
			Action action = null;
			if (name != null)
				HApi.Development.Actions.TryGetValue(name, out action);
			Console.WriteLine("Dev action: " + name + (action == null ? " (none)" : ""));
			if (action == null)
				return false;
			action();
			return true;
		}

		public static void Reset()
		{
			Console.WriteLine("Publisher: reset");
			BottomBar.Clear();
			HApi.Gameplay.Clear();
			windows.Clear();
			open = null;
			HApi.Development.Actions.Clear();
			AudioFails = false;
		}
	}
}
