/*
 * Caches materials loaded from per-name asset bundles and gives each scene mesh a shared material
 * keyed by its material and object names, optionally tinted from a fixed color table. Start
 * creates the caches and loads the sky and ground materials. setSceneMaterial first loads any
 * bundle for a material's base name, then reuses or clones a cached material and assigns it to the
 * geometry. destroyMaterials tears both caches down and reloads the environment materials, so
 * later lookups get new instances.
 */
using UnityEngine;

using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Utils;
using System.Linq;

public class ColorTable : MonoBehaviour {
	public static Dictionary<string,PRES_Texture2D> internTextures = new Dictionary<string, PRES_Texture2D>();
	/// <summary>
	/// Bundles loaded by loadMatRes_c, keyed by base material name; a name here is not loaded again
	/// until destroyMaterials clears it, even if its bundle held no matching material.
	/// </summary>
	public static Dictionary<string,AssetBundle> matAssets;
	/// <summary>
	/// Holds both base materials loaded from bundles, keyed by bundle name, and per-object clones
	/// keyed by the combined names built in setSceneMaterial; null until Start runs.
	/// </summary>
	public static Dictionary<string,PRES_Material> materials;

    /// <summary>
    /// Each entry is a red, green and blue value from 0 to 255, separated by commas and tabs;
    /// getColorObj reads entry index-1.
    /// </summary>
    private static string[] colors = new string[]{
    "255,	0,	0",
    "255,	255,	0",
    "0,	255,	0",
    "0,	255,	255",
    "0,	0,	255",
    "255,	0,	255",
    "255,	255,	255",
    "128,	128,	128",
    "192,	192,	192",
    "255,	0,	0",
    "255,	127,	127",
    "204,	0,	0",
    "204,	102,	102",
    "153,	0,	0",
    " 153,	76,	76",
    "127,	0,	0",
    "127,	63,	63",
    "76,	0,	0",
    "76,	38,	38",
    "255,	63,	0",
    "255,	159,	127",
    "204,	51,	0",
    "204,	127,	102",
    "153,	38,	0",
    "153,	95,	76",
    "127,	31,	0",
    "127,	79,	63",
    "76,	19,	0",
    "76,	47,	38",
    "255,	127,	0",
    "255,	191,	127",
    "204,	102,	0",
    "204,	153,	102",
    "153,	76,	0",
    "153,	114,	76",
    "127,	63,	0",
    "127,	95,	63",
    "76,	38,	0",
    "76,	57,	38",
    "255,	191,	0",
    "255,	223,	127",
    "204,	153,	0",
    "204,	178,	102",
    "153,	114,	0",
    "153,	133,	76",
    "127,	95,	0",
    "127,	111,	63",
    "76,	57,	0",
    "76,	66,	38",
    "255,	255,	0",
    "255,	255,	127",
    "204,	204,	0",
    "204,	204,	102",
    "153,	153,	0",
    "153,	153,	76",
    "127,	127,	0",
    "127,	127,	63",
    "76,	76,	0",
    "76,	76,	38",
    "191,	255,	0",
    "223,	255,	127",
    "153,	204,	0",
    "178,	204,	102",
    "114,	153,	0",
    "133,	153,	76",
    "95,	127,	0",
    "111,	127,	63",
    "57,	76,	0",
    "66,	76,	38",
    "127,	255,	0",
    "191,	255,	127",
    "102,	204,	0",
    "153,	204,	102",
    "76,	153,	0",
    "114,	153,	76",
    "63,	127,	0",
    "95,	127,	63",
    "38,	76,	0",
    "57,	76,	38",
    "63,	255,	0",
    "159,	255,	127",
    "51,	204,	0",
    "127,	204,	102",
    "38,	153,	0",
    "95,	153,	76",
    "31,	127,	0",
    "79,	127,	63",
    "19,	76,	0",
    "47,	76,	38",
    "0,	255,	0",
    "127,	255,	127",
    "0,	204,	0",
    "102,	204,	102",
    "0,	153,	0",
    "76,	153,	76",
    "0,	127,	0",
    "63,	127,	63",
    "0,	76,	0",
    "38,	76,	38",
    "0,	255,	63",
    "127,	255,	159",
    "0,	204,	51",
    "102,	204,	127",
    "0,	153,	38",
    "76,	153,	95",
    "0,	127,	31",
    "63,	127,	79",
    "0,	76,	19",
    "38,	76,	47",
    "0,	255,	127",
    "127,	255,	191",
    "0,	204,	102",
    "102,	204,	153",
    "0,	153,	76",
    "76,	153,	114",
    "0,	127,	63",
    "63,	127,	95",
    "0,	76,	38",
    "38,	76,	57",
    "0,	255,	191",
    "127,	255,	223",
    "0,	204,	153",
    "102,	204,	178",
    "0,	153,	114",
    "76,	153,	133",
    "0,	127,	95",
    "63,	127,	111",
    "0,	76,	57",
    "38,	76,	66",
    "0,	255,	255",
    "127,	255,	255",
    "0,	204,	204",
    "102,	204,	204",
    "0,	153,	153",
    "76,	153,	153",
    "0,	127,	127",
    "63,	127,	127",
    "0,	76,	76",
    "38,	76,	76",
    "0,	191,	255",
    "127,	223,	255",
    "0,	153,	204",
    "102,	178,	204",
    "0,	114,	153",
    "76,	133,	153",
    "0,	95,	127",
    "63,	111,	127",
    "0,	57,	76",
    "38,	66,	76",
    "0,	127,	255",
    "127,	191,	255",
    "0,	102,	204",
    "102,	153,	204",
    "0,	76,	153",
    "76,	114,	153",
    "0,	63,	127",
    "63,	95,	127",
    "0,	38,	76",
    "38,	57,	76",
    "0,	63,	255",
    "127,	159,	255",
    "0,	51,	204",
    "102,	127,	204",
    "0,	38,	153",
    "76,	95,	153",
    "0,	31,	127",
    "63,	79,	127",
    "0,	19,	76",
    "38,	47,	76",
    "0,	0,	255",
    "127,	127,	255",
    "0,	0,	204",
    "102,	102,	204",
    "0,	0,	153",
    "76,	76,	153",
    "0,	0,	127",
    "63,	63,	127",
    "0,	0,	76",
    "38,	38,	76",
    "63,	0,	255",
    "159,	127,	255",
    "51,	0,	204",
    "127,	102,	204",
    "38,	0,	153",
    "95,	76,	153",
    "31,	0,	127",
    "79,	63,	127",
    "19,	0,	76",
    "47,	38,	76",
    "127,	0,	255",
    "191,	127,	255",
    "102,	0,	204",
    "153,	102,	204",
    "76,	0,	153",
    "114,	76,	153",
    "63,	0,	127",
    "95,	63,	127",
    "38,	0,	76",
    "57,	38,	76",
    "191,	0,	255",
    "223,	127,	255",
    "153,	0,	204",
    "178,	102,	204",
    "114,	0,	153",
    "133,	76,	153",
    "95,	0,	127",
    "111,	63,	127",
    "57,	0,	76",
    "66,	38,	76",
    "255,	0,	255",
    "255,	127,	255",
    "204,	0,	204",
    "204,	102,	204",
    "153,	0,	153",
    "153,	76,	153",
    "127,	0,	127",
    "127,	63,	127",
    "76,	0,	76",
    "76,	38,	76",
    "255,	0,	191",
    "255,	127,	223",
    "204,	0,	153",
    "204,	102,	178",
    "153,	0,	114",
    "153,	76,	133",
    "127,	0,	95",
    "127,	63,	111",
    "76,	0,	57",
    "76,	38,	66",
    "255,	0,	127",
    "255,	127,	191",
    "204,	0,	102",
    "204,	102,	153",
    "153,	0,	76",
    "153,	76,	114",
    "127,	0,	63",
    "127,	63,	95",
    "76,	0,	38",
    "76,	38,	57",
    "255,	0,	63",
    "255,	127,	159",
    "204,	0,	51",
    "204,	102,	127",
    "153,	0,	38",
    "153,	76,	95",
    "127,	0,	31",
    "127,	63,	79",
    "76,	0,	19",
    "76,	38,	47",
	"11,\t11,\t11",
	"91,\t91,\t91",
	"132,\t132,\t132",
	"173,\t173,\t173",
	"214,\t214,\t214",
	"255,\t255,\t255"
    };

	/// <summary>
	/// Set by Start to the ColorTable whose Start ran last.
	/// </summary>
	static public ColorTable instance;
	
	public IEnumerator Start() {
		Debug.Log("-------------colorTable start");
 		materials = new Dictionary<string, PRES_Material>();
		matAssets = new Dictionary<string,AssetBundle>();
	
		instance = this;
		// Waits one frame before loading; loadEnv is started without waiting, so the next line
		// runs before the sky and ground materials are assigned.
		yield return 0;
		StartCoroutine(loadEnv());
		GameObject.Find("Ground").collider.isTrigger = false;
		
	}

 	public static Color getColorObj(int index)  {

		// Valid indexes run from 1 to colors.Length-1; zero, negatives and larger values give
		// white. For index 1 the first entry parses to (255,0,0), and dividing by 255 gives
		// (1,0,0).
		if( index > 0 &&  index < colors.Length ) {
			string[] c = colors[index-1].Split(',');
			Color col =  new Color(float.Parse(c[0]),float.Parse(c[1]),float.Parse(c[2]),1);
			float  max = 255.0f;
			// Dividing scales alpha as well, so it is set back to 1.
			col /= max;
			col.a = 1;
			return col;
		} else
			return Color.white;
	}

	public IEnumerator setSceneMaterial( MeshFilter mf,  string name, int matInd,  PresenterSymbol_Geometry geom) {
		
		if (mf.sharedMesh != null)
		{

			Renderer rend = mf.renderer;
			Material mat = rend.sharedMaterials[matInd];
			
			// name must contain '&', since parts[1] is read unconditionally.
			string[] parts = name.Split('&');
			string[] matNameParts = mat.name.Split('-');
			if (matNameParts.Length < 2) matNameParts = new string[]{"",mat.name};

			// With material "a-brick" and name "wall&7" the key is "brick&wall7"; a third dash
			// part replaces the object name, so "a-brick-red" gives "brick&red7".
			string key = matNameParts[1] + "&" + (matNameParts.Length > 2 ? matNameParts[2] : parts[0]) + parts[1];
			int colInd = -1;

			// If parsing fails, TryParse sets colInd to 0, which still passes the check below and
			// tints with white.
			if (mat.name.ToLower().Contains("_cvb") || mf.sharedMesh.name.Contains("_CVB")) int.TryParse(parts[1],out colInd);

			string[] keyParts = key.Split('&');
			PRES_Material tmpMat = null;
			PRES_Material presMat;
			// Loads the bundle for the base name first so the lookup on keyParts[0] below can find
			// its material.
			yield return StartCoroutine( loadMatRes_c(matNameParts[1]));
			
			if (materials.TryGetValue(key, out tmpMat))
			{
				presMat = tmpMat;
			}
			else
			{
				PRES_Material newMat;
				// A new entry copies the bundle material when one is cached under the base name,
				// otherwise the renderer's current material.
				if (materials.TryGetValue(keyParts[0], out tmpMat))
				{
					newMat = new PRES_Material(tmpMat.Base_Material);
				}
				else
				{
					newMat = new PRES_Material(mat);
				}
				newMat.name = key;
				materials.Add(newMat.name, newMat);
				presMat = newMat;
			}

			if(colInd > -1)  presMat.SetColor("_Color",getColorObj(colInd));
			geom.P_Material = presMat;
		}
		
		
	}
	
	IEnumerator loadMatRes_c (String name) {

		// Skips names whose bundle is already cached and names with no bundle file in the data
		// path's Materials folder.
		if( !matAssets.ContainsKey(name) &&
		   Utils.WebIO.File.Exists(ApplicationStatus.DataPath+"\\Materials\\"+name+".unity3d" ) ) {	
			WWW bundle = new WWW(ApplicationStatus.getURL(ApplicationStatus.DataPath+"\\Materials\\"+name+".unity3d" ));

			yield return bundle;
			// A failed download caches nothing, so the next call tries again.
			if( bundle.error == null)
			{
			
				AssetBundle matBundle = bundle.assetBundle;
				if(matBundle != null) {
					matAssets.Add(name,matBundle);
					// The material inside the bundle must have the same name as the bundle.
					Material material = (Material)matBundle.Load(name,typeof(Material));
					if(material != null) {
						PRES_Material pr = new PRES_Material(material);
						pr.name = name;
						materials.Add(name,pr);
					}
				}
			} 
			bundle.Dispose();
		}
	}
	
	public static void resetMaterials () {
		
		// Throws if called before Start has created the cache.
		foreach( PRES_Material m in materials.Values)
		{
			m.reset();
		}

		
	}
	
	public void destroyMaterials () {
		
		if(materials == null) return;
		print("materials.Count  " + materials.Count );
		
		foreach( PRES_Material m in materials.Values)
		{
			m.destroy();
		}
		foreach( KeyValuePair<string,AssetBundle> p in matAssets) {
			// Unload(true) also destroys objects loaded from the bundle, after their wrappers were
			// destroyed above.
			p.Value.Unload(true);
		}
		materials.Clear();
		matAssets.Clear();
		// Reloads the sky and ground materials so those two objects get materials again after the
		// clear.
		StartCoroutine(loadEnv());
	}
	
	IEnumerator loadEnv () {
		
		yield return StartCoroutine(loadMatRes_c("_sky_env"));
		yield return StartCoroutine(loadMatRes_c("_ground_env"));
		
		// The indexer throws if either bundle or its material failed to load, leaving both objects
		// unassigned.
		GameObject.Find("BgrCube").GetComponent<PresenterObject_Geometry>().P_Material = materials["_sky_env"];
		GameObject.Find("Ground").GetComponent<PresenterObject_Geometry>().P_Material = materials["_ground_env"];
		
	}
	

 	
  }
