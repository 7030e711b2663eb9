/*
 * Stores one editable shape as a Unity asset: a title, a closed ring of corner points, each with
 * its own rounding radius, and an array of placement records. A new asset starts as a three-point
 * triangle. The resize methods let an editor grow or shrink either array in place.
 */
using System;
using UnityEngine;

namespace ShapeWalker.Editor {
	[CreateAssetMenu(fileName = "ShapeData", menuName = "Custom/ShapeData")]
	public class ShapeData : ScriptableObject {
		[SerializeField] private string title;
		[SerializeField] private Point[] points = { new Point() { Position = new Vector2(-1f, 0f) }, new Point() { Position = new Vector2(0f, 1f) }, new Point() { Position = new Vector2(1f, 0f) } };
		[SerializeField] private Placement.PlacementData[] placements = new Placement.PlacementData[0];

		[Serializable]
		public struct Point {
			[SerializeField] private Vector2 position;
			[SerializeField] private float radius;

			public Vector2 Position { get { return position; } set { position = value; } }
			public float Radius { get { return radius; } set { radius = value; } }
		}

		public Point[] Points {
			get { return points; }
			set { points = value; }
		}

		public Placement.PlacementData[] Placements {
			get { return placements; }
			set { placements = value; }
		}

		public string Title {
			get { return title; }
			set { title = value; }
		}

		/// <summary>
		/// Array.Resize keeps the leading entries; added points get a zero position and zero
		/// radius.
		/// </summary>
		public void ResizePoints(int size) {
			Array.Resize(ref points, size);
		}

		public void ResizePlacements(int size) {
			Array.Resize(ref placements, size);
		}
	}
}
