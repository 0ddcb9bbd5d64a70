using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>File, publish: player (PlayerLib), screenshot and panorama (ValroNo), behind the licence check.</summary>
public class PublishTests
{
	/// <summary>Editor with scenes/hall.prs (two boxes of symbol B_box, material B_box_red) opened through the file dialog.</summary>
	static void OpenScene()
	{
		string d = Harness.Dir;
		Fixtures.Bundle(Fixtures.SymbolPath(d, "B_box"), Fixtures.Node("B_box", Fixtures.BoxMesh("B_box", 1, 1, 1), new[] { "B_box_red" }),
			Fixtures.Material("B_box_red", "Presenter_System/Diffuse", 1, 0, 0));
		// A blue B_box_red sits in the Materials folder, separate from the red one in the symbol,
		// and the archive must carry it.
		Fixtures.Bundle(Path.Combine(d, "Data/Symbole_3/Materials/B_box_red.unity3d"), null, Fixtures.Material("B_box_red", "Presenter_System/Diffuse", 0, 0, 1));
		Directory.CreateDirectory(Path.Combine(d, "scenes"));
		Fixtures.Prs(Path.Combine(d, "scenes/hall.prs"), Fixtures.Row("B_box", 2, 0, 5), Fixtures.Row("B_box", -2, 0, 5));
		Harness.StartEditor();
		Harness.Do("button Datei", "button Öffnen", "button hall", "button Öffnen #2", "frames 60");
		Assert.EndsWith("hall.prs", Utils.ApplicationStatus.LoadedFilename);
	}

	static int[] PngSize(string path)
	{
		byte[] b = File.ReadAllBytes(path);
		// These are big-endian reads: the PNG signature (8 bytes) plus the IHDR length and type (4
		// + 4) put the width at 16 and the height at 20.
		Func<int, int> be = i => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];
		return new[] { be(16), be(20) };
	}

	static Color Pixel(string path)
	{
		// LoadImage replaces the 2 × 2 size with the image's own size.
		Texture2D t = new Texture2D(2, 2);
		t.LoadImage(File.ReadAllBytes(path));
		return t.GetPixel(t.width / 2, t.height / 2);
	}

	static string Run7z(string args)
	{
		Process p = Process.Start(new ProcessStartInfo("7z", args) { UseShellExecute = false, RedirectStandardOutput = true });
		// The output is read to the end before waiting, so a full pipe cannot stall 7z.
		string o = p.StandardOutput.ReadToEnd();
		p.WaitForExit();
		return o;
	}

	[Fact]
	public void PublishPlayerWritesSfxConfigAndArchiveOfTheScene()
	{
		Harness.Run(() =>
		{
			OpenScene();
			string d = Harness.Dir, temp = Path.Combine(d, "Presenter_Data/zipsource/temp");
			Assert.False(Directory.Exists(temp)); // init makes it before copying the log into it
			string shown = Harness.Do("button Datei", "button Veröffentlichen", "button Player erstellen",
				"button Per E-Mail senden", "button Player erstellen #2", "frames 5", "screen");
			Assert.Contains("Der Player wurde erstellt.", shown);

			string exe = Path.Combine(d, "OUTPUT/player/hall.exe");
			byte[] sfx = File.ReadAllBytes(Path.Combine(d, "Presenter_Data/zipsource/7zS.sfx"));
			byte[] all = File.ReadAllBytes(exe);
			// The exe is the SFX stub, then this config text, then a 7z archive, which is cut out
			// and listed.
			Assert.Equal(sfx, all.Take(sfx.Length));
			string config = ";!@Install@!UTF-8!\nExecuteFile=\"presenterplayer.exe\"\nExecuteParameters=\"hall.bin\"\n;!@InstallEnd@!";
			Assert.Equal(config, Encoding.ASCII.GetString(all, sfx.Length, config.Length));
			string archive = Path.Combine(d, "part.7z");
			File.WriteAllBytes(archive, all.Skip(sfx.Length + config.Length).ToArray());
			string list = Run7z("l -ba \"" + archive + "\"");
			foreach (string f in new[] { "readme.txt", "Data/Symbole_3/symbole/B/B_box.unity3d", "Data/Symbole_3/Materials/B_box_red.unity3d",
				"Data/Symbole_3/Materials/_sky_env.unity3d", "presenterplayer.bin", "playerSplash.jpg", "output_log.txt", "hall.prs" })
				Assert.Contains(" " + f + "\n", list.Replace("\r", ""));
			Assert.Contains("Data/Symbole_3\\symbole\\B\\B_box.unity3d", File.ReadAllText(Path.Combine(temp, "list.txt")));

			// the e-mail option zips the exe (7-Zip runs in the background)
			string zip = Path.Combine(d, "OUTPUT/player/hall.zip");
			// Polls up to 100 × 100 ms, about 10 s.
			for (int i = 0; i < 100 && !Run7z("l -ba \"" + zip + "\"").Contains("hall.exe"); i++) System.Threading.Thread.Sleep(100);
			Assert.Contains("hall.exe", Run7z("l -ba \"" + zip + "\""));

			// not starting the player (a Windows program) clears the temp folder
			Harness.Do("button Nein");
			Assert.Empty(Directory.GetFiles(temp));
		});
	}

	[Fact]
	public void ScreenshotPlainAndWithLeftAltIsAPngOfTheScreenSize()
	{
		Harness.Run(() =>
		{
			OpenScene();
			string dir = Path.Combine(Harness.Dir, "OUTPUT/screenshots");
			// Green lets the centre pixel tell the rendered shot from the plain one.
			Camera.main.backgroundColor = Color.green;
			string shown = Harness.Do("button Datei", "button Veröffentlichen", "button Bildschirmfoto", "button Öffnen",
				"button Bildschirmfoto #2", "screen");
			Assert.DoesNotContain("Datei", shown); // menu hidden while it is taken
			Harness.Do("wait 1");
			string png = Path.Combine(dir, "hall.png");
			Assert.Equal(new[] { Screen.width, Screen.height }, PngSize(png));
			Assert.Contains(Path.GetFullPath(png), Application.openedURLs);
			Assert.Contains("Datei", Harness.Do("screen"));

			Harness.Do("button Datei", "button Veröffentlichen", "button Bildschirmfoto", "type high",
				"key LeftAlt down", "button Bildschirmfoto #2", "key LeftAlt up", "wait 1");
			string high = Path.Combine(dir, "high.png");
			Assert.Equal(new[] { Screen.width, Screen.height }, PngSize(high));
			// the main camera rendered (cleared to its colour) into a texture and was given back to the screen
			Assert.Equal(Color.green, Pixel(high));
			Assert.NotEqual(Color.green, Pixel(png));
			Assert.Null(Camera.main.targetTexture);
			Assert.True(Camera.main.enabled);
		});
	}

	[Fact]
	public void PanoramaWritesStripPngViewerAndPage()
	{
		Harness.Run(() =>
		{
			OpenScene();
			// The width is truncated before scaling: at a field of view of 60, 45/60 × 8 = 6, so
			// the strip is 2880 × 480 and is waited out with 2880/6 + 40 = 520 frames.
			int width = (int)((45 / Camera.main.fieldOfView) * 8) * 480;
			Harness.Do("button Datei", "button Veröffentlichen", "button Panorama", "button Panorama #2", "frames " + (width / 6 + 40));
			string dir = Path.Combine(Harness.Dir, "OUTPUT/panos");
			Assert.Equal(new[] { width, 480 }, PngSize(Path.Combine(dir, "hall.png")));
			Assert.True(File.Exists(Path.Combine(dir, "ptviewer.jar")));
			string page = File.ReadAllText(Path.Combine(dir, "hall.htm"));
			Assert.Contains("<param name=\"file\" value=\"hall.png\">", page);
			Assert.Contains("width=\"640\" height=\"480\"", page);
			Assert.DoesNotContain("__", page);
			// The camera's rect must be back to the full screen after the strip.
			Assert.Equal(new Rect(0, 0, 1, 1), Camera.main.rect);
		});
	}
}
