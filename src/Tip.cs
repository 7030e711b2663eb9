/*
 * Controls the falling tip. Play turns on physics and pushes the tip sideways from its current
 * platform. Contacts are gathered for one frame, then a single one is resolved: landing on a
 * SafeSpot at an acceptable angle moves the tip onto that platform and raises
 * OnSuccessFallComplete, and OnFinish as well on a finish platform. Any other result raises
 * OnFailedFallComplete. The static events are reset in Awake and OnDestroy. Initialize, run on
 * ShapeManager.OnPreLevelLoaded, puts the tip back on the shape's start platform.
 */
namespace ShapeWalker
{
    using HetiUtils.Management;
    using ShapeWalker.Managers;
    using System;
    using System.Collections;
    using UnityEngine;

    public class Tip : MonoBehaviour
    {
        #region Public Accessors
        public bool IsFalling { get; private set; }
        public Placement CurrentPlatform { get; private set; }
        public Vector2 Normal { get; private set; }

        public Vector2 Position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public float Power => power;
        /// <summary>
        /// Contacts whose normal lies less than this many degrees from the platform's up direction
        /// count as landing on its top.
        /// </summary>
        const int NORMAL_THRESHOLD = 110;
        #endregion

        #region Events
        public static event Action<Vector2> OnSuccessFallComplete = a => { };
        public static event Action<Vector2> OnFailedFallComplete = a => { };
        public static event Action OnFinish = () => { };

        #endregion

        #region Members
        [SerializeField] private Rigidbody2D rb;
        [SerializeField] private float power;
        [SerializeField] private LayerMask deadlyLayers;
        [SerializeField] private new TrailRenderer trail;
        [SerializeField] private new Collider2D collider;
        [SerializeField] private new Transform transform;
        [SerializeField] private ParticleSystem heartParticles;

        private Coroutine singleCollisionInsurance;
        #endregion

        private Collision2D finalCollider;
        private Coroutine singleCollisionEnsurer;

        static Tip()
        {
            ManagerBase<AudioClip>.Demand(ManagerUnityHook.KeyCollectionFromEnum<SoundName>());
        }

        public void Play()
        {
            SetSimulationState(true);
            // Rotating Normal by -90° about z gives the direction perpendicular to the platform's
            // up, and the impulse along it is scaled by power.
            rb.AddForce(Quaternion.Euler(0, 0, -90) * Normal * power, ForceMode2D.Impulse);
            SoundManager.Play(SoundName.BALL_WOOSH);
        }
        public void SetCollisions(bool active)
        {
            // Turning collisions on while the tip already overlaps a deadly layer stops the
            // simulation and fails the fall at once.
            if (active && IsAlreadyDead())
            {
                SetSimulationState(false);
                OnFailedFallComplete(Position);
            }

            collider.enabled = active;
        }

        private void Initialize()
        {
            CurrentPlatform = Shape.Current.StartPoint;
            ConfigureTransform();
        }

        private void SetSimulationState(bool state)
        {
            rb.simulated = state;
            collider.enabled = state;
            IsFalling = state;
            trail.enabled = state;

            // The trail is cleared when simulation starts so it draws no streak from the previous
            // position.
            if (state)
                trail.Clear();
        }

        private bool IsAlreadyDead() => Physics2D.OverlapPoint(Position, deadlyLayers.value) != null;

        private bool EnsureNormal(Vector2 normal, Vector3 transformUp) => Vector2.Angle(normal, transformUp) < NORMAL_THRESHOLD;

        private IEnumerator SingleCollisionEnsuring()
        {
            // Waiting one frame lets later contacts in the same frame replace finalCollider before
            // it is resolved.
            yield return null;

            ResolveCollision(finalCollider);
            singleCollisionEnsurer = null;
            finalCollider = null;
        }
        private void OnCollisionEnter2D(Collision2D other)
        {
            bool safeSpot = other.gameObject.CompareTag("SafeSpot");
            bool spikes = !safeSpot && other.gameObject.CompareTag("Spikes");

            // The first contact with spikes is resolved at once. Any other first contact is stored
            // and resolved one frame later.
            if (finalCollider == null)
            {
                if (spikes)
                {
                    ResolveCollision(other);
                }
                else
                {
                    finalCollider = other;
                    EnsureSingleCollision();
                }

                return;
            }

            // During the wait a SafeSpot or Spikes contact replaces the stored one, so the last
            // such contact wins. Contacts with other tags keep the earlier choice.
            if (safeSpot)
            {
                finalCollider = other;

            }

            if (spikes)
            {
                finalCollider = other;
            }

            EnsureSingleCollision();
        }

        private void EnsureSingleCollision()
        {
            if (singleCollisionEnsurer == null)
            {
                singleCollisionEnsurer = StartCoroutine(SingleCollisionEnsuring());
            }
        }

        private void ResolveCollision(Collision2D other)
        {
            SetSimulationState(false);
            // Fails unless the object is tagged SafeSpot and the contact normal is within 110° of
            // its up. A normal equal to up (0°) passes, while one opposite to up (180°) fails.
            if (!other.gameObject.CompareTag("SafeSpot") || !EnsureNormal(other.contacts[0].normal, other.gameObject.transform.up))
            {
                OnFailedFallComplete(transform.position);
                return;
            }

            CurrentPlatform = other.gameObject.GetComponent<Placement>();
            ConfigureTransform();

            // The tip is moved half its x scale along the platform normal from the contact point,
            // so it rests on the surface.
            Position = other.contacts[0].point + (Normal * transform.localScale.x / 2);

            OnSuccessFallComplete(other.contacts[0].point);

            // OnFinish is raised only after a successful landing, following OnSuccessFallComplete.
            if (other.gameObject.GetComponent<Placement>().Data.IsFinish)
                OnFinish();
        }

        private void ConfigureTransform()
        {
            Normal = CurrentPlatform.transform.up;
            transform.rotation = CurrentPlatform.transform.rotation;
        }

        private void Awake()
        {
            OnFinish = () => { };
            OnSuccessFallComplete = a => { };
            OnFailedFallComplete = a => { };
        }

        private void Start()
        {
            ShapeManager.OnPreLevelLoaded += Initialize;
            Walker.OnHealthChanged += OnHealthChanged;
        }

        private void OnHealthChanged(int delta, bool restart)
        {
            // Particles play only when health rises and no restart is involved.
            if (restart || delta < 0)
                return;

            heartParticles.Play();
        }
        

        private void OnDestroy()
        {
            OnSuccessFallComplete = a => { };
            OnFailedFallComplete = a => { };
            OnFinish = () => { };
        }

        

        private void OnDrawGizmos()
        {
            Gizmos.DrawRay(Position, Normal);
        }

        enum SoundName
        {
            BALL_WOOSH
        }
    }
}
