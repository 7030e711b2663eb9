/*
 * Draws health as heart slots driven by Walker events: list indices 0–1 hold two bonus slots,
 * created hidden, and 2–6 hold five regular slots whose first child shows empty and second shows
 * filled. The index math reads state before UpdateHealth adds the delta, so that order must stay.
 * The bar fades out when a Tip finishes and back in on each new level.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using HetiUtils.Management;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using HApi = HFramework.API.HApi;

namespace ShapeWalker.Components
{
	public class HealthBar : UIBehaviour
	{
		private const float FADE_DURATION = .3f;

		[SerializeField]
		private Animation decreaseAnimation;
		[SerializeField]
		private Animation increaseAnimation;

		[SerializeField]
		private GameObject lifePrefab;
		[SerializeField]
		private GameObject bonusLifePrefab;

		[SerializeField]
		private CanvasGroup group;

		/// <summary>
		/// Hearts currently shown; Init fills this many regular slots, so 3 fills indices 2, 3 and
		/// 4.
		/// </summary>
		private int state = 3;
		private int bonusHealth;

		private Action onIncrease;
		private Action onDecrease;

		private List<Transform> children;

		protected override void Start()
		{
			base.Start();

			Walker.OnHealthChanged += UpdateHealth;
			Walker.OnBonusHealthAdded += AddBonusHealth;
			ShapeManager.OnNewLevelLoaded += FadeIn;
			Tip.OnFinish += FadeOut;

			children = new List<Transform>(transform.childCount);

			// No-op fallbacks let callers invoke onDecrease and onIncrease without null checks.
			if(decreaseAnimation != null)
			{
				onDecrease = () => decreaseAnimation.Play();
			} else
			{
				onDecrease = () => { };
			}

			if(increaseAnimation != null)
			{
				onIncrease = () => increaseAnimation.Play();
			} else
			{
				onIncrease = () => { };
			}

			GenerateChildren(2, bonusLifePrefab);
			for (int i = 0; i < 2; i++)
				children[i].gameObject.SetActive(false);

			GenerateChildren(5, lifePrefab);

			Init();
		}

		private void FadeOut()
		{
			group.DOFade(0f, FADE_DURATION);
		}
		private void FadeIn()
		{
			group.DOFade(1f, FADE_DURATION);
		}

		private void Init()
		{
			for(int i = 2; i < children.Count; i++)
				SetHealth(i - 2 < state, i);
		}

		private void UpdateHealth(int delta, bool isReset)
		{
			if (delta > 0)
				IncreaseHealth(delta, isReset);
			else if (delta < 0)
				DecreaseHealth(delta, isReset);

			state += delta;
			// Clamped so a loss larger than the hearts left gives zero rather than a negative
			// count.
			if (state < 0)
				state = 0;
		}

		private void DecreaseHealth(int delta, bool isReset)
		{
			for(int i = 0; i < -delta; i++)
			{
				// Removes from the top down: with state 3 and delta -2 this empties index 4, then
				// 3; an index below 2 falls into the bonus slots.
				int index = state + 2 - i - 1;
				if (index < 2)
					DecreaseBonusHealth();
				else
					SetHealth(false, index);
			}

			// Resets change the slots silently, without playing the animation.
			if(!isReset)
				onDecrease();
		}

		private void DecreaseBonusHealth()
		{
			// Bonus slots are hidden by the bonusHealth counter rather than by index, highest
			// first.
			children[bonusHealth - 1].gameObject.SetActive(false);
			bonusHealth--;
		}

		private void IncreaseHealth(int delta, bool isReset)
		{
			for (int i = 0; i < delta; i++)
				SetHealth(true, state + 2 + i);

			if(!isReset)
				onIncrease();
		}

		private void AddBonusHealth()
		{
			for (int i = 0; i < 2; i++)
				children[i].gameObject.SetActive(true);

			bonusHealth = 2;
		}

		private void GenerateChildren(int amount, GameObject prefab)
		{
			for(; amount > 0; amount--)
			{
				GameObject child = Instantiate(prefab);
				RectTransform rt = child.transform as RectTransform;
				rt.SetParent(transform as RectTransform);
				rt.localScale = Vector3.one;
				children.Add(rt);
			}
		}

		private void SetHealth(bool filled, int child)
		{
			children[child].GetChild(0).gameObject.SetActive(!filled);
			children[child].GetChild(1).gameObject.SetActive(filled);
		}
	}
}
