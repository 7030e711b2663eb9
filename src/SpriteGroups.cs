/*
 * Holds one colour and the sprite renderers it belongs to; SetColour stores the colour and writes
 * it to every listed sprite at once.
 */
using System;
using UnityEngine;

namespace ShapeWalker
{
	/// <summary>
	/// Colours a platform's sprites together.
	/// </summary>
	public class SpriteGroups : MonoBehaviour
	{
		[Serializable]
		public class SpriteGroup
		{
			public Color colour;
			public SpriteRenderer[] sprites;
		}

		public SpriteGroup spriteGroup;

		public void SetColour(Color colour)
		{
			spriteGroup.colour = colour;
			foreach (var sprite in spriteGroup.sprites)
				sprite.color = colour;
		}
	}
}
