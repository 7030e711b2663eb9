using DG.Tweening;
using UnityEngine;

namespace ShapeWalker
{
	/// <summary>
	/// An augment prefab placed on a platform: a heart, spikes or flat spikes. Spike objects carry
	/// the tag "Spikes", which the tip fails on.
	/// </summary>
	public class Augmentation : MonoBehaviour
	{
		private const float REMOVE_TIME = .3f;

		[SerializeField] private Placement.Augment kind;

		public Placement.Augment Kind => kind;

		/// <summary>
		/// A heart takes the parameter as its height above the platform, a fraction of the jump arc's
		/// reach.
		/// </summary>
		public void Initialize(float parameter)
		{
			var heart = GetComponentInChildren<HeartCollectible>(true);
			if (heart != null)
				heart.Init(parameter);
		}

		public void DestroySelf()
		{
			transform.DOScale(Vector3.zero, REMOVE_TIME).OnComplete(() => Destroy(gameObject));
		}
	}
}
