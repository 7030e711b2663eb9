/*
 * Plays a flourish when bonus health is added: each heart image, starting white, flies to the
 * target's position, scale and colour, then fades and rescales along the serialized curves, after
 * which all hearts are reset to hidden at their starting places.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace ShapeWalker
{
	public class HeartReceiveAnimation : MonoBehaviour
	{
		[SerializeField]
		private Image[] hearts;
		[SerializeField]
		private RectTransform target;
		[SerializeField]
		private AnimationCurve finishingAlpha, finishingScale;
		[SerializeField]
		private Color targetColor;

		private Vector3[] originPositions;

		private void Awake()
		{
			originPositions = new Vector3[hearts.Length];
			for (int i = 0; i < hearts.Length; i++)
			{
				// Start positions are saved once so ClearHearts can put the hearts back after each
				// run.
				originPositions[i] = (hearts[i].transform as RectTransform).anchoredPosition3D;
			}
		}

		private void Start()
		{
			Walker.OnBonusHealthAdded += StartAnimation;
		}
		
		private void StartAnimation()
		{
			const float DURATION = .65f;

			Sequence mainSeq = DOTween.Sequence();
			for (int i = 0; i < hearts.Length; i++)
			{
				var heart = hearts[i];
				heart.color = Color.white;
				Sequence seq = DOTween.Sequence();
				seq.Join(heart.DOColor(targetColor, DURATION / 2f));
				seq.Join((heart.transform as RectTransform).DOAnchorPos3D(target.anchoredPosition3D, DURATION / 2f));
				seq.Join(heart.transform.DOScale(target.localScale, DURATION / 2f));
				
				Sequence quitSeq = DOTween.Sequence();
				quitSeq.Join(heart.DOFade(0f, DURATION / 2f).SetEase(finishingAlpha));
				quitSeq.Join(heart.transform.DOScale(target.localScale, DURATION / 2f).SetEase(finishingScale));

				seq.Append(quitSeq);

				// Staggers hearts by DURATION/(2n²) each; with 2 hearts, the second starts 0.65/8
				// ≈ 0.081 s later.
				seq.SetDelay(i * DURATION / hearts.Length / hearts.Length / 2f);
				mainSeq.Join(seq);
			}
			mainSeq.OnComplete(ClearHearts).Play();
		}

		private void ClearHearts()
		{
			for (int i = 0; i < hearts.Length; i++)
			{
				var heart = hearts[i];
				// A clear colour keeps the hearts invisible until the next run sets them white.
				heart.color = Color.clear;
				(heart.transform as RectTransform).anchoredPosition3D = originPositions[i];
				heart.transform.localScale = Vector3.one;
			}
		}
	}
}
