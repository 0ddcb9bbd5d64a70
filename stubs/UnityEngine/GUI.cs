// Stand-in of Unity's engine (not Unity's code): immediate-mode GUI (GUI, GUILayout, skins, styles) that records the controls it is asked to draw.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

	public class GUIContent
	{
		public string text = "", tooltip = "";
		public Texture image;
		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { this.image = image; }
		public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
		public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
	}

	public class GUIStyleState { public Color textColor; }

	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState();
		public float fixedWidth, fixedHeight;
		/// <summary>About 7 px per character, 15 px per line, wrapped at width.</summary>
		public float CalcHeight(GUIContent content, float width)
		{
			int perLine = Math.Max(1, (int)(width / 7)), lines = 0;
			foreach (string l in (content?.text ?? "").Split('\n')) lines += Math.Max(1, (l.Length + perLine - 1) / perLine);
			return lines * 15 + 4;
		}
	}

	public class GUISkin : ScriptableObject
	{
		public GUIStyle button = new GUIStyle { name = "button", fixedWidth = 100 }, box = new GUIStyle { name = "box" },
			label = new GUIStyle { name = "label" }, window = new GUIStyle { name = "window" }, textArea = new GUIStyle { name = "TextArea" };
		public GUIStyle[] customStyles = Enumerable.Range(0, 5).Select(i => new GUIStyle { name = "custom" + i }).ToArray();
		public GUIStyle GetStyle(string styleName)
		{
			foreach (GUIStyle s in new[] { button, box, label, window, textArea }.Concat(customStyles ?? new GUIStyle[0]))
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			return new GUIStyle();
		}
	}

	public class GUILayoutOption { internal bool height; internal float value; }

	/// <summary>One control (or window) drawn in a frame. Rects are in GUI space (top-left origin, window offset added).</summary>
	public class GUIRecord
	{
		public string kind, text, window;
		public object value;
		public Rect rect;
		/// <summary>True for GUILayout controls: the rect is the stand-in's approximate layout.</summary>
		public bool approx;
		/// <summary>False when the control lies outside its scroll view (it does not answer the mouse).</summary>
		public bool visible = true;
		public int id;
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);

		static GUISkin skinSet, defaultSkin;
		public static GUISkin skin
		{
			get { return skinSet ? skinSet : (defaultSkin ? defaultSkin : defaultSkin = ScriptableObject.CreateInstance<GUISkin>()); }
			set { skinSet = value; }
		}
		public static int depth { get; set; }
		public static string tooltip = "";
		public static bool changed;

		static List<GUIRecord> cur = new List<GUIRecord>(), last = new List<GUIRecord>();
		/// <summary>The controls of the last finished frame, in drawing order.</summary>
		public static IList<GUIRecord> LastFrame { get { return last.AsReadOnly(); } }

		class Pending { public string text; public int occ, seen, frames; public float value; }
		static Pending press, typed, slider;
		/// <summary>Set when a queued press/type/slider found no control within a few frames (and dropped); null after a press is delivered.</summary>
		public static string LastPressMissed;
		public static bool PressPending { get { return press != null; } }
		const int MaxWait = 5;

		/// <summary>The occurrence-th (1-based, drawing order) Button, RepeatButton or Toggle showing text answers as pressed.
		/// Unless it was a RepeatButton last frame, its frame also reports a left click release (Input.GetMouseButtonUp(0), MouseUp).</summary>
		public static void QueuePress(string text, int occurrence = 1) { press = new Pending { text = text, occ = Math.Max(1, occurrence) }; }
		/// <summary>The next TextField drawn returns text.</summary>
		public static void QueueType(string text) { typed = new Pending { text = text }; }
		/// <summary>The next HorizontalSlider drawn right after a Label/Toggle/Box whose text starts with label returns value.</summary>
		public static void QueueSlider(string label, float value) { slider = new Pending { text = label, value = value }; }

		internal static bool WantsClick()
		{
			if (press == null) return false;
			GUIRecord r = last.Where(c => c.text == press.text && IsPressable(c.kind)).Skip(press.occ - 1).FirstOrDefault();
			return r == null || r.kind != "RepeatButton";
		}
		static bool IsPressable(string k) { return k == "Button" || k == "RepeatButton" || k == "Toggle"; }

		// frame state
		static bool synthetic;
		static Vector2 downAt = new Vector2(-1, -1);
		static string lastLabel;
		internal static GUIRecord win;

		public static void BeginFrame()
		{
			cur = new List<GUIRecord>();
			Vector3 m = Input.mousePosition;
			var ev = new Event { mousePosition = new Vector2(m.x, Screen.height - m.y) };
			int b;
			if ((b = Btn(Input.GetMouseButtonDown)) >= 0) ev.type = EventType.MouseDown;
			else if ((b = Btn(Input.GetMouseButtonUp)) >= 0) ev.type = EventType.MouseUp;
			else if (Input.AnyButton && Input.delta != Vector3.zero) { ev.type = EventType.MouseDrag; b = Btn(Input.GetMouseButton); }
			ev.button = Math.Max(b, 0);
			if (ev.type == EventType.MouseDown && b == 0) downAt = ev.mousePosition;
			Event.current = ev;
			synthetic = Input.clickRelease;
			if (press != null) press.seen = 0;
			tooltip = ""; changed = false; lastLabel = null; win = null;
			GUILayout.Reset();
		}
		static int Btn(Func<int, bool> f) { for (int i = 0; i < 3; i++) if (f(i)) return i; return -1; }

		public static void EndFrame()
		{
			last = cur;
			Age(ref press, "button"); Age(ref typed, "type"); Age(ref slider, "slider");
		}
		static void Age(ref Pending p, string what)
		{
			if (p == null || ++p.frames < MaxWait) return;
			LastPressMissed = what + " " + p.text + (what == "button" ? " #" + p.occ : "");
			p = null;
		}

		// ---- shared control logic (rects are absolute GUI space) ----
		internal static Rect Abs(Rect r) { return win == null ? r : new Rect(r.x + win.rect.x, r.y + win.rect.y, r.width, r.height); }
		static string TextOf(GUIContent c) { return c == null ? "" : !string.IsNullOrEmpty(c.text) ? c.text : c.image != null ? c.image.name : c.text ?? ""; }

		internal static GUIRecord Rec(string kind, GUIContent c, Rect r, bool approx = false, bool visible = true)
		{
			var e = new GUIRecord { kind = kind, text = TextOf(c), rect = r, approx = approx, visible = visible, window = win?.text };
			cur.Add(e);
			if (visible && r.Contains(Event.current.mousePosition)) tooltip = c?.tooltip ?? "";
			if (kind == "Label" || kind == "Toggle" || kind == "Box") lastLabel = e.text;
			return e;
		}
		static bool Hover(GUIRecord e) { return !synthetic && e.visible && e.rect.Contains(Event.current.mousePosition); }
		static bool Click(GUIRecord e)
		{
			return Event.current.type == EventType.MouseUp && Event.current.button == 0 && Hover(e) && e.rect.Contains(downAt);
		}
		static bool Pressed(GUIRecord e)
		{
			if (press == null || press.text != e.text || ++press.seen != press.occ) return false;
			press = null; LastPressMissed = null;
			return true;
		}

		internal static bool DoButton(GUIRecord e)
		{
			bool p = Pressed(e) || Click(e);
			if (p) changed = true;
			return p;
		}
		internal static bool DoRepeat(GUIRecord e) { return Pressed(e) || (Hover(e) && Input.GetMouseButton(0)); }
		internal static bool DoToggle(GUIRecord e, bool v)
		{
			if (Pressed(e) || Click(e)) { v = !v; changed = true; }
			e.value = v;
			return v;
		}
		internal static string DoField(GUIRecord e, string text)
		{
			if (typed != null) { if (text != typed.text) changed = true; text = typed.text; typed = null; }
			e.value = text;
			return text;
		}

		// ---- GUI (rect) controls ----
		public static bool Button(Rect r, string text) { return DoButton(Rec("Button", new GUIContent(text), Abs(r))); }
		public static bool RepeatButton(Rect r, GUIContent content, GUIStyle style) { return DoRepeat(Rec("RepeatButton", content, Abs(r))); }
		public static void Label(Rect r, string text) { Rec("Label", new GUIContent(text), Abs(r)); }
		public static void Box(Rect r, string text) { Rec("Box", new GUIContent(text), Abs(r)); }
		public static string TextArea(Rect r, string text) { Rec("TextArea", new GUIContent(text), Abs(r)).value = text; return text; }
		public static bool Toggle(Rect r, bool value, string text) { return Toggle(r, value, new GUIContent(text), null); }
		public static bool Toggle(Rect r, bool value, Texture image, GUIStyle style) { return Toggle(r, value, new GUIContent(image), style); }
		public static bool Toggle(Rect r, bool value, GUIContent content, GUIStyle style) { return DoToggle(Rec("Toggle", content, Abs(r)), value); }

		/// <summary>While the left button, pressed inside it, is held, the value follows the mouse x (left to right value).</summary>
		public static float HorizontalSlider(Rect r, float value, float leftValue, float rightValue)
		{
			string label = lastLabel;
			GUIRecord e = Rec("HorizontalSlider", new GUIContent(label ?? ""), Abs(r));
			lastLabel = null;
			float v = value, lo = Math.Min(leftValue, rightValue), hi = Math.Max(leftValue, rightValue);
			if (slider != null && label != null && label.StartsWith(slider.text)) { v = Mathf.Clamp(slider.value, lo, hi); slider = null; }
			else if (!synthetic && Input.GetMouseButton(0) && e.rect.Contains(downAt) && e.rect.width > 0)
				v = leftValue + (rightValue - leftValue) * Mathf.Clamp((Event.current.mousePosition.x - e.rect.x) / e.rect.width, 0, 1);
			if (v != value) changed = true;
			e.value = v;
			return v;
		}

		public static void DrawTexture(Rect r, Texture image, ScaleMode scaleMode, bool alphaBlend) { Rec("DrawTexture", new GUIContent(image), Abs(r)); }
		public static void BringWindowToFront(int windowID) { }
		public static void FocusWindow(int windowID) { }
		public static void DragWindow(Rect r) { }

		/// <summary>The last finished frame for the host's screen command: windows with their controls, in drawing order.</summary>
		public static string Dump()
		{
			var sb = new StringBuilder();
			foreach (GUIRecord e in last)
			{
				if (e.kind == "Window") sb.Append("Window #" + e.id + " \"" + e.text + "\" " + R(e) + "\n");
				else sb.Append((e.window != null ? "  " : "") + e.kind + " \"" + e.text + "\"" + Val(e.value) + " " + R(e) + (e.visible ? "" : " (scrolled out)") + "\n");
			}
			return sb.ToString();
		}
		static string F(float f) { return f.ToString("0.##", CultureInfo.InvariantCulture); }
		static string R(GUIRecord e) { return (e.approx ? "~" : "") + "[" + F(e.rect.x) + " " + F(e.rect.y) + " " + F(e.rect.width) + " " + F(e.rect.height) + "]"; }
		static string Val(object v)
		{
			if (v == null) return "";
			if (v is float f) return " = " + F(f);
			if (v is string s) return " = \"" + s + "\"";
			return " = " + v;
		}
	}

	/// <summary>
	/// Automatic layout, one pass: each group places its children one after another (4 px apart) from its start,
	/// vertically or horizontally, and takes their extent in its parent when it ends. Sizes are approximate:
	/// text about 7 px a character, 20 px high, or the style's fixed size, or the Width/Height options.
	/// </summary>
	public static class GUILayout
	{
		class Group { public bool horiz; public int kind; /* 0 group, 1 scroll view, 2 window, 3 frame root */ public float x, y, cx, cy, mx, my; public Rect clip; public int scroll; }
		static readonly List<Group> stack = new List<Group>();
		static Group Top { get { return stack[stack.Count - 1]; } }
		const float Gap = 4;

		internal static void Reset()
		{
			stack.Clear(); scrollCount = 0;
			Push(false, 3, 0, 0, new Rect(0, 0, Screen.width, Screen.height));
		}
		static Group Push(bool horiz, int kind, float x, float y, Rect clip)
		{
			var g = new Group { horiz = horiz, kind = kind, x = x, y = y, cx = x, cy = y, mx = x, my = y, clip = clip };
			stack.Add(g);
			return g;
		}
		static Group Pop() { Group g = Top; stack.RemoveAt(stack.Count - 1); return g; }

		static Rect Alloc(float w, float h)
		{
			Group g = Top;
			var r = new Rect(g.cx, g.cy, w, h);
			if (g.horiz) g.cx += w + Gap; else g.cy += h + Gap;
			g.mx = Math.Max(g.mx, r.xMax); g.my = Math.Max(g.my, r.yMax);
			return r;
		}
		static float Opt(GUILayoutOption[] o, bool height, float def)
		{
			if (o != null) foreach (GUILayoutOption x in o) if (x != null && x.height == height) return x.value;
			return def;
		}

		static GUIRecord Rec(string kind, GUIContent c, GUIStyle s, GUILayoutOption[] o)
		{
			string[] lines = (c.text ?? "").Split('\n');
			float w = lines.Max(l => l.Length) * 7 + 12 + (c.image != null ? 20 : 0), h = Math.Max(20, lines.Length * 15 + 4);
			if (s != null && s.fixedWidth > 0) w = s.fixedWidth;
			if (s != null && s.fixedHeight > 0) h = s.fixedHeight;
			Rect r = Alloc(Opt(o, false, w), Opt(o, true, h));
			Rect clip = Top.clip;
			bool visible = r.xMax > clip.xMin && r.x < clip.xMax && r.yMax > clip.yMin && r.y < clip.yMax;
			return GUI.Rec(kind, c, r, true, visible);
		}

		public static void BeginHorizontal() { Group p = Top; Push(true, 0, p.cx, p.cy, p.clip); }
		public static void BeginVertical() { Group p = Top; Push(false, 0, p.cx, p.cy, p.clip); }
		public static void EndHorizontal() { EndGroup(); }
		public static void EndVertical() { EndGroup(); }
		static void EndGroup()
		{
			if (Top.kind != 0) return;   // unbalanced End: ignored
			Group g = Pop();
			Alloc(g.mx - g.x, g.my - g.y);
		}

		static readonly List<float> contentHeights = new List<float>();
		static int scrollCount;
		/// <summary>The view takes its Width/Height options (200 px each by default). The scroll wheel over it scrolls
		/// 200 px per unit of "Mouse ScrollWheel", within the content height of the previous frame.</summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			Rect view = Alloc(Opt(options, false, 200), Opt(options, true, 200));
			int idx = scrollCount++;
			while (contentHeights.Count <= idx) contentHeights.Add(0);
			float wheel = Input.GetAxis("Mouse ScrollWheel");
			if (wheel != 0 && view.Contains(Event.current.mousePosition))
				scrollPosition.y = Mathf.Clamp(scrollPosition.y - wheel * 200, 0, Math.Max(0, contentHeights[idx] - view.height));
			Rect c = Top.clip;
			var clip = Rect.MinMaxRect(Math.Max(view.x, c.x), Math.Max(view.y, c.y), Math.Min(view.xMax, c.xMax), Math.Min(view.yMax, c.yMax));
			Push(false, 1, view.x - scrollPosition.x, view.y - scrollPosition.y, clip).scroll = idx;
			return scrollPosition;
		}
		public static void EndScrollView()
		{
			if (Top.kind != 1) return;
			Group g = Pop();
			contentHeights[g.scroll] = g.my - g.y;
		}

		public static void Space(float pixels)
		{
			Group g = Top;
			if (g.horiz) g.cx += pixels; else g.cy += pixels;
		}

		public static bool Button(string text, params GUILayoutOption[] options) { return Button(new GUIContent(text), GUI.skin.button, options); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return Button(new GUIContent(text), style, options); }
		public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUI.DoButton(Rec("Button", content, style, options)); }
		public static void Box(string text, params GUILayoutOption[] options) { Rec("Box", new GUIContent(text), GUI.skin.box, options); }
		public static void Label(string text, params GUILayoutOption[] options) { Rec("Label", new GUIContent(text), GUI.skin.label, options); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { Rec("Label", new GUIContent(text), style, options); }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return Toggle(value, text, null, options); }
		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return GUI.DoToggle(Rec("Toggle", new GUIContent(text), style, options), value);
		}
		public static string TextField(string text, params GUILayoutOption[] options)
		{
			GUIRecord e = Rec("TextField", new GUIContent(text), null, options.Length > 0 ? options : new[] { Width(Math.Max(100, (text ?? "").Length * 7 + 12)) });
			return GUI.DoField(e, text);
		}
		public static GUILayoutOption Width(float width) { return new GUILayoutOption { value = width }; }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption { height = true, value = height }; }

		/// <summary>Records the window, calls func(id) at once with the layout inside the window (20 px title, 6 px border),
		/// and returns the rect grown to hold the content (never shrunk).</summary>
		public static Rect Window(int id, Rect clientRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options)
		{
			var rec = GUI.Rec("Window", new GUIContent(text), clientRect);
			rec.id = id;
			GUIRecord outerWin = GUI.win;
			bool outerChanged = GUI.changed;
			int depth = stack.Count;
			GUI.win = rec; GUI.changed = false;
			Group root = Push(false, 2, clientRect.x + 6, clientRect.y + 20, new Rect(0, 0, Screen.width, Screen.height));
			try { func(id); }
			finally
			{
				stack.RemoveRange(depth, stack.Count - depth);
				GUI.win = outerWin; GUI.changed |= outerChanged;
			}
			clientRect.width = Math.Max(clientRect.width, root.mx - clientRect.x + 6);
			clientRect.height = Math.Max(clientRect.height, root.my - clientRect.y + 6);
			rec.rect = clientRect;
			return clientRect;
		}
	}
}
