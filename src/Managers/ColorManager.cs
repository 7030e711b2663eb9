/*
 * Color-valued manager asset, created from the Custom/Managers asset menu.
 */
using HetiUtils.Management;
using UnityEngine;

namespace ShapeWalker.Managers
{
	[CreateAssetMenu(fileName = "ColorManager", menuName = "Custom/Managers/ColorManager")]
	public class ColorManager : ManagerBase<Color>
	{
	}
}
