using System.Collections.Generic;
using UnityEngine;

namespace ShapeWalker
{
	/// <summary>
	/// The walker's line: points run from the tail (index 0, at the tip) back to the anchor (the
	/// last point), and are shown on the LineRenderer after each change.
	/// </summary>
	public class Line : MonoBehaviour
	{
		[SerializeField] private LineRenderer lineRenderer;

		private readonly List<Vector3> points = new List<Vector3>();

		public Vector3[] GetPoints() => points.ToArray();

		public Vector3? GetPoint(int index) => index < points.Count ? points[index] : (Vector3?)null;

		/// <summary>
		/// Starts over with the tail and the anchor both at the position.
		/// </summary>
		public void Restart(Vector3 position)
		{
			points.Clear();
			points.Add(position);
			points.Add(position);
			Show();
		}

		public void MoveTail(Vector3 position)
		{
			points[0] = position;
			Show();
		}

		/// <summary>
		/// Keeps the tail's position as a point of its own, right next to the tail.
		/// </summary>
		public void KeepTail()
		{
			points.Insert(1, points[0]);
			Show();
		}

		/// <summary>
		/// Drops the point next to the tail and returns the new point at index 2; null when there
		/// is none, or when the line has fewer than three points.
		/// </summary>
		public Vector3? ProgressTail()
		{
			if (points.Count < 3)
				return null;
			points.RemoveAt(1);
			Show();
			return GetPoint(2);
		}

		private void Show()
		{
			lineRenderer.positionCount = points.Count;
			lineRenderer.SetPositions(points.ToArray());
		}
	}
}
