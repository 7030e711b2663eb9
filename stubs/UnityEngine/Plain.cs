// Engine stand-in (UnityEngine, UnityEngine.UI, UnityEngine.EventSystems): rendering, animation,
// audio and UI, plain: they keep their state and draw, play and sound nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Game code reads back whatever it set, and lookups such as Camera.main search Host.objects.
	/// </summary>
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureFormat { RGBA32 = 4 }
	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class Camera : Behaviour
	{
		public RenderTexture targetTexture;
		public float orthographicSize = 5;
		public int cullingMask = -1;

		/// <summary>
		/// Unity's Camera.main takes only enabled cameras; this stub does not check enabled.
		/// </summary>
		public static Camera main => Host.objects.OfType<Camera>().FirstOrDefault(c => !c.destroyed && Host.InScene(c) && c.CompareTag("MainCamera"));

		public void Render()
		{
		}
	}

	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader here; Unity returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Material : Object
	{
		private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Texture mainTexture;

		public Material(Shader shader) => name = shader?.name;

		public void SetColor(string property, Color color) => colors[property] = color;
		public Color GetColor(string property) => colors.TryGetValue(property, out var color) ? color : Color.clear;
	}

	public class Texture : Object
	{
		public int width, height;
		public FilterMode filterMode;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			this.width = width;
			this.height = height;
		}

		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		public void Apply()
		{
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;

		public static RenderTexture GetTemporary(int width, int height) => new RenderTexture { width = width, height = height };

		public static void ReleaseTemporary(RenderTexture texture)
		{
		}
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest, Material material, int pass)
		{
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices;
		public int[] triangles;

		public void RecalculateNormals()
		{
		}

		public void RecalculateBounds()
		{
		}
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class Sprite : Object
	{
	}

	public class Renderer : Component
	{
		public bool enabled = true;
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public Vector2 size = Vector2.one;
	}

	public class TrailRenderer : Renderer
	{
		public void Clear()
		{
		}
	}

	public class LineRenderer : Renderer
	{
		private Vector3[] positions = new Vector3[0];

		public int positionCount
		{
			get => positions.Length;
			set => System.Array.Resize(ref positions, value);
		}

		public void SetPositions(Vector3[] values) => System.Array.Copy(values, positions, positionCount);
	}

	public class ParticleSystem : Component
	{
		public int maxParticles = 1000;
		public bool isPlaying { get; private set; }

		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}

	public class AnimationClip : Object
	{
		public float length = 1;
	}

	public class AnimationState
	{
		public float normalizedTime;
		public WrapMode wrapMode;
	}

	public class Animation : Behaviour
	{
		private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public AnimationClip clip;
		public bool isPlaying { get; private set; }

		/// <summary>
		/// An unknown name creates and stores a new state here; Unity gives null.
		/// </summary>
		public AnimationState this[string clipName] => states.TryGetValue(clipName, out var state) ? state : states[clipName] = new AnimationState();

		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}

	public struct Keyframe
	{
		public float time, value;

		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	public class AnimationCurve
	{
		private readonly Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys) => this.keys = keys;

		/// <summary>
		/// Linear between the keys, held flat outside them.
		/// </summary>
		public float Evaluate(float time)
		{
			if (keys.Length == 0)
				return 0;
			if (time <= keys[0].time)
				return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (time <= keys[i].time)
					return Mathf.Lerp(keys[i - 1].value, keys[i].value, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
			return keys[keys.Length - 1].value;
		}
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float pitch = 1;
		public bool isPlaying { get; private set; }

		/// <summary>
		/// Here isPlaying stays true with no clip needed; in Unity it turns false when the clip
		/// ends.
		/// </summary>
		public void Play() => isPlaying = true;
	}

	public class Canvas : Behaviour
	{
		public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
	}

	public class CanvasGroup : Component
	{
		public float alpha = 1;
	}

	public static class Gizmos
	{
		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}

		public static void DrawRay(Vector3 from, Vector3 direction)
		{
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
		protected virtual void Start()
		{
		}
	}

	public class PointerEventData
	{
	}

	public interface IPointerDownHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.EventSystems;

	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;
	}

	public class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
	}

	public class Text : MaskableGraphic
	{
		public string text;
	}

	public class Slider : UIBehaviour
	{
		/// <summary>
		/// A plain field here; Unity's Slider.value clamps to the range and raises onValueChanged.
		/// </summary>
		public float value;
	}
}
