// Stand-in of Unity's engine (not Unity's code): the player loop (lifecycle, messages, coroutines, levels) and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		internal object wait;
		internal float resumeAt;
		internal int yieldFrame;
	}

	/// <summary>The host's handle on the player loop: scenes, levels, frames, quitting.</summary>
	public static class Runtime
	{
		internal class State { internal bool awoken, enabledNow, startQueued, started; }
		internal static readonly List<GameObject> roots = new List<GameObject>();
		/// <summary>Scene builders by level index (the host registers them).</summary>
		public static readonly Dictionary<int, Action> levels = new Dictionary<int, Action>();
		public static int? levelToLoad;
		public static bool quitRequested;
		static bool building;
		static readonly List<Behaviour> pendingStart = new List<Behaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static Collider mouseOver, mouseDownOn;
		static RenderTexture imageSource;

		/// <summary>The scene's root objects (bundle templates are not in the scene).</summary>
		public static IEnumerable<GameObject> RootObjects { get { return roots.Where(g => !g.isPrefab).ToArray(); } }

		/// <summary>Builds a scene: Awake waits until the builder has made every object.</summary>
		public static void BuildScene(Action builder)
		{
			building = true;
			try { builder(); }
			finally { building = false; }
			foreach (GameObject go in roots.ToArray()) Refresh(go);
		}

		/// <summary>Destroys every object not kept by DontDestroyOnLoad and builds the level's scene.</summary>
		public static void LoadLevel(int level)
		{
			levelToLoad = null;
			foreach (GameObject go in roots.ToArray()) if (!go.keepOnLoad) DestroyNow(go);
			Application.loadedLevel = level;
			Time.timeSinceLevelLoad = 0;
			BuildScene(levels[level]);
		}

		/// <summary>One frame of the player loop.</summary>
		public static void Frame()
		{
			Time.time += Time.deltaTime; Time.timeSinceLevelLoad += Time.deltaTime; Time.realtimeSinceStartup += Time.deltaTime;
			Time.frameCount++;
			Input.BeginFrame();
			while (pendingStart.Count > 0)
			{
				Behaviour[] todo = pendingStart.ToArray();
				pendingStart.Clear();
				foreach (Behaviour b in todo)
				{
					b.state.startQueued = false;
					if (b.destroyed || b.state.started) continue;
					if (!b.isActiveAndEnabled) continue;
					b.state.started = true;
					Send(b, "Start");
				}
			}
			MouseMessages();
			// No FixedUpdate or physics step runs here, unlike Unity.
			SendAll("Update");
			RunCoroutines(false);
			SendAll("LateUpdate");
			foreach (Camera cam in Camera.allCameras.ToArray())
			{
				foreach (Behaviour b in Live(cam.gameObject)) Send(b, "OnPreRender");
				if (cam.targetTexture == null) cam.Render();
				foreach (Behaviour b in Live(cam.gameObject))
					if (FindMethod(b.GetType(), "OnRenderImage") != null)
					{
						if (imageSource == null || imageSource.width != Screen.width || imageSource.height != Screen.height)
							imageSource = new RenderTexture(Screen.width, Screen.height, 0);
						Send(b, "OnRenderImage", imageSource, null);
					}
			}
			GUI.BeginFrame();
			SendAll("OnGUI");
			GUI.EndFrame();
			RunCoroutines(true);
			foreach (var d in destroyQueue.ToArray())
				if (d.Value <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.Key); }
			if (levelToLoad != null) LoadLevel(levelToLoad.Value);
			Input.EndFrame();
		}

		/// <summary>Application.Quit: OnApplicationQuit to every script; CancelQuit keeps the program running.</summary>
		internal static void RequestQuit()
		{
			Application.quitCancelled = false;
			SendAll("OnApplicationQuit");
			if (!Application.quitCancelled) quitRequested = true;
		}

		static IEnumerable<Behaviour> Live(GameObject go) { return go.components.OfType<Behaviour>().Where(b => b.isActiveAndEnabled && b.state.started).ToArray(); }

		static void SendAll(string message)
		{
			foreach (GameObject root in roots.ToArray())
				foreach (Transform t in root.transform.SelfAndDescendants(false))
					foreach (Behaviour b in Live(t.gameObject)) if (b.isActiveAndEnabled) Send(b, message);
		}

		static void MouseMessages()
		{
			Collider hit = null;
			foreach (Camera cam in Enumerable.Reverse(Camera.allCameras))
			{
				if (cam.targetTexture != null || !cam.pixelRect.Contains(Input.mousePosition)) continue;
				RaycastHit h;
				if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out h, cam.farClipPlane, cam.cullingMask)) { hit = h.collider; break; }
			}
			if (hit != mouseOver)
			{
				if (mouseOver) SendObject(mouseOver.gameObject, "OnMouseExit");
				if (hit) SendObject(hit.gameObject, "OnMouseEnter");
				mouseOver = hit;
			}
			if (hit) SendObject(hit.gameObject, "OnMouseOver");
			if (Input.GetMouseButtonDown(0) && hit) { mouseDownOn = hit; SendObject(hit.gameObject, "OnMouseDown"); }
			if (mouseDownOn && Input.GetMouseButton(0)) SendObject(mouseDownOn.gameObject, "OnMouseDrag");
			// OnMouseUpAsButton is never sent here, unlike Unity.
			if (Input.GetMouseButtonUp(0) && mouseDownOn) { SendObject(mouseDownOn.gameObject, "OnMouseUp"); mouseDownOn = null; }
		}
		static void SendObject(GameObject go, string message) { foreach (Behaviour b in Live(go)) Send(b, message); }

		internal static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
			return methods[key] = m;
		}

		/// <summary>Calls a message by name; an exception is logged and the program goes on.</summary>
		internal static void Send(Behaviour b, string message, params object[] args)
		{
			MethodInfo m = FindMethod(b.GetType(), message);
			if (m == null) return;
			object r;
			try { r = m.Invoke(b, m.GetParameters().Length == 0 ? null : args); }
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException.ToString()); return; }
			// Any message returning IEnumerator becomes a coroutine here; Unity allows this only
			// for some, such as Start, and not Update.
			if (r is IEnumerator && b is MonoBehaviour) StartCoroutine((MonoBehaviour)b, (IEnumerator)r, message);
		}

		/// <summary>Brings the scripts of a tree up to date with its active and enabled state (Awake, OnEnable, Start, OnDisable).</summary>
		internal static void Refresh(GameObject go)
		{
			foreach (Transform t in go.transform.SelfAndDescendants())
				foreach (Behaviour b in t.gameObject.components.OfType<Behaviour>().ToArray()) Refresh(b);
		}
		internal static void Refresh(Behaviour b)
		{
			if (building || b.destroyed) return;
			State s = b.state;
			if (b.gameObject.activeInHierarchy && !s.awoken) { s.awoken = true; Send(b, "Awake"); }
			if (b.isActiveAndEnabled && s.awoken && !s.enabledNow)
			{
				s.enabledNow = true;
				Send(b, "OnEnable");
				if (!s.started && !s.startQueued) { s.startQueued = true; pendingStart.Add(b); }
			}
			else if (!b.isActiveAndEnabled && s.enabledNow)
			{
				s.enabledNow = false;
				Send(b, "OnDisable");
			}
			if (!b.gameObject.activeInHierarchy) StopCoroutines(b, null);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			Coroutine c = new Coroutine { owner = owner, routine = routine, methodName = name };
			Step(c);
			if (!c.done) coroutines.Add(c);
			return c;
		}
		static void Step(Coroutine c)
		{
			try
			{
				if (!c.routine.MoveNext()) { c.done = true; return; }
				c.wait = c.routine.Current;
				c.yieldFrame = Time.frameCount;
				if (c.wait is WaitForSeconds) c.resumeAt = Time.time + ((WaitForSeconds)c.wait).seconds;
			}
			catch (Exception e) { Debug.LogError(e.ToString()); c.done = true; }
		}
		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done) continue;
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
				bool ready;
				if (endOfFrame) ready = c.wait is WaitForEndOfFrame;
				else if (c.wait is WaitForEndOfFrame) ready = false;
				else if (c.wait is WaitForSeconds) ready = Time.time >= c.resumeAt;
				else if (c.wait is Coroutine) ready = ((Coroutine)c.wait).done;
				else if (c.wait is WWW) ready = ((WWW)c.wait).isDone;
				else ready = Time.frameCount > c.yieldFrame;
				if (ready) Step(c);
			}
			coroutines.RemoveAll(c => c.done);
		}
		internal static void StopCoroutines(MonoBehaviour owner, string name)
		{
			foreach (Coroutine c in coroutines) if (c.owner == (object)owner && (name == null || c.methodName == name)) c.done = true;
		}
		static void StopCoroutines(Behaviour b, string name) { if (b is MonoBehaviour) StopCoroutines((MonoBehaviour)b, name); }

		internal static void QueueDestroy(Object o, float time) { destroyQueue.Add(new KeyValuePair<Object, float>(o, time)); }
		internal static void DestroyNow(Object o)
		{
			if (ReferenceEquals(o, null) || o.destroyed) return;
			if (o is GameObject)
			{
				GameObject go = (GameObject)o;
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				// OnDisable and OnDestroy of every script run while the object still has all its components, then they go.
				foreach (Behaviour b in go.components.OfType<Behaviour>().ToArray()) Retire(b);
				foreach (Component c in go.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
				go.transform.SetParentLocal(null);
				roots.Remove(go);
				go.transform.destroyed = true;
			}
			else if (o is Component)
			{
				// A Transform is removed like any other component here; Unity refuses to destroy
				// one and logs an error.
				Component c = (Component)o;
				if (c is Behaviour) Retire((Behaviour)c);
				c.gameObject.components.Remove(c);
			}
			o.destroyed = true;
			o.OnDestroyInternal();
			Object.all.Remove(o);
		}
		/// <summary>OnDisable and OnDestroy of a script being destroyed, each once; its coroutines end.</summary>
		static void Retire(Behaviour b)
		{
			if (b.state.enabledNow) { b.state.enabledNow = false; Send(b, "OnDisable"); }
			if (b.state.awoken) { b.state.awoken = false; Send(b, "OnDestroy"); }
			StopCoroutines(b, null);
		}
	}
}
