// Replacement of the community Triangulator (UnifyCommunity.Triangulator): ear clipping.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnifyCommunity
{
	public class Triangulator
	{
		private const float Epsilon = 1e-6f;
		private readonly Vector2[] points;

		public Triangulator(Vector2[] points)
		{
			this.points = points ?? new Vector2[0];
		}

		// Triangles come out clockwise (Unity's front face) whatever the input winding.
		public int[] Triangulate()
		{
			var result = new List<int>();
			int n = points.Length;
			if (n < 3)
				return result.ToArray();
			float area = 0f;
			for (int k = 0; k < n; k++)
			{
				Vector2 p = points[k], q = points[(k + 1) % n];
				area += p.x * q.y - q.x * p.y;
			}
			float sign = area >= 0f ? 1f : -1f;
			var v = new List<int>(n);
			for (int k = 0; k < n; k++)
				v.Add(k);
			// Stops after a full lap without an ear, so bad input ends with a partial result.
			int i = 0, misses = 0;
			while (v.Count > 3 && misses < v.Count)
			{
				int count = v.Count;
				i %= count;
				int a = v[(i + count - 1) % count], b = v[i], c = v[(i + 1) % count];
				float cross = sign * Cross(points[a], points[b], points[c]);
				if (Math.Abs(cross) <= Epsilon)
				{
					// Repeated or collinear vertex: drop it, it adds no area.
					v.RemoveAt(i);
					misses = 0;
					continue;
				}
				if (cross < 0f || HasPointInside(v, a, b, c, sign))
				{
					i++;
					misses++;
					continue;
				}
				Add(result, a, b, c, sign);
				v.RemoveAt(i);
				misses = 0;
			}
			if (v.Count == 3 && Math.Abs(Cross(points[v[0]], points[v[1]], points[v[2]])) > Epsilon)
				Add(result, v[0], v[1], v[2], sign);
			return result.ToArray();
		}

		private static void Add(List<int> result, int a, int b, int c, float sign)
		{
			result.Add(a);
			result.Add(sign > 0f ? c : b);
			result.Add(sign > 0f ? b : c);
		}

		private static float Cross(Vector2 a, Vector2 b, Vector2 c)
		{
			return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
		}

		// Other vertices on or inside the ear block it; ones equal to its corners do not.
		private bool HasPointInside(List<int> v, int a, int b, int c, float sign)
		{
			Vector2 pa = points[a], pb = points[b], pc = points[c];
			foreach (int k in v)
			{
				Vector2 p = points[k];
				if (k == a || k == b || k == c || Same(p, pa) || Same(p, pb) || Same(p, pc))
					continue;
				if (sign * Cross(pa, pb, p) >= 0f && sign * Cross(pb, pc, p) >= 0f && sign * Cross(pc, pa, p) >= 0f)
					return true;
			}
			return false;
		}

		private static bool Same(Vector2 p, Vector2 q)
		{
			return p.x == q.x && p.y == q.y;
		}
	}
}
