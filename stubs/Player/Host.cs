// Stand-in of the Unity player executable (not Unity's code): builds the program's two scenes, runs the
// frame loop (1/30 s a frame) and feeds input from commands read one a line.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public static class Host
{
	static readonly CultureInfo inv = CultureInfo.InvariantCulture;

	/// <summary>Runs in folder: data path, log file, the two levels; scene 0 is built.</summary>
	public static void Start(string folder)
	{
		Directory.SetCurrentDirectory(Path.GetFullPath(folder));
		Application.dataPath = Path.GetFullPath("Presenter_Data");
		string log = Path.Combine(Application.dataPath, "output_log.txt");
		File.WriteAllText(log, "");
		Debug.logHandler = line => File.AppendAllText(log, line + "\n");
		Runtime.levels[0] = BuildScene0;
		Runtime.levels[1] = BuildScene1;
		Runtime.LoadLevel(0);
	}

	/// <summary>Scene 0: a camera with preStart (splash and settings, then level 1).</summary>
	public static void BuildScene0()
	{
		GameObject cam = new GameObject("Main Camera", typeof(Camera));
		cam.camera.backgroundColor = Color.black;
		cam.AddComponent<preStart>();
	}

	/// <summary>Scene 1: the presenter, its walker and camera, environment and the editor's preview rig.</summary>
	public static void BuildScene1()
	{
		GameObject presenter = new GameObject("Presenter");
		ValroNo valro = presenter.AddComponent<ValroNo>();
		valro.skin = new GUISkin(); // the skin asset is art: plain styles with the names the scripts read
		presenter.AddComponent<Ba_Open_prs>();
		presenter.AddComponent<PresEditmode>();

		GameObject fpc = new GameObject("First Person Controller");
		fpc.transform.position = new Vector3(5, 1, 5);
		fpc.AddComponent<FPSWalker>();
		GameObject mainCam = new GameObject("Main Camera", typeof(Camera));
		mainCam.tag = "MainCamera";
		mainCam.transform.parent = fpc.transform;
		mainCam.transform.localPosition = new Vector3(0, 0.7f, 0);
		mainCam.camera.backgroundColor = new Color(0.5f, 0.6f, 0.8f);
		mainCam.camera.cullingMask = ~((1 << 9) | (1 << 20));
		mainCam.AddComponent<MB_CAM_LOD_1>();

		GameObject text = new GameObject("Textout", typeof(Camera), typeof(GUIText));
		text.camera.depth = 10;
		text.camera.cullingMask = 0;
		text.camera.backgroundColor = Color.black;
		text.AddComponent<Textout>();

		GameObject ground = GameObject.CreatePrimitive(PrimitiveType.Plane);
		ground.name = "Ground";
		ground.transform.localScale = new Vector3(100, 1, 100);
		ground.AddComponent<PresenterObject_Geometry>();
		ground.AddComponent<MirrorReflection>();
		GameObject bgr = GameObject.CreatePrimitive(PrimitiveType.Sphere);
		bgr.name = "BgrCube";
		bgr.transform.localScale = Vector3.one * 1500;
		// the sky takes drops from inside: its faces turned inward (the collider shares the mesh); a trigger, so no walker stands on it
		Mesh sky = bgr.GetComponent<MeshFilter>().sharedMesh;
		sky.triangles = sky.triangles.Reverse().ToArray();
		bgr.collider.isTrigger = true;
		bgr.AddComponent<PresenterObject_Geometry>();
		GameObject sun = new GameObject("Sun", typeof(Light));
		sun.light.type = LightType.Directional;
		sun.transform.rotation = Quaternion.Euler(50, 30, 0);
		new GameObject("Lights_day");
		new GameObject("Lights_night");
		// a lamp in each group (the scene was saved by day: the night lamp off)
		new GameObject("Lamp_day", typeof(Light)).transform.parent = GameObject.Find("Lights_day").transform;
		GameObject nightLamp = new GameObject("Lamp_night", typeof(Light));
		nightLamp.transform.parent = GameObject.Find("Lights_night").transform;
		nightLamp.active = false;

		// The editor's preview rig: an orthographic overlay camera away from the scene.
		GameObject prev = new GameObject("PreviewCamera", typeof(Camera));
		prev.transform.position = new Vector3(0, -1000, 0);
		Camera pc = prev.camera;
		pc.orthographic = true;
		pc.orthographicSize = 1;
		pc.depth = 2;
		pc.clearFlags = CameraClearFlags.Depth;
		pc.cullingMask = (1 << 9) | (1 << 20);
		pc.enabled = false;
		Quad("ColorPlane", prev, -1.1f, -0.75f, 1, 0.35f, 9, true);
		Quad("ColorTable", prev, -0.7f, -0.75f, 1, 0.35f, 9, true);
		for (int i = 0; i < 3; i++)
		{
			Quad("EditPlane_" + i, prev, 0.5f + i * 0.3f, -0.85f, 1, 0.2f, 9, true);
			Quad("ResetPlane_" + i, prev, 0.5f + i * 0.3f, -0.55f, 1, 0.2f, 9, true);
		}
		// the backdrop takes every press that misses the planes (top fifth: scrolling, elsewhere: none)
		Quad("PreviewBlende_bgr", prev, 0, 0, 1.5f, 1, 20, true).transform.localScale = new Vector3(2.7f, 2, 1);
		Quad("PreviewBlende_symb", prev, 5, 0, 1.5f, 0.4f, 20, true);
		// the preview lies over the row; behind it and the backdrop, the row's backdrop on layer 9: a hover that leaves
		// an image hits it and hides the preview, whatever size PresEditmode gives the preview
		Quad("imgPreview", prev, 0, 0.8f, 1.6f, 1, 9, false).renderer.enabled = false;
		Quad("PreviewBlende_row", prev, 0, 0.8f, 1.7f, 1, 9, true).transform.localScale = new Vector3(2.7f, 0.4f, 1);
		// the symbols' templates (PresenterSymbol) lie in the rig too, at z 0 (the chair LOD takes a world hit's z as the template's)
		new GameObject("SymbolCollection").transform.position = prev.transform.position + new Vector3(5, 0, 0);
		GameObject scale = new GameObject("ImgScale");
		scale.transform.position = prev.transform.position + new Vector3(-1.2f, 0.8f, 1);
		GameObject drag = new GameObject("DragCube");
		drag.transform.position = prev.transform.position + new Vector3(0, 0, 0.8f);
		Quad("DragCubePlane", drag, 0, 0, 0, 1, 9, false);
	}

	static GameObject Quad(string name, GameObject parent, float x, float y, float z, float size, int layer, bool collider)
	{
		GameObject go = new GameObject(name);
		go.layer = layer;
		go.transform.parent = parent.transform;
		go.transform.localPosition = new Vector3(x, y, z);
		go.transform.localScale = Vector3.one * size;
		Mesh m = new Mesh();
		m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(-0.5f, 0.5f, 0) };
		m.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
		m.triangles = new[] { 0, 2, 1, 0, 3, 2 };
		m.RecalculateNormals();
		go.AddComponent<MeshFilter>().sharedMesh = m;
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("VertexLit")) { name = name };
		if (collider) go.AddComponent<MeshCollider>().sharedMesh = m;
		return go;
	}

	public static void Frames(int n) { for (int i = 0; i < n && !Runtime.quitRequested; i++) Runtime.Frame(); }

	/// <summary>Carries out one command line; false once the program has quit.</summary>
	public static bool Execute(string line, TextWriter output)
	{
		string[] w = line.Trim().Split(new[] { ' ' }, 2);
		string arg = w.Length > 1 ? w[1].Trim() : "";
		string[] a = arg.Split(' ');
		switch (w[0])
		{
			case "": case "#": break;
			case "frames": Frames(int.Parse(arg)); break;
			case "wait": Frames((int)Math.Round(float.Parse(arg, inv) * 30)); break;
			case "mouse": Input.SetMousePosition(float.Parse(a[0], inv), float.Parse(a[1], inv)); Frames(1); break;
			case "down": Input.SetMouseButton(int.Parse(arg), true); Frames(1); break;
			case "up": Input.SetMouseButton(int.Parse(arg), false); Frames(1); break;
			case "scroll": Input.AddScroll(float.Parse(arg, inv)); Frames(1); break;
			case "key": Input.SetKey(Key(a[0]), a[1] == "down"); Frames(1); break;
			case "press": Input.SetKey(Key(arg), true); Frames(1); Input.SetKey(Key(arg), false); Frames(1); break;
			case "button":
				{
					int n = 1, hash = arg.LastIndexOf(" #", StringComparison.Ordinal);
					if (hash > 0 && int.TryParse(arg.Substring(hash + 2), out n)) arg = arg.Substring(0, hash); else n = 1;
					GUI.QueuePress(arg, n);
					for (int i = 0; i < 6 && GUI.PressPending; i++) Frames(1);
					Frames(1);
					if (GUI.LastPressMissed != null) output.WriteLine("no control: " + GUI.LastPressMissed);
					break;
				}
			case "type": GUI.QueueType(arg); Frames(1); break;
			case "slider":
				{
					int sp = arg.LastIndexOf(' ');
					GUI.QueueSlider(arg.Substring(0, sp), float.Parse(arg.Substring(sp + 1), inv));
					Frames(1);
					break;
				}
			case "screen": output.Write(ScreenText()); break;
			case "objects": output.Write(ObjectsText(arg)); break;
			case "quit": Application.Quit(); Frames(1); break;
			default: output.WriteLine("unknown command: " + w[0]); break;
		}
		output.Flush();
		return !Runtime.quitRequested;
	}
	static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

	/// <summary>The last frame's GUI, GUIText texts and enabled cameras.</summary>
	public static string ScreenText()
	{
		StringBuilder sb = new StringBuilder(GUI.Dump());
		foreach (GUIText t in UnityEngine.Object.FindSceneObjectsOfType(typeof(GUIText)))
			if (t.enabled) sb.AppendLine("GUIText " + t.name + ": " + t.text.Replace("\n", "\\n"));
		foreach (Camera c in UnityEngine.Object.FindSceneObjectsOfType(typeof(Camera)))
			if (c.enabled) sb.AppendLine("Camera " + c.name + " at " + c.transform.position + " heading " + c.transform.eulerAngles.y.ToString("F1", inv));
		return sb.ToString();
	}

	/// <summary>The object tree (or the subtrees whose name contains filter).</summary>
	public static string ObjectsText(string filter)
	{
		StringBuilder sb = new StringBuilder();
		foreach (GameObject root in Runtime.RootObjects) Tree(sb, root.transform, 0, filter);
		return sb.ToString();
	}
	static void Tree(StringBuilder sb, Transform t, int depth, string filter)
	{
		GameObject go = t.gameObject;
		bool show = filter == "" || go.name.Contains(filter);
		if (show)
		{
			sb.Append(new string(' ', depth * 2)).Append(go.name).Append(go.active ? "" : " (inactive)")
				.Append(" layer ").Append(go.layer).Append(" pos ").Append(t.position);
			MeshFilter mf = go.GetComponent<MeshFilter>();
			if (mf != null && mf.sharedMesh != null) sb.Append(" mesh ").Append(mf.sharedMesh.vertexCount).Append(" vertices").Append(go.renderer != null ? " around " + go.renderer.bounds.center : ""); // where it is drawn (combined meshes are in world space)
			Renderer r = go.renderer;
			if (r != null)
				foreach (Material m in r.sharedMaterials.Where(m => m != null))
				{
					sb.Append(" | material ").Append(m.name).Append(" shader ").Append(m.shader.name).Append(r.enabled ? "" : " (renderer off)");
					if (m.HasProperty("_Color")) sb.Append(" _Color ").Append(m.GetColor("_Color"));
					if (m.mainTexture != null) sb.Append(" _MainTex ").Append(m.mainTexture.name).Append(" offset ").Append(m.GetTextureOffset("_MainTex")).Append(" scale ").Append(m.GetTextureScale("_MainTex"));
					if (m.HasProperty("_LogoTex") && m.GetTexture("_LogoTex") != null) sb.Append(" _LogoTex ").Append(m.GetTexture("_LogoTex").name);
					foreach (string f in new[] { "_Opacity", "_Reflection", "_Bumpness", "_Lighting", "_SelfIllum", "_LogoAlpha" })
						if (m.HasProperty(f)) sb.Append(" ").Append(f).Append(" ").Append(m.GetFloat(f).ToString("0.##", inv));
					foreach (string v in new[] { "_WrapLogo", "_AnimLogo" })
						if (m.HasProperty(v)) { Vector4 q = m.GetVector(v); sb.Append(" ").Append(v).Append(" (").Append(string.Join(", ", new[] { q.x, q.y, q.z, q.w }.Select(e => e.ToString("G4", inv)))).Append(")"); }
				}
			Light l = go.light;
			if (l != null) sb.Append(" light ").Append(l.enabled ? "on" : "off").Append(" intensity ").Append(l.intensity.ToString("0.##", inv)).Append(" shadows ").Append(l.shadows);
			sb.AppendLine();
			Collider c = go.collider;
			if (c != null && c.enabled)
				foreach (Camera cam in UnityEngine.Object.FindSceneObjectsOfType(typeof(Camera)).Cast<Camera>().Where(k => k.enabled && (k.cullingMask & (1 << go.layer)) != 0))
				{
					Vector3 p = cam.WorldToScreenPoint(c.bounds.center);
					if (p.z > 0 && cam.pixelRect.Contains(p))
						sb.Append(new string(' ', depth * 2 + 2)).AppendLine("on screen through " + cam.name + " at " + p.x.ToString("F0", inv) + " " + p.y.ToString("F0", inv));
				}
		}
		foreach (Transform child in t) Tree(sb, child, show && filter != "" ? depth + 1 : depth + (filter == "" ? 1 : 0), show && filter != "" ? "" : filter);
	}

	static int Main(string[] args)
	{
		Start(args.Length > 0 ? args[0] : ".");
		string line;
		while (!Runtime.quitRequested && (line = Console.ReadLine()) != null)
			if (!Execute(line, Console.Out)) break;
		if (!Runtime.quitRequested) Application.Quit();
		return 0;
	}
}
