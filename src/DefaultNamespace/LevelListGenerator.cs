/*
 * On start, gathers every level title into the serialized output field as comma-terminated text,
 * such as "A,B,", logging untitled levels but still appending them.
 */
using System.Collections.Generic;
using ShapeWalker.Editor;
using UnityEngine;
using HFramework.Utils.Extensions;

namespace DefaultNamespace
{
	public class LevelListGenerator : MonoBehaviour
	{
		[SerializeField]
		private List<ShapeData> levels;
		[SerializeField]
		private string output;
		
		private void Start()
		{
			output = string.Empty;
			foreach (ShapeData level in levels)
			{
				if (level.Title.IsNullOrEmpty())
				{
					Debug.LogError("Level " + level.name + " has no title");
				}
				output += level.Title + ",";
			}
		}
	}
}
