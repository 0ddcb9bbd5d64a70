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
	public LoadPrsBin_old()
	{
	}

	private void Start()
	{
		this.po = new SortedList<string, APresenterSymbolObject>();
		this.assetBundles = new SortedDictionary<string, AssetBundle>();
	}

	public void clearAll()
	{
	}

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
			string text = binw.ReadString();
			if (Shader.Find(text) != null)
			{
				return Shader.Find(text);
			}
			else if (Shader.Find("Presenter/" + text) != null)
			{
				return Shader.Find("Presenter/" + text);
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
			string text2 = binw.ReadString();
			try
			{
				return Enum.Parse(typeof(PRES_Texture2D.ImageType), text2);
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
		base.StartCoroutine(this.openBin(filename, false));
	}

	public IEnumerator openBin(string filename, bool web)
	{
		Textout.setMode(Textout.Modes.TEXTONLY);
		Textout.addText("open: " + filename + "\n");
		bool flag;
		if (!web)
		{
			flag = File.Exists(filename);
		}
		else
		{
			flag = true;
		}
		if (flag)
		{
			SortedDictionary<string, float[][]> dic = new SortedDictionary<string, float[][]>(new Ba_Open_prs.PO_compare1());
			yield return base.StartCoroutine(this.setBinStream(filename));
			BinaryReader bin = new BinaryReader(this.binStream);
			try
			{
				if (bin.ReadString().Contains("pepPRESENTER binFile"))
				{
					string[] array = bin.ReadString().Split(new char[]
					{
						':'
					});
					string item = array[1];
					string str = bin.ReadString();
					int num = bin.ReadInt32();
					LoadPrsBin_old.checkCount(bin, num, 8L);
					long[] array2 = new long[num];
					for (int i = 0; i < num; i++)
					{
						array2[i] = bin.ReadInt64();
					}
					bin.BaseStream.Seek(array2[1], SeekOrigin.Begin);
					bin.ReadString();
					int num2 = bin.ReadInt32();
					for (int j = 0; j < num2; j++)
					{
						string key = bin.ReadString();
						int num3 = bin.ReadInt32();
						int num4 = bin.ReadInt32();
						LoadPrsBin_old.checkCount(bin, num4, 4L);
						LoadPrsBin_old.checkCount(bin, num3, Math.Max(4L * num4, 1L));
						float[][] array3 = new float[num3][];
						for (int k = 0; k < num3; k++)
						{
							array3[k] = new float[num4];
							for (int l = 0; l < num4; l++)
							{
								array3[k][l] = bin.ReadSingle();
							}
						}
						dic.Add(key, array3);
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
					((IDisposable)bin).Dispose();
				}
			}
			yield return base.StartCoroutine(this.loadSymbols(dic, filename.Replace(".bin", ""), false));
		}
		yield break;
	}

	private IEnumerator loadSymbols(SortedDictionary<string, float[][]> dic, string filename, bool isUpdate)
	{
		Debug.Log("loadSymbols " + isUpdate + "  " + Time.timeSinceLevelLoad);
		Textout.addText("\nload symbols and textures...\n");
		if (isUpdate)
		{
			foreach (APresenterSymbolObject aLodspSym in this.po.Values)
			{
				aLodspSym.updateMeshes(null);
			}
		}
		int newObjects = 0;
		int num = 0;
		string text = ".......................................................";
		string text2 = "";
		foreach (KeyValuePair<string, float[][]> keyValuePair in dic)
		{
			Debug.Log(keyValuePair.Key + ": " + keyValuePair.Value.Length + " objects\n");
			float[][] values = keyValuePair.Value;
			if (!this.po.ContainsKey(keyValuePair.Key))
			{
				this.getSymbolPath(keyValuePair.Key, out text2);
				APresenterSymbolObject aLodspSym = null;
				if (Path.GetFileNameWithoutExtension(text2).ToLower() == "viewpoint")
				{
					aLodspSym = new GameObject().AddComponent<PresenterVPObject>().Init(null, values);
					this.po.Add(keyValuePair.Key, aLodspSym);
					continue;
				}
				else if (this.assetBundles.ContainsKey(text2))
				{
					GameObject original = (GameObject)UnityEngine.Object.Instantiate(this.assetBundles[text2].mainAsset as GameObject);
					original.name = keyValuePair.Key;
					aLodspSym = new GameObject(original.name).AddComponent<PresenterSymbolObject>();
					yield return base.StartCoroutine(((PresenterSymbolObject)aLodspSym).Init(original, values));
					this.po.Add(keyValuePair.Key, aLodspSym);
					newObjects++;
				}
				else
				{
					UnityEngine.WWW www = new UnityEngine.WWW(ApplicationStatus.getURL(text2));
					yield return www;
					if (www.error != null)
					{
						Debug.Log("wwwERROR: " + www.error + " +++ " + text2);
						www.Dispose();
						continue;
					}
					else
					{
						AssetBundle assetBundle = www.assetBundle;
						if (assetBundle != null)
						{
							this.assetBundles.Add(text2, assetBundle);
							GameObject original = (GameObject)UnityEngine.Object.Instantiate(assetBundle.mainAsset as GameObject);
							www.Dispose();
							original.name = keyValuePair.Key;

							aLodspSym = new GameObject(original.name).AddComponent<PresenterSymbolObject>();
							yield return base.StartCoroutine(((PresenterSymbolObject)aLodspSym).Init(original, values));
							this.po.Add(keyValuePair.Key, aLodspSym);
							newObjects++;
						}
						else
						{
							Debug.Log("assetBundle is null: " + text2);
							www.Dispose();
							continue;
						}
					}
				}
			}
			else if (isUpdate)
			{
				this.po[keyValuePair.Key].updateMeshes(values);
			}
			num += keyValuePair.Value.Length;
			int length = Mathf.FloorToInt((float)newObjects / (float)dic.Count * (float)text.Length);
			Textout.setText("\nload symbols and textures...\n" + text.Substring(0, length) + "\n");
		}
		dic.Clear();
		this.po.TrimExcess();
		yield return base.StartCoroutine(this.updateSymboleProps(filename + ".bin", false));
		this.loadERROR--;
		Debug.Log("end load symbols");
		Textout.setMode(Textout.Modes.ALLCAMS);
		yield return 0;
		yield break;
	}

	private IEnumerator updateSymboleProps(string filename, bool web)
	{
		Debug.Log("updateSymbols " + Time.timeSinceLevelLoad + " " + filename);
		Dictionary<string, PRES_Texture2D> textures = new Dictionary<string, PRES_Texture2D>();
		yield return null;
		yield return base.StartCoroutine(this.setBinStream(filename));
		yield return null;
		BinaryReader bin = new BinaryReader(this.binStream);
		try
		{
			bin.BaseStream.Seek(0L, SeekOrigin.Begin);
			if (!bin.ReadString().Contains("pepPRESENTER binFile"))
			{
				yield return false;
			}
			string[] array = bin.ReadString().Split(new char[]
			{
				':'
			});
			string ver = array[1];
			float.Parse(ver, this.nfi);
			if (ver == "1.00")
			{
				Textout.addText("old Version\n");
				yield return new WaitForSeconds(2f);
				Debug.Log("old Version");
			}
			else
			{
				bin.ReadString();
				int num = bin.ReadInt32();
				LoadPrsBin_old.checkCount(bin, num, 8L);
				long[] array2 = new long[num];
				for (int i = 0; i < num; i++)
				{
					array2[i] = bin.ReadInt64();
				}
				bin.BaseStream.Seek(array2[3], SeekOrigin.Begin);
				bin.ReadString();
				int num2 = bin.ReadInt32();
				for (int i = 0; i < num2; i++)
				{
					int num3 = bin.ReadInt32();
					LoadPrsBin_old.checkCount(bin, num3, 1L);
					byte[] array3 = bin.ReadBytes(num3);
					PRES_Texture2D value = new PRES_Texture2D();
					string name = bin.ReadString();
					if (array3.Length > 0)
					{
						textures.Add(name, value);
					}
				}
				bin.BaseStream.Seek(array2[2], SeekOrigin.Begin);
				string symbolID = bin.ReadString();
				int num4 = bin.ReadInt32();
				for (int i = 0; i < num4; i++)
				{
					symbolID = bin.ReadString();
					if (symbolID == "NULL")
					{
						continue;
					}
					APresenterSymbolObject aLodspSym;
					this.po.TryGetValue(symbolID, out aLodspSym);
					int num5 = bin.ReadInt32();
					for (int j = 0; j < num5; j++)
					{
						string text = bin.ReadString();
						PRES_Material pres_Material = null;
						if (aLodspSym != null)
						{
							pres_Material = aLodspSym.getSymbol().getPresMaterial(text);
						}
						if (text.StartsWith("x_lod"))
						{
							pres_Material = null;
						}
						if (pres_Material == null)
						{
							pres_Material = new PRES_Material(Shader.Find("Diffuse"));
						}
						string mainTexureSource = bin.ReadString();
						Shader shader = (Shader)LoadPrsBin_old.readUnityObject(bin, typeof(Shader));
						if (pres_Material.shader.name == "Particles/Multiply" || pres_Material.shader.name == "Presenter/Shadow")
						{
							pres_Material.shader = Shader.Find("Presenter_3/Shadow");
						}
						int num6 = bin.ReadInt32();
						if (num6 > 0)
						{
							int num7 = 0;
							int k = 0;
							while (num6 >> k > 0)
							{
								if ((num6 >> k & 1) == 1)
								{
									num7++;
								}
								k++;
							}
							for (int l = 0; l < num7; l++)
							{
								string text2 = bin.ReadString();
								pres_Material.SetColor(text2, (Color)LoadPrsBin_old.readUnityObject(bin, typeof(Color)));
							}
						}
						int num8 = bin.ReadInt32();
						if (num8 > 0)
						{
							int num9 = 0;
							int k = 0;
							while (num8 >> k > 0)
							{
								if ((num8 >> k & 1) == 1)
								{
									num9++;
								}
								k++;
							}
							for (int l = 0; l < num9; l++)
							{
								string text3 = bin.ReadString();
								string text4 = "_MainTex";
								if (text3 != "NULL")
								{
									text4 = bin.ReadString();
									Vector2 vector = (Vector2)LoadPrsBin_old.readUnityObject(bin, typeof(Vector2));
									Vector2 vector2 = (Vector2)LoadPrsBin_old.readUnityObject(bin, typeof(Vector2));
									if (ver == "2.00")
									{
										vector2 = Vector2.Scale(vector2 - new Vector2(0.5f, 0.5f), new Vector2(1f / vector.x, 1f / vector.y)) + new Vector2(0.5f, 0.5f);
									}
									pres_Material.SetTextureScaleFromProp(text4, vector);
									pres_Material.SetTextureOffsetFromProp(text4, vector2);
								}
							}
						}
					}
					if (aLodspSym != null && aLodspSym.GetType() == typeof(PresenterSymbolObject) && ((PresenterSymbolObject)((object)aLodspSym)).getSymbol() != null)
					{
						((PresenterSymbolObject)((object)aLodspSym)).getSymbol().updRenderTex();
					}
				}
				this.binStream.Close();
				this.binStream.Dispose();
				this.binStream = null;
				this.loadERROR--;
				Debug.Log("end updateSymbols " + filename);
				yield return true;
			}
		}
		finally
		{
			if (bin != null)
			{
				((IDisposable)bin).Dispose();
			}
		}
		yield break;
	}


	private IEnumerator setBinStream(string filename)
	{
		if (File.Exists(filename))
		{
			this.binStream = new MemoryStream(File.ReadAllBytes(filename));
			yield return true;
		}
		yield break;
	}

	private static void checkCount(BinaryReader bin, int count, long elementSize)
	{
		if (count < 0 || count > (bin.BaseStream.Length - bin.BaseStream.Position) / elementSize)
		{
			throw new EndOfStreamException();
		}
	}

	private void getSymbolPath(string key, out string _symbPath)
	{
		string path = key.Split(new char[]
		{
			'&'
		})[0] + ".unity3d";
		_symbPath = ApplicationStatus.DataPath + "\\symbole\\" + path.Substring(0, Math.Max(path.IndexOf("_"), 1)) + "\\";
		_symbPath = _symbPath + path;
	}

	private SortedList<string, APresenterSymbolObject> po;

	private SortedDictionary<string, AssetBundle> assetBundles;

	private int loadERROR;

	public IFormatProvider nfi = CultureInfo.InvariantCulture;

	private MemoryStream binStream = null;
}
