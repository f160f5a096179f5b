// Stand-in for the engine's UnityEngine.Object: names, instance ids, destruction (a destroyed object equals null), Instantiate, the Find functions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId = 1;
		internal static readonly List<Object> live = new List<Object>();

		string objectName;
		readonly int instanceId;
		internal bool destroyed;

		public Object()
		{
			instanceId = nextId++;
			live.Add(this);
		}

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public override int GetHashCode() { return instanceId; }

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null && !(other is Object)) return false;
			return this == o;
		}

		public override string ToString()
		{
			return (name ?? "") + " (" + GetType().FullName + ")";
		}

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		// ---- destruction ----

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			EngineLoop.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

		/// <summary>
		/// allowDestroyingAssets is ignored, so any object is destroyed here; Unity refuses to
		/// destroy an asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			obj.DestroyNow();
		}

		public static void DestroyObject(Object obj) { Destroy(obj); }

		internal virtual void DestroyNow()
		{
			destroyed = true;
			live.Remove(this);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			// A child, or a component on one, moves its whole root to the kept scene here; Unity
			// applies DontDestroyOnLoad only to root objects and warns otherwise.
			if (go != null) go.transform.root.gameObject.scene = SceneManagement.SceneManager.dontDestroyScene;
		}

		// ---- finding ----

		public static Object FindObjectOfType(Type type)
		{
			return FindObjectsOfType(type).FirstOrDefault();
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return live.Where(o => !o.destroyed && type.IsInstanceOfType(o) && IsActiveForFind(o)).ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		}

		internal static Object[] FindAll(Type type)
		{
			return live.Where(o => !o.destroyed && type.IsInstanceOfType(o)).ToArray();
		}

		static bool IsActiveForFind(Object o)
		{
			if (o is GameObject) return ((GameObject)o).activeInHierarchy;
			if (o is Component) return ((Component)o).gameObject.activeInHierarchy;
			return true;
		}

		// ---- instantiation ----

		public static Object Instantiate(Object original) { return Clone(original, null, false, null, null); }
		public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, null, null); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Clone(original, parent, instantiateInWorldSpace, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, true, position, rotation); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Clone(original, parent, true, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

		static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (sourceGo == null)
			{
				Object copy = (Object)CopyPlain(original, new Dictionary<object, object>());
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>();
			GameObject clone = sourceGo.CloneTree(map);
			clone.name = sourceGo.name + "(Clone)";
			foreach (var pair in map.ToList())
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields(pair.Key, pair.Value, map);
			Transform t = clone.transform;
			if (parent != null)
			{
				t.SetParentRaw(parent);
				clone.scene = parent.gameObject.scene;
			}
			if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
			clone.ActivateTree();
			return original is GameObject ? (Object)clone : (Object)map[original];
		}

		static readonly Type[] engineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };

		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			// Every instance field declared below the engine bases is copied, private and
			// NonSerialized ones too; Unity's Instantiate copies only serialized fields and leaves
			// the rest as the new script's own initializers set them.
			for (Type t = from.GetType(); t != null && Array.IndexOf(engineBases, t) < 0; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(to, CopyValue(f.GetValue(from), map));
			if (from is Behaviour) ((Behaviour)to).enabledFlag = ((Behaviour)from).enabledFlag;
		}

		// Values are copied as a serializer would: engine objects inside the copied tree point at their copies,
		// other engine objects are shared, serializable classes, arrays and lists are copied deeply.
		static object CopyValue(object value, Dictionary<object, object> map)
		{
			if (value == null) return null;
			object mapped;
			if (map.TryGetValue(value, out mapped)) return mapped;
			Type type = value.GetType();
			if (value is Object || type.IsPrimitive || type.IsEnum || value is string || value is Delegate) return value;
			if (type.IsArray)
			{
				Array source = (Array)value;
				Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
				map[value] = copy;
				for (int i = 0; i < source.Length; i++) copy.SetValue(CopyValue(source.GetValue(i), map), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				map[value] = copy;
				foreach (object item in (IList)value) copy.Add(CopyValue(item, map));
				return copy;
			}
			if (type.IsValueType || type.IsSerializable && !(value is IEnumerable)) return CopyPlain(value, map);
			return value;
		}

		static object CopyPlain(object value, Dictionary<object, object> map)
		{
			Type type = value.GetType();
			object copy = type.IsValueType ? value : CreateUninitialized(type);
			if (!type.IsValueType) map[value] = copy;
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (t == typeof(Object) && f.Name == "instanceId") continue;
					f.SetValue(copy, CopyValue(f.GetValue(value), map));
				}
			if (copy is Object) { ((Object)copy).destroyed = false; live.Add((Object)copy); }
			return copy;
		}

		// Fields the engine serializes are never null on a new script: strings are empty, arrays and lists empty,
		// serializable classes made.
		internal static void InitSerializedFields(object o, int depth)
		{
			// Filling stops once depth passes 7, a shallower limit than the nesting depth of ten
			// that Unity's serializer allows.
			if (depth > 7) return;
			for (Type t = o.GetType(); t != null && Array.IndexOf(engineBases, t) < 0 && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.GetValue(o) != null) continue;
					Type ft = f.FieldType;
					object value = null;
					if (ft == typeof(string)) value = "";
					else if (ft.IsArray && ft.GetArrayRank() == 1) value = Array.CreateInstance(ft.GetElementType(), 0);
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
					else if (ft.IsClass && ft.IsSerializable && !ft.IsAbstract && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft)
						&& !ft.IsGenericType && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
					{
						value = Activator.CreateInstance(ft, true);
						InitSerializedFields(value, depth + 1);
					}
					if (value != null) f.SetValue(o, value);
				}
		}

		static object CreateUninitialized(Type type)
		{
			object o = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
			if (o is Object) typeof(Object).GetField("instanceId", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, nextId++);
			return o;
		}
	}
}
