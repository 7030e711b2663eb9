/*
 * Holds a speed that PlacementBehaviour.Start reads instead of its default.
 */
using UnityEngine;

namespace ShapeWalker.PlacementBehaviours
{
    public class SpeedModifier : MonoBehaviour
    {
        [SerializeField]
        private float speed;
        
        public float Speed { get => speed; set => speed = value; }

    }
}
