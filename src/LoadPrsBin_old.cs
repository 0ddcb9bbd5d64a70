/*
 * Loads a binary scene file whose first string contains "pepPRESENTER binFile" and turns it into
 * symbol objects in two passes over an in-memory copy of the file. openBin reads the header and
 * the table of absolute section offsets, then collects section 1 into a sorted map from symbol key
 * to rows of floats. loadSymbols creates a symbol object for each new key, loading its asset
 * bundle over WWW and caching it, or updates existing ones. updateSymboleProps then reloads the
 * file, reads section 3 (textures) and applies section 2 (per-renderer colours and texture
 * scale/offset). Both passes read through the shared binStream field, and po and assetBundles are
 * only created in Start, so Start must run before any load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;

public class LoadPrsBin_old : MonoBehaviour
{
	private void Start()
	{
		po = new SortedList<string, APresenterSymbolObject>();
		assetBundles = new SortedDictionary<string, AssetBundle>();
	}

	public void clearAll()
	{
	}

	/// <summary>
	/// Reads one value whose byte layout depends on the requested type: Color is four floats in r,
	/// g, b, a order, Vector3 three, Vector2 two, and any type not listed is read as a string. A
	/// shader is stored by name and looked up as given, then with a "Presenter/" prefix, then falls
	/// back to PRES_Material.defaultShader. An unknown ImageType name becomes LOGO, but an unknown
	/// TextureWrapMode name makes Enum.Parse throw.
	/// </summary>
	public static object readUnityObject(BinaryReader binw, Type type)
	{
		if (type.Equals(typeof(Color)))
		{
			return new Color(binw.ReadSingle(), binw.ReadSingle(), binw.ReadSingle(), binw.ReadSingle());
		}
		else if (type == typeof(Vector3))
		{
			return new Vector3(binw.ReadSingle(), binw.ReadSingle(), binw.ReadSingle());
		}
		else if (type.Equals(typeof(Vector2)))
		{
			return new Vector2(binw.ReadSingle(), binw.ReadSingle());
		}
		else if (type.Equals(typeof(float)))
		{
			return binw.ReadSingle();
		}
		else if (type.Equals(typeof(int)))
		{
			return binw.ReadInt32();
		}
		else if (type.Equals(typeof(bool)))
		{
			return binw.ReadBoolean();
		}
		else if (type.Equals(typeof(Shader)))
		{
			string shaderName = binw.ReadString();
			if (Shader.Find(shaderName) != null)
			{
				return Shader.Find(shaderName);
			}
			else if (Shader.Find("Presenter/" + shaderName) != null)
			{
				return Shader.Find("Presenter/" + shaderName);
			}
			else
			{
				return PRES_Material.defaultShader;
			}
		}
		else if (type.Equals(typeof(TextureWrapMode)))
		{
			return Enum.Parse(typeof(TextureWrapMode), binw.ReadString());
		}
		else if (type.Equals(typeof(PRES_Texture2D.ImageType)))
		{
			string imageType = binw.ReadString();
			try
			{
				return Enum.Parse(typeof(PRES_Texture2D.ImageType), imageType);
			}
			catch (ArgumentException)
			{
				return PRES_Texture2D.ImageType.LOGO;
			}
		}
		else
		{
			return binw.ReadString();
		}
	}

	public void openBin(string filename)
	{
		StartCoroutine(openBin(filename, false));
	}

	/// <summary>
	/// With web set, the existence check is skipped, yet the bytes still come from setBinStream,
	/// which only reads a local file.
	/// </summary>
	public IEnumerator openBin(string filename, bool web)
	{
		Textout.setMode(Textout.Modes.TEXTONLY);
		Textout.addText("open: " + filename + "\n");
		bool exists;
		if (!web)
		{
			exists = File.Exists(filename);
		}
		else
		{
			exists = true;
		}
		if (exists)
		{
			// The PO_compare1 comparer decides both which keys count as duplicates and the order
			// in which loadSymbols visits them.
			SortedDictionary<string, float[][]> dic = new SortedDictionary<string, float[][]>(new Ba_Open_prs.PO_compare1());
			yield return StartCoroutine(setBinStream(filename));
			BinaryReader bin = new BinaryReader(binStream);
			try
			{
				if (bin.ReadString().Contains("pepPRESENTER binFile"))
				{
					// The version string has the form "label:number", and only the part after the
					// first colon is kept; it is not used in this pass.
					string version = bin.ReadString().Split(':')[1];
					string headerId = bin.ReadString();
					int sectionCount = bin.ReadInt32();
					// checkCount rejects a section count that is negative or larger than the
					// remaining bytes divided by 8, before the offset array is allocated.
					checkCount(bin, sectionCount, 8L);
					long[] sectionOffsets = new long[sectionCount];
					for (int i = 0; i < sectionCount; i++)
					{
						sectionOffsets[i] = bin.ReadInt64();
					}
					// Section 1 holds a label string, a key count, and for each key its name, a
					// row count, a value count and then the floats, row by row.
					bin.BaseStream.Seek(sectionOffsets[1], SeekOrigin.Begin);
					bin.ReadString();
					int keyCount = bin.ReadInt32();
					for (int j = 0; j < keyCount; j++)
					{
						string key = bin.ReadString();
						int rowCount = bin.ReadInt32();
						int valueCount = bin.ReadInt32();
						checkCount(bin, valueCount, 4L);
						// Each row takes 4 * valueCount bytes, so with 100 bytes left and
						// valueCount 3 at most 8 rows pass. Max(…, 1) prevents division by zero
						// when valueCount is 0.
						checkCount(bin, rowCount, Math.Max(4L * valueCount, 1L));
						float[][] rows = new float[rowCount][];
						for (int k = 0; k < rowCount; k++)
						{
							rows[k] = new float[valueCount];
							for (int l = 0; l < valueCount; l++)
							{
								rows[k][l] = bin.ReadSingle();
							}
						}
						// A key that the comparer considers equal to an earlier one makes Add
						// throw.
						dic.Add(key, rows);
					}
				}
				else
				{
					yield break;
				}
			}
			finally
			{
				if (bin != null)
				{
					bin.Dispose();
				}
			}
			// ".bin" is stripped here and appended again in loadSymbols to reopen the same file
			// for the second pass.
			yield return StartCoroutine(loadSymbols(dic, filename.Replace(".bin", ""), false));
		}
	}

	private IEnumerator loadSymbols(SortedDictionary<string, float[][]> dic, string filename, bool isUpdate)
	{
		Debug.Log("loadSymbols " + isUpdate + "  " + Time.timeSinceLevelLoad);
		Textout.addText("\nload symbols and textures...\n");
		if (isUpdate)
		{
			foreach (APresenterSymbolObject pso in po.Values)
			{
				pso.updateMeshes(null);
			}
		}
		int newObjects = 0;
		int counterVertices = 0;
		string dots = ".......................................................";
		string symbPath = "";
		foreach (KeyValuePair<string, float[][]> keyValuePair in dic)
		{
			Debug.Log(keyValuePair.Key + ": " + keyValuePair.Value.Length + " objects\n");
			float[][] values = keyValuePair.Value;
			// Keys already in po are not rebuilt. Outside an update they only advance the
			// counters.
			if (!po.ContainsKey(keyValuePair.Key))
			{
				getSymbolPath(keyValuePair.Key, out symbPath);
				APresenterSymbolObject pso = null;
				// A path whose file name is "viewpoint" produces a viewpoint object from the rows.
				// The continue skips newObjects and the progress text.
				if (Path.GetFileNameWithoutExtension(symbPath).ToLower() == "viewpoint")
				{
					pso = new GameObject().AddComponent<PresenterVPObject>().Init(null, values);
					po.Add(keyValuePair.Key, pso);
					continue;
				}
				else if (assetBundles.ContainsKey(symbPath))
				{
					// A bundle already fetched for this path is reused: its main asset is cloned,
					// named after the key, and handed to a new wrapper object's Init coroutine.
					GameObject original = (GameObject)Instantiate(assetBundles[symbPath].mainAsset as GameObject);
					original.name = keyValuePair.Key;
					pso = new GameObject(original.name).AddComponent<PresenterSymbolObject>();
					yield return StartCoroutine(((PresenterSymbolObject)pso).Init(original, values));
					po.Add(keyValuePair.Key, pso);
					newObjects++;
				}
				else
				{
					WWW www = new WWW(ApplicationStatus.getURL(symbPath));
					yield return www;
					// When a download fails or yields no bundle, the key is left out of po. Later,
					// section 2 finds no object for it and writes to a throwaway material.
					if (www.error != null)
					{
						Debug.Log("wwwERROR: " + www.error + " +++ " + symbPath);
						www.Dispose();
						continue;
					}
					else
					{
						AssetBundle assetBundle = www.assetBundle;
						if (assetBundle != null)
						{
							// The bundle is cached by full path, so later keys that share the text
							// before '&' reuse it instead of downloading again.
							assetBundles.Add(symbPath, assetBundle);
							GameObject original = (GameObject)Instantiate(assetBundle.mainAsset as GameObject);
							www.Dispose();
							original.name = keyValuePair.Key;

							pso = new GameObject(original.name).AddComponent<PresenterSymbolObject>();
							yield return StartCoroutine(((PresenterSymbolObject)pso).Init(original, values));
							po.Add(keyValuePair.Key, pso);
							newObjects++;
						}
						else
						{
							Debug.Log("assetBundle is null: " + symbPath);
							www.Dispose();
							continue;
						}
					}
				}
			}
			else if (isUpdate)
			{
				po[keyValuePair.Key].updateMeshes(values);
			}
			counterVertices += keyValuePair.Value.Length;
			// The progress bar is newObjects / dic.Count of the 55 dots. For example, 3 new of 10
			// keys gives floor(16.5) = 16 dots.
			int length = Mathf.FloorToInt((float)newObjects / dic.Count * dots.Length);
			Textout.setText("\nload symbols and textures...\n" + dots.Substring(0, length) + "\n");
		}
		dic.Clear();
		po.TrimExcess();
		yield return StartCoroutine(updateSymboleProps(filename + ".bin", false));
		loadERROR--;
		Debug.Log("end load symbols");
		Textout.setMode(Textout.Modes.ALLCAMS);
		yield return 0;
	}

	private IEnumerator updateSymboleProps(string filename, bool web)
	{
		Debug.Log("updateSymbols " + Time.timeSinceLevelLoad + " " + filename);
		Dictionary<string, PRES_Texture2D> textures = new Dictionary<string, PRES_Texture2D>();
		yield return null;
		yield return StartCoroutine(setBinStream(filename));
		yield return null;
		BinaryReader bin = new BinaryReader(binStream);
		try
		{
			bin.BaseStream.Seek(0L, SeekOrigin.Begin);
			if (!bin.ReadString().Contains("pepPRESENTER binFile"))
			{
				yield return false;
			}
			// Parsing with the invariant culture checks that the version is numeric and throws
			// FormatException otherwise. Later checks compare the string itself.
			string ver = bin.ReadString().Split(':')[1];
			float.Parse(ver, nfi);
			// Version "1.00" files carry no material sections, so this pass only shows a notice.
			if (ver == "1.00")
			{
				Textout.addText("old Version\n");
				yield return new WaitForSeconds(2f);
				Debug.Log("old Version");
			}
			else
			{
				bin.ReadString();
				int sectionCount = bin.ReadInt32();
				checkCount(bin, sectionCount, 8L);
				long[] sectionOffsets = new long[sectionCount];
				for (int i = 0; i < sectionCount; i++)
				{
					sectionOffsets[i] = bin.ReadInt64();
				}
				// Section 3 holds a label, a count, and per texture a length, that many bytes and
				// a name. Entries with no bytes are not kept, and a repeated name makes Add throw.
				bin.BaseStream.Seek(sectionOffsets[3], SeekOrigin.Begin);
				bin.ReadString();
				int textureCount = bin.ReadInt32();
				for (int i = 0; i < textureCount; i++)
				{
					int dataLength = bin.ReadInt32();
					checkCount(bin, dataLength, 1L);
					byte[] imageData = bin.ReadBytes(dataLength);
					PRES_Texture2D texture = new PRES_Texture2D();
					string name = bin.ReadString();
					if (imageData.Length > 0)
					{
						textures.Add(name, texture);
					}
				}
				bin.BaseStream.Seek(sectionOffsets[2], SeekOrigin.Begin);
				// Section 2 holds a label and a symbol count. A record whose ID is "NULL" has no
				// further data.
				string symbolID = bin.ReadString();
				int symbolCount = bin.ReadInt32();
				for (int i = 0; i < symbolCount; i++)
				{
					symbolID = bin.ReadString();
					if (symbolID == "NULL")
					{
						continue;
					}
					APresenterSymbolObject pso;
					po.TryGetValue(symbolID, out pso);
					// The material records are read even when no object exists, so the stream
					// stays aligned with the next record.
					int materialCount = bin.ReadInt32();
					for (int j = 0; j < materialCount; j++)
					{
						string rendererName = bin.ReadString();
						PRES_Material pres_Material = null;
						if (pso != null)
						{
							pres_Material = pso.getSymbol().getPresMaterial(rendererName);
						}
						// Renderers whose names start with "x_lod" always get a new Diffuse
						// material rather than the symbol's own.
						if (rendererName.StartsWith("x_lod"))
						{
							pres_Material = null;
						}
						if (pres_Material == null)
						{
							pres_Material = new PRES_Material(Shader.Find("Diffuse"));
						}
						string mainTexureSource = bin.ReadString();
						Shader shader = (Shader)readUnityObject(bin, typeof(Shader));
						if (pres_Material.shader.name == "Particles/Multiply" || pres_Material.shader.name == "Presenter/Shadow")
						{
							pres_Material.shader = Shader.Find("Presenter_3/Shadow");
						}
						int colorMask = bin.ReadInt32();
						// The number of set bits in the mask gives the number of colour entries,
						// each a property name plus four floats. For example, mask 11 (binary
						// 1011) means 3 entries, and a mask of 0 or below means none.
						if (colorMask > 0)
						{
							int colorCount = 0;
							int k = 0;
							while (colorMask >> k > 0)
							{
								if ((colorMask >> k & 1) == 1)
								{
									colorCount++;
								}
								k++;
							}
							for (int l = 0; l < colorCount; l++)
							{
								string colorName = bin.ReadString();
								pres_Material.SetColor(colorName, (Color)readUnityObject(bin, typeof(Color)));
							}
						}
						// Texture slots are counted the same way. A slot whose ID is "NULL" has no
						// further data; otherwise a property name, scale and offset follow.
						int textureMask = bin.ReadInt32();
						if (textureMask > 0)
						{
							int slotCount = 0;
							int k = 0;
							while (textureMask >> k > 0)
							{
								if ((textureMask >> k & 1) == 1)
								{
									slotCount++;
								}
								k++;
							}
							for (int l = 0; l < slotCount; l++)
							{
								string textureId = bin.ReadString();
								string propertyName = "_MainTex";
								if (textureId != "NULL")
								{
									propertyName = bin.ReadString();
									Vector2 scale = (Vector2)readUnityObject(bin, typeof(Vector2));
									Vector2 offset = (Vector2)readUnityObject(bin, typeof(Vector2));
									if (ver == "2.00")
									{
										// Version 2.00 offsets are rescaled about the centre:
										// scale (2,2) with offset (0.7,0.5) becomes (0.2,0)·0.5 +
										// 0.5 = (0.6,0.5).
										offset = Vector2.Scale(offset - new Vector2(0.5f, 0.5f), new Vector2(1f / scale.x, 1f / scale.y)) + new Vector2(0.5f, 0.5f);
									}
									pres_Material.SetTextureScaleFromProp(propertyName, scale);
									pres_Material.SetTextureOffsetFromProp(propertyName, offset);
								}
							}
						}
					}
					// The exact-type check excludes viewpoint objects and any subclass.
					if (pso != null && pso.GetType() == typeof(PresenterSymbolObject) && pso.getSymbol() != null)
					{
						pso.getSymbol().updRenderTex();
					}
				}
				// Clearing binStream makes the next load read the file afresh through
				// setBinStream.
				binStream.Close();
				binStream.Dispose();
				binStream = null;
				loadERROR--;
				Debug.Log("end updateSymbols " + filename);
				yield return true;
			}
		}
		finally
		{
			if (bin != null)
			{
				bin.Dispose();
			}
		}
	}


	/// <summary>
	/// Copies the whole file into memory. If the file is missing, binStream keeps whatever value it
	/// held before.
	/// </summary>
	private IEnumerator setBinStream(string filename)
	{
		if (File.Exists(filename))
		{
			binStream = new MemoryStream(File.ReadAllBytes(filename));
			yield return true;
		}
	}

	/// <summary>
	/// Throws EndOfStreamException when count is negative or count elements of elementSize bytes
	/// would not fit in the bytes left. Dividing the remaining length avoids overflowing count *
	/// elementSize; with 20 bytes left and size 8, at most 2 pass.
	/// </summary>
	private static void checkCount(BinaryReader bin, int count, long elementSize)
	{
		if (count < 0 || count > (bin.BaseStream.Length - bin.BaseStream.Position) / elementSize)
		{
			throw new EndOfStreamException();
		}
	}

	/// <summary>
	/// For example, key "tree_oak&amp;3" becomes DataPath\symbole\tree\tree_oak.unity3d. The folder
	/// is the text before the first underscore, or just the first character when there is no
	/// underscore or it comes first.
	/// </summary>
	private void getSymbolPath(string key, out string _symbPath)
	{
		string path = key.Split('&')[0] + ".unity3d";
		_symbPath = ApplicationStatus.DataPath + "\\symbole\\" + path.Substring(0, Math.Max(path.IndexOf("_"), 1)) + "\\";
		_symbPath = _symbPath + path;
	}

	/// <summary>
	/// Holds every symbol object created so far, keyed by symbol key, across loads.
	/// </summary>
	private SortedList<string, APresenterSymbolObject> po;

	private SortedDictionary<string, AssetBundle> assetBundles;

	private int loadERROR;

	/// <summary>
	/// The invariant culture lets "2.00" parse whatever the system's decimal separator is.
	/// </summary>
	public IFormatProvider nfi = CultureInfo.InvariantCulture;

	/// <summary>
	/// Set by setBinStream and read by both passes. updateSymboleProps closes it and sets it back
	/// to null when it finishes.
	/// </summary>
	private MemoryStream binStream = null;
}
