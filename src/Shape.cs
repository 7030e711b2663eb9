/*
 * Turns a ShapeData asset into a playable rounded outline. Each corner is replaced by the two
 * points where a circle of its radius touches the adjacent edges. The resulting ring of 2n points
 * feeds the collider, the triangulated mesh and the perimeter. Vertex and obstacle children are
 * pooled to match the data counts. Each placement gets its record, is put on the outline and is
 * sorted. Assigning a different Data asset runs the full rebuild, and the later steps read the
 * shapePoints filled by the first step.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ShapeWalker.Editor;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ShapeWalker {
	public class Shape : MonoBehaviour {
		[SerializeField] private Transform path;
		[SerializeField] private Transform obstaclesContainer;
		[SerializeField] private PolygonCollider2D polygonCollider;
		[SerializeField] private UnityEngine.Object obstaclePrefab;
		[SerializeField] private UnityEngine.Object vertexPrefab;
		[SerializeField] private CompositeCollider2D inside;
		[SerializeField] private Transform circleContainer;
		[SerializeField] private MeshFilter meshFilter;

		[HideInInspector]
		[SerializeField]
		private ShapeData data;

		/// <summary>
		/// For corner i, index 2i is the tangent point on the incoming edge and 2i+1 the one on the
		/// outgoing edge.
		/// </summary>
		private Vector2[] shapePoints;
		private List<Placement> placements = new List<Placement>();
		private List<Placement> activePlacements;

		/// <summary>
		/// ShadowCamera.GenerateShadow reads this slot's Bounds.
		/// </summary>
		public static Shape Current { get; set; }

		public ShapeData Data {
			get { return data; }
			set {
				// Reassigning the same asset skips the rebuild.
				var dataChanged = data != value;
				data = value;

				if(dataChanged)
					CreateFromData();
			}
		}

		public List<Placement> Placements => activePlacements;

		public Placement.PlacementData[] PlacementData => data.Placements;

		public Bounds Bounds { get; private set; }
		public Placement StartPoint { get; private set; }
		public Placement FinishPoint { get; private set; }
		public float Perimeter { get; private set; }

		/// <summary>
		/// Example: AbsMod(-1, 5) turns -1 into 4, where plain % would return -1.
		/// </summary>
		public static int AbsMod(int x, int m) {
			int r = x % m;
			return r < 0 ? r + m : r;
		}

		public void CreateFromData() {
			RecreateVertices();
			DrawMesh();
			RepositionObjects();
			CalculatePerimeter();
		}

		public void RepositionObjects() {
			// Inactive children are included, so obstacles pooled by an earlier rebuild are reused
			// in hierarchy order.
			placements = new List<Placement>(GetComponentsInChildren<Placement>(true));
			activePlacements = new List<Placement>();

			// Obstacles are regenerated first, because that may append placements and the loop
			// then indexes one per record.
			RegenerateObstacles();
			for(int i = 0; i < PlacementData.Length; ++i) {
				placements[i].Data = PlacementData[i];
				// A record flagged both finish and start counts as finish. If several records
				// share a flag, the last one wins.
				if(PlacementData[i].IsFinish)
					FinishPoint = placements[i];
				else if(PlacementData[i].IsStart)
					StartPoint = placements[i];
				placements[i].PutOnLine(shapePoints);
				activePlacements.Add(placements[i]);
			}
			SortData();
		}

		public float GetTraveledDistance(Placement first, Placement second) {
			// A placement on segment s lies on the straight edge from 2s+1 to 2(s+1). Corners are
			// measured by their chord. With four points, going from segment 0 to segment 2 sums
			// |M1−p2|, chord 1, edge p3→p4, chord 2 and |p5−M2|.
			if(first.Data.Segment == second.Data.Segment) {
				return Vector2.Distance(first.Middle, second.Middle);
			}

			int segment = NextSegment(first.Data.Segment);
			int nextSegment = NextSegment(segment);

			float distance = Vector2.Distance(first.Middle, shapePoints[segment * 2]);
			while(segment != second.Data.Segment) {
				distance += GetChampferDistance(segment);
				distance += GetSegmentDistance(segment, nextSegment);
				segment = nextSegment;
				nextSegment = NextSegment(nextSegment);
			}

			distance += GetChampferDistance(segment);
			distance += Vector2.Distance(second.Middle, shapePoints[segment * 2 + 1]);
			return distance;
		}

		private float GetSegmentDistance(int firstSegment, int secondSegment) {
			return Vector2.Distance(shapePoints[firstSegment * 2 + 1], shapePoints[secondSegment * 2]);
		}

		private float GetChampferDistance(int segment) {
			return Vector2.Distance(shapePoints[segment * 2], shapePoints[segment * 2 + 1]);
		}

		private int NextSegment(int segment) {
			// Wraps around, so with five points segment 4 is followed by 0.
			return (segment + 1) % data.Points.Length;
		}

		private void CalculatePerimeter() {
			Perimeter = 0f;
			// Starting from the last point, so the edge from it back to the first is added too.
			Vector2 prev = shapePoints[shapePoints.Length - 1];
			// Each corner contributes its chord rather than its arc length.
			foreach(var point in shapePoints) {
				Perimeter += Vector2.Distance(prev, point);
				prev = point;
			}
		}

		private void DrawMesh() {
			var triangulator = new UnifyCommunity.Triangulator(shapePoints);
			int[] tri = triangulator.Triangulate();
			var mesh = new Mesh() { vertices = shapePoints.Select(v => (Vector3)v).ToArray(), triangles = tri };
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			// The old mesh is destroyed so that rebuilds do not leave orphaned meshes behind.
			Destroy(meshFilter.mesh);
			meshFilter.mesh = mesh;
		}

		private void SortData() {
			if(activePlacements.Count == 0) return;

			activePlacements = activePlacements.OrderBy(o => o.Data, new Placement.PlacementData()).ToList();
		}

		private void RecreateVertices() {
			int length = data.Points.Length;

			shapePoints = new Vector2[length * 2];
			// The pool runs before the loop so that GetChild(i) exists for every point.
			RegenerateVertices();

			for(int i = 0; i < length; i++) {
				RecreateVertex(data.Points[AbsMod(i - 1, length)].Position, data.Points[i].Position, data.Points[AbsMod(i + 1, length)].Position, data.Points[i].Radius,
					circleContainer.GetChild(i).GetComponent<Vertex>(), i);
			}

			polygonCollider.SetPath(0, shapePoints);
			// Bounds come from the inside composite collider, not from the mesh.
			Bounds = inside.bounds;
		}

		private void RecreateVertex(Vector2 before, Vector2 point, Vector2 after, float radius, Vertex vertex, int index) {
			Vector2 toAfter = after - point;
			Vector2 toBefore = before - point;

			float halfAngle = Vector2.Angle(toBefore, toAfter) / 2f;
			float halfAngleRad = halfAngle * Mathf.Deg2Rad;

			// A circle tangent to both edges has its centre at r/sin(θ/2) along the bisector and
			// touches each edge r/tan(θ/2) from the corner. For a right angle with r = 1 this
			// gives about 1.414 and 1, and a zero radius leaves both points on the corner.
			float centreDistance = radius / Mathf.Sin(halfAngleRad);
			float tangentDistance = radius / Mathf.Tan(halfAngleRad);

			shapePoints[2 * index + 1] = point + toAfter.normalized * tangentDistance;
			shapePoints[2 * index] = point + toBefore.normalized * tangentDistance;

			bool isConvex = IsConvexEdge(before, point, after);
			// Vector2.Angle is unsigned, so convexity picks the rotation direction that puts the
			// centre on the bisector.
			Vector2 circlePoint = point + (Vector2)(Quaternion.Euler(0f,
				0f, halfAngle * (isConvex ? -1 : 1)) * toAfter.normalized * centreDistance);

			vertex.Setup(radius, isConvex, circlePoint);
		}

		private bool IsConvexEdge(Vector2 before, Vector2 point, Vector2 after) {
			Vector2 first = point - before;
			Vector2 faceNormal = new Vector2(-first.y, first.x);
			// The edge's left normal is dotted with the next edge. A negative value means a
			// clockwise turn, so every corner of the default triangle counts as convex.
			return Vector2.Dot(faceNormal, after - point) < 0f;
		}

		private void RegenerateObjects(int objectCount, int neededCount, Func<int, GameObject> selector, Action create) {
			int count = objectCount - neededCount;
			// Surplus objects are only deactivated. Otherwise the missing ones are created, and
			// create must append so that selector(i) finds the new object.
			if(count > 0) {
				for(int i = 0; i < objectCount; i++) {
					selector(i).SetActive(i < neededCount);
				}
			} else {
				for(int i = 0; i < neededCount; i++) {
					if(i >= objectCount) {
						create();
					}
					selector(i).SetActive(true);
				}
			}
		}

		private void RegenerateVertices() {
			Action create = () => {
				GameObject obj = Instantiate(vertexPrefab) as GameObject;
				// Parenting appends the new object as the last child, so GetChild(i) reaches it.
				obj.transform.SetParent(circleContainer);
			};
			RegenerateObjects(circleContainer.childCount, data.Points.Length, i => circleContainer.GetChild(i).gameObject, create);
		}

		private void RegenerateObstacles() {
			Action create = () => {
				GameObject obj = Instantiate(obstaclePrefab) as GameObject;
				obj.transform.SetParent(obstaclesContainer);
				placements.Add(obj.GetComponent<Placement>());
			};
			RegenerateObjects(placements.Count, PlacementData.Length, i => placements[i].gameObject, create);
		}

		private Mesh GetSafeArea(Placement placement) {
			// Builds a rectangle of RealLength along the placement's right axis, centred on Middle
			// and extending Walker.ArcRadius upward.
			var points = new Vector2[] {
				placement.Middle + (Vector2)placement.transform.right * placement.RealLength / -2f,
				placement.Middle + (Vector2)placement.transform.right * placement.RealLength / 2f,
				placement.Middle + (Vector2)placement.transform.right * placement.RealLength / 2f + (Vector2)placement.transform.up * Walker.ArcRadius,
				placement.Middle + (Vector2)placement.transform.right * placement.RealLength / -2f + (Vector2)placement.transform.up * Walker.ArcRadius,
			};
			var triangulator = new UnifyCommunity.Triangulator(points);
			var indices = triangulator.Triangulate();

			Mesh mesh = new Mesh {
				vertices = points.Select(v => (Vector3)v).ToArray(),
				triangles = indices
			};
			return mesh;
		}

		private void DrawDebugShapes() {

			foreach(var placement in placements) {
				// Includes inactive pooled placements, drawing a sphere offset by the x scale and
				// 0.2 upward.
				Gizmos.DrawWireSphere(placement.transform.position + placement.transform.right * placement.transform.localScale.x + placement.transform.up * .2f, Walker.ArcRadius);
			}
		}
	}
}
