/*
 * Drives the editor's File menu with scripted input steps passed to Harness.Do, against a
 * two-symbol scene that Scene writes to disk. The tests then check where the symbols are placed,
 * the material colours, ApplicationStatus and the files left on disk. Scene builds the symbol and
 * material bundles and the .prs file. Open walks the open dialog and returns the screen dump. Drop
 * changes a material the way an editor drop would and clears the saved flag, which makes the save
 * prompts appear. Materials are looked up in ColorTable.materials by keys made of the material
 * name, '&', the symbol name and 0.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Enums;
using UnityEngine;
using Utils;
using Xunit;

/// <summary>Scene files through the File menu: open, save, save as, export and import style, reload.</summary>
public class SceneFileTests
{
	/// <summary>
	/// The keys of the two materials the tests change. The lid of B_BOXB gets a key of its own,
	/// "red&amp;B_BOXB0", which the first test also checks.
	/// </summary>
	const string A = "red&B_BOXA0", B = "blue&B_BOXB0";

	/// <summary>Two box symbols (materials red, blue) in folder/two.prs; identity rotation, unit scale.</summary>
	static string Scene(string folder = "scenes")
	{
		// logo is extra material JSON given to both materials: a zero _LogoAlpha, a _WrapLogo
		// vector and null _MainTex and _LogoTex. These give the style export test properties to
		// set and then compare after import.
		string d = Harness.Dir, logo = "\"floats\":{\"_LogoAlpha\":0},\"vectors\":{\"_WrapLogo\":[1,0,1,0]},\"textures\":{\"_MainTex\":null,\"_LogoTex\":null}";
		// B_BOXA has a single body part: a 1×1×1 box mesh with material name x-red.
		Fixtures.Bundle(Fixtures.SymbolPath(d, "B_BOXA"), Fixtures.Node("B_BOXA", null, null, null, Fixtures.Node("body", Fixtures.BoxMesh("a", 1, 1, 1), new[] { "x-red" })));
		// B_BOXB has two parts. The body is 2×1×1 with x-blue, and the lid is 2×0.2×1 with x-red.
		// The lid is why a second red key exists for this symbol.
		Fixtures.Bundle(Fixtures.SymbolPath(d, "B_BOXB"), Fixtures.Node("B_BOXB", null, null, null,
			Fixtures.Node("body", Fixtures.BoxMesh("b", 2, 1, 1), new[] { "x-blue" }), Fixtures.Node("lid", Fixtures.BoxMesh("c", 2, .2f, 1), new[] { "x-red" })));
		// The materials are separate bundles under Data/Symbole_3/Materials. Their RGB values
		// 1,0,0 and 0,0,1 are what Col later compares with Color.red and Color.blue.
		Fixtures.Bundle(Path.Combine(d, "Data/Symbole_3/Materials/red.unity3d"), null, Fixtures.Material("red", "Presenter_System/Diffuse", 1, 0, 0, logo));
		Fixtures.Bundle(Path.Combine(d, "Data/Symbole_3/Materials/blue.unity3d"), null, Fixtures.Material("blue", "Presenter_System/Diffuse", 0, 0, 1, logo));
		string p = Path.Combine(d, folder, "two.prs");
		Directory.CreateDirectory(Path.GetDirectoryName(p));
		// Each row holds the symbol name, nine orientation fields (identity here), the position,
		// three scale fields and two more fields. The second row's turn field is 90. Position
		// -10;-20 is expected near scene x 10, z 20 (see Near).
		File.WriteAllText(p, "B_BOXA;1;0;0;0;1;0;0;0;1;-10;-20;0;1;1;1;0;0\r\nB_BOXB;1;0;0;0;1;0;0;0;1;-14;-22;0;1;1;1;90;0\r\n");
		return p;
	}
	/// <summary>File, open, (double click into folder,) click name, OK.</summary>
	static string Open(string name = "two", string folder = null)
	{
		// A folder is entered by clicking its button twice and then waiting. With no folder, no
		// extra steps are added.
		string[] into = folder == null ? new string[0] : new[] { "button " + folder, "button " + folder, "wait 1" };
		// The screen dump after 40 frames is returned so that callers can look for prompts such as
		// "Änderungen speichern?".
		return Harness.Do(new[] { "button Datei", "button Öffnen" }.Concat(into).Concat(new[] { "button " + name, "button Öffnen #2", "frames 40", "screen" }).ToArray());
	}
	static PRES_Material Mat(string k) { return ColorTable.materials[k]; }
	static Color Col(string k) { return Mat(k).GetColor("_Color"); }
	/// <summary>What PresEditmode does on a drop.</summary>
	static void Drop(string k, Functions f, object content)
	{
		// The drop uses an empty RaycastHit and always passes ContentTypes.COLOR, even when f sets
		// a texture or resets the material.
		Mat(k).setDrop(new RaycastHit(), new MB_DragNDrop.DnDObject(f, ContentTypes.COLOR) { Content = content });
		// The summary says PresEditmode clears this on a drop, so the helper does the same. The
		// save prompts and the isSaved asserts depend on it.
		ApplicationStatus.isSaved = false;
	}
	/// <summary>
	/// This uses the bounds centre of the first MeshRenderer below the named object. If no object
	/// has that name, Find returns null and the call throws.
	/// </summary>
	static Vector3 At(string po) { return GameObject.Find(po).GetComponentInChildren<MeshRenderer>().bounds.center; }
	/// <summary>The .prs's x, y (z up) give the scene's -x, -z; within the box's size.</summary>
	static void Near(float x, float z, Vector3 v) { Assert.InRange(v.x, x - 1, x + 1); Assert.InRange(v.z, z - 1, z + 1); }

	[Fact]
	public void OpenThroughFolderAndRecentListPlacesSymbolsWithTheirMaterials()
	{
		Harness.Run(() =>
		{
			Harness.StartEditor();
			string p = Scene("scenes/Sub");
			Open("two", "Sub");
			Assert.Equal(Path.GetFullPath(p), Path.GetFullPath(ApplicationStatus.LoadedFilename));
			// The placed objects are named PO_, then the symbol, then &0&.
			Vector3 a = At("PO_B_BOXA&0&"), b = At("PO_B_BOXB&0&");
			// Worked example: the rows at (-10,-20) and (-14,-22) are expected at scene (x,z) near
			// (10,20) and (14,22), within ±1.
			Near(10, 20, a); Near(14, 22, b);
			Assert.Equal(Color.red, Col(A));
			Assert.Equal(Color.blue, Col(B));
			// The lid's red material is checked separately, because it belongs to B_BOXB and not
			// to B_BOXA.
			Assert.Equal(Color.red, Col("red&B_BOXB0"));

			// the recent list sets name and folder again (a typed name is replaced)
			Harness.Do("button Datei", "button Öffnen", "type other", "button Zuletzt geöffnet", "wait 1", "button two", "button Öffnen #2", "frames 40");
			Assert.DoesNotContain("other", Harness.Do("screen"));
			Assert.Equal(Color.red, Col(A));
		});
	}

	[Fact]
	public void OpenWarnsOfMissingFileAndAsksToSaveChanges()
	{
		Harness.Run(() =>
		{
			Harness.StartEditor();
			string p = Scene();
			// The dialog appends .prs to the typed name in its warning.
			Assert.Contains("Die Datei existiert nicht: nothere.prs", Harness.Do("button Datei", "button Öffnen", "type nothere", "button Öffnen #2", "screen"));
			// OK closes the warning, and Abbrechen closes the open dialog.
			Harness.Do("button OK", "button Abbrechen");
			Open();
			Drop(A, Functions.SET_COLOR, Color.green);
			// After an unsaved drop, opening again asks about saving before anything else happens.
			Assert.Contains("Änderungen speichern?", Open());
			Harness.Do("button Abbrechen #2", "frames 40");  // cancel: nothing opened
			Assert.Equal(Color.green, Col(A));
			Open();
			Harness.Do("button Nein", "frames 40");          // no: opened unsaved
			Assert.Equal(Color.red, Col(A));
			// Answering no writes no style file. The style is saved next to the scene as
			// two.prs.bin.
			Assert.False(File.Exists(p + ".bin"));
			Drop(A, Functions.SET_COLOR, Color.green);
			Open();
			Harness.Do("button Ja", "frames 40");            // yes: saved, then opened
			// Answering yes writes two.prs.bin first, so reopening brings the green back from it.
			Assert.True(File.Exists(p + ".bin"));
			Assert.Equal(Color.green, Col(A));
		});
	}

	[Fact]
	public void SaveByCtrlSAndMenuGivesTheColourBackOnOpen()
	{
		Harness.Run(() =>
		{
			Harness.StartEditor();
			string p = Scene();
			Open();
			Drop(A, Functions.SET_COLOR, Color.green);
			// Ctrl is held down around the S press, which saves without using the menu.
			Harness.Do("key LeftControl down", "press S", "key LeftControl up");
			Assert.True(ApplicationStatus.isSaved);
			Assert.True(File.Exists(p + ".bin"));
			// The reopen reads the colour back from two.prs.bin, not from memory; the red in the
			// bundle would otherwise win.
			Open();
			Assert.Equal(Color.green, Col(A));
			Drop(A, Functions.SET_COLOR, Color.yellow);
			Harness.Do("button Datei", "button Speichern");
			Assert.True(ApplicationStatus.isSaved);
			Open();
			Assert.Equal(Color.yellow, Col(A));
			// The colour of B, which was never changed, stays blue after two save and reopen
			// cycles.
			Assert.Equal(Color.blue, Col(B));
		});
	}

	[Fact]
	public void SaveAsCopiesSceneAndStyleAndAsksBeforeOverwriting()
	{
		Harness.Run(() =>
		{
			Harness.StartEditor();
			string p = Scene(), copy = Path.Combine(Path.GetDirectoryName(p), "copy.prs");
			Open();
			Drop(A, Functions.SET_COLOR, Color.green);
			Harness.Do("button Datei", "button Speichern unter...", "type copy", "button Speichern #2");
			// Save as copies the .prs text unchanged, writes copy.prs.bin beside it and makes the
			// copy the loaded file.
			Assert.Equal(File.ReadAllText(p), File.ReadAllText(copy));
			Assert.True(File.Exists(copy + ".bin"));
			Assert.Equal(copy, Path.GetFullPath(ApplicationStatus.LoadedFilename));
			Assert.True(ApplicationStatus.isSaved);

			// Typing the name of an existing file raises an overwrite question that names that
			// file.
			Assert.Contains("Vorhandene Datei überschreiben? two.prs", Harness.Do("button Datei", "button Speichern unter...", "type two", "button Speichern #2", "screen"));
			Harness.Do("button Nein");
			// Answering no writes nothing, so two.prs still has no .bin.
			Assert.False(File.Exists(p + ".bin"));
			// Pressing save again and answering yes writes two.prs.bin and switches the loaded
			// file back.
			Harness.Do("button Speichern #2", "button Ja");
			Assert.True(File.Exists(p + ".bin"));
			Assert.Equal(p, Path.GetFullPath(ApplicationStatus.LoadedFilename));
			Open();
			Assert.Equal(Color.green, Col(A));
		});
	}

	[Fact]
	public void StyleExportWritesChangedMaterialsWithTheirTexturesAndImportRestoresThem()
	{
		Harness.Run(() =>
		{
			Harness.StartEditor();
			Scene();
			// wood.png and logo.png are copied into TEXTURES. In edit mode each one shows up as a
			// PresImagePlane whose content the drops use.
			Directory.CreateDirectory(Path.Combine(Harness.Dir, "TEXTURES"));
			File.Copy(Path.Combine(Harness.Dir, "Presenter_Data/Resources/checker_alpha.png"), Path.Combine(Harness.Dir, "TEXTURES/wood.png"));
			File.Copy(Path.Combine(Harness.Dir, "Presenter_Data/Resources/16pixWhite.png"), Path.Combine(Harness.Dir, "TEXTURES/logo.png"));
			Open();
			Harness.Do("button Bearbeiten", "frames 10");
			// This maps each image plane's file name to its PRES_Texture2D, so later asserts can
			// compare Texture2D instances.
			var tex = Object.FindSceneObjectsOfType(typeof(PresImagePlane)).Cast<PresImagePlane>().ToDictionary(i => Path.GetFileName(i.name), i => (PRES_Texture2D)i.getContent());
			Drop(A, Functions.SET_TEXTURE, tex["wood.png"]);
			// A mouse press and release follows each drop.
			Harness.Do("down 0", "up 0");
			Drop(B, Functions.SET_SPECIAL, tex["logo.png"]);
			Harness.Do("down 0", "up 0");
			// These two are set straight on the material, without going through the tool panel.
			Mat(B).SetVector("_WrapLogo", new Vector4(.5f, .25f, .75f, 0));
			Mat(B).SetFloat("_LogoAlpha", 1);
			// The export is written to OUTPUT/styles/style1.bin.
			Harness.Do("button Datei", "button Stil exportieren", "type style1", "button Stil exportieren #2");
			string bin = Path.Combine(Harness.Dir, "OUTPUT/styles/style1.bin");

			using (BinaryReader br = new BinaryReader(File.OpenRead(bin)))
			{
				long[] off;
				// readHeader returns the format version and fills off with section offsets. The
				// export must be at least version 3.1.
				Assert.True(Ba_Open_prs.readHeader(br, out off) >= 3.1f);
				// Section 1 starts with a string, then a count, then one name per material. A name
				// other than "not_changed" is followed by a length-prefixed block of bytes, which
				// is skipped here.
				br.BaseStream.Seek(off[1], 0); br.ReadString();
				int n = br.ReadInt32();
				List<string> names = new List<string>();
				for (int i = 0; i < n; i++)
				{
					names.Add(br.ReadString());
					if (names[i] != "not_changed") br.ReadBytes(br.ReadInt32());
				}
				// Only the two changed materials carry data. Sorted, "blue&…" comes before
				// "red&…", hence B first.
				Assert.Equal(new[] { B, A }, names.Where(s => s != "not_changed").OrderBy(s => s));
				// The section has one entry for every material in ColorTable, changed or not.
				Assert.Equal(ColorTable.materials.Count, n);
				br.BaseStream.Seek(off[2], 0); br.ReadString();
				// Section 2 lists the textures used: two here, with the wood texture path first.
				Assert.Equal(2, br.ReadInt32());
				Assert.EndsWith("wood.png", br.ReadString());
			}

			// Both materials are reset before the import, so the import itself has to bring the
			// textures and values back.
			Drop(A, Functions.RESET, null);
			Drop(B, Functions.RESET, null);
			Assert.Null(Mat(A).GetTexture("_MainTex"));
			Harness.Do("button Datei", "button Stil importieren", "type style1", "button Stil importieren #2", "frames 5");
			// Import must link the very Texture2D instances of the image planes, not copies of
			// them.
			Assert.Same(tex["wood.png"].Base_Texture2D, Mat(A).GetTexture("_MainTex"));
			Assert.Same(tex["logo.png"].Base_Texture2D, Mat(B).GetTexture("_LogoTex"));
			Assert.Equal(new Vector4(.5f, .25f, .75f, 0), Mat(B).GetVector("_WrapLogo"));
			Assert.Equal(1, Mat(B).GetFloat("_LogoAlpha"));
			// The colour of B, which was never changed, survives the export and import round trip.
			Assert.Equal(Color.blue, Col(B));
		});
	}

	[Fact]
	public void StyleOlderThan31IsRenamedAndNotApplied()
	{
		Harness.Run(() =>
		{
			string bin = Path.Combine(Harness.Dir, "OUTPUT/styles/old.bin");
			using (BinaryWriter bw = new BinaryWriter(File.Create(bin)))
			{
				// This writes a header whose version string is 3.0, followed by four zero section
				// offsets.
				bw.Write("pepPRESENTER binFile"); bw.Write("Presenter:3.0"); bw.Write("h"); bw.Write(4);
				for (int i = 0; i < 4; i++) bw.Write(0L);
			}
			// The same file, copied as presenterplayer.bin, is read at start-up before the editor
			// exists.
			File.Copy(bin, Path.Combine(Harness.Dir, "presenterplayer.bin")); // opened (and not applied) at the start
			Harness.StartEditor();
			Scene();
			Open();
			Drop(A, Functions.SET_COLOR, Color.green);
			Harness.Do("button Datei", "button Stil importieren", "type old", "button Stil importieren #2", "frames 5");
			// An import older than 3.1 renames the file with a _vers_3 suffix instead of applying
			// it.
			Assert.False(File.Exists(bin));
			Assert.True(File.Exists(bin + "_vers_3"));
			// The green drop is gone even though nothing was applied.
			Assert.Equal(Color.red, Col(A)); // import resets the materials first
		});
	}

	[Fact]
	public void SceneReloadsWhenTheFileChanges()
	{
		Harness.Run(() =>
		{
			Harness.StartEditor();
			string p = Scene("scenes/Sub");
			Open("two", "Sub");
			Drop(A, Functions.SET_COLOR, Color.green);
			// Only the first row's position changes on disk, from -10;-20 to -30;-40. The drop
			// stays unsaved.
			File.WriteAllText(p, File.ReadAllText(p).Replace(";-10;-20;", ";-30;-40;"));
			Harness.Do("wait 3");
			Near(30, 40, At("PO_B_BOXA&0&"));
			// The reload moves the symbol but keeps the unsaved green.
			Assert.Equal(Color.green, Col(A));
			// after save as, the watch follows the new file
			string copy = Path.Combine(Path.GetDirectoryName(p), "copy.prs");
			Harness.Do("button Datei", "button Speichern unter...", "type copy", "button Speichern #2");
			// The old file no longer triggers a reload, so the position stays at 30,40.
			File.WriteAllText(p, File.ReadAllText(p).Replace(";-30;-40;", ";-50;-60;"));
			Harness.Do("wait 3");
			Near(30, 40, At("PO_B_BOXA&0&"));
			// The copy holds -30;-40 because it was written after the first change. Editing it
			// moves the box to 70,80.
			File.WriteAllText(copy, File.ReadAllText(copy).Replace(";-30;-40;", ";-70;-80;"));
			Harness.Do("wait 3");
			Near(70, 80, At("PO_B_BOXA&0&"));
		});
	}
}
