using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Utils;

/// <summary>
/// Writes the scene's style (.bin) in the layout Ba_Open_prs.readHeader/openBin/updateSymboleProps read.
/// </summary>
public static class Ba_Save_scene {

	/// <summary>
	/// Header (marker, "app:version", header string, section count, one offset per section), then
	/// the sections, each beginning with its name: 0 objects, 1 materials, 2 textures, 3 settings.
	/// </summary>
	public static string writeBin(string filename) {
		if (!filename.EndsWith(".bin")) filename += ".bin";
		using (BinaryWriter bw = new BinaryWriter(File.Create(filename))) {
			bw.Write("pepPRESENTER binFile");
			bw.Write("Presenter:" + ApplicationStatus.appVersion + "." + ApplicationStatus.symbolVersion);
			bw.Write("objects,materials,textures,settings");
			long[] offsets = new long[4];
			bw.Write(offsets.Length);
			long offsetPos = bw.BaseStream.Position;
			foreach (long o in offsets) bw.Write(o);

			// section 0: object keys and their attributes
			offsets[0] = bw.BaseStream.Position;
			bw.Write("objects");
			SortedDictionary<string, float[][]> objects = Ba_Open_prs.getObjectsList();
			string[] names = new string[objects.Count];
			float[][][] attributes = new float[objects.Count][][];
			objects.Keys.CopyTo(names, 0);
			objects.Values.CopyTo(attributes, 0);
			BinaryFormatter formatter = new BinaryFormatter();
			formatter.Serialize(bw.BaseStream, names);
			formatter.Serialize(bw.BaseStream, attributes);

			// section 1: materials; unchanged ones only as "not_changed"
			offsets[1] = bw.BaseStream.Position;
			bw.Write("materials");
			List<PRES_Texture2D> usedTextures = new List<PRES_Texture2D>();
			bw.Write(ColorTable.materials.Count);
			foreach (KeyValuePair<string, PRES_Material> mat in ColorTable.materials) {
				if (!mat.Value.hasChanged()) {
					bw.Write("not_changed");
					continue;
				}
				bw.Write(mat.Key);
				mat.Value.getSettings(ref usedTextures, false).writeInStream(bw);
			}

			// section 2: the textures the materials use
			offsets[2] = bw.BaseStream.Position;
			bw.Write("textures");
			bw.Write(usedTextures.Count);
			foreach (PRES_Texture2D tex in usedTextures) {
				bw.Write(tex.fileName);
				tex.getSettings().writeInStream(bw);
			}

			// section 3: night, sun, shadow, sun intensity
			offsets[3] = bw.BaseStream.Position;
			bw.Write("settings");
			ValroNo.getSettings().writeInStream(bw);

			bw.BaseStream.Seek(offsetPos, SeekOrigin.Begin);
			foreach (long o in offsets) bw.Write(o);
		}
		return filename;
	}

	/// <summary>
	/// Writes the loaded scene's style beside it, where Ba_Open_prs.openFile looks for it.
	/// </summary>
	public static void save() {
		// nothing loaded (player, or no scene opened yet): nothing to save
		if (ApplicationStatus.LoadedFilename == "") return;
		writeBin(ApplicationStatus.LoadedFilename + ".bin");
		ApplicationStatus.isSaved = true;
	}

	/// <summary>
	/// The loaded .prs copied to p with its style beside it; p becomes the loaded (and watched) file.
	/// </summary>
	public static void saveAs(string p) {
		if (Path.GetFullPath(p).ToLower() != Path.GetFullPath(ApplicationStatus.LoadedFilename).ToLower())
			File.Copy(ApplicationStatus.LoadedFilename, p, true);
		writeBin(p + ".bin");
		ApplicationStatus.LoadedFilename = p;
		((Ba_Open_prs)ValroNo.getopenFileBeh()).startCheckUpdate(p);
		ApplicationStatus.isSaved = true;
	}
}
