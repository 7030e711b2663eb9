/*
 * Sets up one vertex of the shape. Convex vertices get a visible sprite and a solid circle
 * collider of the given radius. Concave vertices get a mask and, when the radius exceeds 0.3, a
 * smaller trigger circle. Entering that trigger raises OnTriggerChanged(false) and leaving it
 * raises OnTriggerChanged(true).
 */
namespace ShapeWalker
{
    using DG.Tweening;

    using System;

    using UnityEngine;

    public class Vertex : MonoBehaviour
    {
        private const float MIN_TRIGGER_RADIUS = 0.05f;
        public static event Action<bool> OnTriggerChanged = a => { };

        [SerializeField] private CircleCollider2D circleCollider;
        [SerializeField] private CircleCollider2D circleTrigger;
        [SerializeField] private Transform sprite;
        [SerializeField] private Transform mask;

        public float Radius { get; private set; }
        public Vector2 Position { get; private set; }

        public void Setup(float radius, bool isConvex, Vector2 position)
        {
            sprite.gameObject.SetActive(isConvex);
            circleCollider.gameObject.SetActive(isConvex);

            mask.gameObject.SetActive(!isConvex);

            // A radius of 0.5 gives a trigger of 0.2. A radius of 0.32 gives 0.02, which is raised
            // to the 0.05 minimum.
            circleTrigger.gameObject.SetActive(!isConvex && radius > 0.3f);

            if (isConvex)
                circleCollider.radius = radius;
            else
                circleTrigger.radius = Mathf.Max(radius - 0.3f, MIN_TRIGGER_RADIUS);
            
			// Sprite and mask scale to the diameter, so a radius of 0.5 gives a scale of 1.
			sprite.localScale = mask.localScale = Vector3.one * radius * 2;
            transform.position = Position = position;
            Radius = radius;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            OnTriggerChanged(false);
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            OnTriggerChanged(true);
        }
    }
}
