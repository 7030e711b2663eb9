// Replacement of the DOTween tweening library (DG.Tweening): only the members the game calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening.Plugins.Options
{
	public struct FloatOptions { }

	public struct ColorOptions { }

	public struct VectorOptions { }
}

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();

	public delegate void DOSetter<in T>(T pNewValue);

	public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
	{
		internal readonly DOGetter<T1> getter;
		internal readonly DOSetter<T1> setter;
		internal readonly Func<T1, T1, float, T1> lerp;
		internal T1 startValue, endValue;

		internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T1 endValue, float duration, Func<T1, T1, float, T1> lerp)
		{
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.duration = duration;
			this.lerp = lerp;
		}

		internal override void SetFrom()
		{
			T1 given = endValue;
			endValue = getter();
			startValue = given;
			isFrom = true;
			setter(given);
		}

		internal override void Startup()
		{
			if (!isFrom)
				startValue = getter();
		}

		internal override void Render(float t, bool callbacks)
		{
			setter(lerp(startValue, endValue, Eased(t)));
		}
	}
}

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease { Linear, InQuad, OutQuad, InOutQuad, OutBounce, INTERNAL_Custom }

	public enum LoopType { Restart, Yoyo }

	public static class DOTween
	{
		static readonly List<Tween> active = new List<Tween>();

		public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return Add(new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration, Mathf.LerpUnclamped));
		}

		public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			return Add(new TweenerCore<Color, Color, ColorOptions>(getter, setter, endValue, duration, Color.LerpUnclamped));
		}

		public static Sequence Sequence()
		{
			return Add(new Sequence());
		}

		internal static T Add<T>(T t) where T : Tween
		{
			active.Add(t);
			return t;
		}

		internal static void Remove(Tween t)
		{
			active.Remove(t);
		}

		// Called by the engine once per frame; tweens inside sequences are not in the list.
		internal static void Step()
		{
			float dt = Time.deltaTime;
			foreach (Tween t in active.ToArray())
			{
				if (t.killed || t.completed || t.parent != null)
					continue;
				t.elapsed += dt;
				t.Goto(t.elapsed, true);
			}
			active.RemoveAll(t => t.killed || t.completed);
		}

		internal static void KillAll()
		{
			foreach (Tween t in active.ToArray())
				t.Kill();
			active.Clear();
		}
	}

	public abstract class Tween
	{
		internal float delay, elapsed, position = -1f;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal AnimationCurve curve;
		internal bool isIndependentUpdate, started, completed, killed;
		internal TweenCallback onComplete;
		internal Sequence parent;

		// Length of one loop, delay excluded.
		internal abstract float Duration { get; }

		internal float FullDuration
		{
			get { return delay + Duration * loops; }
		}

		internal virtual void Startup()
		{
		}

		// t: linear fraction of one loop, already reversed for yoyo.
		internal abstract void Render(float t, bool callbacks);

		// time: seconds since the tween (or its slot in a sequence) began, delay included.
		internal void Goto(float time, bool callbacks)
		{
			if (!started)
			{
				if (time < delay - 1e-5f)
					return;
				started = true;
				Startup();
			}
			// Snaps to the end within 1e-5 s, so summed frame times do not miss it by rounding.
			float d = Duration, total = d * loops, p = time - delay > total - 1e-5f ? total : Math.Max(0f, time - delay);
			if (p != position)
			{
				position = p;
				int loop = loops - 1;
				float local = d;
				if (p < total)
				{
					loop = Math.Min((int)(p / d), loops - 1);
					local = p - loop * d;
				}
				if (loopType == LoopType.Yoyo && loop % 2 == 1)
					local = d - local;
				Render(d > 0f ? Math.Clamp(local / d, 0f, 1f) : 1f, callbacks);
			}
			if (p >= total && !completed)
			{
				completed = true;
				if (callbacks && onComplete != null)
					onComplete();
			}
		}

		public void Complete(bool withCallbacks = false)
		{
			if (completed || killed)
				return;
			elapsed = FullDuration;
			Goto(elapsed, withCallbacks);
		}

		public void Kill(bool complete = false)
		{
			if (killed)
				return;
			if (complete)
				Complete(true);
			killed = true;
		}
	}

	public abstract class Tweener : Tween
	{
		internal float duration;
		internal bool isFrom;

		internal override float Duration
		{
			get { return duration; }
		}

		internal abstract void SetFrom();

		internal float Eased(float t)
		{
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InQuad: return t * t;
				case Ease.InOutQuad: return t < .5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
				case Ease.OutBounce: return OutBounce(t);
				case Ease.INTERNAL_Custom: return curve != null ? curve.Evaluate(t) : t;
				default: return t * (2f - t);
			}
		}

		static float OutBounce(float t)
		{
			const float k = 7.5625f, w = 2.75f;
			if (t < 1f / w)
				return k * t * t;
			if (t < 2f / w)
			{
				t -= 1.5f / w;
				return k * t * t + .75f;
			}
			if (t < 2.5f / w)
			{
				t -= 2.25f / w;
				return k * t * t + .9375f;
			}
			t -= 2.625f / w;
			return k * t * t + .984375f;
		}
	}

	public sealed class Sequence : Tween
	{
		readonly List<Tween> children = new List<Tween>();
		readonly List<float> starts = new List<float>();
		float lastAppend;

		internal Sequence()
		{
			ease = Ease.Linear;
		}

		internal override float Duration
		{
			get
			{
				float d = 0f;
				for (int i = 0; i < children.Count; i++)
					d = Math.Max(d, starts[i] + children[i].FullDuration);
				return d;
			}
		}

		public Sequence Append(Tween t)
		{
			lastAppend = Duration;
			return Insert(lastAppend, t);
		}

		public Sequence Join(Tween t)
		{
			return Insert(lastAppend, t);
		}

		Sequence Insert(float at, Tween t)
		{
			// From now on the tween is driven by this sequence only.
			DOTween.Remove(t);
			t.parent = this;
			children.Add(t);
			starts.Add(at);
			return this;
		}

		/// <summary>
		/// Unlike DOTween, a sequence's ease is never applied here: Render uses the linear
		/// fraction, so SetEase on a Sequence has no effect in this stub.
		/// </summary>
		internal override void Render(float t, bool callbacks)
		{
			float time = t * Duration;
			for (int i = 0; i < children.Count; i++)
				children[i].Goto(time - starts[i], callbacks);
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.ease = ease;
			return t;
		}

		public static T SetEase<T>(this T t, AnimationCurve curve) where T : Tween
		{
			t.ease = Ease.INTERNAL_Custom;
			t.curve = curve;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
		{
			// Unlike DOTween, where -1 loops means looping without end, any count below 1 becomes
			// a single play in this stub.
			t.loops = Math.Max(1, loops);
			t.loopType = loopType;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			t.delay = delay;
			return t;
		}

		// Scaled and unscaled time are the same here; the flag is only stored.
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
		{
			t.isIndependentUpdate = isIndependentUpdate;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}

		// Tweens already play on creation.
		public static T Play<T>(this T t) where T : Tween
		{
			return t;
		}

		public static T From<T>(this T t) where T : Tweener
		{
			t.SetFrom();
			return t;
		}
	}

	public static class ShortcutExtensions
	{
		public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return DOTween.To(() => target.alpha, v => target.alpha = v, endValue, duration);
		}

		public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
		{
			Color end = target.color;
			end.a = endValue;
			// Only alpha is written back, so colour set meanwhile by other tweens is kept.
			return DOTween.To(() => target.color, c =>
			{
				Color k = target.color;
				k.a = c.a;
				target.color = k;
			}, end, duration);
		}

		public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
		{
			return DOTween.To(() => target.color, c => target.color = c, endValue, duration);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.Add(new TweenerCore<Vector3, Vector3, VectorOptions>(() => target.localScale, v => target.localScale = v, endValue, duration, Vector3.LerpUnclamped));
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOAnchorPos3D(this RectTransform target, Vector3 endValue, float duration)
		{
			return DOTween.Add(new TweenerCore<Vector3, Vector3, VectorOptions>(() => target.anchoredPosition3D, v => target.anchoredPosition3D = v, endValue, duration, Vector3.LerpUnclamped));
		}

		// Linear move to endValue plus numJumps parabolic arcs of height jumpPower along local y.
		public static Sequence DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
		{
			int n = Math.Max(1, numJumps);
			var jump = new TweenerCore<Vector3, Vector3, VectorOptions>(() => target.localPosition, v => target.localPosition = v, endValue, duration, (a, b, t) =>
			{
				float f = t * n % 1f;
				return Vector3.LerpUnclamped(a, b, t) + Vector3.up * (jumpPower * 4f * f * (1f - f));
			});
			jump.ease = Ease.Linear;
			return DOTween.Sequence().Append(jump);
		}
	}
}
