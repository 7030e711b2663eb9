/*
 * Bakes a blurred silhouette of Shape.Current and fades the shape, shadow and glow materials.
 * GenerateShadow renders the shape's bounds once into a small render texture and blurs it in six
 * shader passes. It then reads the result into a Texture2D that the shadow and glow materials
 * share. Start subscribes to level load and unload, tip finish and window show and hide events.
 * Those events drive DOTween alpha fades and a flicker coroutine, all through AnimateColor and the
 * three Set methods.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using HetiUtils.Management;
using HFramework.Strange;
using HFramework.Windows;
using HFramework.Windows.Context;
using Main = ShapeWalker.Managers.ColorManager;
using UnityEngine;

namespace ShapeWalker {
	[RequireComponent(typeof(Camera))]
	public class ShadowCamera : MonoBehaviour {
		private enum ColorName { SHAPE_OUTLINE };

		/// <summary>
		/// BLUR_RESOLUTION is pixels per world unit, and BOUND_MARGIN enlarges both the camera view
		/// and the display quad by ten percent.
		/// </summary>
		private const float BLUR_RESOLUTION = 5f, BOUND_MARGIN = 1.1f, CAMERA_DEPTH = 10f, FADE_TIME = 1f, MAX_GLOW_FADE = 0.8f;
		/// <summary>
		/// Static, so every instance shares the one blur material, built from the blurShader of
		/// whichever instance first reads the material property.
		/// </summary>
		private static Material blurMaterial;

		[SerializeField] private Camera cam = null;
		[SerializeField] private Material shadowMaterial = null;
		[SerializeField] private Material glowMaterial = null;
		[SerializeField] private Material shapeMaterial = null;
		[SerializeField] private Material playerMaterial = null;
		[SerializeField] private Transform shadowDisplay = null;
		[SerializeField] private Transform glow = null;
		[SerializeField] private Shader blurShader = null;
		[SerializeField] private LayerMask normalCulling = 0;
		[SerializeField] private LayerMask loadingCulling = 0;

		private TweenerCore<float, float, FloatOptions> glowTween, shadowTween;
		private Coroutine flickingCoroutine;

		/// <summary>
		/// Runs once per type, before its first use, and hands every ColorName key to Main.Demand.
		/// </summary>
		static ShadowCamera() {
			Main.Demand(ManagerUnityHook.KeyCollectionFromEnum<ColorName>());
		}

		private Material material => (blurMaterial == null ? blurMaterial = new Material(blurShader) {
			hideFlags = HideFlags.DontSave,
		} : blurMaterial);

		public void GenerateShadow() {
			Bounds bounds = Shape.Current.Bounds;

			// For bounds of 3.2 × 1.5 units this gives ceil(16) × ceil(7.5) = 16 × 8 pixels.
			var width = Mathf.CeilToInt(bounds.size.x * BLUR_RESOLUTION);
			var height = Mathf.CeilToInt(bounds.size.y * BLUR_RESOLUTION);
			RenderTexture rt = RenderTexture.GetTemporary(width, height);
			rt.filterMode = FilterMode.Point;
			cam.transform.position = new Vector3(bounds.center.x, bounds.center.y, -CAMERA_DEPTH);
			// The orthographic size is half the visible height, so extents.y of 0.75 gives 0.825,
			// which frames the bounds vertically with the margin.
			cam.orthographicSize = bounds.extents.y * BOUND_MARGIN;
			cam.targetTexture = rt;
			cam.Render();
			// The target is cleared right after the single manual render, so the camera does not
			// keep drawing into a temporary texture that is about to be released.
			cam.targetTexture = null;
			RenderTexture blurRt = RenderTexture.GetTemporary(rt.width, rt.height);
			blurRt.filterMode = FilterMode.Point;
			// The six blits ping-pong between the two textures through passes 0 to 5. Because
			// there is an even count, the final result lands back in rt.
			Graphics.Blit(rt, blurRt, material, 0);
			Graphics.Blit(blurRt, rt, material, 1);
			Graphics.Blit(rt, blurRt, material, 2);
			Graphics.Blit(blurRt, rt, material, 3);
			Graphics.Blit(rt, blurRt, material, 4);
			Graphics.Blit(blurRt, rt, material, 5);
			// The pixels are copied to a CPU-side texture before both temporaries are released.
			var texture = ToTexture2D(rt);
			texture.filterMode = FilterMode.Trilinear;
			RenderTexture.ReleaseTemporary(rt);
			RenderTexture.ReleaseTemporary(blurRt);
			// The texture from the previous call is destroyed before being replaced, so repeated
			// generation does not pile up textures.
			Destroy(shadowMaterial.mainTexture);
			Destroy(glowMaterial.mainTexture);
			shadowMaterial.mainTexture = texture;
			glowMaterial.mainTexture = texture;
			glow.gameObject.SetActive(false);
			shadowMaterial.SetColor("_Color", Main.Get(ColorName.SHAPE_OUTLINE));
			// The display quad is scaled by the same margin the camera used, so the texture covers
			// the same area the camera saw.
			shadowDisplay.localScale = bounds.size * BOUND_MARGIN;
		}

		void Start() {
			Tip.OnFinish += StartGlow;
			ShapeManager.OnLevelUnload += UnloadShape;
			ShapeManager.OnNewLevelLoaded += FadeIn;
			SubscribeToWindowsToggle();
		}

		private void OnDestroy() {
			UnsubscribeFromWindowsToggle();
		}

		private void UnsubscribeFromWindowsToggle() {
			HContext.GetContext<WindowContext>().injectionBinder.GetInstance<IWindowModel>().OnWindowShow -= DisableOverlays;
			HContext.GetContext<WindowContext>().injectionBinder.GetInstance<IWindowModel>().OnWindowHide -= EnableOverlays;
		}

		private void SubscribeToWindowsToggle() {
			HContext.GetContext<WindowContext>().injectionBinder.GetInstance<IWindowModel>().OnWindowShow += DisableOverlays;
			HContext.GetContext<WindowContext>().injectionBinder.GetInstance<IWindowModel>().OnWindowHide += EnableOverlays;
		}

		private void EnableOverlays(Window window) {
			shadowDisplay.gameObject.SetActive(true);
		}

		private void DisableOverlays(Window window) {
			shadowDisplay.gameObject.SetActive(false);
		}


		/// <summary>
		/// Registers three fade-outs with the caller. Each one passes the same finishCallback to
		/// its tween's completion, so the callback fires once per finished fade.
		/// </summary>
		private void UnloadShape(System.Action finishCallback, System.Action<System.Action> subcallerAdder) {
			subcallerAdder(() => StopGlow(finishCallback));
			subcallerAdder(() => FadeOutInnerShadow(finishCallback));
			subcallerAdder(() => FadeOutShape(finishCallback));
		}

		private void FadeOutInnerShadow(System.Action finishCallback) {
			Color color = Main.Get(ColorName.SHAPE_OUTLINE);
			// Fades the shadow alpha from the outline colour's alpha down to zero over 0.75
			// seconds.
			AnimateColor(color.a, 0f, FADE_TIME * 0.75f, finishCallback, SetShadow, color);
		}

		private void FadeIn() {
			Color colorStart = Main.Get(ShapeManager.ColorName.SHAPE_INTERNAL);
			Color colorTarget = Main.Get(ColorName.SHAPE_OUTLINE);
			// Restores the normal culling mask, undoing the loading mask that FadeOutShape set.
			// Shape and shadow then fade up from zero alpha to their configured colours.
			Camera.main.cullingMask = normalCulling;

			playerMaterial.SetColor("_Color", Color.white);
			AnimateColor(0, colorStart.a, FADE_TIME, null, SetShape, colorStart);
			AnimateColor(0, colorTarget.a, FADE_TIME, null, SetShadow, colorTarget);
		}

		private void FadeOutShape(System.Action finishCallback) {
			Color color = Main.Get(ShapeManager.ColorName.SHAPE_INTERNAL);
			// Combined delegates run in order, so the culling switch happens before the caller's
			// callback.
			finishCallback = (System.Action)(() => Camera.main.cullingMask = loadingCulling.value) + finishCallback;
			AnimateColor(color.a, 0f, FADE_TIME * 0.75f, finishCallback, SetShape, color);
		}

		private void StartGlow() {
			glow.gameObject.SetActive(true);
			System.Action callback = () => playerMaterial.SetColor("_Color", Color.clear);
			flickingCoroutine = StartCoroutine(FlickingRoutine());
			// The glow rises to 0.8 alpha in 0.5 seconds. Two Yoyo loops bring it back down, and
			// the player material turns clear only after both loops complete.
			glowTween = AnimateColor(0f, MAX_GLOW_FADE, FADE_TIME * 0.5f, callback, SetGlow, Main.Get(ColorName.SHAPE_OUTLINE)).SetEase(Ease.OutBounce).SetLoops(2, LoopType.Yoyo);
		}

		public IEnumerator FlickingRoutine() {
			Color colorStart = Main.Get(ShapeManager.ColorName.SHAPE_INTERNAL);
			Color colorTarget = Main.Get(ColorName.SHAPE_OUTLINE);

			var alpha = colorStart.a;
			// low falls in [0, 0.5) and high lies between low and 1. For random values of 0.4 and
			// 0.5 this gives low 0.2, high 0.6 and mean 0.4.
			var low = Random.value / 2f;
			var high = Mathf.Lerp(low, 1f, Random.value);
			var mean = (low + high) / 2f;
			var target = Flicker.GetFlicking(0f, high, low, mean);

			var color = colorTarget;
			// The blend's end alpha becomes the first flicker value, so the switch to live flicker
			// does not jump.
			colorTarget.a = target;
			var fade = FADE_TIME;
			while(fade > 0f) {
				fade -= Time.deltaTime;
				// factor goes from 1 to 0, and Color.Lerp clamps it, so the shape moves from the
				// internal colour to the outline colour over FADE_TIME.
				var factor = fade / FADE_TIME;
				color = Color.Lerp(colorTarget, colorStart, factor);
				SetShape(color, color.a);
				yield return null;
			}
			var startTime = Time.time;
			// Never ends on its own; it stops when StopGlow stops it or when the object is
			// disabled or destroyed.
			while(true) {
				target = Flicker.GetFlicking(Time.time - startTime, high, low, mean);
				SetShape(color, target);
				yield return null;
			}
		}

		private void StopGlow(System.Action finishCallback) {
			// Complete(true) jumps to the end and fires the completion callback, so the player
			// material is cleared even when the glow is cut short.
			if(glowTween != null) glowTween.Complete(true);
			if(flickingCoroutine != null) StopCoroutine(flickingCoroutine);
			// Appended after the caller's callback, so the glow object is hidden last, once the
			// 0.375-second fade is done.
			finishCallback += () => glow.gameObject.SetActive(false);
			AnimateColor(glowMaterial.GetColor("_ColorTint").a, 0f, FADE_TIME * 0.5f * 0.75f, finishCallback, SetGlow, Main.Get(ColorName.SHAPE_OUTLINE));
		}

		private TweenerCore<float, float, FloatOptions> AnimateColor(float fade, float target, float fadeTime, System.Action callback, System.Action<Color, float> materialSetFunction, Color color) {
			// The start value is applied at once, so the first frame before the tween's first
			// update already shows it.
			materialSetFunction.Invoke(color, fade);
			// The tween drives the captured local fade, and every update rewrites the material
			// colour. The tween is returned so callers can chain easing or loops.
			return DOTween.To(() => fade, f => {
				fade = f;
				materialSetFunction.Invoke(color, fade);
			}, target, fadeTime).OnComplete(() => {
				if(callback != null) callback.Invoke();
			});
		}

		/// <summary>
		/// color is a struct copy, so only the material receives the new alpha. Glow writes
		/// _ColorTint, while the other two setters write _Color.
		/// </summary>
		private void SetGlow(Color color, float alpha) {
			color.a = alpha;
			glowMaterial.SetColor("_ColorTint", color);
		}

		private void SetShadow(Color color, float alpha) {
			color.a = alpha;
			shadowMaterial.SetColor("_Color", color);
		}

		private void SetShape(Color color, float alpha) {
			color.a = alpha;
			shapeMaterial.SetColor("_Color", color);
		}

		private Texture2D ToTexture2D(RenderTexture rTex) {
			Texture2D texture = new Texture2D(rTex.width, rTex.height, TextureFormat.RGBA32, false);
			RenderTexture.active = rTex;
			// ReadPixels copies from the active render texture, which is why rTex is made active
			// first; Apply uploads the pixels to the GPU.
			texture.ReadPixels(new Rect(0, 0, rTex.width, rTex.height), 0, 0);
			texture.Apply();
			return texture;
		}
	}
}
