// Engine stand-in (UnityEngine): 2D bodies, colliders and queries in plain geometry. There is no
// contact solving: the host reports contacts, and a reported contact stops the body.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Queries scan Host.objects for enabled colliders and test points against each shape's world
	/// geometry.
	/// </summary>
	public enum ForceMode2D { Force, Impulse }

	public class Rigidbody2D : Component
	{
		public bool simulated = true;
		public bool isKinematic;
		public float gravityScale = 1;
		public Vector2 velocity;

		/// <summary>
		/// Without mass, forces act here as on a body of mass 1 and change velocity at once; Unity
		/// divides by mass and applies Force mode at the next physics step.
		/// </summary>
		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) => velocity += mode == ForceMode2D.Impulse ? force : force * Time.deltaTime;

		internal void Step(float deltaTime)
		{
			if (!simulated || isKinematic)
				return;
			velocity += Physics2D.gravity * gravityScale * deltaTime;
			transform.position += (Vector3)(velocity * deltaTime);
		}
	}

	public abstract class Collider2D : Behaviour
	{
		public Vector2 offset;
		public bool isTrigger;

		internal abstract bool Contains(Vector2 point);
		internal abstract IEnumerable<Vector2> Extremes();

		public Bounds bounds
		{
			get
			{
				var points = Extremes().ToArray();
				var result = new Bounds(points.FirstOrDefault(), Vector3.zero);
				foreach (var point in points)
					result.Encapsulate(point);
				return result;
			}
		}

		protected float Scale => Math.Max(Math.Abs(transform.lossyScale.x), Math.Abs(transform.lossyScale.y));

		protected static IEnumerable<Vector2> Around(Vector2 center, float radius) =>
			new[] { center + Vector2.right * radius, center + Vector2.left * radius, center + Vector2.up * radius, center + Vector2.down * radius };
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;

		private Vector2 Center => transform.TransformPoint(offset);

		internal override bool Contains(Vector2 point) => Vector2.Distance(point, Center) <= radius * Scale;
		internal override IEnumerable<Vector2> Extremes() => Around(Center, radius * Scale);
	}

	/// <summary>
	/// A vertical capsule: size.x across, size.y from end to end.
	/// </summary>
	public class CapsuleCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;

		private float Radius => size.x / 2 * Math.Abs(transform.lossyScale.x);

		private (Vector2, Vector2) Axis()
		{
			var half = Math.Max(size.y / 2 - size.x / 2, 0);
			return (transform.TransformPoint(offset + Vector2.up * half), transform.TransformPoint(offset + Vector2.down * half));
		}

		internal override bool Contains(Vector2 point)
		{
			var (a, b) = Axis();
			var ab = b - a;
			var t = ab.sqrMagnitude == 0 ? 0 : Mathf.Clamp01(Vector2.Dot(point - a, ab) / ab.sqrMagnitude);
			return Vector2.Distance(point, a + ab * t) <= Radius;
		}

		internal override IEnumerable<Vector2> Extremes()
		{
			var (a, b) = Axis();
			return Around(a, Radius).Concat(Around(b, Radius));
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		private Vector2[] path = new Vector2[0];

		/// <summary>
		/// The index is ignored here, so each call replaces the single path; Unity keeps a separate
		/// path for each index.
		/// </summary>
		public void SetPath(int index, Vector2[] points) => path = (Vector2[])points.Clone();

		private Vector2[] World() => path.Select(p => (Vector2)transform.TransformPoint(p + offset)).ToArray();

		internal override bool Contains(Vector2 point)
		{
			var world = World();
			var inside = false;
			for (int i = 0, j = world.Length - 1; i < world.Length; j = i++)
				if ((world[i].y > point.y) != (world[j].y > point.y)
					&& point.x < (world[j].x - world[i].x) * (point.y - world[i].y) / (world[j].y - world[i].y) + world[i].x)
					inside = !inside;
			return inside;
		}

		internal override IEnumerable<Vector2> Extremes() => World();
	}

	/// <summary>
	/// Answers no query itself; its bounds are the union of the colliders under it.
	/// </summary>
	public class CompositeCollider2D : Collider2D
	{
		internal override bool Contains(Vector2 point) => false;
		internal override IEnumerable<Vector2> Extremes() => GetComponentsInChildren<Collider2D>().Where(c => c != this && c.enabled).SelectMany(c => c.Extremes());
	}

	public struct ContactPoint2D
	{
		public Vector2 point, normal;
	}

	public class Collision2D
	{
		public GameObject gameObject { get; }
		public ContactPoint2D[] contacts { get; }

		public Collision2D(GameObject gameObject, params ContactPoint2D[] contacts)
		{
			this.gameObject = gameObject;
			this.contacts = contacts;
		}
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point;
		public float distance;

		public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
	}

	public static class Physics2D
	{
		private const float RAY_STEP = 0.02f;

		public static Vector2 gravity = new Vector2(0, -9.81f);

		private static IEnumerable<Collider2D> Colliders(int layerMask) => Host.objects.OfType<Collider2D>()
			.Where(c => !c.destroyed && c.enabled && Host.InScene(c) && (layerMask & (1 << c.gameObject.layer)) != 0);

		public static Collider2D OverlapPoint(Vector2 point, int layerMask = -1) => Colliders(layerMask).FirstOrDefault(c => c.Contains(point));

		/// <summary>
		/// Walks the ray in short steps from its origin, which counts too, and returns the first
		/// collider that holds a step.
		/// </summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask = -1)
		{
			var colliders = Colliders(layerMask).ToArray();
			direction = direction.normalized;
			// Unlike Unity's exact cast, the hit point and distance are only as fine as RAY_STEP,
			// and the hit carries no normal.
			for (float t = 0; ; t = Math.Min(t + RAY_STEP, distance))
			{
				var point = origin + direction * t;
				var hit = colliders.FirstOrDefault(c => c.Contains(point));
				if (hit != null)
					return new RaycastHit2D { collider = hit, point = point, distance = t };
				if (t >= distance)
					return new RaycastHit2D();
			}
		}
	}

	public static partial class Host
	{
		/// <summary>
		/// Reports a contact between a moving body and another object: the body stops, and both
		/// get OnCollisionEnter2D with the contact, its normal pointing away from the other.
		/// </summary>
		public static void Collide(GameObject body, GameObject other, Vector2 point, Vector2 normal)
		{
			var rigidbody = body.GetComponent<Rigidbody2D>();
			if (rigidbody != null)
				rigidbody.velocity = Vector2.zero;
			body.SendMessage("OnCollisionEnter2D", new Collision2D(other, new ContactPoint2D { point = point, normal = normal }));
			other.SendMessage("OnCollisionEnter2D", new Collision2D(body, new ContactPoint2D { point = point, normal = -normal }));
		}

		/// <summary>
		/// Reports that the collider entered or left the trigger object.
		/// </summary>
		public static void Trigger(GameObject trigger, Collider2D other, bool enter) => trigger.SendMessage(enter ? "OnTriggerEnter2D" : "OnTriggerExit2D", other);
	}
}
