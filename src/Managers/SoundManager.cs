using System;
using HetiUtils.Management;
using UnityEngine;

namespace ShapeWalker.Managers
{
	using HApi = HFramework.API.HApi;

	[CreateAssetMenu(fileName = "SoundManager", menuName = "Custom/Managers/SoundManager")]
	public class SoundManager : ManagerBase<AudioClip>
	{
		/// <summary>
		/// Returns null when no clip is set for the key; if the HApi call throws, the shared
		/// SoundPlayer source is used instead.
		/// </summary>
		public static AudioSource Play(Enum sound)
		{
			AudioClip clip = Get(sound);
			AudioSource source = null;
			if (clip == null)
				return null;
			try
			{
				source = HApi.Gameplay.PlaySfx(clip);
			} catch (Exception)
			{
				source = SoundPlayer.GetSource(clip);
				source.Play();
			}
			// Sets pitch to 1 plus or minus up to 0.05, so repeated sounds vary a little.
			source.pitch = 1f + (UnityEngine.Random.value - .5f) * .1f;
			return source;
		}
	}
}
