/*
 * Before each level loads, switches every listed manager to preset level / changeEvery %
 * presetCount; changeEvery 5 and presetCount 3 give preset 1 for level 7.
 */
using System.Collections.Generic;
using HetiUtils.Management;
using UnityEngine;

namespace ShapeWalker.Managers
{
	public class PresetSwitcher : MonoBehaviour
	{
		[SerializeField]
		private List<ManagerPresets> presetManagers;
		[SerializeField]
		private int changeEvery;
		[SerializeField]
		private int presetCount;

		private void Start()
		{
			ShapeManager.OnBeforeLevelLoad += CheckPresetChange;
		}

		private void CheckPresetChange()
		{
			var index = ShapeManager.CurrentShapeIndex / changeEvery % presetCount;
			foreach (var manager in presetManagers)
			{
				manager.UsePreset(index);
			}
		}
	}
}
