// Stand-in of Unity's engine (not Unity's code): Input (fed by the host), KeyCode, Event, EventType.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None, Backspace, Tab, Return, Pause, Escape, Space, Delete, Insert, Home, End, PageUp, PageDown,
		UpArrow, DownArrow, RightArrow, LeftArrow, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, Mouse0, Mouse1, Mouse2
	}

	public enum EventType { MouseDown, MouseUp, MouseDrag, Repaint }

	public class Event
	{
		public static Event current = new Event();
		public EventType type = EventType.Repaint;
		/// <summary>GUI space: origin top left (y = Screen.height - Input.mousePosition.y); not made window-local.</summary>
		public Vector2 mousePosition;
		public int button;
	}

	/// <summary>
	/// Input state is fed by the host. Setters queue their changes; BeginFrame applies them in order, but at most
	/// one change per key/button per frame and no move after a key/button change in the same frame, so
	/// "down 0, up 0" given between two frames still gives a Down frame then an Up frame.
	/// </summary>
	public static class Input
	{
		struct Change { public bool move; public KeyCode key; public bool down; public float x, y; }
		static readonly List<Change> queue = new List<Change>();
		static HashSet<KeyCode> held = new HashSet<KeyCode>(), prev = new HashSet<KeyCode>();
		static Vector3 pos, prevPos;
		internal static Vector3 delta;
		static float scroll, pendingScroll;
		/// <summary>A GUI press (GUI.QueuePress) acts as a left click released on the control in its frame.</summary>
		internal static bool clickRelease;

		public static void SetMousePosition(float x, float y) { queue.Add(new Change { move = true, x = x, y = y }); }
		public static void SetMouseButton(int b, bool down) { SetKey(KeyCode.Mouse0 + b, down); }
		public static void SetKey(KeyCode k, bool down) { queue.Add(new Change { key = k, down = down }); }
		public static void AddScroll(float v) { pendingScroll += v; }

		public static void BeginFrame()
		{
			var changed = new HashSet<KeyCode>();
			int i = 0;
			for (; i < queue.Count; i++)
			{
				Change c = queue[i];
				if (c.move) { if (changed.Count > 0) break; pos = new Vector3(c.x, c.y, 0); }
				else { if (!changed.Add(c.key)) break; if (c.down) held.Add(c.key); else held.Remove(c.key); }
			}
			queue.RemoveRange(0, i);
			delta = pos - prevPos;
			scroll = pendingScroll; pendingScroll = 0;
			clickRelease = GUI.WantsClick() && !held.Contains(KeyCode.Mouse0) && !prev.Contains(KeyCode.Mouse0);
		}

		public static void EndFrame()
		{
			prev = new HashSet<KeyCode>(held);
			prevPos = pos; delta = Vector3.zero; scroll = 0; clickRelease = false;
		}

		public static Vector3 mousePosition { get { return pos; } }
		public static bool anyKey { get { return held.Count > 0; } }
		public static bool GetKey(KeyCode k) { return held.Contains(k); }
		public static bool GetKeyDown(KeyCode k) { return held.Contains(k) && !prev.Contains(k); }
		public static bool GetKeyUp(KeyCode k) { return !held.Contains(k) && prev.Contains(k); }
		public static bool GetMouseButton(int b) { return GetKey(KeyCode.Mouse0 + b); }
		public static bool GetMouseButtonDown(int b) { return GetKeyDown(KeyCode.Mouse0 + b); }
		public static bool GetMouseButtonUp(int b) { return GetKeyUp(KeyCode.Mouse0 + b) || (b == 0 && clickRelease); }
		internal static bool AnyButton { get { return GetMouseButton(0) || GetMouseButton(1) || GetMouseButton(2); } }

		static float Keys(KeyCode neg, KeyCode plus) { return (GetKey(plus) ? 1 : 0) - (GetKey(neg) ? 1 : 0); }

		/// <summary>No smoothing: GetAxis equals GetAxisRaw. Mouse axes are the pixels moved this frame * 0.1.</summary>
		public static float GetAxis(string axis)
		{
			switch (axis)
			{
				case "Horizontal": return Keys(KeyCode.LeftArrow, KeyCode.RightArrow);
				case "Vertical": return Keys(KeyCode.DownArrow, KeyCode.UpArrow);
				case "Mouse X": return delta.x * 0.1f;
				case "Mouse Y": return delta.y * 0.1f;
				case "Mouse ScrollWheel": return scroll;
				default: return 0;
			}
		}
		public static float GetAxisRaw(string axis) { return GetAxis(axis); }
	}
}
