// Stand-in of Unity's engine (not Unity's code): GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isPrefab, keepOnLoad;
		bool activeSelf = true;
		Transform tr;
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			tr = (Transform)AddComponent(typeof(Transform));
			Runtime.roots.Add(this);
			foreach (Type t in types) AddComponent(t);
		}
		public Transform transform { get { return tr; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		internal bool activeInHierarchy
		{
			get
			{
				for (Transform t = tr; t != null; t = t.parent) if (!t.gameObject.activeSelf || t.gameObject.isPrefab) return false;
				return !destroyed;
			}
		}
		public bool active
		{
			get { return activeSelf; }
			set
			{
				if (activeSelf == value) return;
				activeSelf = value;
				Runtime.Refresh(this);
			}
		}
		public void SetActiveRecursively(bool state)
		{
			foreach (Transform t in tr.SelfAndDescendants()) t.gameObject.activeSelf = state;
			Runtime.Refresh(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in rc.types) if (GetComponent(req) == null) AddComponent(req);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			if (c is Behaviour) Runtime.Refresh((Behaviour)c);
			return c;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
		public Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type).FirstOrDefault(); }
		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			return tr.SelfAndDescendants(includeInactive).SelectMany(t => t.gameObject.GetComponents(type)).ToArray();
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren(typeof(T)).Cast<T>().ToArray(); }

		public static GameObject Find(string name)
		{
			foreach (GameObject root in Runtime.roots.ToArray())
				foreach (Transform t in root.transform.SelfAndDescendants())
					if (t.gameObject.name == name && t.gameObject.activeInHierarchy) return t.gameObject;
			return null;
		}
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>().sharedMesh = Mesh.CreatePrimitiveMesh(type);
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
			// Every primitive gets a MeshCollider here; Unity gives cubes, spheres and capsules
			// box, sphere and capsule colliders.
			go.AddComponent<MeshCollider>().sharedMesh = go.GetComponent<MeshFilter>().sharedMesh;
			return go;
		}

		/// <summary>Deep copy of a tree: objects, components with their fields; references into the tree point into the copy.</summary>
		internal static GameObject CloneTree(GameObject original, Transform parent)
		{
			var map = new Dictionary<object, object>();
			GameObject copy = CloneObjects(original, map);
			foreach (var pair in map)
				if (pair.Key is Component && !(pair.Key is Transform)) CopyFields((Component)pair.Key, (Component)pair.Value, map);
			copy.name = original.name + "(Clone)";
			copy.transform.parent = parent;
			Runtime.Refresh(copy);
			return copy;
		}
		static GameObject CloneObjects(GameObject src, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(src.name) { layer = src.layer, tag = src.tag, activeSelf = src.activeSelf };
			map[src] = go;
			map[src.tr] = go.tr;
			go.tr.localPosition = src.tr.localPosition; go.tr.localRotation = src.tr.localRotation; go.tr.localScale = src.tr.localScale;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = go;
				go.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in src.tr.children.ToArray())
			{
				CloneObjects(child.gameObject, map).tr.SetParentLocal(go.tr);
			}
			return go;
		}
		static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
		{
			for (Type t = src.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Every instance field is copied, private and unserialized ones too; Unity
					// copies only serialized fields.
					if (f.Name == "go" || f.FieldType == typeof(Runtime.State)) continue;
					object v = f.GetValue(src);
					object m;
					if (v is Array && !(v is string))
					{
						Array a = (Array)((Array)v).Clone();
						for (int i = 0; i < a.Length && a.Rank == 1; i++)
							if (a.GetValue(i) != null && map.TryGetValue(a.GetValue(i), out m) && a.GetType().GetElementType().IsInstanceOfType(m)) a.SetValue(m, i);
						v = a;
					}
					else if (v != null && !(v is ValueType) && map.TryGetValue(v, out m)) v = m;
					f.SetValue(dst, v);
				}
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public Renderer renderer { get { return go.renderer; } }
		public Collider collider { get { return go.collider; } }
		public Camera camera { get { return go.camera; } }
		public Light light { get { return go.light; } }
		public Animation animation { get { return go.animation; } }
		public Rigidbody rigidbody { get { return go.rigidbody; } }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public Component[] GetComponents(Type type) { return go.GetComponents(type); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public Component GetComponentInChildren(Type type) { return go.GetComponentInChildren(type); }
		public Component[] GetComponentsInChildren(Type type) { return go.GetComponentsInChildren(type); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
	}

	public class Behaviour : Component
	{
		internal Runtime.State state = new Runtime.State();
		bool isEnabled = true;
		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				Runtime.Refresh(this);
			}
		}
		internal bool isActiveAndEnabled { get { return isEnabled && !destroyed && go != null && go.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public static void print(object message) { Debug.Log(message); }
		public Coroutine StartCoroutine(IEnumerator routine) { return Runtime.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = Runtime.FindMethod(GetType(), methodName);
			// An unknown method name throws here; Unity logs an error instead.
			return Runtime.StartCoroutine(this, (IEnumerator)m.Invoke(this, null), methodName);
		}
		public void StopCoroutine(string methodName) { Runtime.StopCoroutines(this, methodName); }
	}
}
