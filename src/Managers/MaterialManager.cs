/*
 * Material-valued manager asset, created from the Custom/Managers asset menu.
 */
using HetiUtils.Management;
using UnityEngine;

namespace ShapeWalker.Managers
{
	[CreateAssetMenu(fileName = "MaterialManager", menuName = "Custom/Managers/MaterialManager")]
	public class MaterialManager : ManagerBase<Material>
	{
	}
}
