using System;
using UnityEngine;

namespace ShapeWalker
{
	/// <summary>
	/// The player's walker: owns the tip, its line and the return flight, the lives and the
	/// progress. Regular lives are lost before bonus ones.
	/// </summary>
	public class Walker : MonoBehaviour
	{
		private enum State { RESTING, ARMED, FLYING, RETURNING, LOST, FINISHED }

		/// <summary>
		/// The reach of the jump arc, also the height kept free above a platform.
		/// </summary>
		public const float ArcRadius = 2.3f;

		private const int RESET_HEALTH = 3;
		private const int MAX_HEALTH = 5;
		private const int MAX_BONUS_HEALTH = 2;
		/// <summary>
		/// Distance the flying tip travels before its position is kept as a line point.
		/// </summary>
		private const float LINE_SPACING = .25f;

		public static event Action OnPlayerLost = () => { };
		public static event Action<int, bool> OnHealthChanged = (a, b) => { };
		public static event Action OnBonusHealthAdded = () => { };
		public static event Action<float> OnProgressChanged = a => { };

		[SerializeField] private Tip tip;
		[SerializeField] private Line line;
		[SerializeField] private ReturnComputer returnComputer;

		private static int health;
		private State state;

		public static Walker Instance { get; private set; }
		public static int BonusHealth { get; private set; }
		public static int TotalHealth => health + BonusHealth;

		public Tip Tip => tip;

		public static int GetResettedHealth() => RESET_HEALTH;

		/// <summary>
		/// A heart's life: one regular life, never past the maximum.
		/// </summary>
		public static void AddHealth()
		{
			if (health >= MAX_HEALTH)
				return;
			health++;
			OnHealthChanged(1, false);
		}

		/// <summary>
		/// The bottom bar's bonus ad: when it ends with success, both bonus slots fill.
		/// </summary>
		public static void AddBonusHealth(bool success)
		{
			if (!success)
				return;
			BonusHealth = MAX_BONUS_HEALTH;
			OnBonusHealthAdded();
		}

		public void InputHeldDown()
		{
			if (state == State.RESTING)
				state = State.ARMED;
		}

		public void InputRaised()
		{
			if (state != State.ARMED)
				return;
			state = State.FLYING;
			tip.Play();
		}

		public void ReInitialize(Vector2 startPosition)
		{
			tip.Position = startPosition;
			line.Restart(startPosition);
			ResetHealth();
		}

		public void ContinueRevived()
		{
			ResetHealth();
		}

		private void ResetHealth()
		{
			OnHealthChanged(RESET_HEALTH - health, true);
			health = RESET_HEALTH;
			state = State.RESTING;
		}

		private void Awake()
		{
			Instance = this;
			// Static events and lives outlive the scene; a new scene starts with a new walker.
			OnPlayerLost = () => { };
			OnHealthChanged = (a, b) => { };
			OnBonusHealthAdded = () => { };
			OnProgressChanged = a => { };
			health = RESET_HEALTH;
			BonusHealth = 0;
		}

		private void Start()
		{
			Tip.OnSuccessFallComplete += Land;
			Tip.OnFailedFallComplete += Fail;
			Tip.OnFinish += () => state = State.FINISHED;
			Vertex.OnTriggerChanged += tip.SetCollisions;
		}

		private void OnDestroy()
		{
			Vertex.OnTriggerChanged -= tip.SetCollisions;
		}

		/// <summary>
		/// While the tip flies the tail follows it, and its positions are kept as line points
		/// every LINE_SPACING, the newest next to the tail.
		/// </summary>
		private void Update()
		{
			if (state != State.FLYING)
				return;
			line.MoveTail(tip.Position);
			if (Vector2.Distance(tip.Position, line.GetPoint(1).Value) >= LINE_SPACING)
				line.KeepTail();
		}

		private void Land(Vector2 point)
		{
			var platform = tip.CurrentPlatform;
			platform.Visit();
			OnProgressChanged(Shape.Current.GetTraveledDistance(Shape.Current.StartPoint, platform) / Shape.Current.Perimeter);
			line.Restart(tip.Position);
			state = State.RESTING;
		}

		/// <summary>
		/// A life is lost at once; the tip then flies back along the line to its launch point,
		/// where the game goes on, or ends when no life is left.
		/// </summary>
		private void Fail(Vector2 point)
		{
			if (health > 0)
				health--;
			else
				BonusHealth--;
			OnHealthChanged(-1, false);
			state = State.RETURNING;
			returnComputer.Launch(() =>
			{
				line.Restart(tip.Position);
				state = TotalHealth > 0 ? State.RESTING : State.LOST;
				if (state == State.LOST)
					OnPlayerLost();
			});
		}
	}
}
