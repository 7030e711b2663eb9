/*
 * Toggles the placement's first child: it stays visible for Duration seconds and hidden for Speed
 * seconds, and it flips on the first frame because the timer starts at zero.
 */
using UnityEngine;

namespace ShapeWalker.PlacementBehaviours
{
    public class Flicking : PlacementBehaviour
    {
        [SerializeField]
        private float duration;
        private float elapsed;

        private bool isHidden;

        public float Duration { get => duration; set => duration = value; }

        private void Update()
        {
            elapsed -= Time.deltaTime;
            if (elapsed >= 0) return;

            var child = target.transform.GetChild(0).gameObject;
            elapsed = child.activeSelf ? Speed : duration;
            child.SetActive(!child.activeSelf);
        }
    }
}
