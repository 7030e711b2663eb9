/*
 * Moves a target back along a path built from the line's points at a fixed speed, then invokes a
 * callback. Launch builds one bowed curve for lines of two or three points and an inflated,
 * uniformised path otherwise, then smooths it. Each frame the coroutine advances the target, pops
 * tail points while a raycast to the next one is clear, and drags the tail to the target.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace ShapeWalker
{
public class ReturnComputer : MonoBehaviour 
{
	const float RAYCAST_MARGIN = 0.2f;
	const float PATH_OFFSET = 1.15f;
	const float INFLATION_OFFSET = .3f;
	const int SMOOTH_CYCLES = 1;

	[SerializeField] LayerMask mask;
	[Range(5, 100)]
	[SerializeField] float travelSpeed = 15f;
	[SerializeField] Line line;
	[SerializeField] Transform target;

	private bool hasLinePoints = true;

	private Vector2 nextLinePoint;
	private Vector2 pathTarget;
	private Vector2 pathVelocity;
	private Vector2[] path;

	/// <summary>
	/// Reused by the coroutine on every frame.
	/// </summary>
	private readonly WaitForEndOfFrame wait = new WaitForEndOfFrame();

	private readonly List<Vector3> inflationPoints = new List<Vector3>();

	public void Launch (System.Action callback)
	{
		var basePoints = GetBasePoints(out bool isDirect, out hasLinePoints);

		var theoPath = isDirect ? ComputeDirectPath(basePoints) : SmoothPath.Uniformify(ComputeInflatedPath(basePoints));
		
		path = SmoothPath.Create(theoPath, SMOOTH_CYCLES);

		if(hasLinePoints)
			nextLinePoint = (Vector2)GetFirstPoint().Value;

		StartCoroutine(MoveAlongPathRoutine(callback));
	}

	[System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "SuggestNullableTypeForArgumentOutOfRange")]
    [CanBeNull]
	private Vector3? GetFirstPoint()
	{
		return line.GetPoint(2);
	}

	private IEnumerator MoveAlongPathRoutine (System.Action callback)
	{
		var newPos = path[0];
		var oldPos = newPos;
		var currentIndex = 1;
		var targetIndex = path.Length;

		while (currentIndex < targetIndex)
		{
			var timeLeft = Time.deltaTime;

			// Spends the frame's time across as many path points as it reaches. At speed 15 and
			// 0.02 s, a point 0.1 away takes about 0.0067 s, and the remaining time carries on
			// towards the next point.
			while (timeLeft > 0 && currentIndex < targetIndex)
			{
				var targetPos = path[currentIndex];
				newPos = Vector2.MoveTowards(oldPos, targetPos, travelSpeed * timeLeft);

				if (newPos == targetPos)
				{
					var distance = (newPos - oldPos).magnitude;
					var sectionTime = distance / travelSpeed;

					timeLeft -= sectionTime;
					++currentIndex;
				}
				else
				{
					timeLeft = 0;
				}


				oldPos = newPos;
			}

			target.position = newPos;
			UpdateLine();
			yield return wait;
		}


		callback();
	}

	private void UpdateLine ()
	{
		while (hasLinePoints && HasClearPathToLinePoint(nextLinePoint))
        {
			ShortenLine();
        }

		line.MoveTail(target.position);
	}

	private void ShortenLine()
	{
		var linePoint = line.ProgressTail();
		if (linePoint == null)
        {
			hasLinePoints = false;
			return;
        }
		nextLinePoint = (Vector2)linePoint;
	}

	private bool HasClearPathToLinePoint (Vector2 point)
	{
		var origin = (Vector2)target.position;
		var delta = point - origin;
		// Stops RAYCAST_MARGIN short, so a collider at the point itself does not block the ray.
		var result = Physics2D.Raycast(origin, delta, delta.magnitude - RAYCAST_MARGIN, mask.value);
		return result.collider == null;
	}

	/// <summary>
	/// Two or three points count as direct; more than two turns on tail tracking, which starts at
	/// point index 2.
	/// </summary>
	private Vector3[] GetBasePoints (out bool isDirect, out bool isComplex)
	{
		var basePoints = line.GetPoints();
		
		isDirect = (basePoints.Length == 2 || basePoints.Length == 3);
		isComplex = basePoints.Length > 2;

		return basePoints;
	}

	/// <summary>
	/// Keeps both ends and pushes each inner point away from a helper point placed on the chord at
	/// fraction (n-i)/n and shifted 0.3 clockwise from it. With 5 points, point 1 uses 0.8 and
	/// point 3 uses 0.4; for a chord along +x, the helpers sit below it.
	/// </summary>
	private Vector2[] ComputeInflatedPath (Vector3[] basePoints)
	{
		inflationPoints.Clear();
		
		var pointCount = basePoints.Length;
		
		var path = new Vector2[pointCount];
		var lastPoint = (Vector2)basePoints[pointCount - 1];
		
		path[0] = basePoints[0];
		path[path.Length - 1] = lastPoint;
		
		var direction = lastPoint - path[0];
		var infOffset = Quaternion.Euler(0, 0, -90) * ((Vector3)direction.normalized * INFLATION_OFFSET);
		
		for (int i = 1; i < pointCount - 1; i++)
		{
			var inflPoint = path[0] + direction * ((float)(pointCount - i) / pointCount) + (Vector2)infOffset;

			inflationPoints.Add(inflPoint);

			var deflectedPoint = ((Vector2)basePoints[i] - inflPoint).normalized;
			var offsetPoint = (Vector2)basePoints[i] + (deflectedPoint * PATH_OFFSET * Walker.ArcRadius/2.3f);
			path[i] = offsetPoint;
		}

		return path;
	}

	/// <summary>
	/// For first (0,0) and last (2,0), the middle point is (1,0) pushed along (0,1) by
	/// ArcRadius/2.3. Any middle base point is ignored.
	/// </summary>
	private Vector2[] ComputeDirectPath (Vector3[] basePoints)
	{
		var path = new Vector2[3];
		var firstPoint = (Vector2)basePoints[0];
		var lastPoint = (Vector2)basePoints[basePoints.Length - 1];
		
		path[0] = firstPoint;
		path[2] = lastPoint;

		var deflection = Quaternion.Euler(0, 0, -90) * ((Vector3)(firstPoint - lastPoint));
		var mid = (firstPoint + lastPoint) / 2;
		mid += (Vector2)deflection.normalized * Walker.ArcRadius/2.3f;
		
		path[1] = mid;

		return path;
	}
}
}
