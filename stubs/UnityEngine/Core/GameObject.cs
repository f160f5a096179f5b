// Stand-in for the engine's UnityEngine.GameObject: components, activation (Awake/OnEnable/OnDisable down the tree), tags, layers, Find.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		bool activeSelfFlag = true;
		internal Scene scene;
		/// <summary>
		/// Any string is accepted as a tag here; Unity throws when the tag is not defined in the
		/// project's tag list.
		/// </summary>
		public string tag = "Untagged";
		/// <summary>
		/// Any int is kept as the layer here; Unity accepts only 0 to 31 and logs an error for
		/// other values.
		/// </summary>
		public int layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			scene = SceneManager.GetActiveScene();
			Type transformType = components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform);
			AddComponentInternal(transformType);
			foreach (Type t in components)
				if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}

		public Transform transform { get { return components.Count > 0 ? components[0] as Transform : null; } }
		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return activeSelfFlag; } }

		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || !activeSelfFlag) return false;
				Transform p = transform.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (destroyed || value == activeSelfFlag) return;
			bool wasActive = activeInHierarchy;
			if (!value) { if (wasActive) EngineLoop.DeactivateTree(this); activeSelfFlag = false; }
			else { activeSelfFlag = true; if (activeInHierarchy) ActivateTree(); }
		}

		internal void ActivateTree()
		{
			if (!activeInHierarchy) return;
			foreach (Component c in components.ToArray()) EngineLoop.Activate(c);
			for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.ActivateTree();
		}

		// ---- components ----

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (t != null && GetComponent(t) == null) AddComponent(t);
			if (componentType == typeof(RectTransform) && !(transform is RectTransform))
			{
				((Transform)components[0]).ReplaceWith(this, new RectTransform());
				return transform;
			}
			if (typeof(Transform).IsAssignableFrom(componentType)) return transform;
			Component c = AddComponentInternal(componentType);
			if (activeInHierarchy) EngineLoop.Activate(c);
			return c;
		}

		internal Component AddComponentInternal(Type componentType)
		{
			// A script without a parameterless constructor is made as the engine does: only its bases' constructors run.
			Type made = componentType;
			while (made.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) made = made.BaseType;
			Component c = (Component)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(componentType);
			made.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(c, null);
			if (c is MonoBehaviour) InitSerializedFields(c, 0);
			c.owner = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

		public Component[] GetComponents(Type type)
		{
			return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { return GetComponentsInChildren(type, includeInactive).FirstOrDefault(); }

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
		public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			var list = new List<Component>();
			CollectInChildren(type, includeInactive, list);
			return list.ToArray();
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !activeInHierarchy) return;
			list.AddRange(GetComponents(type));
			foreach (Transform child in transform.children.ToArray()) child.gameObject.CollectInChildren(type, includeInactive, list);
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public Component GetComponentInParent(Type type) { return GetComponentsInParent(type, false).FirstOrDefault(); }
		public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
		public T[] GetComponentsInParent<T>(bool includeInactive) { return GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray(); }

		public Component[] GetComponentsInParent(Type type, bool includeInactive)
		{
			var list = new List<Component>();
			for (Transform t = transform; t != null; t = t.parent)
				if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents(type));
			return list.ToArray();
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		/// <summary>
		/// The options are ignored, so a message that no script receives passes silently; with
		/// RequireReceiver, Unity logs an error when no script on the object has the method.
		/// </summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour) EngineLoop.Call(c, methodName, value);
		}

		// ---- finding ----

		public static GameObject Find(string name)
		{
			string[] path = name.Trim('/').Split('/');
			foreach (GameObject go in live.OfType<GameObject>().Where(g => !g.destroyed && g.activeInHierarchy && g.name == path[path.Length - 1]).ToList())
			{
				Transform t = go.transform;
				bool match = true;
				for (int i = path.Length - 2; i >= 0 && match; i--)
				{
					t = t.parent;
					match = t != null && t.name == path[i];
				}
				if (match && (!name.StartsWith("/") || t.parent == null)) return go;
			}
			return null;
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			// With no builder set, the primitive gets only its Transform, whereas Unity always
			// adds a mesh, a renderer and a collider.
			if (primitiveBuilder != null) primitiveBuilder(go, type);
			return go;
		}

		/// <summary>Adds the mesh, renderer and collider of a primitive; set by the rendering part of the stand-in.</summary>
		internal static Action<GameObject, PrimitiveType> primitiveBuilder;

		// ---- copying and destruction ----

		internal GameObject CloneTree(Dictionary<object, object> map)
		{
			GameObject copy = new GameObject(name, transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
			map[this] = copy;
			copy.activeSelfFlag = activeSelfFlag;
			copy.tag = tag;
			copy.layer = layer;
			transform.CopyLocalTo(copy.transform);
			map[transform] = copy.transform;
			foreach (Component c in components)
				if (!(c is Transform) && !c.destroyed) map[c] = copy.AddComponentInternal(c.GetType());
			foreach (Transform child in transform.children)
			{
				GameObject childCopy = child.gameObject.CloneTree(map);
				childCopy.transform.SetParentRaw(copy.transform);
			}
			return copy;
		}

		internal override void DestroyNow()
		{
			if (destroyed) return;
			if (activeInHierarchy) EngineLoop.DeactivateTree(this);
			foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
			foreach (Component c in components.ToArray()) c.DestroyComponent(false);
			transform.SetParentRaw(null);
			base.DestroyNow();
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
