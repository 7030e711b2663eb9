/*
 * Plays sound effects in response to Tip and Walker events and exposes its single AudioSource as a
 * fallback for SoundManager, which gets it back with the requested clip assigned.
 */
using HetiUtils.Management;
using UnityEngine;

namespace ShapeWalker.Managers
{
	public class SoundPlayer : MonoBehaviour
	{
		private enum SoundName
		{
			COLLISION_PLATFORM,
			HEALTH_UP,
			HEALTH_DOWN,
			FINISH,
		}

		[SerializeField]
		private AudioSource source;
		private static SoundPlayer instance;

		static SoundPlayer()
		{
			ManagerBase<AudioClip>.Demand(ManagerUnityHook.KeyCollectionFromEnum<SoundName>());
		}

		public static AudioSource GetSource(AudioClip clip)
		{
			instance.source.clip = clip;
			
			return instance.source;
		}

		private void Awake()
		{
			// GetSource reads this static instance, so it depends on this Awake having run.
			instance = this;
		}

		private void Start()
		{
			Tip.OnSuccessFallComplete += a => SoundManager.Play(SoundName.COLLISION_PLATFORM);
			Tip.OnFinish += () => SoundManager.Play(SoundName.FINISH);
			Walker.OnHealthChanged += (dir, reset) =>
			{
				if (reset)
					return;
				SoundManager.Play(dir > 0 ? SoundName.HEALTH_UP : SoundName.HEALTH_DOWN);
			};
		}
	}
}
