// Engine stand-in (UnityEngine): objects, game objects, components and transforms, with the
// hierarchy, active state and Unity's lifecycle (run by Host), members the game calls only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Each new Object registers itself in Host.objects. A game object keeps its transform as its
	/// first component, and Instantiate clones a hierarchy by reflection, pointing references at
	/// the copy.
	/// </summary>
	public enum HideFlags { None, DontSave = 52 }

	public class Object
	{
		public string name;
		public HideFlags hideFlags;
		internal bool destroyed;

		public Object()
		{
			Host.objects.Add(this);
		}

		private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

		public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);

		public static void Destroy(Object obj) => Host.Destroy(obj);

		public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);

		/// <summary>
		/// Clones the original's hierarchy; each component's serialized fields are copied, and
		/// references into the original point at the clone's own parts.
		/// </summary>
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			var source = original as GameObject ?? ((Component)(Object)original).gameObject;
			var map = new Dictionary<Object, Object>();
			var clone = Clone(source.transform, map);
			clone.gameObject.name = source.name + "(Clone)";
			clone.localPosition = source.transform.position;
			clone.localRotation = source.transform.rotation;
			foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
				CopyFields(pair.Key, pair.Value, map, typeof(Component));
			foreach (var go in map.Values.OfType<GameObject>())
				go.isPrefab = false;
			if (parent != null)
				clone.SetParent(parent, worldPositionStays);
			Host.Refresh(clone.gameObject);
			return (T)map[original];
		}

		private static Transform Clone(Transform source, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.gameObject.name, source is RectTransform ? new[] { typeof(RectTransform) } : new Type[0])
			{
				tag = source.gameObject.tag, layer = source.gameObject.layer, active = source.gameObject.active, isPrefab = true,
			};
			map[source.gameObject] = go;
			map[source] = go.transform;
			go.transform.localPosition = source.localPosition;
			go.transform.localRotation = source.localRotation;
			go.transform.localScale = source.localScale;
			foreach (var component in source.gameObject.components.Where(c => !(c is Transform)))
			{
				var copy = (Component)Activator.CreateInstance(component.GetType(), true);
				go.Attach(copy);
				map[component] = copy;
			}
			foreach (var child in source.children)
				Clone(child, map).SetParent(go.transform, false);
			return go.transform;
		}

		/// <summary>
		/// The fields Unity serializes: public ones and those marked SerializeField, from the type
		/// up to stop.
		/// </summary>
		internal static IEnumerable<FieldInfo> SerializedFields(Type type, Type stop)
		{
			for (; type != stop && type != null; type = type.BaseType)
				foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!field.IsInitOnly && ((field.IsPublic && !field.IsNotSerialized) || field.IsDefined(typeof(SerializeField))))
						yield return field;
		}

		private static void CopyFields(object from, object to, Dictionary<Object, Object> map, Type stop)
		{
			foreach (var field in SerializedFields(from.GetType(), stop))
				field.SetValue(to, CopyValue(field.GetValue(from), map));
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			switch (value)
			{
				case Object o:
					return map.TryGetValue(o, out var mapped) ? mapped : o;
				case Array array:
					var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
					for (int i = 0; i < array.Length; i++)
						copy.SetValue(CopyValue(array.GetValue(i), map), i);
					return copy;
				case IList list when value.GetType().IsGenericType:
					var newList = (IList)Activator.CreateInstance(value.GetType());
					foreach (var item in list)
						newList.Add(CopyValue(item, map));
					return newList;
				case object _ when value.GetType().IsClass && value.GetType().IsDefined(typeof(SerializableAttribute), false) && !(value is Delegate) && !(value is string):
					var instance = Activator.CreateInstance(value.GetType(), true);
					CopyFields(value, instance, map, typeof(object));
					return instance;
				default:
					return value;
			}
		}

		public static T FindObjectOfType<T>() where T : Object => Host.objects.OfType<T>().FirstOrDefault(o => !o.destroyed && Host.InScene(o));

		public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && destroyed);
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => name;
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true;
		internal bool isPrefab;

		public string tag = "Untagged";
		public int layer;

		public GameObject(string name = "GameObject", params Type[] components)
		{
			this.name = name;
			Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
			foreach (var type in components.Where(t => t != typeof(RectTransform)))
				AddComponent(type);
		}

		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		/// <summary>
		/// A prefab is a hierarchy that is kept only to be instantiated; it never runs.
		/// </summary>
		public bool IsPrefab
		{
			get => transform.parent == null ? isPrefab : transform.parent.gameObject.IsPrefab;
			set => isPrefab = value;
		}

		public void SetActive(bool value)
		{
			if (active == value)
				return;
			active = value;
			Host.Refresh(this);
		}

		public bool CompareTag(string value) => tag == value;

		internal void Attach(Component component)
		{
			component.gameObject = this;
			component.name = name;
			components.Add(component);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(required.m_Type0) == null)
					AddComponent(required.m_Type0);
			var component = (Component)Activator.CreateInstance(type, true);
			Attach(component);
			Host.Refresh(this);
			return component;
		}

		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			if (!includeInactive && !activeInHierarchy)
				return new T[0];
			return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
		}

		public T GetComponentInParent<T>()
		{
			var own = GetComponent<T>();
			return own != null || transform.parent == null ? own : transform.parent.gameObject.GetComponentInParent<T>();
		}

		/// <summary>
		/// Calls the named method, public or not, on every MonoBehaviour of this object.
		/// </summary>
		public void SendMessage(string methodName, object value = null)
		{
			foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray())
				Host.Send(behaviour, methodName, value);
		}
	}

	public class MissingReferenceException : Exception
	{
		public MissingReferenceException(string message) : base(message) { }
	}

	public class Component : Object
	{
		private GameObject owner;

		/// <summary>
		/// As in Unity, a destroyed component's game object can no longer be reached.
		/// </summary>
		public GameObject gameObject
		{
			get => destroyed ? throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.") : owner;
			internal set => owner = value;
		}
		public Transform transform => gameObject.transform;
		public string tag => gameObject.tag;

		public bool CompareTag(string value) => gameObject.CompareTag(value);
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
		public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);
	}

	public class Behaviour : Component
	{
		[SerializeField] private bool m_Enabled = true;

		public bool enabled
		{
			get => m_Enabled;
			set
			{
				m_Enabled = value;
				Host.Refresh(gameObject);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, enableCalled, started;

		public Coroutine StartCoroutine(IEnumerator routine) => Host.Run(this, routine);

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
				routine.done = true;
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new()
		{
			var instance = new T { name = typeof(T).Name };
			Host.Send(instance, "Awake");
			Host.Send(instance, "OnEnable");
			return instance;
		}
	}

	public class Transform : Component
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent => parentTransform;
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		public Vector3 position
		{
			get => parent == null ? localPosition : parent.TransformPoint(localPosition);
			set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => parent == null ? localRotation : parent.rotation * localRotation;
			set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
		}

		public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;

		public Vector3 TransformPoint(Vector3 point)
		{
			var local = localRotation * Vector3.Scale(localScale, point) + localPosition;
			return parent == null ? local : parent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			var local = Quaternion.Inverse(localRotation) * ((parent == null ? point : parent.InverseTransformPoint(point)) - localPosition);
			return new Vector3(Divide(local.x, localScale.x), Divide(local.y, localScale.y), Divide(local.z, localScale.z));
		}

		private static float Divide(float a, float b) => b == 0 ? 0 : a / b;

		public void SetParent(Transform newParent) => SetParent(newParent, true);

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 worldPosition = position, worldScale = lossyScale;
			var worldRotation = rotation;
			parentTransform?.children.Remove(this);
			parentTransform = newParent;
			newParent?.children.Add(this);
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				var scale = newParent == null ? Vector3.one : newParent.lossyScale;
				localScale = new Vector3(Divide(worldScale.x, scale.x), Divide(worldScale.y, scale.y), Divide(worldScale.z, scale.z));
			}
			Host.Refresh(gameObject);
		}
	}

	public class RectTransform : Transform
	{
		/// <summary>
		/// In Unity anchoredPosition is the pivot's offset from the anchor reference point; in this
		/// stub it is only the x and y of localPosition, and the 3D form is localPosition itself.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get => localPosition;
			set => localPosition = new Vector3(value.x, value.y, localPosition.z);
		}

		public Vector3 anchoredPosition3D
		{
			get => localPosition;
			set => localPosition = value;
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal int frame;
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute
	{
		/// <summary>
		/// This stub drops the bounds; Unity keeps them in the attribute's min and max fields.
		/// </summary>
		public RangeAttribute(float min, float max)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type m_Type0;

		/// <summary>
		/// This stub takes one required type; Unity also has constructors for two and three, kept
		/// in m_Type1 and m_Type2.
		/// </summary>
		public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string fileName { get; set; }
		public string menuName { get; set; }
	}
}
