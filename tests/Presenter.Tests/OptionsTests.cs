using System.IO;
using System.Linq;
using UnityEngine;
using Utils;
using Xunit;
using static OptionsMenue;

/// <summary>Start settings, the options window, exit with the unsaved-changes question, messages, texts.</summary>
public class OptionsTests
{
	/// <summary>
	/// Stores the five values the start reads and saves them, so a later start finds them in the
	/// file.
	/// </summary>
	static EditorOptionSettings Settings(string file, int lang, float splash, float size, float aspect, int perf)
	{
		EditorOptionSettings s = new EditorOptionSettings(file);
		s.setCurrent("lang", lang); s.setCurrent("splashDuration", splash); s.setCurrent("size", size);
		s.setCurrent("aspect", aspect); s.setCurrent("perf", perf);
		s.Save();
		return s;
	}

	[Fact]
	public void StartShowsSplashForItsDurationThenAppliesThePlayerSettings()
	{
		Harness.Run(() =>
		{
			// a published player: playerSettings.dat beside the program
			Settings(Path.Combine(Harness.Dir, "playerSettings.dat"), 1, 1f, 2f, 16f / 9f, 3);
			Host.Start(Harness.Dir);
			// The frame counts bracket the 1 s splash: the scene is still level 0 after 25 frames
			// and level 1 after 45.
			Host.Frames(25);
			Assert.Equal(0, Application.loadedLevel);
			Assert.True(Object.FindObjectOfType(typeof(CamImage)) != null);
			Host.Frames(20);
			Assert.Equal(1, Application.loadedLevel);
			// Size 2 is the 50% choice, and with 16:9 it gives 960 × 540.
			Assert.Equal(960, Screen.width);
			Assert.Equal(540, Screen.height);
			Assert.Equal(1, Ba_TextFromCSV.currentLanguage);
			Assert.Equal(30, FPSWalker.mainCam.GetComponent<MB_CAM_LOD_1>().minLodDist);
			// The texts follow the level, and after 60 more frames they are in English.
			Host.Frames(60);
			Assert.Equal("File", Ba_TextFromCSV.getMsgText("file"));
		});
	}

	[Fact]
	public void OptionsWindowStoresAndAppliesSettingsAndCancelKeepsThem()
	{
		Harness.Run(() =>
		{
			Harness.StartEditor();
			bool changed = false;
			OptionsMenue.screenChanged += (s, e) => changed = true;
			Fixtures.Prs(Harness.Dir + "/yard.prs");
			ValroNo.getopenFileBeh().openFile(Harness.Dir + "/yard.prs");
			// Buttons carry German names until OK applies English, and the later "button Options"
			// depends on that switch.
			Harness.Do("frames 5", "button Bearbeiten", "button Datei", "button Optionen", "button English", "button 50%", "button 16:9", "button 3", "button 5 s", "button OK", "frames 2");
			Assert.True(changed);
			Assert.Equal(960, Screen.width);
			Assert.Equal(540, Screen.height);
			Assert.Equal(30, FPSWalker.mainCam.GetComponent<MB_CAM_LOD_1>().minLodDist);
			foreach (string f in new[] { "editorSettings.dat", "playerSettings.dat" })
			{
				EditorOptionSettings s = new EditorOptionSettings(Path.Combine(Application.dataPath, f));
				// Both files hold the same values in this order: English, 5 s, 50% stored as 2,
				// 16:9, perf 3.
				Assert.Equal(new object[] { 1, 5f, 2f, 16f / 9f, 3 }, new[] { "lang", "splashDuration", "size", "aspect", "perf" }.Select(k => s.getCurrent(k)));
			}
			// the window in English; a choice that is cancelled is not applied
			string screen = Harness.Do("button Options", "screen");
			Assert.Contains("Window #4 \"Options\"", screen);
			Assert.Contains("Label \"Window size\"", screen);
			Assert.Contains("Szene: yard", screen);
			// Cancel must leave the language at 1 and close window #4.
			Harness.Do("button Deutsch", "button Cancel");
			Assert.Equal(1, Ba_TextFromCSV.currentLanguage);
			Assert.DoesNotContain("Window #4", Harness.Do("screen"));
		});
	}

	/// <summary>The editor with a scene opened and changed (Night/Day); returns the scene's path.</summary>
	static string ChangedScene()
	{
		Harness.StartEditor();
		string d = Harness.Dir;
		Fixtures.Bundle(Fixtures.SymbolPath(d, "ab_box"), Fixtures.Node("ab_box", Fixtures.BoxMesh("m", 1, 1, 1), new[] { "ab_mat" }),
			Fixtures.Material("ab_mat", "Presenter_System/Diffuse", 1, 0, 0));
		Fixtures.Prs(d + "/a.prs", Fixtures.Row("ab_box", 2, 0, 2));
		ValroNo.getopenFileBeh().openFile(d + "/a.prs");
		// The frames let the scene load, and Night/Day then marks it unsaved, which the exit
		// question needs.
		Harness.Do("frames 30", "button Nacht/Tag");
		Assert.False(ApplicationStatus.isSaved);
		return d + "/a.prs";
	}

	[Fact]
	public void ExitWithChangesAsksAndCancelStaysYesSavesAndQuits()
	{
		Harness.Run(() =>
		{
			string prs = ChangedScene();
			string screen = Harness.Do("button Datei", "button Beenden", "screen");
			Assert.Contains("Änderungen speichern?", screen);
			Harness.Do("button Abbrechen");
			Assert.False(Runtime.quitRequested);
			Assert.DoesNotContain("Window", Harness.Do("screen"));
			Harness.Do("button Beenden", "button Ja");
			Assert.True(Runtime.quitRequested);
			// Yes writes the scene beside the .prs as .bin before quitting.
			Assert.True(File.Exists(prs + ".bin"));
		});
	}

	[Fact]
	public void ExitWithChangesAndNoQuitsWithoutSaving()
	{
		Harness.Run(() =>
		{
			string prs = ChangedScene();
			Harness.Do("button Datei", "button Beenden", "button Nein");
			Assert.True(Runtime.quitRequested);
			Assert.False(File.Exists(prs + ".bin"));
		});
	}

	[Fact]
	public void ExitWithoutChangesQuitsAtOnce()
	{
		Harness.Run(() =>
		{
			Harness.StartEditor();
			Harness.Do("button Datei", "button Beenden");
			Assert.True(Runtime.quitRequested);
		});
	}

	[Fact]
	public void MessagesAnswerTheirOwnListenersAndClose()
	{
		Harness.Run(() =>
		{
			Harness.StartPlayer();
			MsgReturns? ok = null, yesNo = null;
			Ba_Message.show_OK("msg_fileOverride").MessageReturn += (s, e) => ok = e.ret;
			// Two messages are open at once, and each listener must get only its own message's
			// answer.
			Ba_Message.show_YES_NO("msg_saveChanged").MessageReturn += (s, e) => yesNo = e.ret;
			string screen = Harness.Do("frames 1", "screen");
			Assert.Contains("Vorhandene Datei überschreiben?", screen);
			Assert.Contains("Die Szene wurde geändert.", screen);
			Harness.Do("button Nein");
			Assert.Equal(MsgReturns.NO, yesNo);
			Assert.Null(ok);
			Harness.Do("button OK");
			Assert.Equal(MsgReturns.OK, ok);
			Assert.Null(GameObject.Find("message"));
		});
	}
}
