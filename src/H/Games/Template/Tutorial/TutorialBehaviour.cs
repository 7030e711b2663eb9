/*
 * Shows a tutorial overlay only while the saved level index is 0, and removes it on any later
 * level. Enabling the object fades its graphics in, then plays its Animation clip on unscaled
 * time. The first successful landing of the tip fades the graphics out and deactivates the object.
 * Show and Hide set isActive, which the playback loop checks each frame, so hiding also stops the
 * clip.
 */
namespace H.Games.Template.Tutorial
{
	using DG.Tweening;

	using ShapeWalker;

	using System;
	using System.Collections;
	using System.Collections.Generic;

	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// Display tutorial if was not finished last time
	/// </summary>
	[RequireComponent(typeof(Animation))]
	public class TutorialBehaviour : MonoBehaviour
	{
		[SerializeField]
		private float fadeTime = 0.5f;

		[SerializeField]
		private List<MaskableGraphic> tutorialComponents;

		private bool isActive = false;

		private Animation anim;
		private Sequence fadeSequence;

		private void Awake()
		{
			anim = GetComponent<Animation>();

			if (anim == null)
				gameObject.SetActive(false);
		}
		// Start is called before the first frame update
		void Start()
		{
			// Any nonzero stored index destroys the overlay before it subscribes to anything.
			if (PlayerPrefs.GetInt(ShapeManager.TAG_LEVEL_INDEX, 0) != 0)
			{
				Destroy(gameObject);
				return;
			}

			// The handler is declared before it is assigned so that it can refer to itself and
			// unsubscribe after its first call, making it a one-shot listener.
			Action<Vector2> hide = null;
			hide = p =>
			{
				Hide();
				Tip.OnSuccessFallComplete -= hide;
			};
			Tip.OnSuccessFallComplete += hide;
		}
		private void OnEnable()
		{
			ResetGraphicAlpha();
			Show();
		}
		private void ResetGraphicAlpha()
		{
			// Raises alpha so graphics left transparent by an earlier fade-out are visible again,
			// because the From() fade-in tweens toward the current alpha.
			foreach (var component in tutorialComponents)
				component.color += new Color(0, 0, 0, 1);
		}
		private void Show()
		{
			isActive = true;
			FadeIn();
		}
		public void Hide()
		{
			isActive = false;
			FadeOut();
		}
		private void FadeIn()
		{
			Fade(true, Play);
		}
		private void FadeOut()
		{
			Fade(false, Deactivate);
		}
		private void Fade(bool fadeIn, TweenCallback onComplete = null)
		{
			// Passing true completes the running sequence before killing it, so its completion
			// callback (Play or Deactivate) runs first.
			fadeSequence?.Kill(true);

			fadeSequence = DOTween.Sequence();
			// Update type true makes the fade ignore Time.timeScale, matching the unscaled
			// animation playback.
			fadeSequence.SetUpdate(true);

			foreach (var component in tutorialComponents)
			{
				if (fadeIn)
					fadeSequence.Join(component.DOFade(0f, fadeTime).From());
				else
					fadeSequence.Join(component.DOFade(0, fadeTime));
			}

			fadeSequence.OnComplete(onComplete);
			fadeSequence.Play();
		}
		private void Deactivate() => gameObject.SetActive(false);

		private void Play() => StartCoroutine(PlayAnimationUnscaled());
		private IEnumerator PlayAnimationUnscaled()
		{
			anim.Play();
			float currentTime = 0.0f;
			float clipLength = anim.clip.length;
			AnimationState animationState = anim[anim.clip.name];

			while (anim.isPlaying && isActive) 
			{
				// Time is clamped to the clip length; for a 2 s clip with 0.5 s frames the
				// normalized times are 0.25, 0.5, 0.75, 1. Looping clips then restart from 0.
				currentTime = Mathf.Min(clipLength, currentTime + Time.unscaledDeltaTime);
				float step = currentTime / clipLength;
				animationState.normalizedTime = step;

				if (currentTime >= clipLength && animationState.wrapMode == WrapMode.Loop)
				{
					currentTime = 0;
				}

				yield return new WaitForEndOfFrame();
			}

			anim.Stop();
		}
	}
}
