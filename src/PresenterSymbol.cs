/*
 * Prepares a loaded symbol hierarchy for display and builds its simplified level-of-detail (LoD)
 * meshes. Init stores the symbol object and runs the prepare coroutine. prepare visits each child
 * MeshFilter: meshes named with "_LOD" are hidden and kept aside, and every other mesh gets a
 * PresenterSymbol_Geometry whose flags come from name substrings. prepare also records vertex
 * counts and bounds, then parents the symbol under the shared SymbolCollection transform.
 * getLoDMeshes and getRayMeshes fit resource boxes to those bounds; each LoD mesh gets an
 * orthographic camera that renders the real geometry into a RenderTexture, and updRenderTex
 * re-renders these textures. destroy releases every mesh, texture, camera and component this class
 * created.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System;

public class PresenterSymbol : MonoBehaviour
{
	/// <summary>
	/// Static and shared by all instances; every Awake assigns it. prepare parents symbols here,
	/// and the LoD raycast starts from its position.
	/// </summary>
	public static Transform SymbolCollectionTransform;
	public APresenterSymbolObject po;

	public Bounds bounds = new Bounds();
	/// <summary>
	/// Mesh-local union of the non-shadow cloned mesh bounds. It starts as a zero-size box at the
	/// origin, so the origin always stays inside it.
	/// </summary>
	public Bounds boundsUnscaled = new Bounds();
	public bool isSceneSymbol = false;

	public List<PresenterSymbol_Geometry> GeomList = new List<PresenterSymbol_Geometry>();
	/// <summary>
	/// The last shadow geometry prepare met; switchShd and disableShd act only on it.
	/// </summary>
	public PresenterSymbol_Geometry shdObject = null;

	public Dictionary<MeshFilter, Animation> matAnimDic = new Dictionary<MeshFilter, Animation>();

	public bool useLOD_enabled = false;
	public bool useRay = false;
	/// <summary>
	/// Sum over all non-"_LOD" meshes; prepare compares it with 5000 to set useRay.
	/// </summary>
	private int symbVertexCount = 0;

	/// <summary>
	/// Holds either the "_LOD" meshes found in prepare or the meshes built by getLoDMeshes. Once it
	/// is non-null, getLoDMeshes returns it without building cameras.
	/// </summary>
	private Dictionary<Mesh, Material> lodMeshes;
	private Dictionary<Mesh, Material> rayMeshes;
	/// <summary>
	/// Non-null only after getLoDMeshes has built meshes; updRenderTex and destroy check it before
	/// touching cameras.
	/// </summary>
	public List<GameObject> LoDCams;

	/// <summary>
	/// -1 means no manipulated mesh has been applied yet; setScaleAndCollider sets it to 0, the
	/// index it loads into the collider.
	/// </summary>
	private int lastID = -1;


	void Awake()
	{
		SymbolCollectionTransform = GameObject.Find("SymbolCollection").transform;
	}

	/// <summary>
	/// The caller must yield on this coroutine. po is stored first because prepare reads po.name
	/// and writes into po.
	/// </summary>
	public IEnumerator Init(APresenterSymbolObject po)
	{
		this.po = po;
		yield return StartCoroutine(prepare());
	}

	void combineMaterials()
	{
		Dictionary<Material, Dictionary<string, CombineInstance>> materialDic = new Dictionary<Material, Dictionary<string, CombineInstance>>();
		// CombineInstance is a struct, so each Add below stores a copy that holds the current
		// submesh index.
		CombineInstance cf = new CombineInstance();
		foreach (MeshFilter filter in GetComponentsInChildren(typeof(MeshFilter)))
		{
			if (filter == null || filter.sharedMesh == null)
				continue;

			for (int j = 0; j < filter.sharedMesh.subMeshCount; j++)
			{
				cf.subMeshIndex = j;
				cf.mesh = filter.sharedMesh;
				cf.transform = filter.gameObject.transform.localToWorldMatrix;
				Material mat = filter.renderer.sharedMaterials[j];
				if (!materialDic.ContainsKey(mat))
					materialDic.Add(mat, new Dictionary<string, CombineInstance>());

				materialDic[mat].Add(filter.name, cf);
			}
		}

		foreach (KeyValuePair<Material, Dictionary<string, CombineInstance>> pair in materialDic)
		{
			CombineInstance[] combines = new CombineInstance[pair.Value.Count];
		}
	}

	IEnumerator prepare()
	{
		MeshFilter filter;
		PresenterSymbol_Geometry pSymbol;
		APresenterSymbolScript pScript;
		PRES_Material mat;
		Mesh clonedTempMesh;

		isSceneSymbol = name.StartsWith("SC_");
		bool hasAnim = false;
		foreach (Component c in GetComponentsInChildren(typeof(MeshFilter)))
		{
			filter = (MeshFilter)c;
			if (filter == null || filter.sharedMesh == null)
				continue;


			// "_LOD" meshes take no part in geometry, bounds or vertex counts. Their renderers
			// stay hidden, and getLoDMeshes later returns them directly.
			if (filter.name.Contains("_LOD"))
			{
				if (lodMeshes == null)
					lodMeshes = new Dictionary<Mesh, Material>();

				lodMeshes.Add(filter.sharedMesh, filter.renderer.sharedMaterial);
				filter.renderer.enabled = false;
				continue;
			}

			filter.renderer.castShadows = false;

			// Reusing an existing component keeps a second prepare from stacking components, and
			// the |= flags below keep values that are already true.
			pSymbol = filter.gameObject.GetComponent<PresenterSymbol_Geometry>();
			if (pSymbol == null)
			{
				pSymbol = filter.gameObject.AddComponent<PresenterSymbol_Geometry>();
			}

			pSymbol.symbolObject = po;

			pScript = filter.GetComponent<APresenterSymbolScript>();
			if (pScript != null)
			{
				pSymbol.attachedScriptName = pScript.getTypeName();
				pScript.initialize();
			}

			// Waits until ColorTable assigns the material. Every check below reads
			// pSymbol.P_Material, so it must come first.
			yield return StartCoroutine(ColorTable.instance.setSceneMaterial(filter, name, 0, pSymbol));

			pSymbol.isShadow |= pSymbol.name.StartsWith("shd_");
			pSymbol.hasConstZ |= (pSymbol.name.Contains("_constZ") || pSymbol.P_Material.name.ToLower().Contains("zeltboden"));
			pSymbol.hasCollision |= pSymbol.name.Contains("_coll");
			pSymbol.isSingle |= pSymbol.name.Contains("_isSingle");
			pSymbol.forceMirror |= name.StartsWith("TE_TR");


			pSymbol.isBillboard = pSymbol.P_Material.shader.name.Contains("Billboard");
			mat = pSymbol.P_Material;

			if ((mat.name.ToLower().StartsWith("te_schein") == true && mat.name.ToLower().StartsWith("te_scheinw") == false))
			{
				pSymbol.isSingle = false;
				mat.shader = Shader.Find("Presenter_3/Special/Licht");
				pSymbol.castShadow = false;
			}

			// These checks run in order, so the last match wins. For example, a filter named
			// "a_NON_EDITABLE_NON_TEXTURE" ends up NON_TEXTURE, and a po name containing "Z_SK_CE"
			// overrides all three.
			if (filter.name.Contains("NON_EDITABLE"))
			{
				mat.isSpecialMat = PRES_Material.specialMaterials.NON_EDITABLE;
			}
			if (filter.name.Contains("NON_TEXTURE"))
			{
				mat.isSpecialMat = PRES_Material.specialMaterials.NON_TEXTURE;
			}
			if (filter.name.Contains("NON_SPECIAL"))
			{
				mat.isSpecialMat = PRES_Material.specialMaterials.NON_SPECIAL;
			}
			if (po.name.Contains("Z_SK_CE"))
			{
				mat.isSpecialMat = PRES_Material.specialMaterials.Z_HIMMEL;
			}
			pSymbol.castShadow = pSymbol.castShadow && !pSymbol.isBillboard && mat.isSpecialMat != PRES_Material.specialMaterials.NO_SHADOW;
			pSymbol.anim = filter.GetComponent<Animation>();
			// An Animation with no clip counts as no animation, so it does not stop useRay.
			if (pSymbol.anim != null && pSymbol.anim.clip == null)
				pSymbol.anim = null;
			hasAnim = hasAnim || pSymbol.anim != null;

			// The clone becomes refMesh and supplies the vertex count and the bounds.
			clonedTempMesh = Instantiate(filter.mesh) as Mesh;
			pSymbol.vertexCount = clonedTempMesh.vertexCount;
			symbVertexCount += pSymbol.vertexCount;
			pSymbol.Layer = Enums.Layers.Preview_True;
			if (!pSymbol.isShadow)
			{
				boundsUnscaled.Encapsulate(clonedTempMesh.bounds);
			}
			else
			{
				if (pSymbol.P_Material.mainTexture == null)
				{
					pSymbol.renderer.enabled = false;
				}
				shdObject = pSymbol;
			}
			pSymbol.refMesh = clonedTempMesh;
			GeomList.Add(pSymbol);
		}

		bounds = new Bounds(boundsUnscaled.center, boundsUnscaled.size);

		// True when the bounds centre lies within 0.01 of x = 0.
		po.centredXPivot = Mathf.Abs(bounds.center.x) < 0.01f;
		useLOD_enabled = (lodMeshes != null || name.StartsWith("S_") || name.StartsWith("T_") || name.StartsWith("TE_TR") || name.StartsWith("C_"));
		// For example, 6000 vertices with no animated child gives true; the same count with one
		// clip-bearing Animation gives false.
		useRay = (symbVertexCount > 5000 && !hasAnim);
		transform.parent = SymbolCollectionTransform;
		transform.localPosition = Vector3.zero;
		transform.localEulerAngles = Vector3.zero;
		transform.localScale = Vector3.one;
		// All geometry ends on Preview_False. The LoD cameras cull only Preview_True, so they see
		// the geometry only while yield_updRenderTex switches the layer.
		setPreviewLayer(Enums.Layers.Preview_False);
	}

	/// <summary>
	/// Works as a toggle: a shader named with "Shadow" becomes Presenter/Clear, and any other
	/// becomes Presenter/Shadow.
	/// </summary>
	public void switchShd()
	{
		if (shdObject != null)
			disableShd(shdObject.P_Material.shader.name.Contains("Shadow"));
	}

	public void disableShd(bool b)
	{
		if (shdObject != null)
		{
			if (b)
				shdObject.P_Material.shader = Shader.Find("Presenter/Clear");
			else
				shdObject.P_Material.shader = Shader.Find("Presenter/Shadow");
		}
	}

	public void setPreviewLayer(Enums.Layers layer)
	{
		foreach (PresenterSymbol_Geometry geom in GeomList)
		{
			geom.Layer = layer;
		}
	}

	/// <summary>
	/// Needs manipulatedMeshes filled in first. It adds a trigger collider using mesh 0 and copies
	/// that mesh's UVs into the displayed mesh. It only acts on geometry that has no collider yet.
	/// </summary>
	public void setScaleAndCollider()
	{
		Mesh m;

		foreach (PresenterSymbol_Geometry geom in GeomList)
		{
			if (geom.isShadow == false)
			{
				if (geom.scaleToMesh != null && geom.GetComponent<MeshCollider>() == null)
				{
					m = geom.manipulatedMeshes[0];
					geom.gameObject.AddComponent<MeshCollider>().sharedMesh = m;
					geom.GetComponent<MeshCollider>().isTrigger = true;
					geom.GetComponent<MeshFilter>().sharedMesh.uv2 = m.uv2;
					geom.GetComponent<MeshFilter>().sharedMesh.uv = m.uv;
				}
			}
		}

		lastID = 0;
	}

	/// <summary>
	/// Needs the colliders from setScaleAndCollider and an id within manipulatedMeshes. If a
	/// collider already holds the target mesh, the method returns at once, so lastID and the render
	/// textures stay unchanged.
	/// </summary>
	internal void setMeshToID(int id)
	{
		if (lastID != id)
		{
			Mesh m;
			foreach (PresenterSymbol_Geometry geom in GeomList)
			{
				if (geom.isShadow == false)
				{
					if (geom.manipulatedMeshes != null)
					{
						m = geom.manipulatedMeshes[id];
						if (geom.GetComponent<MeshCollider>().sharedMesh == m) return;
						geom.GetComponent<MeshCollider>().sharedMesh = m;
						geom.GetComponent<MeshFilter>().sharedMesh.uv2 = m.uv2;
						geom.GetComponent<MeshFilter>().sharedMesh.uv = m.uv;
					}
				}
			}
			lastID = id;
		}

		// Runs even when id equals lastID, which refreshes the LoD textures.
		updRenderTex();
	}

	/// <summary>
	/// Returns the material of the first geometry whose object name matches exactly, or null if
	/// none matches.
	/// </summary>
	public PRES_Material getPresMaterial(string rendererName)
	{
		foreach (PresenterSymbol_Geometry geom in GeomList)
		{
			if (geom.name == rendererName)
			{
				return geom.P_Material;
			}
		}

		return null;
	}

	/// <summary>
	/// Teardown order: cameras and their textures first, then child meshes, manipulated and cloned
	/// meshes, geometry components, LoD and ray meshes with their materials, and finally the object
	/// itself. The true argument allows assets to be destroyed.
	/// </summary>
	internal void destroy()
	{
		MeshFilter mf;
		if (LoDCams != null)
			destroyLoD();

		foreach (Component c in GetComponentsInChildren(typeof(MeshFilter)))
		{
			mf = (MeshFilter)c;
			DestroyImmediate(mf.sharedMesh, true);
			DestroyImmediate(mf.mesh, true);
		}

		foreach (PresenterSymbol_Geometry geom in GeomList)
		{
			if (geom.manipulatedMeshes != null)
			{
				for (int i = 0; i < geom.manipulatedMeshes.Length; i++)
				{
					DestroyImmediate(geom.manipulatedMeshes[i], true);
				}
			}
			DestroyImmediate(geom.refMesh, true);
			DestroyImmediate(geom, true);
		}

		if (lodMeshes != null)
		{
			foreach (Mesh m in lodMeshes.Keys)
			{
				DestroyImmediate(m, true);
				DestroyImmediate(lodMeshes[m], true);
			}
			lodMeshes.Clear();
		}

		if (rayMeshes != null)
		{
			foreach (Mesh m in rayMeshes.Keys)
			{
				DestroyImmediate(m, true);
				// Ray meshes are stored with null materials.
				DestroyImmediate(rayMeshes[m], true);
			}
			rayMeshes.Clear();
		}

		GeomList.Clear();

		DestroyImmediate(gameObject, true);
		DestroyImmediate(this, true);
	}
	private void OptionsMenue_screenChanged(object sender, EventArgs args)
	{
		updRenderTex();
	}

	public void destroyLoD()
	{
		foreach (GameObject c in LoDCams)
		{
			DestroyImmediate(c.GetComponent<Camera>().targetTexture, true);
			DestroyImmediate(c, true);
		}

		// Matches the subscription made in getLoDMeshes.
		OptionsMenue.screenChanged -= OptionsMenue_screenChanged;
	}

	public void updRenderTex()
	{
		if (LoDCams != null)
			StartCoroutine(yield_updRenderTex());
	}

	IEnumerator yield_updRenderTex()
	{
		// Waits one frame before rendering.
		yield return 0;
		setPreviewLayer(Enums.Layers.Preview_True);
		Light light;
		Vector3 scale;
		foreach (GameObject cam in LoDCams)
		{
			light = cam.GetComponent<Light>();
			light.enabled = true;
			// Each render uses scale one, because the cameras were placed from unscaled bounds.
			// The scale is restored afterwards, and each camera's light is on only during its own
			// render.
			scale = transform.localScale;
			transform.localScale = Vector3.one;
			cam.GetComponent<Camera>().Render();
			light.enabled = false;
			transform.localScale = scale;
		}
		setPreviewLayer(Enums.Layers.Preview_False);
	}


	public Matrix4x4 getSymbolMatrix()
	{
		return Matrix4x4.TRS(transform.localPosition, transform.localRotation, transform.localScale);
	}

	/// <summary>
	/// Needs a mesh with normals. It rotates the first normal by the symbol's local TRS and rounds
	/// each axis, so (0, 0.9, 0.2) becomes (0, 1, 0).
	/// </summary>
	public Vector3 getMeshDirection(Mesh mesh)
	{
		Vector3 dir = getSymbolMatrix().MultiplyVector(mesh.normals[0]).normalized;
		dir = new Vector3(Mathf.Round(dir.x), Mathf.Round(dir.y), Mathf.Round(dir.z));
		return dir;
	}

	/// <summary>
	/// Returns (width, height, depth) for a view along direction. Size and direction both have y
	/// and z swapped before the test. With bounds size (2,3,1) and direction (1,0,0), the swapped
	/// size is (2,1,3) and the result is (3,1,2). Direction along z returns (2,3,1), and direction
	/// along y returns (2,1,3).
	/// </summary>
	public Vector3 getBoundSideSize(Vector3 direction)
	{
		Vector3 size = bounds.size;
		bool yb = false;
		size = new Vector3(size.x, size.z, size.y);
		direction = new Vector3(direction.x, direction.z, direction.y);

		if (Mathf.Abs(direction.x) > 0.5f)
		{
			return new Vector3(size.z, size.y, size.x);
		}
		else if (Mathf.Abs(direction.y) > 0.5f)
		{
			return new Vector3(size.x, size.z, size.y);

		}
		return new Vector3(size.x, size.y, size.z);

	}

	internal int getVertexCount()
	{
		return symbVertexCount;
	}


	/// <summary>
	/// Built once and then cached. It loads a double-sided box when po reports the bounds bigger
	/// than 1.5 on each axis, and a one-sided box otherwise.
	/// </summary>
	public Dictionary<Mesh, Material> getRayMeshes()
	{
		if (rayMeshes == null)
		{
			rayMeshes = new Dictionary<Mesh, Material>();
			string pathName = po.isBiggerThan(bounds.size, Vector3.one * 1.5f) ? "coll_cubus_dblSide" : "coll_cubus_oneSide";
			GameObject lodObj = (GameObject)Instantiate(Resources.Load(pathName, typeof(GameObject)));
			lodObj.transform.parent = transform;
			lodObj.transform.localEulerAngles = new Vector3(0, 0, 0);
			foreach (Component c in lodObj.GetComponentsInChildren(typeof(Renderer)))
			{
				Renderer r = (Renderer)c;
				MeshFilter mf = r.gameObject.GetComponent<MeshFilter>();
				Mesh m = mf.mesh;
				Vector3[] verts = m.vertices;
				Vector3[] normals = m.normals;
				int vertCnt = verts.Length;

				for (int i = 0; i < vertCnt; i++)
				{
					// Scales the resource's unit vertices to the bounds and moves them to its
					// centre, pushing each one 0.001 outward along its normal.
					verts[i] = Vector3.Scale(verts[i], bounds.size) + bounds.center + normals[i] * .001f;
				}
				m.vertices = verts;
				m.RecalculateBounds();
				rayMeshes.Add(m, null);
			}
			DestroyImmediate(lodObj, true);
		}
		return rayMeshes;
	}

	/// <summary>
	/// Resets the local position and rotation and sets useRay before building. The geometry stays
	/// on Preview_True while building, so the raycast below can hit it.
	/// </summary>
	public Dictionary<Mesh, Material> getLoDMeshes()
	{
		transform.localPosition = Vector3.zero;
		transform.localEulerAngles = Vector3.zero;
		useRay = true;
		if (lodMeshes == null)
		{
			setPreviewLayer(Enums.Layers.Preview_True);
			LoDCams = new List<GameObject>();
			string lodName = "lod_cubus";

			// Names starting "T_" that contain "R_" use lod_kreuz; otherwise "S_" uses lod_stuhl;
			// anything else uses lod_cubus.
			if (name.StartsWith("T_") && name.Contains("R_"))
				lodName = "lod_kreuz";
			else if (name.StartsWith("S_"))
				lodName = "lod_stuhl";

			GameObject lodObj = (GameObject)Instantiate(Resources.Load(lodName, typeof(GameObject)));
			Component[] cs = lodObj.GetComponentsInChildren(typeof(MeshFilter));
			lodMeshes = new Dictionary<Mesh, Material>(cs.Length);
			for (int j = 0; j < cs.Length; j++)
			{
				MeshFilter mf = ((MeshFilter)cs[j]);
				Vector3[] verts = mf.mesh.vertices;
				Vector2[] uvs = mf.mesh.uv;
				for (int i = 0; i < verts.Length; i++)
				{
					verts[i] = Vector3.Scale(verts[i], bounds.size) + bounds.center;

					// For lod_stuhl, a ray cast toward -z from 2 in front of the bounds centre
					// meets the real geometry. Vertices strictly inside the z range move to the
					// hit depth, and their uv.y is scaled by the ratio, except on "top" meshes.
					// For example, vertex z 0.5 with hit z 0.4 scales uv.y by 0.8.
					if (lodObj.name.Contains("stuhl"))
					{
						Ray ray = new Ray(bounds.center + (Vector3.forward * 2) + SymbolCollectionTransform.position, Vector3.back);
						RaycastHit hit;
						if (Physics.Raycast(ray, out hit, 4, 1 << (int)Enums.Layers.Preview_True))
						{
							if (verts[i].z > bounds.min.z && verts[i].z < bounds.max.z)
							{
								if (!mf.name.Contains("top")) uvs[i].y = uvs[i].y * (hit.point.z / verts[i].z);
								verts[i].z = hit.point.z;
							}
						}
					}
					if (name.StartsWith("C_GED") && mf.name.Contains("top"))
					{
						verts[i].z = 0.02f;
					}
				}
				mf.mesh.vertices = verts;
				mf.mesh.uv = uvs;

				mf.mesh.RecalculateBounds();

				// Each mesh gets its own material, render texture and camera from getLoDMaterial.
				lodMeshes.Add(mf.sharedMesh, getLoDMaterial(mf.mesh));
			}
			DestroyImmediate(lodObj, true);

			OptionsMenue.screenChanged += OptionsMenue_screenChanged;
			updRenderTex();
		}

		return lodMeshes;
	}

	Material getLoDMaterial(Mesh mesh)
	{
		Material m = new Material(Shader.Find("Presenter/LoD"));

		Vector3 dir = getMeshDirection(mesh);

		RenderTexture rt;
		// For example, a bounds size of (1,2,2) has magnitude 3, which gives res 600. An aspect of
		// 2 then gives a 600×300 texture, and an aspect of 0.5 gives 300×600.
		int res = (int)(boundsUnscaled.size.magnitude * 200);

		Vector3 size = getBoundSideSize(dir);
		float s = size.x / size.y;
		if (s > 1)
			rt = new RenderTexture(res, (int)(res / s), 16);
		else
			rt = new RenderTexture((int)(res * s), res, 16);

		rt.useMipMap = true;
		rt.anisoLevel = 5;
		rt.mipMapBias = -1;
		rt.name = "pres_lod_rt";

		m.mainTexture = rt;
		GameObject camObj = new GameObject("SCam_" + name);
		Camera cam = camObj.AddComponent<Camera>();
		// The orthographic frame covers the face height. The far plane spans the depth plus the
		// near offset, so the whole box fits.
		cam.orthographicSize = size.y / 2;
		cam.nearClipPlane = .1f;
		float near = cam.near + .01f;
		cam.farClipPlane = size.z + near;
		cam.enabled = false;
		cam.orthographic = true;
		cam.cullingMask = 1 << (int)Enums.Layers.Preview_True;
		cam.backgroundColor = new Color(0.5f, 0.5f, 0.5f, 0);
		cam.clearFlags = CameraClearFlags.SolidColor;
		cam.targetTexture = rt;

		Light l = camObj.AddComponent<Light>();
		l.enabled = false;
		l.type = LightType.Directional;
		l.cullingMask = cam.cullingMask;
		l.color = Color.gray;
		l.renderMode = LightRenderMode.ForcePixel;
		l.intensity = .5f;
		// Sits on the bounds face in dir, moves a further near distance outward into world space,
		// and looks back along -dir. Parenting comes afterwards, so the world position is kept.
		Vector3 v = (bounds.center + Vector3.Scale(bounds.extents, dir));
		cam.transform.localPosition = v + (dir * near) + transform.position;
		cam.transform.localRotation = Quaternion.LookRotation((dir * -1), Vector3.forward);

		cam.transform.parent = transform;
		LoDCams.Add(camObj);
		return m;
	}
}
