// Replacement of the manager utilities (HetiUtils.Management, HetiUtils.Helpers): keyed values in
// presets of a ScriptableObject asset, members the game calls only.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HetiUtils.Management
{
	public abstract class ManagerPresets : ScriptableObject
	{
		public abstract void UsePreset(int index);
	}

	/// <summary>
	/// Values by key, one set per preset; the asset enabled last is the one Get reads.
	/// </summary>
	public class ManagerBase<T> : ManagerPresets
	{
		[Serializable]
		public class Entry
		{
			public string key;
			public T value;
		}

		[Serializable]
		public class Preset
		{
			public Entry[] values = new Entry[0];
		}

		private static readonly HashSet<string> demanded = new HashSet<string>();
		private static ManagerBase<T> loaded;

		public Preset[] presets = new Preset[0];
		[SerializeField] private int activePreset;

		public static void Demand(IEnumerable<string> keys) => demanded.UnionWith(keys);

		/// <summary>
		/// The value of a registered key in the active preset; default when there is none.
		/// </summary>
		public static T Get(Enum key)
		{
			var name = key.ToString();
			if (loaded == null || !demanded.Contains(name) || loaded.activePreset >= loaded.presets.Length)
				return default;
			var entry = loaded.presets[loaded.activePreset].values.FirstOrDefault(e => e.key == name);
			return entry == null ? default : entry.value;
		}

		public override void UsePreset(int index) => activePreset = index;

		private void OnEnable() => loaded = this;
	}

	public static class ManagerUnityHook
	{
		public static IEnumerable<string> KeyCollectionFromEnum<TEnum>() where TEnum : Enum => Enum.GetNames(typeof(TEnum));
	}
}

namespace HetiUtils.Helpers
{
	public static class FloatExtensions
	{
		/// <summary>
		/// Maps 0..1 to -1..1 along half a cosine.
		/// </summary>
		public static float CosinusHalfMapper(this float value) => -Mathf.Cos(value * Mathf.PI);
	}
}
