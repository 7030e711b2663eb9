/*
 * Varies the placement's length between its length at Start and MaxScale times that through
 * SetDimensions, with Lerp clamping the factor. The eased cycle repeats every 2/Speed seconds.
 */
using HetiUtils.Helpers;
using UnityEngine;

namespace ShapeWalker.PlacementBehaviours
{
    public class Scaling : PlacementBehaviour
    {
        [SerializeField]
        private float maxScale;
        
        public float MaxScale { get => maxScale; set => maxScale = value; }


        private float originalLength;

        protected override void Start()
        {
            base.Start();

            originalLength = target.RealLength;
        }

        private void Update()
        {
            var pingpong = Mathf.PingPong(Time.time * Speed, 1);
            pingpong = (pingpong.CosinusHalfMapper() + 1f) / 2f;
            var lerp = Mathf.Lerp(1, maxScale, pingpong);
            target.SetDimensions(originalLength * lerp);
        }
    }
}
