using System;
using UnityEngine;

namespace ShapeWalker
{
	public class HeartCollectible : MonoBehaviour
	{
		public static event Action<HeartCollectible> OnHeartCollected = a => { };

		[SerializeField]
		private Transform handle;

		public void Init(float height)
		{
			// The handle sits the given fraction of the jump arc's reach above the pivot.
			handle.localPosition = Vector3.up * height * Walker.ArcRadius;
		}

		/// <summary>
		/// Any 2D trigger contact counts as a pickup, and the heart is destroyed so it is collected
		/// once.
		/// </summary>
		private void OnTriggerEnter2D(Collider2D other)
		{
			Walker.AddHealth();
			OnHeartCollected(this);
			Destroy(gameObject);
		}
	}
}
