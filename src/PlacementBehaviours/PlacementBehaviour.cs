/*
 * Base for components added to a placement. At Start it reads speed live from a SpeedModifier on
 * the same object, or uses 2 if there is none. It makes the Rigidbody2D kinematic and removes
 * itself on the placement's first collision.
 */
using System;
using HetiUtils.Management;
using UnityEngine;

namespace ShapeWalker.PlacementBehaviours
{
	public class PlacementBehaviour : MonoBehaviour
	{
		protected const float DEFAULT_SPEED = 2;

		protected Placement target;
		
		private Func<float> speedSource = () => DEFAULT_SPEED;
		
		public float Speed => speedSource();

		protected virtual void Start()
		{
			var speedMod = GetComponent<SpeedModifier>();
			if (speedMod != null)
				speedSource = () => speedMod.Speed;
			
			GetComponent<Rigidbody2D>().isKinematic = true;
			target = GetComponent<Placement>();
			target.OnCollision  += OnCollisionHandle;
		}
		
		private void OnCollisionHandle()
		{
			target.OnCollision -= OnCollisionHandle;
			Destroy(this);
		}
	}
}
