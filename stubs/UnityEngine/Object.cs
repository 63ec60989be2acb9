/*
 * Plain stand-in for the Unity engine (not the engine): objects, game objects, components and
 * transforms, with only the members the scripts and the host call. Positions compose by
 * translation only; nothing rotates or scales a parent.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute {
	}

	public enum HideFlags { None, HideAndDontSave }

	public class Object {
		[SerializeField] private string objectName = "";
		internal bool destroyed;
		public HideFlags hideFlags;

		public virtual string name {
			get { return objectName; }
			set { objectName = value; }
		}

		static bool IsNull(Object o) {
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object a, Object b) {
			return ReferenceEquals(a, b) || (IsNull(a) && IsNull(b));
		}

		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}

		public static implicit operator bool(Object o) {
			return !IsNull(o);
		}

		public override bool Equals(object other) {
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode() {
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		public static Object Instantiate(Object original) {
			return Engine.Clone(original);
		}

		public static T Instantiate<T>(T original) where T : Object {
			return (T)Engine.Clone(original);
		}

		public static void Destroy(Object obj) {
			if (obj) {
				Engine.pendingDestroy.Add(obj);
			}
		}

		public static void DontDestroyOnLoad(Object target) {
			// Walks up to the root and keeps the whole hierarchy, unlike Unity, which keeps only
			// root objects and only warns when given a child.
			GameObject go = target as GameObject ?? ((Component)target).gameObject;
			while (go.transform.parent != null) {
				go = go.transform.parent.gameObject;
			}
			go.keepOnLoad = true;
		}
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true;
		internal bool asset;
		internal bool keepOnLoad;
		internal readonly int order;
		public string tag = "Untagged";

		public GameObject(string name, params Type[] types) {
			this.name = name;
			order = Engine.nextOrder++;
			Type transformType = Array.Find(types, t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
			Attach((Component)Activator.CreateInstance(transformType));
			Engine.objects.Add(this);
			foreach (Type t in types) {
				if (t != transformType) {
					AddComponent(t);
				}
			}
		}

		public Transform transform {
			get { return (Transform)components[0]; }
		}

		public bool activeSelf {
			get { return active; }
		}

		public bool activeInHierarchy {
			get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value) {
			bool was = activeInHierarchy;
			active = value;
			Engine.version++;
			if (!was && activeInHierarchy) {
				Engine.AwakeTree(this);
			}
		}

		internal Component Attach(Component c) {
			Engine.version++;
			c.owner = this;
			components.Add(c);
			return c;
		}

		public Component AddComponent(Type type) {
			Component c = Attach((Component)Activator.CreateInstance(type));
			if (!Engine.loading && !asset && activeInHierarchy) {
				Engine.Awake(c);
			}
			return c;
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		public T GetComponent<T>() {
			foreach (Component c in components) {
				if (c is T found && !c.destroyed) {
					return found;
				}
			}
			return default(T);
		}

		/// <summary>
		/// Searches inactive children too, unlike Unity's GetComponentInChildren&lt;T&gt;(), which
		/// by default skips inactive game objects.
		/// </summary>
		public T GetComponentInChildren<T>() {
			T found = GetComponent<T>();
			if (found != null) {
				return found;
			}
			foreach (Transform child in transform.children) {
				found = child.gameObject.GetComponentInChildren<T>();
				if (found != null) {
					return found;
				}
			}
			return default(T);
		}
	}

	public class Component : Object {
		internal GameObject owner;
		internal bool awoken, started;

		public GameObject gameObject {
			get { return owner; }
		}

		public Transform transform {
			get { return owner.transform; }
		}

		public override string name {
			get { return owner.name; }
			set { owner.name = value; }
		}

		public string tag {
			get { return owner.tag; }
			set { owner.tag = value; }
		}

		public Camera camera {
			get { return GetComponent<Camera>(); }
		}

		public T GetComponent<T>() {
			return owner.GetComponent<T>();
		}

		public T GetComponentInChildren<T>() {
			return owner.GetComponentInChildren<T>();
		}
	}

	public class Behaviour : Component {
		[SerializeField] private bool isEnabled = true;

		public bool enabled {
			get { return isEnabled; }
			set { isEnabled = value; }
		}
	}

	public class MonoBehaviour : Behaviour {
	}

	public class Transform : Component {
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		private Vector3 local;
		private Vector3 euler;
		public Vector3 localScale = Vector3.one;

		public Transform parent {
			get { return parentTransform; }
			set {
				Vector3 world = position;
				if (parentTransform != null) {
					parentTransform.children.Remove(this);
				}
				parentTransform = value;
				if (value != null) {
					value.children.Add(this);
				}
				position = world;
			}
		}

		public Vector3 position {
			get { return parentTransform == null ? local : parentTransform.position + local; }
			set { local = parentTransform == null ? value : value - parentTransform.position; }
		}

		public Vector3 localPosition {
			get { return local; }
			set { local = value; }
		}

		public Vector3 localEulerAngles {
			get { return euler; }
			set { euler = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z)); }
		}

		public Quaternion localRotation {
			get { return new Quaternion(euler); }
		}

		static float Wrap(float angle) {
			angle %= 360f;
			return angle < 0 ? angle + 360f : angle;
		}
	}

	public class RectTransform : Transform {
		public Vector2 sizeDelta = new Vector2(100, 30);
	}
}
