/*
 * Connects gameplay to the HApi service layer: level loads, bottom-bar buttons, rewarded ads,
 * music, sounds, analytics and developer level-skip actions. ShapeManager calls Initialize with
 * its instance, which wires next and restart to loading the next level; Start subscribes the
 * remaining handlers to static events of Walker, Tip, BottomBar and HeartCollectible. The heart
 * and health handlers are kept in locals so OnDestroy can remove those exact delegates.
 */
using System;
using HetiUtils.Management;
using UnityEngine;
using AnalyticsParamData = HFramework.API.AnalyticsParamData;
using AnalyticsServiceType = HFramework.API.AnalyticsServiceType;
using HFramework.GameplayUI.BottomMenu;
using HFramework.GameplayUI.Config;

namespace ShapeWalker.HApi
{
	using HApi = HFramework.API.HApi;

	public class HApiMediator : MonoBehaviour
	{
		enum Music
		{
			MUSIC,
			BUTTON,
		}

		static HApiMediator()
		{
			// Registers the MUSIC and BUTTON clip keys with the audio manager before any instance
			// uses them.
			ManagerBase<AudioClip>.Demand(ManagerUnityHook.KeyCollectionFromEnum<Music>());
		}

		[SerializeField]
		private BottomBar bottomBar;

		/// <summary>
		/// Starts with an empty handler so OnDestroy can invoke it without a null check; Start adds
		/// unsubscribe actions to it.
		/// </summary>
		private event Action OnDestroyed = () => { };

		private ShapeManager manager;

		private static AnalyticsParamData CurrentHealthAnalyticsParameter
		{
			get
			{
				// Built on each read, so it reports the health at that moment.
				return new AnalyticsParamData("lives", Walker.TotalHealth);
			}
		}

		private void Awake()
		{
			ShapeManager.RequireInstance += Initialize;
		}

		private void Initialize(ShapeManager manager)
		{
			this.manager = manager;
			BottomBar.OnNextClick += manager.LoadNextLevel;
			BottomBar.OnRestart += manager.LoadNextLevel;
			
			AddDebugButtons();
		}

		private void Start()
		{
			ShapeManager.OnBeforeLevelLoad += ReportNewLevel;

			Tip.OnFinish += HApi.Gameplay.EndLevel;

			BottomBar.OnBonusHeartsAdRequested += TryProvideAd;
			BottomBar.OnBonusHeartsAdDisplayed += ShowAd;

			Walker.OnPlayerLost += () =>
			{
				HApi.Gameplay.LoseGame();
			};

			HApi.Gameplay.OnGameContinue += Walker.Instance.ContinueRevived;
			HApi.Gameplay.OnGameContinue += bottomBar.HideButtons;

			HApi.Gameplay.PlayMusic(ManagerBase<AudioClip>.Get(Music.MUSIC));

			var removeAds = Resources.FindObjectsOfTypeAll<RemoveAdsBottomButton>()[0];
			// The initial value comes from config, but each bar show overwrites it with whether
			// the button was actually active.
			bool shouldShowRemoveAds =
				HApi.Utils.GetConfig<GameplayUIVisibilityConfig>()
					.GetElementVisibilityByType(GameplayUIElementType.RemoveAdsButton)
					.GetData()
					.IsVisibleGameplay;
			// The remove-ads button is hidden while the bottom bar is up and shown again on hide
			// only if it had been active.
			BottomBar.OnShow += () =>
			{
				shouldShowRemoveAds = removeAds.gameObject.activeSelf;
				if(shouldShowRemoveAds)
					removeAds.Hide(0f, true);
			};

			BottomBar.OnHide += () =>
			{
				if(shouldShowRemoveAds)
					removeAds.Show(0f, true);
			};

			BottomBar.OnRestart += () => HApi.Gameplay.StartGame();
			BottomBar.OnRestart += PlayButtonSound;
			BottomBar.OnNextClick += PlayButtonSound;

			// SendBonusEnabledEvent unsubscribes itself, so the enabled event goes out at most
			// once per mediator.
			BottomBar.OnBonusShow += SendBonusEnabledEvent;
			BottomBar.OnBonusHeartsAdDisplayed += a => SendBonusClickedEvent();
			BottomBar.OnBonusEnd += Walker.AddBonusHealth;
			BottomBar.OnBonusEnd += SendBonusVideoFinishedEvent;

			Action<HeartCollectible> heartCollection = hc => SendLifeEvent(true);
			HeartCollectible.OnHeartCollected += heartCollection;
			OnDestroyed += () => HeartCollectible.OnHeartCollected -= heartCollection;

			Action<int, bool> healthAction = OnHealthChanged;
			Walker.OnHealthChanged += healthAction;
			OnDestroyed += () => Walker.OnHealthChanged -= healthAction;
		}

		private void OnHealthChanged(int delta, bool isReset)
		{
			// Resets and gains send nothing; a zero or negative non-reset change counts as a lost
			// life.
			if (isReset)
				return;
			if (delta > 0)
				return;

			SendLifeEvent(false);
		}

		private void OnDestroy()
		{
			OnDestroyed();
			OnDestroyed = null;
		}

		private void ShowAd(Action<bool> callback)
		{
			PlayButtonSound();
			// The ad result is passed straight on to the bottom bar's callback.
			HApi.Utils.ShowCustomRewardAd(success => callback(success));
		}

		private void PlayButtonSound()
		{
			HApi.Gameplay.PlaySfx(ManagerBase<AudioClip>.Get(Music.BUTTON));
		}

		private void TryProvideAd(Action<bool> callback)
		{
			// Answers the bottom bar at once with whether a rewarded ad is ready.
			callback(HApi.Utils.IsCustomRewardAdReady());
		}

		private void ReportNewLevel()
		{
			HApi.Gameplay.SetCurrentLevel(ShapeManager.CurrentShapeIndex);
			HApi.Gameplay.NewLevel(() => { });
		}

		private void AddDebugButtons()
		{
			HApi.Development.AddCustomDevAction("SKIP", SkipLevel, "Skip");
			foreach (var pair in manager.LevelNames)
			{
				// Adds one entry per level name; each lambda captures its own pair, so it jumps to
				// that level's index.
				HApi.Development.AddCustomDevAction(pair.Key, () => SkipLevel(pair.Value), "Level select");
			}
		}

		private void SendLifeEvent(bool gain)
		{
			HApi.Utils.SendAnalyticsEvent(gain ? "life_gained" : "life_lost", AnalyticsServiceType.HBI, new AnalyticsParamData("st1", "gameplay"), CurrentHealthAnalyticsParameter);
		}

		private void SendBonusVideoFinishedEvent(bool success)
		{
			HApi.Utils.SendAnalyticsEvent("add_life_finished", AnalyticsServiceType.HBI, new AnalyticsParamData("st1", "bonus"), new AnalyticsParamData("lives", Walker.GetResettedHealth() + Walker.BonusHealth));
		}

		private void SendBonusClickedEvent()
		{
			HApi.Utils.SendAnalyticsEvent("add_life_clicked", AnalyticsServiceType.HBI, new AnalyticsParamData("st1", "bonus"), new AnalyticsParamData("args", "<add_life_video_available = true>"), CurrentHealthAnalyticsParameter);
		}

		private void SendBonusEnabledEvent()
		{
			BottomBar.OnBonusShow -= SendBonusEnabledEvent;
			HApi.Utils.SendAnalyticsEvent("add_life_enabled", AnalyticsServiceType.HBI, new AnalyticsParamData("st1", "bonus"), CurrentHealthAnalyticsParameter);
		}

		private void SkipLevel(int index)
		{
			manager.ForceJumpLevel(index);
		}

		private void SkipLevel()
		{
			manager.ForceLoadNextLevel();
		}
	}
}
