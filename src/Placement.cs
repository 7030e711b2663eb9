/*
 * Places a platform-like piece between two points of a polyline and sizes its collider, sprite and
 * particles to match. It also attaches the behaviour components and augment objects listed in its
 * serialized PlacementData. PutOnLine positions and sizes it, which sets RealLength. Initialize
 * then clears earlier behaviours and augments and rebuilds them; augments are placed from
 * RealLength and the current transform, so PutOnLine is expected to run first. A collision bounces
 * the anchor and the ball's image, then raises OnCollision, which the behaviours subscribe to.
 * Visit recolours the platform, stops its particles, removes its augments and disables the capsule
 * so it no longer collides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using HetiUtils.Management;
using ShapeWalker.PlacementBehaviours;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ShapeWalker
{
    public class Placement : MonoBehaviour
    {
        public enum ColorName { PLATFORM_DEFAULT, PLATFORM_VISITED }
        public enum Behaviour  {MOVING, SCALING, FLICKING, MOD_SPEED}

        public enum Kind
        {
            PLATFORM,
            OBSTACLE,
        }

        public enum Augment
        {
            HEART,
            SPIKES,
            FLAT_SPIKES
        }
        
        /// <summary>
        /// Runs once for the type before first use, requesting a colour key for each ColorName
        /// value; Initialize and Visit later read these keys through Get.
        /// </summary>
        static Placement()
        {
            ManagerBase<Color>.Demand(ManagerUnityHook.KeyCollectionFromEnum<ColorName>());
        }

        /// <summary>
        /// Pairs a behaviour kind with one number whose meaning depends on the kind, as
        /// AddBehaviour assigns it: distance for MOVING, maximum scale for SCALING, visible time
        /// for FLICKING and speed for MOD_SPEED.
        /// </summary>
        [Serializable]
        public class BehaviourParameter
        {
            [SerializeField]
            private Behaviour behaviour;

            [SerializeField] 
            private float parameter;

            public Behaviour Behaviour { get => behaviour; set => behaviour = value; }
            public float Parameter { get => parameter; set => parameter = value; }
        }


        /// <summary>
        /// Position is a fraction of RealLength along the platform, Parameter is passed to the
        /// augment's Initialize, and IsParented decides whether the augment becomes a child of the
        /// platform.
        /// </summary>
        [Serializable]
        public class AugmentParameter
        {
            [SerializeField]
            private Augment augment;

            [SerializeField] 
            private float position;
            
            [SerializeField] 
            private float parameter;
            
            [SerializeField] 
            private bool isParented;

            public Augment Augment { get => augment; set => augment = value; }
            public float Parameter { get => parameter; set => parameter = value; }
            public float Position { get => position; set => position = value; }
            public bool IsParented { get => isParented; set => isParented = value; }
        }


        /// <summary>
        /// Start and End are fractions of the usable length between the two line points that
        /// Segment selects.
        /// </summary>
        [Serializable]
        public class PlacementData : IComparer<PlacementData>
        {
           
            [SerializeField]
            private float start;

            [SerializeField]
            private float end;

            [SerializeField] 
            private BehaviourParameter[] behaviours;

            [SerializeField] 
            private AugmentParameter[] augments;

            [SerializeField] 
            private bool isFinish;

            [SerializeField] 
            private bool isStart;

            [HideInInspector]
            [SerializeField] 
            private int segment;

            public float Start { get => start; set => start = value; }
            public float End { get => end; set => end = value; }
            public AugmentParameter[] Augments { get => augments; set => augments = value; }
            public BehaviourParameter[] Behaviours { get => behaviours; set => behaviours = value; }
            public int Segment { get => segment; set => segment = value; }
            public bool IsFinish { get => isFinish; set => isFinish = value; }
            public bool IsStart { get => isStart; set => isStart = value; }

            public static bool operator <(PlacementData data1, PlacementData data2)
            {
                return Compare(data1, data2) < 0;
            }

            public static bool operator >(PlacementData data1, PlacementData data2)
            {
                return Compare(data1, data2) > 0;
            }

            /// <summary>
            /// Orders by segment first and then by start, ignoring end and the flags. For example,
            /// segment 1 with start 0.9 sorts before segment 2 with start 0.1, and equal segment
            /// and start compare as 0. Both arguments must be non-null because their fields are
            /// read directly.
            /// </summary>
            public static int Compare(PlacementData data1, PlacementData data2)
            {
                if (data1.segment < data2.segment)
                    return -1;
                if (data1.segment > data2.segment)
                    return 1;
                if (data1.start < data2.start)
                    return -1;
                return data1.start == data2.start ? 0 : 1;
            }

            int IComparer<PlacementData>.Compare(PlacementData x, PlacementData y)
            {
                return Compare(x, y);
            }
        }

        /// <summary>
        /// Thickness of the platform. It is also added to the length for the rounded ends, and
        /// Visit uses it as the colour tween duration in seconds.
        /// </summary>
        public const float DIAMETER = .3f;
        /// <summary>
        /// Subtracted from the capsule width so the collider is slightly narrower than the drawn
        /// sprite.
        /// </summary>
        private const float PIXEL_MARGIN = .01f;
        private const float PARTICLES_PER_UNIT = 5f;
        private const float BOUNCE_POWER = -.1f;
        /// <summary>
        /// Duration in seconds of both bounce jumps; Reposition also adds it as a distance offset
        /// from the first line point.
        /// </summary>
        private const float BOUNCE_TIME = .15f;
        
        #region inspector values
        [SerializeField] private PlacementData data;
        [SerializeField] private Transform bodyHandle;
        [SerializeField] private Transform middleHandle;
        [SerializeField] private Transform mainAnchor;
        [SerializeField] private CapsuleCollider2D capsule;
        [SerializeField] private SpriteGroups group;
        [SerializeField] private ParticleSystem ambientParticles;
        [SerializeField] private ParticleSystem bounceParticles;
        [SerializeField] private List<Augmentation> augmentPrefabs;
        [SerializeField] private SpriteRenderer display;

        #endregion

        /// <summary>
        /// Created lazily by AddAugment and reset to null by DestroyAugments, so null means there
        /// are none.
        /// </summary>
        private List<Augmentation> augments;
        private List<PlacementBehaviour> behaviours;
        /// <summary>
        /// Kept apart from behaviours because SpeedModifier is not a PlacementBehaviour.
        /// </summary>
        private SpeedModifier speedModifier;
        private Vector2 initialFirstSegment;
        private Vector2 initialSecondSegment;
        
        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event Action OnCollision = () => { };

        /// <summary>
        /// Set by SetDimensions, so it changes every frame while a Scaling behaviour runs.
        /// </summary>
        public float RealLength { get; private set; }
        public bool Visited { get; private set; }

        public int Index { get; private set; }

        public PlacementData Data { get => data; set => data = value; }

        public Vector2 Middle => middleHandle.position;

        /// <summary>
        /// Uses the point at index Segment*2+1, clamped into the array, and the point after it,
        /// wrapping to 0 past the end. With 6 points, Segment 1 takes points 3 and 4; Segment 2
        /// clamps to 5 and wraps to 0. The platform runs from the first point towards the second.
        /// </summary>
        public void PutOnLine(Vector2[] line)
        {
            var firstSegment =  Mathf.Clamp(data.Segment * 2 + 1, 0, line.Length - 1);
            initialFirstSegment = line[firstSegment];
            var secondSegment = firstSegment + 1;
            if (secondSegment >= line.Length)
                secondSegment = 0;
            initialSecondSegment = line[secondSegment];
            Reposition(initialSecondSegment, initialFirstSegment);
            mainAnchor.gameObject.SetActive(true);
        }

        /// <summary>
        /// Sizes every part from one length, with DIAMETER added for the rounded ends. For length
        /// 1, the capsule is 0.29 by 1.3 with offset -0.5, the body is scaled to 1 by 0.3, and the
        /// sprite is 1.3 by 0.3, shifted back half a diameter.
        /// </summary>
        public void SetDimensions(float length)
        {
            RealLength = length;
            capsule.offset = new Vector2(0, -length / 2);
            capsule.size = new Vector2(DIAMETER - PIXEL_MARGIN, length + DIAMETER);
            bodyHandle.localScale = new Vector3(length, DIAMETER, 1);
            display.transform.localPosition = Vector3.right * -DIAMETER / 2;
            display.size = new Vector2(length + DIAMETER, DIAMETER);
        }

        /// <summary>
        /// Clears earlier behaviours and augments first, so repeated calls don't stack components.
        /// data.Behaviours and data.Augments must be non-null for the loops.
        /// </summary>
        public void Initialize(int index)
        {
            DestroyAugments(true);
            DestroyBehaviours();

            foreach (var behaviourData in data.Behaviours)
            {
                AddBehaviour(behaviourData);
            }
   
            foreach (var augm in data.Augments)
            {
                AddAugment(augm);
            }

            Visited = false;
            Index = index;
            
            group.SetColour(ManagerBase<Color>.Get(ColorName.PLATFORM_DEFAULT));
            capsule.enabled = true;
            ambientParticles.Play();
        }

        /// <summary>
        /// Usable length is the distance between the points minus DIAMETER. For points 2.3 apart
        /// with Start 0.25 and End 0.75: usable length is 2.0, the offset is 0.5 + 0.15 = 0.65, the
        /// length is 1.0, and the particle cap is 5.
        /// </summary>
        private void Reposition(Vector2 secondSegment, Vector2 segment)
        {
            var v = secondSegment - segment;
                
            var usableLength = v.magnitude - DIAMETER;

            var position = segment + v.normalized * (data.Start * usableLength + BOUNCE_TIME);
            transform.position = position;
            transform.rotation = Quaternion.FromToRotation(Vector3.right, v);

            var length = (data.End - data.Start) * usableLength  ;
            SetDimensions(length);
            ambientParticles.maxParticles = Mathf.CeilToInt(length * PARTICLES_PER_UNIT);
        }

        /// <summary>
        /// Disabling the capsule stops further collisions and so further OnCollision events.
        /// Augments here remove themselves through DestroySelf rather than being destroyed at once.
        /// </summary>
        public void Visit()
        {
            Visited = true;
            DOTween.To(() => group.spriteGroup.colour, c => group.SetColour(c), ManagerBase<Color>.Get(ColorName.PLATFORM_VISITED), DIAMETER);
            ambientParticles.Stop();
            DestroyAugments(false);
            capsule.enabled = false;
        }

        /// <summary>
        /// Iterates over a copy of the list, skips entries Unity has already destroyed, and leaves
        /// the list null.
        /// </summary>
        private void DestroyAugments(bool immediate)
        {
            if (augments == null)
                return;

            foreach (var augment in augments.ToArray())
            {
                if (augment == null)
                    continue;

                if (immediate)
                {
                    Destroy(augment.gameObject);
                }
                else
                {
                    augment.DestroySelf();
                }
            }

            augments = null;
        }

        /// <summary>
        /// Null entries are skipped because the MOD_SPEED case adds null to behaviours and because
        /// behaviours destroy themselves after a collision.
        /// </summary>
        private void DestroyBehaviours()
        {
            if (behaviours != null)
            {
                foreach (var beh in behaviours.ToArray())
                {
                    if(beh != null)
                        Destroy(beh);
                }

                behaviours = null;
            }

            if (speedModifier != null)
            {
                Destroy(speedModifier);
                speedModifier = null;
            }
        }

        /// <summary>
        /// Takes the ball's child at index 1; a ball with fewer than two children throws.
        /// </summary>
        private static Transform GetBallImageTransform(GameObject ball)
        {
            return ball.transform.GetChild(1);
        }

        /// <summary>
        /// Uses the first prefab whose Kind matches. A parented instance keeps its world position
        /// when attached. A Position of 0.5 on a platform of length 2 puts the augment 1 unit along
        /// its right axis.
        /// </summary>
        private void AddAugment(AugmentParameter parameter)
        {
            var prefab = augmentPrefabs.FirstOrDefault(a => a.Kind == parameter.Augment);
            var augment = parameter.IsParented ? Instantiate(prefab, transform, true) : Instantiate(prefab);
            augment.transform.position = transform.position  + RealLength * transform.right * parameter.Position;
            augment.transform.rotation = transform.rotation;

            augment.Initialize(parameter.Parameter);
           
            if (augments == null)
                augments = new List<Augmentation>();
            
            augments.Add(augment);
        }

        /// <summary>
        /// Each behaviour looks up SpeedModifier in its Start, which runs later than this call and
        /// before its first Update, so a MOD_SPEED entry is found wherever it appears in the list.
        /// Unknown kinds throw.
        /// </summary>
        private void AddBehaviour(BehaviourParameter behaviourData)
        {
            PlacementBehaviour beh = null; 
            switch (behaviourData.Behaviour)
            {
                case Behaviour.MOVING:
                    var mov = gameObject.AddComponent<Moving>();
                    mov.Distance = behaviourData.Parameter;
                    beh = mov;
                    break;
                case Behaviour.SCALING:
                    var sca = gameObject.AddComponent<Scaling>();
                    sca.MaxScale = behaviourData.Parameter;
                    beh = sca;
                    break;
                case Behaviour.FLICKING:
                    var fli = gameObject.AddComponent<Flicking>();
                    fli.Duration = behaviourData.Parameter;
                    beh = fli;
                    break;
                case Behaviour.MOD_SPEED:
                    var spe = gameObject.AddComponent<SpeedModifier>();
                    spe.Speed = behaviourData.Parameter;
                    speedModifier = spe;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            if (behaviours == null)
                behaviours = new List<PlacementBehaviour>();
            
            behaviours.Add(beh);
        }

        /// <summary>
        /// Bounces first, then raises OnCollision, on which each PlacementBehaviour removes itself.
        /// </summary>
        private void OnCollisionEnter2D(Collision2D other)
        {
            Bounce(other.gameObject);
            OnCollision();
        }
        
        /// <summary>
        /// Both jumps use negative power, so the anchor dips 0.05 and the ball's image dips 0.1,
        /// and both return to their local origin.
        /// </summary>
        private void Bounce(GameObject ball)
        {
            bounceParticles.Play();
            mainAnchor.DOLocalJump(Vector3.zero, -.05f, 1, BOUNCE_TIME);
            GetBallImageTransform(ball).DOLocalJump(Vector3.zero, BOUNCE_POWER, 1, BOUNCE_TIME);
        }

        /// <summary>
        /// Scales origin's offset from pivot along origin's own right and up axes to get a target,
        /// then tweens there and back, each half taking time/2. An origin 2 units along right from
        /// the pivot with scale.x 0.5 targets 1 unit.
        /// </summary>
        private void RelativeBounce(Transform origin, Vector3 pivot, Vector3 scale, float time)
        {
            var originPosition = origin.position;
            var originVertex = originPosition - pivot;
            var pivotX = LengthOnVector(origin.right, originVertex) * scale.x;
            var pivotY = LengthOnVector(origin.up, originVertex) * scale.y;
            var targetPosition = pivot + origin.right * pivotX + origin.up * pivotY;

            
            var factor = 0f;
            DOTween.To(() => factor, lerp =>
            {
                origin.position = Vector3.Lerp(originPosition, targetPosition, lerp);
                origin.localScale = Vector3.Lerp(Vector3.one, scale, lerp);
                factor = lerp;
            }, 1, time / 2f).SetLoops(2, LoopType.Yoyo);
        }

        /// <summary>
        /// Scalar projection; dividing by the magnitude lets axis be non-unit.
        /// </summary>
        private float LengthOnVector(Vector3 axis, Vector3 toProject)
        {
            return (Vector3.Dot(toProject, axis) / axis.magnitude);
        }

        /// <summary>
        /// Visited platforms keep their ambient particles off.
        /// </summary>
        private void OnBecameVisible()
        {
            if (!Visited)
                ambientParticles.Play();
        }

        private void OnBecameInvisible()
        {
            ambientParticles.Stop();
        }

        private void OnDisable()
        {
            DestroyAugments(true);
            DestroyBehaviours();
        }
    }
}
