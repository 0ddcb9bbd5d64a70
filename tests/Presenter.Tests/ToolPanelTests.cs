/*
 * Opens one box symbol in edit mode and drives the tool panel with the mouse. Drag presses a
 * tool's button found in GUI.LastFrame, leaves the panel and releases over a screen point, usually
 * a part's collider centre from OnScreen. The tests then read the part's shared material (shader
 * name, floats, vectors), the settings table, ApplicationStatus.isSaved and the change flags in
 * ColorTable.materials. Several tests set isSaved to true first, so that the later false shows
 * that the tool marked the scene unsaved.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Utils;
using Xunit;

/// <summary>The editor's tool panel in edit mode: environment, and the tools dragged onto a symbol's material.</summary>
public class ToolPanelTests
{
	/// <summary>Editor with a box symbol (logo material with a colour animation, shd_ shadow part) in view, edit mode on.</summary>
	static void Open()
	{
		Harness.StartEditor();
		// Language 1 makes the panel labels match the strings the tests look for.
		Ba_TextFromCSV.setLanguage(1);
		string sym = Fixtures.SymbolPath(Harness.Dir, "B_box");
		Fixtures.Bundle(sym,
			Fixtures.Node("B_box", null, null, null,
				Fixtures.Node("body", Fixtures.BoxMesh("bm", 3, 3, 3), new[] { "box_mat" }, "\"scripts\":[{\"type\":\"Animation\",\"clip\":\"c\"}]"),
				Fixtures.Node("shd_box", Fixtures.BoxMesh("sm", 4, 0.01f, 4), new[] { "box_shd" })),
			Fixtures.Material("box_mat", "Presenter_System/Diffuse", 0.8f, 0.2f, 0.2f,
				"\"floats\":{\"_Opacity\":1,\"_Reflection\":0.2,\"_Bumpness\":0.5,\"_Lighting\":1,\"_SelfIllum\":0,\"_LogoAlpha\":1},"
				+ "\"vectors\":{\"_WrapLogo\":[1,0,1,0],\"_AnimLogo\":[0,0,0,0],\"_AnimTex\":[1,1,0,0]},\"textures\":{\"_LogoTex\":\"logo.png\"}"),
			Fixtures.Material("box_shd", "Presenter/Shadow", 0, 0, 0));
		// The material's _LogoTex names logo.png, so the file is placed next to the symbol bundle.
		File.Copy(Path.Combine(Harness.Dir, "Presenter_Data/Resources/16pixWhite.png"), Path.Combine(Path.GetDirectoryName(sym), "logo.png"));
		Directory.CreateDirectory(Path.Combine(Harness.Dir, "Data/Symbole_3/animColorData"));
		// The "glow" entry appears as a button in Material properties, and pressing it turns the
		// colour green.
		File.WriteAllText(Path.Combine(Harness.Dir, "Data/Symbole_3/animColorData/B_box.cAnim"), "glow;2;0;1;0;1;0;0;1;1\n");
		// fields 1-9 orientation, 10-12 position, 13-15 scale
		Fixtures.Prs(Path.Combine(Harness.Dir, "t.prs"), "B_box;1;0;0;0;1;0;0;0;1;5;-10;0;1;1;1;0;0", Fixtures.Row("viewpoint", 5, 0, 1.5f));
		ValroNo.getopenFileBeh().openFile(Path.Combine(Harness.Dir, "t.prs"));
		// Frames are run before and after switching edit mode on, so the scene and the panel are
		// ready.
		Harness.Do("frames 60", "button Edit mode", "frames 30");
	}

	static Vector3 OnScreen(string name) { return Camera.main.WorldToScreenPoint(GameObject.Find(name).collider.bounds.center); }

	/// <summary>Presses the tool in the panel, drags it out to the screen point and lets go there.</summary>
	static void Drag(string tool, Vector3 to, bool release = true)
	{
		Rect b = GUI.LastFrame.First(c => c.text == tool).rect;
		// GUI rects count y from the top, while mouse input counts from the bottom, so y is
		// flipped.
		float x = b.center.x, y = Screen.height - b.center.y;
		// A 2-pixel move starts the drag, the move 100 pixels left leaves the panel, and the last
		// 1-pixel move registers the hover over the target.
		Harness.Do("mouse " + x + " " + y, "down 0", "mouse " + (x + 2) + " " + y, "mouse " + (x - 100) + " " + y,
			"mouse " + to.x + " " + to.y, "mouse " + (to.x + 1) + " " + to.y, "frames 2");
		// release = false keeps the button down, so the state in mid-drag can be checked.
		if (release) Harness.Do("up 0", "frames 2");
	}

	static Material Mat(string name) { return GameObject.Find(name).renderer.sharedMaterial; }
	static float ShowHidden()
	{
		// Shader.GetGlobalFloat is called through reflection as a non-public static method. The
		// property name is spelled as the shader uses it.
		return (float)typeof(Shader).GetMethod("GetGlobalFloat", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { "_PRES_SHOW_HIDDEN_SYNBOLS" });
	}

	[Fact]
	public void PanelShowsHelpAndSlidesAway()
	{
		Harness.Run(() =>
		{
			Open();
			Rect b = GUI.LastFrame.First(c => c.text == "Shadow on/off").rect;
			Assert.Contains("TextArea \"Drag onto an object to switch its shadow on or off\"",
				Harness.Do("mouse " + b.center.x + " " + (Screen.height - b.center.y), "screen"));
			Harness.Do("button vorwaerts", "frames 60");
			// After sliding away, the panel's buttons sit within 6 pixels of the right screen
			// edge.
			Assert.True(GUI.LastFrame.First(c => c.text == "Shadow on/off").rect.x >= Screen.width - 6);
			Assert.Contains("Toggle \"zurueck\" = False", Harness.Do("screen"));
		});
	}

	[Fact]
	public void EnvironmentSwitchesMirrorAndSunIntoTheSettings()
	{
		Harness.Run(() =>
		{
			Open();
			ApplicationStatus.isSaved = true;
			Harness.Do("button Environment", "button Mirror", "button Sun", "slider Intensity 0.4", "button Shadow");
			Assert.Equal("Diffuse", Mat("Ground").shader.name);
			// The settings table is flattened into name and value pairs in their stored order.
			Assert.Equal(new object[] { "isNight", false, "sun", true, "shadow", true, "sunIntensity", 0.4f },
				ValroNo.getSettings().settingsTable.SelectMany(r => r));
			Assert.False(ApplicationStatus.isSaved);
			Assert.True(ColorTable.materials["_ground_env"].hasChanged());
			Harness.Do("button Mirror");
			// Pressing Mirror a second time brings back the mirror shader on the ground.
			Assert.Equal("Presenter_3/Mirror", Mat("Ground").shader.name);
		});
	}

	[Fact]
	public void SwitchShadowTogglesTheShadowPart()
	{
		Harness.Run(() =>
		{
			Open();
			ApplicationStatus.isSaved = true;
			Drag("Shadow on/off", OnScreen("body_0"));
			// The first drop hides the shadow part with the Clear shader, and the second drop
			// restores Presenter/Shadow.
			Assert.Equal("Presenter/Clear", Mat("shd_box_0").shader.name);
			Assert.False(ApplicationStatus.isSaved);
			Assert.Equal("Hidden/Presenter_System/Diffuse", Mat("body_0").shader.name);
			Drag("Shadow on/off", OnScreen("body_0"));
			Assert.Equal("Presenter/Shadow", Mat("shd_box_0").shader.name);
		});
	}

	[Fact]
	public void SwitchVisibilityHidesAndShowsAndNothingIsLeftArmed()
	{
		Harness.Run(() =>
		{
			Open();
			Vector3 box = OnScreen("body_0");
			Drag("Visibility on/off", box, false);
			// While the visibility tool is held, hidden symbols are shown through the global flag.
			// Releasing sets it back to 0.
			Assert.Equal(1f, ShowHidden());
			Harness.Do("up 0", "frames 2");
			Assert.Equal(0f, ShowHidden());
			Assert.Equal("Presenter/Clear", Mat("body_0").shader.name);
			Drag("Visibility on/off", box);
			Assert.Equal("Hidden/Presenter_System/Diffuse", Mat("body_0").shader.name);
			// let go over the sky: nothing is dropped, and a later click on the box does not drop it either
			Drag("Visibility on/off", new Vector3(box.x, Screen.height - 200, 0));
			Harness.Do("mouse " + box.x + " " + box.y, "down 0", "up 0", "frames 2");
			Assert.Equal("Hidden/Presenter_System/Diffuse", Mat("body_0").shader.name);
			// The click on the box afterwards must not drop the tool either, and no drag is left
			// active.
			Assert.False(PresEditmode.drag);
		});
	}

	[Fact]
	public void LogoPropertiesRepeatAlphaAndAnimation()
	{
		Harness.Run(() =>
		{
			Open();
			Drag("Logo properties", OnScreen("body_0"));
			ApplicationStatus.isSaved = true;
			Harness.Do("button Repeat logo", "button Logo with transparency", "button Animate logo", "slider Movement X 3", "slider Movement Y -2", "frames 1");
			Material m = Mat("body_0");
			// Repeat logo sets the wrap's x to float.MaxValue, and transparency sets _LogoAlpha to
			// 0.
			Assert.Equal(float.MaxValue, m.GetVector("_WrapLogo").x);
			Assert.Equal(0f, m.GetFloat("_LogoAlpha"));
			Assert.Equal("Hidden/Presenter_System/Diffuse", m.shader.name);
			// The sliders at X 3 and Y -2 give _AnimLogo (-9, 4, 0, 0).
			Assert.Equal(new Vector4(-9, 4, 0, 0), m.GetVector("_AnimLogo"));
			Assert.False(ApplicationStatus.isSaved);
			// The change flag is set on the key for material box_mat of symbol B_box, row 0.
			Assert.True(ColorTable.materials["box_mat&B_box0"].isChanged);
			// switched off, the texture animation (_AnimTex) keeps the animating variant
			Harness.Do("button Animate logo");
			Assert.Equal("Hidden/Presenter_System/Diffuse", m.shader.name);
		});
	}

	[Fact]
	public void TransparencyOpacityAndLayer()
	{
		Harness.Run(() =>
		{
			Open();
			Drag("Transparency and layer", OnScreen("body_0"));
			Material m = Mat("body_0");
			Harness.Do("button Transparent", "slider Transparency 0.4");
			Assert.Equal("Hidden/Presenter_System/Transparent/Diffuse", m.shader.name);
			Assert.Equal(0.4f, m.GetFloat("_Opacity"));
			// the logo animation switched on and off again keeps the transparency
			Drag("Logo properties", OnScreen("body_0"));
			Harness.Do("button Animate logo", "button Animate logo");
			Assert.Equal("Hidden/Presenter_System/Transparent/Diffuse", m.shader.name);
			Drag("Transparency and layer", OnScreen("body_0"));
			Harness.Do("slider Layer -1.5", "frames 1");
			// A layer slider value of -1.5 shows up in the shader name as -1.
			Assert.Equal("Presenter_3/Special/Layered_Transparent_-1", m.shader.name);
			Harness.Do("button Transparent");
			Assert.Equal("Hidden/Presenter_System/Diffuse", m.shader.name);
			// Turning transparency off restores both the opaque shader and an opacity of 1.
			Assert.Equal(1f, m.GetFloat("_Opacity"));
		});
	}

	[Fact]
	public void MaterialPropertiesSlidersAndAnimationColours()
	{
		Harness.Run(() =>
		{
			Open();
			Drag("Material properties", OnScreen("body_0"));
			Material m = Mat("body_0");
			Harness.Do("slider Brightness 1.5", "slider Reflection 0.7", "slider Bumpiness 0.1", "slider Self-illumination 0.3");
			// Each slider writes its value straight into its shader float.
			Assert.Equal(new[] { 1.5f, 0.7f, 0.1f, 0.3f }, new[] { "_Lighting", "_Reflection", "_Bumpness", "_SelfIllum" }.Select(m.GetFloat));
			ApplicationStatus.isSaved = true;
			Harness.Do("button glow");
			// The glow entry's colours come from B_box.cAnim.
			Assert.Equal(Color.green, m.color);
			Assert.False(ApplicationStatus.isSaved);
			// the ground's mirror material has none of these properties
			Drag("Material properties", new Vector3(250, 250, 0));
			string screen = Harness.Do("screen");
			Assert.Contains("No entries", screen);
			Assert.DoesNotContain("glow", screen);
		});
	}
}
