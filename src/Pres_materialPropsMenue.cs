using UnityEngine;
using Utils;

/// <summary>
/// Window with sliders for the float properties of one material; closed is raised on close.
/// </summary>
public class Pres_materialPropsMenue : MenueWindow_abstract {

	// property, text key, slider end values (as EditorMenue's material options)
	private static object[][] props = new object[][] {
		new object[]{"_Opacity", "transparenz", 0f, 1f},
		new object[]{"_Reflection", "reflectionStrength", 0f, 1f},
		new object[]{"_Bumpness", "bumpness", 0f, 1f},
		new object[]{"_Lighting", "brightness", 0f, 2f},
		new object[]{"_SelfIllum", "selfIllum", 0f, 1f},
	};

	private PRES_Material material;

	internal void run(PRES_Material mat, bool show, int mode, string titel) {
		material = mat;
		winID = 3;
		run(show, titel);
	}

	internal override void OpenFileWindow() {
		base.OpenFileWindow();
		// Label and slider of each property the material has, placed one under the other.
		float y = 30;
		foreach (object[] p in props) {
			string prop = (string)p[0];
			if (!material.HasProperty(prop)) continue;
			GUI.Label(new Rect(10, y, 200, 20), Ba_TextFromCSV.getMsgText((string)p[1]));
			float f = material.GetFloat(prop);
			float val = GUI.HorizontalSlider(new Rect(10, y + 20, 200, 20), f, (float)p[2], (float)p[3]);
			if (val != f) {
				material.SetFloat(prop, val);
				material.isChanged = true;
				ApplicationStatus.isSaved = false;
			}
			y += 45;
		}
		GUILayout.Space(y - 30);
		GUILayout.Box("", GUILayout.Width(210), GUILayout.Height(1.5f));
		if (GUILayout.Button(Ba_TextFromCSV.getMsgText("ok")))
			close();
	}
}
