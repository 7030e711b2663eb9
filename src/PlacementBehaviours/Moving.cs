/*
 * Slides the placement along its right axis from the position captured at Start. The offset is
 * Distance times RealLength times an eased ping-pong factor, so Distance is measured in platform
 * lengths, and one cycle takes 2/Speed seconds.
 */
using HetiUtils.Helpers;
using UnityEngine;

namespace ShapeWalker.PlacementBehaviours
{
    public class Moving : PlacementBehaviour
    {
        [SerializeField]
        private float distance;
        
        public float Distance { get => distance; set => distance = value; }
        
        private Vector3 origin;

        protected override void Start()
        {
            base.Start();
            origin = transform.position;
        }

        private void Update()
        {
            var pingpong = Mathf.PingPong(Time.time * Speed, 1);
            pingpong = (pingpong.CosinusHalfMapper() + 1f) / 2f;
            transform.position = origin + transform.right * distance * target.RealLength * pingpong;       
        }
    }
}
