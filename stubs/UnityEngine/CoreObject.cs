// Stand-in of Unity's engine (not Unity's code): Object, ScriptableObject, attributes, Debug, Application, Time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }
	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane }

	public class Object
	{
		internal static readonly List<Object> all = new List<Object>();
		internal bool destroyed;
		/// <summary>Loaded by Resources.Load: an asset, not a scene object.</summary>
		internal bool asset;
		string objName = "";
		public Object() { all.Add(this); }
		public virtual string name { get { return objName; } set { objName = value; } }
		public HideFlags hideFlags { get; set; }

		/// <summary>Copy for Instantiate of assets (Mesh, Texture2D, Material override it to copy their data).</summary>
		internal virtual Object CloneForInstantiate() { Object o = (Object)MemberwiseClone(); o.asset = false; all.Add(o); return o; }
		internal virtual void OnDestroyInternal() { }

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && !this); }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static void Destroy(Object o) { Destroy(o, 0); }
		public static void Destroy(Object o, float t) { if (o) Runtime.QueueDestroy(o, Time.time + t); }
		public static void DestroyImmediate(Object o) { Runtime.DestroyNow(o); }
		/// <summary>
		/// allowAssets is ignored and assets are destroyed too; Unity refuses to destroy an asset
		/// unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object o, bool allowAssets) { Runtime.DestroyNow(o); }
		public static void DontDestroyOnLoad(Object o)
		{
			GameObject go = o as GameObject ?? (o as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.keepOnLoad = true;
		}

		public static Object Instantiate(Object original)
		{
			if (original is GameObject) return GameObject.CloneTree((GameObject)original, null);
			if (original is Component)
			{
				Component c = (Component)original;
				GameObject clone = GameObject.CloneTree(c.gameObject, null);
				return clone.components[c.gameObject.components.IndexOf(c)];
			}
			return original.CloneForInstantiate();
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object o = Instantiate(original);
			Transform t = (o as GameObject)?.transform ?? (o as Component)?.transform;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return o;
		}

		/// <summary>Live objects of the type, no assets; components only of active scene objects.</summary>
		public static Object[] FindSceneObjectsOfType(Type type)
		{
			return all.Where(o => !o.destroyed && !o.asset && type.IsInstanceOfType(o) && (!(o is Component) || ((Component)o).gameObject.activeInHierarchy)
				&& !(o is GameObject && !((GameObject)o).activeInHierarchy)).ToArray();
		}
		public static Object FindObjectOfType(Type type) { return FindSceneObjectsOfType(type).FirstOrDefault(); }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type[] types;
		public RequireComponent(Type t) { types = new[] { t }; }
		public RequireComponent(Type t, Type t2) { types = new[] { t, t2 }; }
	}
	public sealed class ExecuteInEditMode : Attribute { }
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }

	public static class Debug
	{
		/// <summary>Where log lines go; the host adds its log file.</summary>
		public static Action<string> logHandler = Console.WriteLine;
		public static void Log(object m) { logHandler("" + m); }
		public static void Log(object m, Object context) { logHandler("" + m); }
		public static void LogWarning(object m) { logHandler("Warning: " + m); }
		public static void LogWarning(object m, Object context) { logHandler("Warning: " + m); }
		public static void LogError(object m) { logHandler("Error: " + m); }
		public static void LogError(object m, Object context) { logHandler("Error: " + m); }
	}

	public static class Time
	{
		/// <summary>
		/// Fixed at a thirtieth of a second; Unity measures each frame's real duration.
		/// </summary>
		public static float deltaTime = 1f / 30;
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float time, timeSinceLevelLoad, realtimeSinceStartup;
		public static int frameCount;
	}

	public static class Application
	{
		public static string dataPath = Path.GetFullPath("Presenter_Data");
		/// <summary>
		/// Always false, unlike Unity running in the editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static bool isWebPlayer { get { return false; } }
		public static bool runInBackground { get; set; }
		public static int loadedLevel { get; internal set; }
		/// <summary>URLs the program asked to open; the stand-in opens nothing.</summary>
		public static readonly List<string> openedURLs = new List<string>();
		internal static bool quitCancelled;

		public static void Quit() { Runtime.RequestQuit(); }
		public static void CancelQuit() { quitCancelled = true; }
		public static void LoadLevel(int level) { Runtime.levelToLoad = level; }
		public static void OpenURL(string url) { openedURLs.Add(url); Debug.Log("OpenURL " + url); }
		/// <summary>Writes the screen (the stand-in's blank screen) as PNG.</summary>
		public static void CaptureScreenshot(string filename)
		{
			Texture2D tex = new Texture2D(Screen.width, Screen.height);
			tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			File.WriteAllBytes(filename, tex.EncodeToPNG());
		}
	}
}
