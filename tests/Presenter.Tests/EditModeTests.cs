using System.Globalization;
using System.IO;
using System.Linq;
using Enums;
using UnityEngine;
using Utils;
using Xunit;

/// <summary>Edit mode, the image row and drag and drop from the preview rig onto symbols' materials.</summary>
public class EditModeTests
{
	/// <summary>
	/// Button labels are looked up by key, so the tests follow whatever text the table gives.
	/// </summary>
	static string T(string key) { return Ba_TextFromCSV.getMsgText(key); }
	/// <summary>
	/// Each column gets its own red value, and a 64 x 32 image has an aspect ratio of 2.
	/// </summary>
	static void Png(string path, int w, int h)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		Texture2D t = new Texture2D(w, h);
		t.SetPixels(Enumerable.Range(0, w * h).Select(i => new Color(i % w / (float)w, 0.5f, 0.2f)).ToArray());
		File.WriteAllBytes(path, t.EncodeToPNG());
	}
	static void Symbol(string name, string part, bool logo)
	{
		// Only a logo symbol's material gets a _LogoTex slot and _WrapLogo; the plain one has
		// _MainTex alone, which the logo drop test relies on.
		string m = Fixtures.Material(part, "Presenter_System/Diffuse", 0.5f, 0.5f, 0.5f,
			"\"textures\":{\"_MainTex\":null" + (logo ? ",\"_LogoTex\":null},\"vectors\":{\"_WrapLogo\":[1,0,1,0]}" : "}"));
		Fixtures.Bundle(Fixtures.SymbolPath(Harness.Dir, name), Fixtures.Node(name, null, null, null,
			Fixtures.Node(part, Fixtures.BoxMesh(part + "_m", 1, 1, 1), new[] { part })), m);
	}

	/// <summary>Behind the licence check: images, three box symbols in view, the scene opened, edit mode on.</summary>
	static void Scene()
	{
		Harness.StartEditor();
		Png(Harness.Dir + "/TEXTURES/a.png", 64, 32);
		Png(Harness.Dir + "/TEXTURES/b.png", 32, 32);
		Png(Harness.Dir + "/TEXTURES/sub/c.png", 16, 16);
		Png(Harness.Dir + "/SPECIALS/logo.png", 32, 32);
		Symbol("B_box", "box", true);
		// The test for disabled materials shows this NON_TEXTURE_nt material refusing textures but
		// taking colours.
		Symbol("B_nt", "NON_TEXTURE_nt", true);
		Symbol("B_plain", "plain", false);
		Directory.CreateDirectory(Harness.Dir + "/scenes");
		// The three boxes stand side by side at x -3.1, -1.6 and -0.1.
		Fixtures.Prs(Harness.Dir + "/scenes/t.prs", "B_box;1;0;0;0;1;0;0;0;1;-1.6;-1.3;1.5;1;1;1;0;0",
			"B_nt;1;0;0;0;1;0;0;0;1;-3.1;-1.3;1.5;1;1;1;0;0", "B_plain;1;0;0;0;1;0;0;0;1;-0.1;-1.3;1.5;1;1;1;0;0");
		((Ba_Open_prs)ValroNo.getopenFileBeh()).openFile("scenes/t.prs");
		Host.Frames(60);
		Harness.Do("button " + T("editmode"), "frames 10");
	}
	static string Px(Camera c, Vector3 w)
	{
		Vector3 p = c.WorldToScreenPoint(w);
		// Invariant culture keeps the "x y" text readable for the harness whatever the machine's
		// locale.
		return p.x.ToString("F0", CultureInfo.InvariantCulture) + " " + p.y.ToString("F0", CultureInfo.InvariantCulture);
	}
	/// <summary>A symbol part in the main view, or an object of the preview rig.</summary>
	static string On(string part) { return Px(Camera.main, GameObject.Find(part + "_0").collider.bounds.center); }
	/// <summary>
	/// The rig objects are seen through PreviewCamera, so their screen points come from that
	/// camera, not the main one.
	/// </summary>
	static string Rig(GameObject g) { return Px(GameObject.Find("PreviewCamera").camera, g.collider.bounds.center); }
	static string Rig(string name) { return Rig(GameObject.Find(name)); }
	static GameObject[] Items() { return GameObject.Find("row_COLOR").GetComponentsInChildren<PresImagePlane>().Select(p => p.gameObject).ToArray(); }
	static Material Mat(string part) { return GameObject.Find(part + "_0").GetComponent<PresenterObject_Geometry>().P_Material.Base_Material; }
	/// <summary>The sky above the symbols, below the image row.</summary>
	static string Sky { get { return Screen.width / 2 + " " + Screen.height * 7 / 10; } }
	static Material SkyMat { get { return GameObject.Find("BgrCube").renderer.sharedMaterial; } }
	/// <summary>Left drag from one point to another, resting there past the drag-over delay.</summary>
	static void Drag(string from, string to) { Harness.Do("mouse " + from, "down 0", "mouse " + to, "wait 1", "up 0"); }
	static void Near(float expected, float actual) { Assert.InRange(actual, expected - 0.002f, expected + 0.002f); }

	[Fact]
	public void EditModeFillsTheRowAndTextureAndLogoSelectTheirFolder()
	{
		Harness.Run(() =>
		{
			Scene();
			Assert.True(GameObject.Find("PreviewCamera").camera.enabled);
			// Only files directly under TEXTURES show; sub/c.png appears once subfolders are
			// chosen.
			Assert.Equal(new[] { "TEXTURES/a.png", "TEXTURES/b.png" }, Items().Select(i => i.name));
			Assert.True(Items()[0].transform.position.x < Items()[1].transform.position.x);
			Assert.All(Items(), i => Assert.Equal(Functions.SET_TEXTURE, i.GetComponent<MB_DragNDrop>().Fkt));
			Harness.Do("button " + T("Logo"), "frames 3");
			Assert.Equal("SPECIALS/logo.png", Items().Single().name);
			Assert.Equal(Functions.SET_SPECIAL, Items()[0].GetComponent<MB_DragNDrop>().Fkt);
			// Texture is selected again; a second click opens the folder dialog, here with its subfolders
			Harness.Do("button " + T("Texture"), "frames 3", "button " + T("Texture"), "button " + T("subDir"), "button " + T("show"), "frames 5");
			Assert.Equal(new[] { "TEXTURES/a.png", "TEXTURES/b.png", "TEXTURES/sub/c.png" }, Items().Select(i => i.name));
		});
	}

	[Fact]
	public void RestingOnAnImageShowsItLargeAndItsNameUntilTheMouseLeaves()
	{
		Harness.Run(() =>
		{
			Png(Harness.Dir + "/TEXTURES/tall.png", 16, 48);
			Scene();
			GameObject preview = GameObject.Find("imgPreview"), a = Items().Last();
			Harness.Do("mouse " + Rig(a), "wait 1");
			Assert.True(preview.renderer.enabled);
			Assert.Same(a.renderer.sharedMaterial.mainTexture, preview.renderer.sharedMaterial.mainTexture);
			Assert.Contains("Box \"tall\"", Harness.Do("screen"));
			Harness.Do("mouse " + (Screen.width - 20) + " " + Rig(a).Split(' ')[1], "wait 1");
			Assert.False(preview.renderer.enabled);
			Assert.Equal("", EditorMenue.status);
		});
	}

	[Fact]
	public void ADragInTheTopFifthScrollsTheRowNotPastItsEnds()
	{
		Harness.Run(() =>
		{
			Scene();
			Transform row = GameObject.Find("row_COLOR").transform;
			// The row may scroll left until its last item's left edge reaches where the row began:
			// end = x0 - (left edge - x0).
			float x0 = row.position.x, end = x0 - (Items().Last().collider.bounds.min.x - x0);
			// top (19/20 of the height) lies in the top fifth, where a drag scrolls; low (2/5)
			// lies below it, where the same drag must leave the row alone.
			int right = Screen.width - 20, top = Screen.height * 19 / 20, low = Screen.height * 2 / 5;
			Harness.Do("mouse " + right + " " + top, "down 0", "mouse " + (right - 100) + " " + top, "up 0");
			// A 100-pixel drag moves the row 100 * 0.1 * screenSizeFactor.
			Near(x0 - 100 * 0.1f * PresEditmode.screenSizeFactor, row.position.x);
			float x1 = row.position.x;
			Harness.Do("mouse " + right + " " + low, "down 0", "mouse " + (right - 100) + " " + low, "up 0");
			Assert.Equal(x1, row.position.x);
			Harness.Do("mouse " + right + " " + top, "down 0", "mouse 0 " + top, "up 0");
			Near(end, row.position.x);
			// Dragging right from mid-screen stops the row at its start, x0.
			Harness.Do("mouse " + (right / 2) + " " + top, "down 0", "mouse " + right + " " + top, "up 0");
			Near(x0, row.position.x);
		});
	}

	[Fact]
	public void ColoursDropFromThePalettesOntoMaterialsAndOntoThePalettes()
	{
		Harness.Run(() =>
		{
			Scene();
			ApplicationStatus.isSaved = true;
			Texture2D table = (Texture2D)GameObject.Find("ColorTable").renderer.sharedMaterial.mainTexture;
			Texture2D plane = (Texture2D)GameObject.Find("ColorPlane").renderer.sharedMaterial.mainTexture;
			Drag(Rig("ColorTable"), On("box"));
			Assert.NotEqual(new Color(0.5f, 0.5f, 0.5f, 1), Mat("box").color);
			Assert.Contains(Mat("box").color, table.GetPixels());
			// A drop onto a material marks the scene unsaved.
			Assert.False(ApplicationStatus.isSaved);
			// dragged over the box and released over the sky, the colour goes to the sky
			Color box = Mat("box").color, sky = SkyMat.color;
			Harness.Do("mouse " + Rig("ColorPlane"), "down 0", "mouse " + On("box"), "wait 1", "mouse " + Sky, "wait 1", "up 0");
			Assert.Equal(box, Mat("box").color);
			Assert.NotEqual(sky, SkyMat.color);
			// at the world origin no symbol's template stands in the way: the ground takes the colour
			Drag(Rig("ColorTable"), Px(Camera.main, Vector3.up / 2));
			Assert.Equal(box, GameObject.Find("Ground").renderer.sharedMaterial.color);
			Color[] before = table.GetPixels();
			Drag(Rig("ColorPlane"), Rig("ColorTable"));
			// Dropping a palette colour onto the colour table replaces exactly one of its pixels.
			int[] changed = Enumerable.Range(0, before.Length).Where(i => before[i] != table.GetPixels()[i]).ToArray();
			Assert.Single(changed);
			Assert.Contains(table.GetPixels()[changed[0]], plane.GetPixels());
		});
	}

	[Fact]
	public void ADropThroughAGapOfALargeSymbolOntoASceneWallEndsTheDrag()
	{
		Harness.Run(() =>
		{
			Harness.StartEditor();
			// a large symbol (over 5000 vertices: a ray box) with a gap between two walls, and behind it a scene wall
			System.Func<string, int, string> wall = (n, x) => Fixtures.Node(n, "{\"name\":\"" + n + "\",\"vertices\":[[" + x + ",0,0],[" + (x + 1) + ",0,0],[" + (x + 1)
				+ ",0,1],[" + x + ",0,1]," + string.Join(",", Enumerable.Repeat("[" + x + ",0,0]", 2600)) + "],\"triangles\":[0,2,1,0,3,2]}", new[] { "G-" + n });
			Fixtures.Bundle(Fixtures.SymbolPath(Harness.Dir, "G_GATE"), Fixtures.Node("G_GATE", null, null, null, wall("left", 0), wall("right", 2)));
			Fixtures.Bundle(Fixtures.SymbolPath(Harness.Dir, "SC_WALL"), Fixtures.Node("SC_WALL", null, null, null,
				Fixtures.Node("back", Fixtures.BoxMesh("back", 6, 6, 6), new[] { "W-back" }, "\"collider\":\"mesh\"")));
			Fixtures.Prs(Harness.Dir + "/g.prs", "G_GATE;1;0;0;0;1;0;0;0;1;-1.6;-1.3;1;1;1;1;0;0", "SC_WALL;1;0;0;0;1;0;0;0;1;2;2;0;1;1;1;0;0");
			((Ba_Open_prs)ValroNo.getopenFileBeh()).openFile("g.prs");
			Host.Frames(60);
			Harness.Do("button " + T("editmode"), "frames 10");
			// Local x 1.5 lies between the left wall (0..1) and the right one (2..3), at mid-depth
			// z 0.5.
			Vector3 gap = GameObject.Find("PO_G_GATE&0&").GetComponent<PresenterSymbolObject>().transforms[0].MultiplyPoint3x4(new Vector3(1.5f, 0, 0.5f));
			Drag(Rig("ColorTable"), Px(Camera.main, gap));
			Assert.False(PresEditmode.drag);
			Assert.DoesNotContain("Exception", Harness.Log);
		});
	}

	[Fact]
	public void TexturesAndLogosDropThenWheelAndButtonsScaleAndMoveThemUntilALeftClick()
	{
		Harness.Run(() =>
		{
			Scene();
			GameObject a = Items()[0];
			Drag(Rig(a), On("box"));
			Material m = Mat("box");
			Assert.Same(a.renderer.sharedMaterial.mainTexture, m.mainTexture);
			Assert.Equal(Color.white, m.color);
			Assert.Equal(new Vector2(1, 2), m.GetTextureScale("_MainTex")); // a.png is twice as wide as high
			Harness.Do("scroll 1", "key X down", "scroll 1", "key X up", "key Y down", "scroll -1", "key Y up");
			// Wheel up alone scales both axes by 0.97, with X held only x, and wheel down with Y
			// held scales y by 1.03: x = 0.97 * 0.97, y = 2 * 0.97 * 1.03.
			Near(0.97f * 0.97f, m.GetTextureScale("_MainTex").x);
			Near(2 * 0.97f * 1.03f, m.GetTextureScale("_MainTex").y);
			Vector2 offset = m.GetTextureOffset("_MainTex");
			string[] p = On("box").Split(' ');
			// A right-button drag of 20 pixels moves the texture.
			Harness.Do("down 1", "mouse " + (int.Parse(p[0]) + 20) + " " + p[1], "up 1");
			Assert.NotEqual(offset, m.GetTextureOffset("_MainTex"));
			// A left click ends the editing, so the next wheel step leaves the scale as it was.
			Harness.Do("down 0", "up 0", "scroll 1");
			Near(0.97f * 0.97f, m.GetTextureScale("_MainTex").x);

			Drag(Rig(a), Sky);
			Assert.Same(a.renderer.sharedMaterial.mainTexture, SkyMat.mainTexture);

			Harness.Do("button " + T("Logo"), "frames 3");
			Drag(Rig(Items()[0]), Sky);
			// The sky takes textures but not logos.
			Assert.Null(SkyMat.GetTexture("_LogoTex"));
			Drag(Rig(Items()[0]), On("box"));
			Assert.Same(Items()[0].renderer.sharedMaterial.mainTexture, m.GetTexture("_LogoTex"));
			Assert.Same(a.renderer.sharedMaterial.mainTexture, m.mainTexture);
			Harness.Do("down 0", "up 0");
			Drag(Rig(Items()[0]), On("plain"));
			// The logo drop does not add a _LogoTex slot to a material without one.
			Assert.False(Mat("plain").HasProperty("_LogoTex"));
			// EditPlane_1 takes the logo up again
			Harness.Do("down 0", "up 0");
			Drag(Rig("EditPlane_1"), On("box"));
			Harness.Do("scroll 2", "down 0", "up 0");
			Near(0.94f, m.GetTextureScale("_LogoTex").x);
		});
	}

	[Fact]
	public void TheResetPlanesUndoRedoAndResetAMaterial()
	{
		Harness.Run(() =>
		{
			Scene();
			Texture ta = Items()[0].renderer.sharedMaterial.mainTexture, tb = Items()[1].renderer.sharedMaterial.mainTexture;
			Drag(Rig(Items()[0]), On("box"));
			Drag(Rig(Items()[1]), On("box"));
			// The left click closes the second drop, so both drops stand as levels.
			Harness.Do("down 0", "up 0");
			Material m = Mat("box");
			// ResetPlane_1 steps back, ResetPlane_2 forward again, ResetPlane_0 back to the
			// material's first state.
			Drag(Rig("ResetPlane_1"), On("box"));
			Assert.Same(ta, m.mainTexture);
			Drag(Rig("ResetPlane_2"), On("box"));
			Assert.Same(tb, m.mainTexture);
			Drag(Rig("ResetPlane_0"), On("box"));
			Assert.Null(m.mainTexture);
			Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1), m.color);
			Drag(Rig("ResetPlane_1"), On("box"));
			// After a reset, a step back leaves the texture empty.
			Assert.Null(m.mainTexture);
		});
	}

	[Fact]
	public void DisabledMaterialsRefuseWhatTheyRefuseAndTheDragFirstTintsRed()
	{
		Harness.Run(() =>
		{
			Scene();
			Material m = Mat("NON_TEXTURE_nt");
			Harness.Do("mouse " + Rig(Items()[0]), "down 0", "mouse " + On("NON_TEXTURE_nt"), "frames 2");
			// While the drag is over a material that refuses it, the material turns red before the
			// drag-over delay ends.
			Assert.Equal(Color.red, m.color);
			Harness.Do("wait 1");
			Assert.Equal("dndDisabled", GameObject.Find("DragCubePlane").renderer.sharedMaterial.mainTexture.name);
			Harness.Do("up 0");
			Assert.Null(m.mainTexture);
			// Letting go over the refusing material brings back its colour and leaves it without a
			// texture.
			Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1), m.color);
			Drag(Rig("ColorTable"), On("NON_TEXTURE_nt"));
			Assert.NotEqual(new Color(0.5f, 0.5f, 0.5f, 1), m.color);
		});
	}

	// ---- the rules the drops rest on

	[Fact]
	public void UndoLevelsStepBackAndForthWithinTheHistoryAndANewLevelDropsTheRedos()
	{
		UndoHandler<int> u = new UndoHandler<int>();
		u.UndoObject = 0; u.UndoObject = 1; u.UndoObject = 2;
		// Reading UndoObject steps back and stops at level 0; reading RedoObject steps forward and
		// stops at the newest level.
		Assert.Equal(new[] { 1, 0, 0, 1, 2, 2 }, new[] { u.UndoObject, u.UndoObject, u.UndoObject, u.RedoObject, u.RedoObject, u.RedoObject });
		Assert.Equal(1, u.UndoObject);
		u.UndoObject = 5;
		// Setting 5 after stepping back to 1 drops level 2, so the history is 0, 1, 5.
		Assert.Equal(new[] { 5, 1, 0 }, new[] { u.RedoObject, u.UndoObject, u.ResetObject });
		// Asking for level 7 of a three-level history gives 0.
		Assert.Equal(0, u.getLevel(7));

		// a material's first drop keeps the state before it as level 0
		PRES_Material mat = new PRES_Material(new Material(Shader.Find("Presenter_System/Diffuse")) { color = Color.gray });
		foreach (Color c in new[] { Color.red, Color.blue })
			mat.setDrop(new RaycastHit(), new MB_DragNDrop.DnDObject(Functions.SET_COLOR) { Content = c });
		Color[] seen = new[] { Functions.UNDO, Functions.UNDO, Functions.REDO, Functions.RESET }.Select(f =>
		{ mat.setDrop(new RaycastHit(), new MB_DragNDrop.DnDObject(f)); return mat.color; }).ToArray();
		// Undo gives red, then gray, which the first drop kept as level 0; redo gives red again;
		// reset gives gray.
		Assert.Equal(new[] { Color.red, Color.gray, Color.red, Color.gray }, seen);
	}

	[Fact]
	public void ATextureSlotCentresTheHitAndScalesAboutTheMiddleKeepingTheImageAspect()
	{
		Material m = new Material(Shader.Find("Presenter_System/Diffuse"));
		m.SetTexture("_MainTex", null);
		m.SetTexture("_LogoTex", null);
		PRES_Material mat = new PRES_Material(m);
		PRES_Material.TextureSlot main = new PRES_Material.TextureSlot(mat, "_MainTex"), logo = new PRES_Material.TextureSlot(mat, "_LogoTex");
		// The offset puts the hit in the middle: 0.5 - 0.2 = 0.3 in x and 0.5 - 0.3 = 0.2 in y.
		main.setOffsetValueAndScale(new RaycastHit { textureCoord = new Vector2(0.2f, 0.3f), textureCoord2 = new Vector2(0.9f, 0.9f) }, true);
		Near(0.3f, mat.GetTextureOffset("_MainTex").x);
		Near(0.2f, mat.GetTextureOffset("_MainTex").y);
		// Scaling keeps the middle in place: offset = 0.5 - 2 * (0.5 - old), so 0.3 becomes 0.1
		// and 0.2 becomes -0.1.
		main.doScale(new Vector2(2, 2), true);
		Near(0.1f, mat.GetTextureOffset("_MainTex").x);
		Near(-0.1f, main.offsetvec.y);
		Assert.Equal(new Vector2(2, 2), mat.GetTextureScale("_MainTex"));
		// The logo slot uses the second UV set: 0.5 - 0.75 = -0.25.
		logo.setOffsetValueAndScale(new RaycastHit { textureCoord = new Vector2(0.2f, 0.3f), textureCoord2 = new Vector2(0.25f, 0.75f) }, true);
		Near(-0.25f, mat.GetTextureOffset("_LogoTex").y);

		main.setTexture(new PRES_Texture2D { ImgAspectRatio = 2 });
		// The main slot's y scale is x scale times image aspect: 2 * 2 = 4, and 2 * 1 = 2 for a
		// square image.
		Near(4, main.scalevec.y);
		main.setTexture(new PRES_Texture2D { ImgAspectRatio = 1 });
		Near(2, main.scalevec.y);
		logo.setTexture(new PRES_Texture2D { ImgAspectRatio = 2 });
		// The logo slot's y scale stays 1 even for an image of aspect 2.
		Assert.Equal(1, logo.scalevec.y);
	}

	[Fact]
	public void SpecialMaterialsRefuseTheirDropsButFunctionsPass()
	{
		MB_DragNDrop.DnDObject red = new MB_DragNDrop.DnDObject(Functions.SET_COLOR) { Content = Color.red };
		foreach (var c in new[] {
			new { special = PRES_Material.specialMaterials.NON_EDITABLE, shader = "Presenter_System/Diffuse", colour = false, logo = false },
			new { special = PRES_Material.specialMaterials.NON_TEXTURE, shader = "Presenter_System/Diffuse", colour = true, logo = true },
			new { special = PRES_Material.specialMaterials.SKY, shader = "Presenter_System/Diffuse", colour = true, logo = false },
			new { special = PRES_Material.specialMaterials.NONE, shader = "Presenter_System/Billboard", colour = false, logo = false } })
		{
			Material m = new Material(Shader.Find(c.shader)) { color = Color.gray };
			m.SetTexture("_LogoTex", null);
			PRES_Material mat = new PRES_Material(m);
			mat.isSpecialMat = c.special;
			mat.setDrop(new RaycastHit(), red);
			Assert.Equal(c.colour ? Color.red : Color.gray, mat.color);
			PRES_Texture2D logo = new PRES_Texture2D();
			mat.setDrop(new RaycastHit(), new MB_DragNDrop.DnDObject(Functions.SET_SPECIAL) { Content = logo });
			Assert.Equal(c.logo ? logo.Base_Texture2D : null, mat.GetTexture("_LogoTex"));
			// A function drop passes even where colours and logos are refused; HIDE_MATERIAL sets
			// clearShader on every material here.
			mat.setDrop(new RaycastHit(), new MB_DragNDrop.DnDObject(Functions.HIDE_MATERIAL, ContentTypes.P3_FUNCTION));
			Assert.Equal(PRES_Material.clearShader, mat.shader);
		}
	}
}
