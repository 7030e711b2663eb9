/*
 * Shows level progress on a slider that eases toward values reported by Walker, then swaps it for
 * the level title when a Tip finishes and back on each new level.
 */
using System.Collections;
using DG.Tweening;
using HetiUtils.Management;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ShapeWalker.Components
{
	public class Progression : UIBehaviour
	{
		private const float TOLERANCE = .002f;
		private const float FADE_DURATION = .3f;

		enum ColorName
		{
			TITLE,
		}

		[SerializeField]
		private Slider slider;
		[SerializeField]
		private float lerpSpeed;

		[SerializeField]
		private CanvasGroup progressionGroup;
		[SerializeField]
		private CanvasGroup titleGroup;
		[SerializeField]
		private Text title;

		private float target;
		
		private Coroutine lerp;

		private WaitForEndOfFrame wait = new WaitForEndOfFrame();

		static Progression()
		{
			// Registers the TITLE key with the colour manager so FadeOut can fetch its colour.
			ManagerBase<Color>.Demand(ManagerUnityHook.KeyCollectionFromEnum<ColorName>());
		}

		protected override void Start()
		{
			base.Start();

			ResetProgress();

			Walker.OnProgressChanged += UpdateProgress;
			Tip.OnFinish += FadeOut;
			ShapeManager.OnNewLevelLoaded += ResetProgress;
			ShapeManager.OnNewLevelLoaded += FadeIn;
		}

		private void FadeOut()
		{
			title.text = Shape.Current.Data.Title.ToUpper();
			title.color = ManagerBase<Color>.Get(ColorName.TITLE);
			progressionGroup.DOFade(0f, FADE_DURATION).OnComplete(() => titleGroup.DOFade(1f, FADE_DURATION));
		}
		private void FadeIn()
		{
			titleGroup.DOFade(0f, FADE_DURATION).OnComplete(() => progressionGroup.DOFade(1f, FADE_DURATION));
		}

		private void ResetProgress()
		{
			slider.value = 0f;
		}

		private void UpdateProgress(float progress)
		{
			target = progress;
			// Only one coroutine runs at a time; while it does, new values just move its target.
			if(ReferenceEquals(lerp, null))
				lerp = StartCoroutine(LerpRoutine());
		}

		private IEnumerator LerpRoutine()
		{
			// Each frame covers a deltaTime*lerpSpeed share of the gap; once the gap is within
			// TOLERANCE, or the target lies below the value, the slider snaps to the target.
			while (target - slider.value > TOLERANCE)
			{
				slider.value = Mathf.Lerp(slider.value, target, Time.deltaTime * lerpSpeed);
				yield return wait;
			}

			slider.value = target;
			lerp = null;
		}
	}
}
