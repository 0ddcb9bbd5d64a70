using System;
using System.Collections;
using UnityEngine;

using Utils;

/// <summary>
/// Options window: language, window size, performance and splash duration. OK stores them
/// (editorSettings.dat and playerSettings.dat in the data folder) and applies them.
/// </summary>
public class OptionsMenue : MenueWindow_abstract {

	/// <summary>
	/// Raised a frame after OK changed the window size.
	/// </summary>
	public static event EventHandler screenChanged;

	public EditorOptionSettings settings;

	// values being edited; stored on OK
	private float lang, splashDuration, aspect, size, perf;
	private bool fullscreen;

	internal override void Start() {
		base.Start();
		winID = 4;
		settings = new EditorOptionSettings(Application.dataPath + "/editorSettings.dat");
	}

	internal void run(bool show, int mode, string _titel) {
		lang = (int)settings.getCurrent("lang");
		splashDuration = (float)settings.getCurrent("splashDuration");
		aspect = (float)settings.getCurrent("aspect");
		size = (float)settings.getCurrent("size");
		perf = (int)settings.getCurrent("perf");
		fullscreen = settings.isFullscreen();
		run(show, Ba_TextFromCSV.getMsgText(_titel));
	}

	internal override void OpenFileWindow() {
		base.OpenFileWindow();
		GUILayout.BeginVertical();
		lang = choose("language", lang, new float[]{0, 1}, new string[]{"Deutsch", "English"});
		size = choose("windowSize", size, new float[]{1.2f, 1.5f, 2f}, new string[]{"83%", "67%", "50%"});
		aspect = choose("aspect", aspect, new float[]{4f / 3f, 1.6f, 16f / 9f}, new string[]{"4:3", "16:10", "16:9"});
		fullscreen = GUILayout.Toggle(fullscreen, Ba_TextFromCSV.getMsgText("fullscreen"));
		perf = choose("performance", perf, new float[]{1, 2, 3}, new string[]{"1", "2", "3"});
		splashDuration = choose("splashDuration", splashDuration, new float[]{1, 3, 5}, new string[]{"1 s", "3 s", "5 s"});
		GUILayout.Space(5);
		GUILayout.BeginHorizontal();
		if (GUILayout.Button(Ba_TextFromCSV.getMsgText("ok")))
			setOK();
		if (GUILayout.Button(Ba_TextFromCSV.getMsgText("cancel")))
			close();
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
	}

	/// <summary>
	/// A row of toggles of which the one showing the current value is on; clicking another selects it.
	/// </summary>
	private float choose(string key, float current, float[] values, string[] texts) {
		GUILayout.Label(Ba_TextFromCSV.getMsgText(key));
		GUILayout.BeginHorizontal();
		for (int i = 0; i < values.Length; i++)
			if (GUILayout.Toggle(Mathf.Approximately(current, values[i]), texts[i]))
				current = values[i];
		GUILayout.EndHorizontal();
		return current;
	}

	private void setOK() {
		bool screen = size != (float)settings.getCurrent("size") || aspect != (float)settings.getCurrent("aspect") || fullscreen != settings.isFullscreen();
		settings.setCurrent("lang", (int)lang);
		settings.setCurrent("splashDuration", splashDuration);
		settings.setCurrent("aspect", aspect);
		settings.setCurrent("size", size);
		settings.setCurrent("perf", (int)perf);
		settings.setCurrent("fullscreen", fullscreen);
		settings.saveAs("editorSettings");
		settings.saveAs("playerSettings");

		Ba_TextFromCSV.setLanguage((int)lang);
		// the rebuilt text table lost the loaded scene's name
		if (ApplicationStatus.LoadedFilename != "") ApplicationStatus.LoadedFilename = ApplicationStatus.LoadedFilename;
		ValroNo.setPerformance((int)perf);
		if (screen) {
			// as preStart sets it
			if (!fullscreen) {
				int h = (int)(Screen.currentResolution.height / size);
				Screen.SetResolution((int)(h * aspect), h, false);
			} else
				Screen.SetResolution(Screen.currentResolution.width - 1, Screen.currentResolution.height - 20, false);
			StartCoroutine(raiseScreenChanged());
		}
		close();
	}

	private IEnumerator raiseScreenChanged() {
		// the new resolution applies with the next frame
		yield return 0;
		if (screenChanged != null)
			screenChanged(this, new EventArgs());
	}

	/// <summary>
	/// Start settings, read by preStart; a missing or older file keeps the defaults.
	/// </summary>
	public class EditorOptionSettings : Ba_Settings {

		public new object[][] settingsTable = new object[][] {
			new object[]{"lang", 0},
			new object[]{"splashDuration", 3f},
			new object[]{"aspect", 4f / 3f},
			new object[]{"size", 1.5f},
			new object[]{"perf", 2},
			new object[]{"fullscreen", false},
		};

		protected static int VERSION = 1;

		public EditorOptionSettings(string _filename) : base(_filename, VERSION) {
		}

		public object getCurrent(string key) {
			foreach (object[] row in settingsTable)
				if ((string)row[0] == key) return row[1];
			return null;
		}

		public void setCurrent(string key, object value) {
			foreach (object[] row in settingsTable)
				if ((string)row[0] == key) row[1] = value;
		}

		public bool isFullscreen() {
			return (bool)getCurrent("fullscreen");
		}

		protected override object getSettings() {
			return settingsTable;
		}

		protected override void setSettings(object o) {
			settingsTable = (object[][])o;
		}
	}
}
