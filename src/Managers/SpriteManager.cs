/*
 * Sprite-valued manager asset, created from the Custom/Managers asset menu.
 */
using HetiUtils.Management;
using UnityEngine;

namespace ShapeWalker.Managers
{
	[CreateAssetMenu(fileName = "SpriteManager", menuName = "Custom/Managers/SpriteManager")]
	public class SpriteManager : ManagerBase<Sprite>
	{
	}
}
