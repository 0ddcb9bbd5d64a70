using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Writes presenterplayer.bin once: a scene of a box symbol (two rows), a scene object (SC_) and a viewpoint
/// symbol (two rows) opened behind the check, one material recoloured, Ba_Save_scene.writeBin.
/// </summary>
public class PublishedScene : IDisposable
{
	/// <summary>
	/// There is one folder per test process, built once by the class fixture and removed in
	/// Dispose.
	/// </summary>
	public static readonly string Folder = Path.Combine(Path.GetTempPath(), "pres-published-" + Process.GetCurrentProcess().Id);

	public PublishedScene()
	{
		Harness.Run(() =>
		{
			string dir = Harness.Dir;
			Fixtures.Bundle(Fixtures.SymbolPath(dir, "Z_BOX"), Fixtures.Node("Z_BOX", null, null, null,
				Fixtures.Node("body", Fixtures.BoxMesh("body", 1, 1, 1), new[] { "A-holz_CVB" })), Fixtures.Material("A-holz_CVB", "Presenter_System/Diffuse", 1, 1, 1));
			Fixtures.Bundle(Fixtures.SymbolPath(dir, "SC_HALLE"), Fixtures.Node("SC_HALLE", null, null, null,
				Fixtures.Node("wall", Fixtures.BoxMesh("wall", 4, 2, 0.2f), new[] { "A-beton" })), Fixtures.Material("A-beton", "Presenter_3/Default", 0.5f, 0.5f, 0.5f));
			Fixtures.Bundle(Fixtures.SymbolPath(dir, "viewpoint"), Fixtures.Node("viewpoint", null, null));
			// Row positions come out negated: SC_HALLE at (-5, -5) is checked at (5, 0, 5), and
			// the viewpoint at (-10, -20) turned 30 starts the player at (10, 1.7, 20) heading
			// 330.
			Fixtures.Prs(Path.Combine(dir, "scene.prs"), Fixtures.Row("Z_BOX", 2, 3, 0, 0), Fixtures.Row("Z_BOX", 6, 3, 0, 90),
				Fixtures.Row("SC_HALLE", -5, -5, 0, 0), Fixtures.Row("viewpoint", -10, -20, 1, 30), Fixtures.Row("viewpoint", -30, -10, 1, 200));
			Harness.StartEditor();
			ValroNo.getopenFileBeh().openFile(Path.Combine(dir, "scene.prs"));
			Host.Frames(60);
			// The loaded scene keys A-holz_CVB of Z_BOX as holz_CVB&Z_BOX0, the name the player
			// test asserts.
			PRES_Material m = ColorTable.materials["holz_CVB&Z_BOX0"];
			m.SetColor("_Color", new Color(1, 0, 0));
			// Marked changed so the red is part of what writeBin stores, because the player
			// expects _Color (1, 0, 0).
			m.isChanged = true;
			Ba_Save_scene.writeBin(Path.Combine(dir, "presenterplayer.bin"));
			// Each Harness.Run has its own Dir, so the bin and symbols are kept in Folder.
			Directory.CreateDirectory(Folder);
			File.Copy(Path.Combine(dir, "presenterplayer.bin"), Path.Combine(Folder, "presenterplayer.bin"));
			Directory.Move(Path.Combine(dir, "Data/Symbole_3/symbole"), Path.Combine(Folder, "symbole"));
		});
	}
	public void Dispose() { Directory.Delete(Folder, true); }

	/// <summary>The published player: the bin and symbols in the program folder, started from the start command.</summary>
	public static void StartPlayer()
	{
		File.Copy(Path.Combine(Folder, "presenterplayer.bin"), Path.Combine(Harness.Dir, "presenterplayer.bin"));
		foreach (string f in Directory.GetFiles(Folder + "/symbole", "*", SearchOption.AllDirectories))
		{
			// The offset 9 skips "/symbole/" after Folder, which keeps the subfolder path.
			string to = Path.Combine(Harness.Dir, "Data/Symbole_3/symbole", f.Substring(Folder.Length + 9));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(f, to);
		}
		Harness.StartPlayer();
		Host.Frames(30);
	}
}

public class PlayerTests : IClassFixture<PublishedScene>
{
	[Fact]
	public void PublishedSceneLoadsWithItsStyle()
	{
		Harness.Run(() =>
		{
			PublishedScene.StartPlayer();
			string objects = Harness.Do("objects"), screen = Harness.Do("screen");
			Assert.Matches(@"body_0 layer 0 pos \(0.0, 0.0, 0.0\) mesh 48 vertices around \(.*\) \| material holz_CVB&Z_BOX0 shader Hidden/Presenter_System/Diffuse _Color RGBA\(1.000, 0.000, 0.000", objects);
			Assert.Contains("SC_HALLE&0&0 layer 0 pos (5.0, 0.0, 5.0)", objects);
			Assert.Matches("BgrCube .* material _sky_env", objects);
			Assert.Matches("Ground .* material _ground_env", objects);
			Assert.Contains("GUIText Textout: \n", screen.Replace("\r", "") + "\n");
			Assert.Contains("Button \"Standpunkte\" [860 0 100 20]\nButton \"Nacht/Tag\"", screen);
			Assert.Contains("Camera Main Camera at (10.0, 1.7, 20.0) heading 330.0", screen);
		});
	}

	[Fact]
	public void ViewpointsButtonStepsThroughTheViewpointsInEnglish()
	{
		Harness.Run(() =>
		{
			var lang = new OptionsMenue.EditorOptionSettings(Path.Combine(Harness.Dir, "playerSettings.dat"));
			lang.setCurrent("lang", 1);
			lang.Save();
			PublishedScene.StartPlayer();
			// The button goes to the second viewpoint at (30, 10) with heading 360 - 200 = 160,
			// then wraps to the first.
			Assert.Contains("Camera Main Camera at (30.0, 1.7, 10.0) heading 160.0", Harness.Do("button Viewpoints", "screen"));
			Assert.Contains("Camera Main Camera at (10.0, 1.7, 20.0) heading 330.0", Harness.Do("button Viewpoints", "screen"));
			Assert.Contains("Button \"Night/Day\"", Harness.Do("screen"));
		});
	}

	[Fact]
	public void NightDayButtonSwitchesLightsAndBack()
	{
		Harness.Run(() =>
		{
			PublishedScene.StartPlayer();
			string night = Harness.Do("button Nacht/Tag", "objects Lamp");
			Assert.Contains("Lamp_day (inactive)", night);
			Assert.DoesNotContain("Lamp_night (inactive)", night);
			Assert.True(ValroNo.isNight);
			Assert.Equal(Color.white * 0.1f, RenderSettings.ambientLight);
			string day = Harness.Do("button Nacht/Tag", "objects Lamp");
			Assert.Contains("Lamp_night (inactive)", day);
			Assert.DoesNotContain("Lamp_day (inactive)", day);
			Assert.Equal(Color.white * 0.2f, RenderSettings.ambientLight);
		});
	}

	[Fact]
	public void WalkingTurnsMovesClimbsAndLandsOnTheGround()
	{
		Harness.Run(() =>
		{
			PublishedScene.StartPlayer();
			Transform fpc = GameObject.Find("First Person Controller").transform;
			// a drag 100 px right turns 20 degrees; then 100 px up walks 6 units a second
			Harness.Do("mouse 500 300", "down 0", "mouse 600 300", "up 0");
			// The start heading 330 plus 20 gives 350.
			Assert.Equal(350f, fpc.eulerAngles.y, 1);
			Harness.Do("mouse 500 300", "down 0", "mouse 500 400", "frames 29", "up 0");
			Vector3 p = fpc.position;
			// The controller stands at y 1, and the camera above it is at 1.7.
			Assert.Equal(6f, (p - new Vector3(10, 1, 20)).magnitude, 0);
			Harness.Do("key UpArrow down", "frames 29", "key UpArrow up", "frames 20");
			float slow = (fpc.position - p).magnitude;
			p = fpc.position;
			Harness.Do("key LeftShift down", "key UpArrow down", "frames 29", "key UpArrow up", "key LeftShift up");
			Assert.True((fpc.position - p).magnitude > 3 * slow);
			Harness.Do("key PageUp down", "frames 30", "key PageUp up", "frames 30");
			Assert.True(fpc.position.y > 3);
			Harness.Do("press PageDown", "frames 60");
			Assert.Equal(1f, fpc.position.y, 2);
			// A fixed 1/60 s step makes the held key's 60 frames one second, climbing 3 units from
			// 1 to 4.
			Time.deltaTime = 1f / 60;
			Harness.Do("key PageUp down", "frames 59", "key PageUp up");
			Assert.Equal(4f, fpc.position.y, 1);
			Harness.Do("press Pause", "frames 30");
			Assert.NotEqual(350f, fpc.eulerAngles.y, 0);
		});
	}
}
