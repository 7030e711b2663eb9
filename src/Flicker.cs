/*
 * Drives a CanvasGroup's alpha each frame from two Perlin noise rows at high and low frequency,
 * averaged and offset by add, using real time so a changed timeScale does not stop it.
 */
using UnityEngine;

namespace ShapeWalker
{
	[RequireComponent(typeof(CanvasGroup))]
	public class Flicker : MonoBehaviour
	{
		[SerializeField]
		float add;

		[SerializeField]
		float highFreq;
		[SerializeField]
		float lowFreq;
		
		private CanvasGroup target;
		
		public static float GetFlicking(float time, float highFrequency, float lowFrequency, float addition)
		{
			return (Mathf.PerlinNoise(.3f, time * highFrequency) + Mathf.PerlinNoise(.7f, time * lowFrequency)) / 2f + addition;
		}

		private void Awake()
		{
			target = GetComponent<CanvasGroup>();
		}

		private void Update()
		{
			float alpha = GetFlicking(Time.realtimeSinceStartup, highFreq, lowFreq, add);
			target.alpha = alpha;
		}
	}
}
