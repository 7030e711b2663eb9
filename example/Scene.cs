// The start's scene: what a Unity scene would hold, built in code on the engine stand-in, with the
// host's touches and physics contacts. Art and sounds are blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DefaultNamespace;
using H.Games.Template.Tutorial;
using HetiUtils.Management;
using HFramework.GameplayUI;
using HFramework.GameplayUI.BottomMenu;
using HFramework.GameplayUI.Content;
using ShapeWalker.Components;
using ShapeWalker.Editor;
using ShapeWalker.HApi;
using ShapeWalker.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ShapeWalker.Example
{
	/// <summary>
	/// Holds the objects that commands and Status read, built once by Build; the methods after Add
	/// stand in for the player's touches and for physics contacts by placing the tip and calling
	/// Host directly.
	/// </summary>
	public class Scene
	{
		/// <summary>
		/// Inside and each vertex's solid circle use SHAPE_LAYER, the only layer in the tip's
		/// deadlyLayers and the return mask (1 &lt;&lt; 8 = 256); platforms and spikes use
		/// PLATFORM_LAYER.
		/// </summary>
		public const int SHAPE_LAYER = 8, PLATFORM_LAYER = 9, TIP_LAYER = 10;
		/// <summary>
		/// The tip is scaled to twice this, 0.3 across, and Land puts its centre this far beyond
		/// the contact point.
		/// </summary>
		private const float BALL_RADIUS = .15f;

		public static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "Data");

		public ShapeManager Manager;
		public Tip Tip;
		public HealthBar HealthBar;
		public Slider Progress;
		public Text Title;
		public GameObject Touch, Inside, ShadowDisplay, Glow, RemoveAds, QuitButton, Tutorial, FixerLeft;
		public CanvasGroup Flicker;
		public ColorManager Colors;
		public AudioSource SoundPlayerSource;
		public Image[] BonusHearts;

		/// <summary>
		/// Builds the scene from the data files and starts it; the first level loads during the
		/// frames that follow.
		/// </summary>
		public static Scene Build()
		{
			var scene = new Scene();
			// Set before any component is created, so anything that reads the screen size sees
			// these values.
			Screen.width = 1125;
			Screen.height = 2436;

			scene.Colors = ScriptableObject.CreateInstance<ColorManager>();
			JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(DataFolder, "Colors.json")), scene.Colors);
			var sounds = ScriptableObject.CreateInstance<SoundManager>();
			// One preset of blank clips, one per sound key, each named after its key.
			sounds.presets = new[] { new ManagerBase<AudioClip>.Preset { values = new[] { "MUSIC", "BUTTON", "BALL_WOOSH", "COLLISION_PLATFORM", "HEALTH_UP", "HEALTH_DOWN", "FINISH" }
				.Select(key => new ManagerBase<AudioClip>.Entry { key = key, value = new AudioClip { name = key } }).ToArray() } };
			ScriptableObject.CreateInstance<MaterialManager>();
			ScriptableObject.CreateInstance<SpriteManager>();
			// Levels are sorted by full path, so their order, and with it their index, follows the
			// file names; each level is named after its file without the extension.
			var levels = Directory.GetFiles(Path.Combine(DataFolder, "Levels"), "*.json").OrderBy(f => f).Select(file =>
			{
				var level = ScriptableObject.CreateInstance<ShapeData>();
				level.name = Path.GetFileNameWithoutExtension(file);
				JsonUtility.FromJsonOverwrite(File.ReadAllText(file), level);
				return level;
			}).ToArray();

			// One material object is shared by the shadow camera and the shape manager.
			var shapeMaterial = new Material(Shader.Find("Shape"));
			new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
			var shadow = new GameObject("Shadow Camera", typeof(Camera));
			scene.ShadowDisplay = new GameObject("Shadow Display");
			scene.Glow = new GameObject("Glow");
			// A normalCulling of -1 sets every layer bit, and a loadingCulling of 0 sets none.
			var shadowCamera = Add<ShadowCamera>(shadow, "shadowMaterial", new Material(Shader.Find("Shadow")), "glowMaterial", new Material(Shader.Find("Glow")),
				"shapeMaterial", shapeMaterial, "playerMaterial", new Material(Shader.Find("Player")), "shadowDisplay", scene.ShadowDisplay.transform,
				"glow", scene.Glow.transform, "blurShader", Shader.Find("Blur"), "normalCulling", (LayerMask)(-1), "loadingCulling", (LayerMask)0, "cam", shadow.GetComponent<Camera>());

			var shapeObject = new GameObject("Shape");
			// Inside is the filled shape, and a Miss collides with it.
			scene.Inside = Child(shapeObject, "Inside", typeof(PolygonCollider2D), typeof(CompositeCollider2D), typeof(MeshFilter));
			scene.Inside.layer = SHAPE_LAYER;
			var shape = Add<Shape>(shapeObject, "path", Child(shapeObject, "Path").transform, "obstaclesContainer", Child(shapeObject, "Obstacles").transform,
				"polygonCollider", scene.Inside.GetComponent<PolygonCollider2D>(), "inside", scene.Inside.GetComponent<CompositeCollider2D>(),
				"circleContainer", Child(shapeObject, "Corners").transform, "meshFilter", scene.Inside.GetComponent<MeshFilter>(),
				"vertexPrefab", VertexPrefab(), "obstaclePrefab", PlacementPrefab());

			var walker = new GameObject("Walker");
			var tip = Child(walker, "Tip", typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(TrailRenderer));
			tip.layer = TIP_LAYER;
			tip.transform.localScale = new Vector3(BALL_RADIUS * 2, BALL_RADIUS * 2, 1);
			// The tip's deadlyLayers holds only SHAPE_LAYER, and its power is 6.
			scene.Tip = Add<Tip>(tip, "rb", tip.GetComponent<Rigidbody2D>(), "power", 6f, "deadlyLayers", (LayerMask)(1 << SHAPE_LAYER), "trail", tip.GetComponent<TrailRenderer>(),
				"collider", tip.GetComponent<CircleCollider2D>(), "transform", tip.transform, "heartParticles", Child(tip, "Hearts", typeof(ParticleSystem)).GetComponent<ParticleSystem>());
			Child(tip, "Ball", typeof(SpriteRenderer));
			var line = Add<Line>(Child(walker, "Line", typeof(LineRenderer)), "lineRenderer", walker.GetComponentInChildren<LineRenderer>());
			// ReturnComputer sits on the walker object itself and gets the same line, with the
			// tip's transform as its target.
			Add<Walker>(walker, "tip", scene.Tip, "line", line, "returnComputer", Add<ReturnComputer>(walker, "mask", (LayerMask)(1 << SHAPE_LAYER), "line", line, "target", tip.transform));

			scene.Manager = Add<ShapeManager>(new GameObject("Shape Manager"), "shape", shape, "shapes", levels, "shadowCam", shadowCamera, "shapeMaterial", shapeMaterial);

			var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
			scene.Touch = Child(canvas, "Touch");
			scene.Touch.AddComponent<HApiIniter>();
			var health = Child(canvas, "Health", typeof(CanvasGroup));
			// Regular and bonus slots are built from the same kind of template, with two images
			// each.
			scene.HealthBar = Add<HealthBar>(health, "group", health.GetComponent<CanvasGroup>(), "lifePrefab", LifePrefab(), "bonusLifePrefab", LifePrefab(),
				"decreaseAnimation", health.AddComponent<Animation>(), "increaseAnimation", health.AddComponent<Animation>());
			var progress = Child(canvas, "Progress", typeof(CanvasGroup));
			var title = Child(canvas, "Title", typeof(CanvasGroup), typeof(Text));
			scene.Title = title.GetComponent<Text>();
			scene.Progress = Child(progress, "Slider", typeof(Slider)).GetComponent<Slider>();
			Add<Progression>(progress, "slider", scene.Progress, "lerpSpeed", 5f, "progressionGroup", progress.GetComponent<CanvasGroup>(),
				"titleGroup", title.GetComponent<CanvasGroup>(), "title", title.GetComponent<Text>());
			scene.Tutorial = Child(canvas, "Tutorial");
			Add<TutorialBehaviour>(scene.Tutorial, "tutorialComponents", new List<MaskableGraphic> { Child(scene.Tutorial, "Hand", typeof(Image)).GetComponent<Image>() });
			// This uses GetComponent, not AddComponent, so an Animation must already be on the
			// object by this point; it gets a one-second clip named Tap.
			scene.Tutorial.GetComponent<Animation>().clip = new AnimationClip { name = "Tap", length = 1 };
			var hearts = Child(canvas, "Heart Animation");
			// Four heart images are made in order under one parent.
			scene.BonusHearts = Enumerable.Range(0, 4).Select(i => Child(hearts, "Heart", typeof(Image)).GetComponent<Image>()).ToArray();
			var curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
			Add<HeartReceiveAnimation>(hearts, "hearts", scene.BonusHearts, "target", (RectTransform)health.transform, "finishingAlpha", curve, "finishingScale", curve, "targetColor", Color.white);
			scene.Flicker = Add<Flicker>(Child(canvas, "Flicker"), "add", 0f, "highFreq", 3f, "lowFreq", 1f).GetComponent<CanvasGroup>();
			var corners = Child(canvas, "Corner Buttons");
			scene.FixerLeft = Child(corners, "Left");
			Add<iPhoneX_Fixer>(corners, "offset", 40f, "leftButton", scene.FixerLeft.transform, "rightButton1", Child(corners, "Right 1").transform, "rightButton2", Child(corners, "Right 2").transform);

			var gameplayUI = Child(canvas, "Gameplay UI", typeof(GameplayUIContextView));
			var bottomBar = Child(gameplayUI, "Bottom Bar", typeof(BottomBar)).GetComponent<BottomBar>();
			scene.RemoveAds = Child(gameplayUI, "Remove Ads", typeof(RemoveAdsBottomButton));
			scene.QuitButton = Child(gameplayUI, "Quit", typeof(QuitButton));
			Add<HApiMediator>(new GameObject("HApi Mediator"), "bottomBar", bottomBar);
			var soundPlayer = new GameObject("Sound Player", typeof(AudioSource));
			scene.SoundPlayerSource = soundPlayer.GetComponent<AudioSource>();
			Add<SoundPlayer>(soundPlayer, "source", scene.SoundPlayerSource);
			// Only the colour manager is switched, with changeEvery 2 and presetCount 2.
			Add<PresetSwitcher>(new GameObject("Preset Switcher"), "presetManagers", new List<ManagerPresets> { scene.Colors }, "changeEvery", 2, "presetCount", 2);
			Add<LevelListGenerator>(new GameObject("Level List"), "levels", levels.ToList());

			// Comes last, once every object exists and every field is set.
			Host.StartScene();
			return scene;
		}

		private static GameObject VertexPrefab()
		{
			// IsPrefab marks templates, and Augments skips them, so only placed copies count.
			var vertex = new GameObject("Vertex") { IsPrefab = true };
			var collider = Child(vertex, "Collider", typeof(CircleCollider2D));
			collider.layer = SHAPE_LAYER;
			// Two circles: a solid one on SHAPE_LAYER and a trigger on the default layer, which is
			// the one the corner command looks for.
			var trigger = Child(vertex, "Trigger", typeof(CircleCollider2D));
			trigger.GetComponent<CircleCollider2D>().isTrigger = true;
			Add<Vertex>(vertex, "circleCollider", collider.GetComponent<CircleCollider2D>(), "circleTrigger", trigger.GetComponent<CircleCollider2D>(),
				"sprite", Child(vertex, "Sprite", typeof(SpriteRenderer)).transform, "mask", Child(vertex, "Mask", typeof(SpriteRenderer)).transform);
			return vertex;
		}

		/// <summary>
		/// The capsule lies on a child turned a quarter, so it runs along the platform.
		/// </summary>
		private static GameObject PlacementPrefab()
		{
			// Platforms are tagged SafeSpot and sit on PLATFORM_LAYER, with a kinematic body.
			var placement = new GameObject("Placement", typeof(Rigidbody2D)) { IsPrefab = true, tag = "SafeSpot", layer = PLATFORM_LAYER };
			placement.GetComponent<Rigidbody2D>().isKinematic = true;
			var anchor = Child(placement, "Anchor");
			// The anchor, which holds the capsule, display and particles, starts inactive in the
			// template.
			anchor.SetActive(false);
			var body = Child(anchor, "Body");
			var capsule = Child(anchor, "Capsule", typeof(CapsuleCollider2D));
			capsule.layer = PLATFORM_LAYER;
			capsule.transform.localRotation = Quaternion.Euler(0, 0, 90);
			var display = Child(anchor, "Display", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
			Add<SpriteGroups>(placement).spriteGroup = new SpriteGroups.SpriteGroup { sprites = new[] { display } };
			var middle = Child(body, "Middle");
			// Middle sits half a unit along the body's x axis.
			middle.transform.localPosition = new Vector3(.5f, 0, 0);
			Add<Placement>(placement, "bodyHandle", body.transform, "middleHandle", middle.transform, "mainAnchor", anchor.transform,
				"capsule", capsule.GetComponent<CapsuleCollider2D>(), "group", placement.GetComponent<SpriteGroups>(), "display", display,
				"ambientParticles", Child(anchor, "Ambient", typeof(ParticleSystem)).GetComponent<ParticleSystem>(),
				"bounceParticles", Child(anchor, "Bounce", typeof(ParticleSystem)).GetComponent<ParticleSystem>(),
				"augmentPrefabs", new List<Augmentation> { HeartPrefab(), SpikesPrefab(Placement.Augment.SPIKES), SpikesPrefab(Placement.Augment.FLAT_SPIKES) });
			return placement;
		}

		private static Augmentation HeartPrefab()
		{
			var heart = new GameObject("Heart") { IsPrefab = true };
			var handle = Child(heart, "Handle", typeof(CircleCollider2D), typeof(SpriteRenderer));
			// The heart is picked up through a trigger, which PassHeart fires on the heart object.
			handle.GetComponent<CircleCollider2D>().isTrigger = true;
			Add<HeartCollectible>(heart, "handle", handle.transform);
			return Add<Augmentation>(heart, "kind", Placement.Augment.HEART);
		}

		private static Augmentation SpikesPrefab(Placement.Augment kind)
		{
			var spikes = new GameObject(kind.ToString(), typeof(Rigidbody2D), typeof(PolygonCollider2D), typeof(SpriteRenderer)) { IsPrefab = true, tag = "Spikes", layer = PLATFORM_LAYER };
			spikes.GetComponent<Rigidbody2D>().isKinematic = true;
			// A triangle 0.4 wide and 0.3 tall, with its apex on local y.
			spikes.GetComponent<PolygonCollider2D>().SetPath(0, new[] { new Vector2(-.2f, 0), new Vector2(0, .3f), new Vector2(.2f, 0) });
			return Add<Augmentation>(spikes, "kind", kind);
		}

		/// <summary>
		/// A health bar slot: child 0 is the empty look, child 1 the filled one.
		/// </summary>
		private static GameObject LifePrefab()
		{
			// With a RectTransform here, Child gives both images RectTransforms too.
			var life = new GameObject("Life", typeof(RectTransform)) { IsPrefab = true };
			Child(life, "Empty", typeof(Image));
			Child(life, "Full", typeof(Image));
			return life;
		}

		private static GameObject Child(GameObject parent, string name, params Type[] components)
		{
			// Under a parent with a RectTransform, a RectTransform is added, so everything under
			// the canvas is a UI object; SetParent with false keeps the child's local position,
			// rotation and scale as they were.
			var child = new GameObject(name, parent.transform is RectTransform ? components.Append(typeof(RectTransform)).ToArray() : components);
			child.transform.SetParent(parent.transform, false);
			return child;
		}

		/// <summary>
		/// Adds the component, or takes the one there, and sets its fields as an inspector would.
		/// </summary>
		private static T Add<T>(GameObject go, params object[] fields) where T : Component
		{
			// Taking the component already there means a second Add of the same type sets more
			// fields on that one component instead of adding another.
			var component = go.GetComponent<T>() ?? go.AddComponent<T>();
			// fields alternates names and values: each even index names a field, and the next
			// index holds its value.
			for (int i = 0; i < fields.Length; i += 2)
			{
				FieldInfo field = null;
				// GetField with NonPublic does not return private fields declared in base classes,
				// so the search climbs from T through its base types until one of them declares
				// the name.
				for (var type = typeof(T); field == null; type = type.BaseType)
					field = type.GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				// SetValue does no numeric conversion, so each value must already have the field's
				// type, as with 6f for a float field or the LayerMask casts.
				field.SetValue(component, fields[i + 1]);
			}
			return component;
		}

		// The host's part: touches and contacts.

		public List<Placement> Platforms => Shape.Current.Placements;

		/// <summary>
		/// The tip counts as flying while its Rigidbody2D is simulated.
		/// </summary>
		public bool Flying => Tip.GetComponent<Rigidbody2D>().simulated;

		public void Tap()
		{
			// Press and release happen at once, and each is sent only if a component on Touch
			// takes it.
			Touch.GetComponent<IPointerDownHandler>()?.OnPointerDown(new PointerEventData());
			Touch.GetComponent<IPointerUpHandler>()?.OnPointerUp(new PointerEventData());
		}

		/// <summary>
		/// The tip touches the platform on its top, or from below.
		/// </summary>
		public void Land(Placement platform, bool fromBelow = false)
		{
			// Up is the platform's own up, flipped when the tip touches from below.
			var up = (Vector2)platform.transform.up * (fromBelow ? -1 : 1);
			// The contact point is half a diameter from the middle on that side, and the tip's
			// centre is a ball radius further out, so the ball just touches the surface.
			var point = platform.Middle + up * Placement.DIAMETER / 2;
			Tip.Position = point + up * BALL_RADIUS;
			Host.Collide(Tip.gameObject, platform.gameObject, point, up);
		}

		/// <summary>
		/// The miss contact is at the tip's own position, with the tip's up as the normal.
		/// </summary>
		public void Miss() => Host.Collide(Tip.gameObject, Inside, Tip.Position, Tip.transform.up);

		/// <summary>
		/// The augments of a kind that lie on the platform: nearer to it than to any other.
		/// </summary>
		public Augmentation[] Augments(Placement platform, params Placement.Augment[] kinds) => Resources.FindObjectsOfTypeAll<Augmentation>()
			.Where(a => !a.gameObject.IsPrefab && kinds.Contains(a.Kind) && Platforms.OrderBy(p => Vector2.Distance(p.Middle, a.transform.position)).First() == platform).ToArray();

		public void HitSpikes(Augmentation spikes) => Host.Collide(Tip.gameObject, spikes.gameObject, spikes.transform.position, spikes.transform.up);

		/// <summary>
		/// Only the enter event is sent, so the heart never gets an exit.
		/// </summary>
		public void PassHeart(Augmentation heart) => Host.Trigger(heart.gameObject, Tip.GetComponent<Collider2D>(), true);

		public Vertex[] Corners => Shape.Current.GetComponentsInChildren<Vertex>();

		/// <summary>
		/// The tip enters the corner's trigger at the given point and leaves it where it is then.
		/// </summary>
		public void PassCorner(Vertex corner, Vector2 leaveAt)
		{
			// The tip enters at the corner's centre and then leaves from leaveAt; each trigger
			// event sees the tip where it stands at that moment.
			Tip.Position = corner.Position;
			Host.Trigger(corner.gameObject, Tip.GetComponent<Collider2D>(), true);
			Tip.Position = leaveAt;
			Host.Trigger(corner.gameObject, Tip.GetComponent<Collider2D>(), false);
		}

		/// <summary>
		/// Reads the health bar's children by position: slots 2 to 6 are the five regular lives,
		/// and each one is full when its child 1, the filled look, is active.
		/// </summary>
		public int RegularLives => Enumerable.Range(2, 5).Count(i => HealthBar.transform.GetChild(i).GetChild(1).gameObject.activeSelf);

		/// <summary>
		/// Slots 0 and 1 are the bonus lives, counted by whether the slot itself is active.
		/// </summary>
		public int BonusLives => Enumerable.Range(0, 2).Count(i => HealthBar.transform.GetChild(i).gameObject.activeSelf);

		/// <summary>
		/// Gives one line such as level=0 "…" platform=2/8 visited=3 lives=3+0 progress=0.25, where
		/// platform is the tip's platform index out of the platform count.
		/// </summary>
		public string Status => FormattableString.Invariant(
			$"level={ShapeManager.CurrentShapeIndex} \"{Shape.Current.Data.Title}\" platform={Tip.CurrentPlatform.Index}/{Platforms.Count} visited={Platforms.Count(p => p.Visited)} lives={RegularLives}+{BonusLives} progress={Progress.value:0.00}");
	}
}
