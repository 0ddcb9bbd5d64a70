/*
 * Turns one symbol's per-copy transform data into renderable geometry. After the attached
 * PresenterSymbol initialises, each of its geometries is scaled per copy and has its UVs rewritten
 * for that scale; unless it is too heavy, its copies are then merged into meshes under child
 * GameObjects, split so no merged mesh passes a vertex limit. setTransforms places the copies,
 * dropping them onto surfaces on the RaycheckForZ layer, and its transforms, scale vectors and
 * mirror values are shared state that every later step reads. The heaviest geometries are instead
 * kept as normal/mirrored mesh pairs that Update draws directly each frame while in view. Extra
 * LOD and invisible ray-collider meshes are built after the main pass, and updateMeshes either
 * rebuilds everything or, given null, tears it all down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;


public class PresenterSymbolObject : APresenterSymbolObject
{
	/// <summary>
	/// Each entry pairs a merged mesh with the reference mesh it was built from; updateMeshes
	/// clears it only on teardown.
	/// </summary>
	public List<Mesh[]> MeshList = new List<Mesh[]>();

	/// <summary>
	/// -1 means no LOD; it is reset for each geometry, so after the loop it holds the last
	/// geometry's level.
	/// </summary>
	private int usedLOD = -1;
	/// <summary>
	/// LOD 1 needs more copies than this, so a single copy never gets it.
	/// </summary>
	private int LodBorder = 1;
	private int maxVertexCount = 8000; //must not be longer than 65,000
	/// <summary>
	/// Symbol names matching this pattern keep their given heights, because setTransforms skips the
	/// downward raycast for them.
	/// </summary>
	private Regex nocheckY = new Regex(@"((\bG_SK_)(WA0|BA_|WI|BI|UA_|UI_|ST0|DA|GI|FB|DE|TR))|\bZ_DOM_ZUB_TU");

	protected bool[] highScaled;
	private PresenterObject_Geometry combinedGO;
	internal PRES_Material material;

	/// <summary>
	/// Read by combineMeshes to place billboards; cleared before LOD and ray meshes are built, so
	/// those are never treated as billboards.
	/// </summary>
	private PresenterSymbol_Geometry _currGeom;

	/// <summary>
	/// The PresenterSymbol must finish its own Init before meshes are built, since
	/// createCombinedMeshes reads its geometry list.
	/// </summary>
	public IEnumerator Init(GameObject go, float[][] data)
	{
		floatArray = data;
		name = "PO_" + go.name;
		presenterSymbol = go.AddComponent<PresenterSymbol>();
		yield return StartCoroutine(presenterSymbol.Init(this));
		createCombinedMeshes(presenterSymbol, false);

	}

	public override void updateMeshes(float[][] data)
	{
		base.updateMeshes(data);
		// Null data means removal: child mesh objects are unregistered and destroyed with their
		// meshes, then the LOD 2 mesh pairs are destroyed, and the emptied dictionary makes Update
		// return early.
		if (data == null)
		{
			foreach (MeshFilter mf in GetComponentsInChildren(typeof(MeshFilter)))
			{
				PresenterObject_Geometry PO_Geo = mf.GetComponent<PresenterObject_Geometry>();
				if (PO_Geo != null)
					PO_Geo.unregisterFromEvents();
				DestroyImmediate(mf.sharedMesh, true);
				DestroyImmediate(mf.mesh, true);
				Destroy(mf.gameObject, 0);
			}

			foreach (Mesh[] meshes in meshMatDic.Keys)
				foreach (Mesh m in meshes)
					DestroyImmediate(m, true);

			meshMatDic.Clear();
			MeshList.Clear();

		}
		else
			createCombinedMeshes(presenterSymbol, true); // scaleVec has changed -> new mesh
	}
	
	/// <summary>
	/// Per geometry: choose an LOD, cache one scaled mesh per distinct scale vector, then, unless
	/// it is LOD 2, merge all copies into child objects and set their layer, shadows, colliders and
	/// animation.
	/// </summary>
	public virtual void createCombinedMeshes(PresenterSymbol ps, bool isUpdate)
	{
		setTransforms(ps, floatArray);

		foreach (PresenterSymbol_Geometry presenterSymbolGeometry in ps.GeomList)
		{
			_currGeom = presenterSymbolGeometry;
			presenterSymbolGeometry.refMesh.name = presenterSymbolGeometry.renderer.name;
				
			material = presenterSymbolGeometry.P_Material;
				
			bool hasConstZ = presenterSymbolGeometry.hasConstZ;
			usedLOD = -1;
			if (ps.useLOD_enabled)
			{
				// LOD 1 is used only with more than one copy and over 5000 vertices in total; LOD
				// 2 applies to each geometry that alone passes 500000 vertices, whatever the other
				// settings are.
				if (transforms.Length > LodBorder && ps.getVertexCount() * transforms.Length > 5000)
					usedLOD = 1;
				int sumvert = presenterSymbolGeometry.vertexCount * transforms.Length;
				if (sumvert > 500000)
					usedLOD = 2; // ignore other settings for LOD
			}

			// LOD 2 geometry is not merged: a pair is stored with index 0 normal and index 1
			// mirrored, and Update picks one per copy. Shadow geometry uses the same mesh for
			// both. The ground's MirrorReflection is also told to render the LOD_1 layer.
			if (usedLOD == 2)
			{
				Mesh[] meshes = new Mesh[2];
				meshes[0] = Instantiate(presenterSymbolGeometry.refMesh) as Mesh;
				if (presenterSymbolGeometry.isShadow)
				{
					meshes[1] = meshes[0];
				}
				else
				{
					meshes[1] = Instantiate(presenterSymbolGeometry.refMesh) as Mesh;
					invertMesh(meshes[1]);
					manipulateUVs(meshes[1], 0, new Vector3(-1, 1, 1)); //no logo for mirror
					manipulateUVs(meshes[0], 0, Vector3.one);
				}
				meshMatDic.Add(meshes, material.Base_Material);
				MirrorReflection MirrorReflectionScript = GameObject.Find("Ground").GetComponent<MirrorReflection>();
				MirrorReflectionScript.m_ReflectLayers = MirrorReflectionScript.m_ReflectLayers | (1 << (int) Enums.Layers.LOD_1);
			}

			Matrix4x4 offset = Matrix4x4.identity;
			if (presenterSymbolGeometry.isShadow)
			{
				// The offset is multiplied after each copy's transform, so the 0.001 shift applies
				// in the copy's local space.
				offset = Matrix4x4.TRS(Vector3.forward * 0.001f, Quaternion.identity, Vector3.one);
			}

			presenterSymbolGeometry.manipulatedMeshes = new Mesh[transforms.Length];
			// Copies with the same scale vector share one mesh through scaleToMesh; for scale one,
			// getScaledMesh works on refMesh itself rather than on a copy.
			for (int i = 0; i < transforms.Length; i++)
			{
				if (!presenterSymbolGeometry.scaleToMesh.ContainsKey(scaleVecs[i]))
				{
					Mesh m = getScaledMesh(presenterSymbolGeometry.refMesh, scaleVecs[i] != Vector3.one, scaleVecs[i]);
					if (!presenterSymbolGeometry.isShadow)
						manipulateUVs(m, i);

					presenterSymbolGeometry.scaleToMesh.Add(scaleVecs[i], m);
				}
				presenterSymbolGeometry.manipulatedMeshes[i] = (Mesh) presenterSymbolGeometry.scaleToMesh[scaleVecs[i]];
			}

			if (usedLOD == 2)
				continue;

			// A single geometry's limit is its own vertex count plus one, so each copy ends up in
			// its own object; with 300 vertices the limit is 301 and the second copy's 600 closes
			// the batch.
			int vertCount = presenterSymbolGeometry.isSingle ? presenterSymbolGeometry.refMesh.vertexCount + 1 : maxVertexCount;
			presenterSymbolGeometry.maxVertexCount = vertCount;
			GameObject[] maxMesh = createGO(presenterSymbolGeometry.manipulatedMeshes, null, transforms, offset, null, presenterSymbolGeometry.maxVertexCount);
			PresenterObject_Geometry[] PO_Geoms = new PresenterObject_Geometry[maxMesh.Length];
			for (int i = 0; i < maxMesh.Length; i++)
			{
				MeshList.Add(new Mesh[] { maxMesh[i].GetComponent<MeshFilter>().sharedMesh, presenterSymbolGeometry.refMesh });
				if (presenterSymbolGeometry.anim != null && presenterSymbolGeometry.anim.clip != null)
				{
					Animation a = maxMesh[i].AddComponent<Animation>();
					a.playAutomatically = false;
					AnimationClip clip = presenterSymbolGeometry.anim.clip;
					a.AddClip(clip, clip.name);
					a.clip = clip;
				}

				combinedGO = maxMesh[i].AddComponent<PresenterObject_Geometry>();
				PO_Geoms[i] = combinedGO;
				combinedGO.maxVertexCount = presenterSymbolGeometry.maxVertexCount;
				combinedGO.instanceCount = i;
				combinedGO.refMesh = presenterSymbolGeometry.refMesh;
				combinedGO.symbolObject = this;
				combinedGO.transform.parent = transform;
				combinedGO.transform.localScale = Vector3.one;
				combinedGO.transform.localRotation = Quaternion.identity;
				combinedGO.transform.localPosition = Vector3.zero;
				combinedGO.renderer.castShadows = false;
				combinedGO.renderer.receiveShadows = false;
				combinedGO.P_Material = material;

				// Constant-Z geometry comes first, then shadows, then LOD; under LOD the layer is
				// left unchanged when the object was put on mirror-on-ground or forceMirror is
				// set.
				if (hasConstZ)
					combinedGO.Layer = Enums.Layers.RaycheckForZ;
				else if (presenterSymbolGeometry.isShadow)
					combinedGO.Layer = Enums.Layers.Shadow;
				else if (usedLOD > 0)
				{
					if (maxMesh[i].layer != (int) Enums.Layers.LOD_0_MirrorOnGround && !presenterSymbolGeometry.forceMirror)
						combinedGO.Layer = Enums.Layers.LOD_0;
				}
				else
					combinedGO.Layer = Enums.Layers.Default;

				// Only objects on the mirror-on-ground or default layer can cast shadows, so
				// raycheck, shadow and LOD_0 objects never do.
				combinedGO.renderer.castShadows = presenterSymbolGeometry.castShadow &&
				                                  (combinedGO.Layer == Enums.Layers.LOD_0_MirrorOnGround ||
				                                   combinedGO.Layer == Enums.Layers.Default);

				// In the editor, full-detail non-billboard, non-shadow geometry gets a mesh
				// collider, a trigger when it has no collision, unless the symbol uses ray meshes
				// and the geometry has no collision; outside the editor only colliding geometry
				// gets one.
				if (ValroNo.isEditor() && !presenterSymbolGeometry.isBillboard && !presenterSymbolGeometry.isShadow && usedLOD <= 0 && (!ps.useRay || presenterSymbolGeometry.hasCollision))
				{
					combinedGO.gameObject.AddComponent<MeshCollider>().sharedMesh = maxMesh[i].GetComponent<MeshFilter>().sharedMesh;
					combinedGO.gameObject.GetComponent<MeshCollider>().isTrigger = !presenterSymbolGeometry.hasCollision;
				}
				else if (!ValroNo.isEditor() && presenterSymbolGeometry.hasCollision)
					combinedGO.gameObject.AddComponent<MeshCollider>().sharedMesh = maxMesh[i].GetComponent<MeshFilter>().sharedMesh;
			}

			// When an animated geometry is split into several objects, each one's
			// holdAnimForEdit_event calls holdAnimFromEvent on all the others, giving n*(n-1)
			// subscriptions for n pieces.
			if (presenterSymbolGeometry.anim != null && presenterSymbolGeometry.anim.clip != null && PO_Geoms.Length > 1)
			{
				for (int i = 0; i < PO_Geoms.Length; i++)
				{
					for (int j = 0; j < PO_Geoms.Length; j++)
					{
						if (i == j)
							continue;
						PO_Geoms[j].holdAnimForEdit_event += PO_Geoms[i].holdAnimFromEvent;
					}
				}            
			}

		}
		
		_currGeom = null;
		ps.setScaleAndCollider();
		// LOD meshes are built when the last geometry uses LOD or any geometry was drawn at LOD 2.
		if (usedLOD > 0 || meshMatDic.Count > 0)
		{
			Dictionary<Mesh, Material> lodMats = ps.getLoDMeshes();
			foreach (Mesh m in lodMats.Keys)
			{
				GameObject[] go = createGO(m, lodMats[m], transforms, mirrorValues, 65000);
				for (int i = 0; i < go.Length; i++)
					go[i].layer = (int) Enums.Layers.LOD_0;
			}
		}
		// Ray meshes become invisible trigger colliders on the RayCollider layer, one object per
		// 65000-vertex batch, flagged isRayCollision.
		if (ps.useRay)
		{
			Dictionary<Mesh, Material> rayMats = ps.getRayMeshes();
			foreach (Mesh m in rayMats.Keys)
			{
				GameObject[] go = createGO(m, rayMats[m], transforms, mirrorValues, 65000);
				for (int i = 0; i < go.Length; i++)
				{
					PresenterObject_Geometry PO_Geo = go[i].AddComponent<PresenterObject_Geometry>();
					PO_Geo.refMesh = m;
					PO_Geo.symbolObject = this;
					PO_Geo.instanceCount = i;
					PO_Geo.isRayCollision = true;
					go[i].layer = (int) Enums.Layers.RayCollider;
					go[i].renderer.enabled = false;
					go[i].AddComponent<MeshCollider>().isTrigger = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Fills transforms, mirrorValues, scaleVecs and highScaled, one entry per data row; if the
	/// first row has fewer than 16 floats, nothing is replaced.
	/// </summary>
	public void setTransforms(PresenterSymbol ps, float[][] data)
	{
		int a = data.Length;
		if (data[0].Length < 16)
			return;
		if (centredXPivot)
			removeMirror();
		Vector3 _scaleVec = Vector3.one;
		transforms = new Matrix4x4[a];
		mirrorValues = new int[a];
		scaleVecs = new Vector3[a];
		highScaled = new bool[a];
		for (int i = 0; i < a; i++)
		{
			transforms[i] = getTransformMatrix(data[i]);
			_scaleVec = getScaleFromData(i);// gets scale from matrix, needed because object may have scale instead of directly applying the scale in the mesh

			mirrorValues[i] = getMirrorValue(_scaleVec);
			scaleVecs[i] = _scaleVec;

			if (nocheckY.IsMatch(ps.name))
				continue;

			// The ray starts 0.4 above the copy, at its bounds centre horizontally and its matrix
			// origin vertically, and reaches 2 units down.
			Vector3 position = ps != null ?  transforms[i].MultiplyPoint3x4(ps.boundsUnscaled.center) : getPositionFromMatrix(transforms[i]);
			position.y = getPositionFromMatrix(transforms[i]).y;
			Ray ray = new Ray(position + new Vector3(0,.4f,0), Vector3.down);
			RaycastHit hit;
			// Each hit adds that surface's getRayCheckY to the copy's height, and the ray restarts
			// 0.001 below the hit, so stacked surfaces each contribute.
			while (Physics.Raycast(ray, out hit, 2f, 1 << (int) Enums.Layers.RaycheckForZ))
			{
				ray.origin = hit.point + new Vector3(0, -.001f, 0);
				var PO_Geo = hit.collider.gameObject.GetComponent<PresenterObject_Geometry>();
				transforms[i].m13 += PO_Geo.getRayCheckY(hit);
			}
		}
	}

	private GameObject[] createGO(Mesh mesh, Material mat, Matrix4x4[] t, int[] mirr, int maxVerCount)
	{
		return createGO(new[] { mesh }, mat, t, Matrix4x4.identity, mirr, maxVerCount);
	}
	
	/// <summary>
	/// Wraps each merged batch in a child GameObject named after the first mesh and the batch
	/// index; a renderer is added only when a material is given, and batches with a copy near the
	/// ground go on the mirror-on-ground layer.
	/// </summary>
	private GameObject[] createGO(Mesh[] m, Material mat, Matrix4x4[] t, Matrix4x4 offset, int[] mirr, int maxVerCount)
	{
		bool[] mirrorOnGround;
		Mesh[] mergedMeshes = combineMeshes(m, t, offset, mirr, maxVerCount, out mirrorOnGround);
		GameObject[] meshObjects = new GameObject[mergedMeshes.Length];
		if (mergedMeshes == null)
			return meshObjects;

		for (int i = 0; i < mergedMeshes.Length; i++)
		{
			GameObject meshGO = new GameObject(m[0].name + "_" + i);
			meshGO.transform.parent = transform;
			meshGO.AddComponent<MeshFilter>().sharedMesh = mergedMeshes[i];
			if (mat != null)
				meshGO.AddComponent<MeshRenderer>().sharedMaterial = mat;
			if (mirrorOnGround[i])
				meshGO.layer = (int) Enums.Layers.LOD_0_MirrorOnGround;
			meshObjects[i] = meshGO;
		}

		return meshObjects;
	}

	/// <summary>
	/// Returns one merged mesh per batch and, per batch, whether any copy in it sits below a height
	/// of 0.01.
	/// </summary>
	Mesh[] combineMeshes(Mesh[] meshes, Matrix4x4[] transforms, Matrix4x4 offset, int[] mirror, int maxVerCount, out bool[] mirrorOnGround)
	{
		ArrayList arr = new ArrayList();
		ArrayList y = new ArrayList();
		bool yFlag = false;

		int verts = 0;
		int sublist = 1;
		ArrayList cInstance = new ArrayList();

		// Mirrored copies use this flipped-in-x copy of the first mesh when mirror values are
		// given; it is destroyed once every batch is combined.
		Mesh mirrorMesh = getScaledMesh(meshes[0], true, new Vector3(-1, 1, 1));
		for (int i = 0; i < transforms.Length; i++)
		{
			// A one-mesh array serves every copy; a per-copy array gives copy i its own mesh.
			int meshIndex = Mathf.Min(i, meshes.Length - 1);
			CombineInstance poL = new CombineInstance();
			if (mirror != null && mirror[i] > 0)
			{
				poL.mesh = mirrorMesh;
			}
			else
				poL.mesh = meshes[meshIndex];
			
			poL.transform = transforms[i] * offset;
			if (_currGeom != null && _currGeom.isBillboard)
			{
				poL.transform = Matrix4x4.TRS(getPositionFromTransforms(i), Quaternion.Euler(270, 0, 0), Vector3.one);
			}
			
			// With mirror values the meshes are unscaled, so scale goes into the matrix; x takes
			// its absolute value because mirroring is already in mirrorMesh.
			if (mirror != null)
				poL.transform *= Matrix4x4.Scale(new Vector3(Mathf.Abs(scaleVecs[i].x), scaleVecs[i].y, scaleVecs[i].z));

			// With 3000-vertex copies and an 8000 limit, the third copy brings the total to 9000,
			// so the first two are closed and the count restarts at 3000.
			verts += meshes[meshIndex].vertexCount;
			// When adding this copy would pass the vertex limit, the collected batch is closed
			// first and this copy starts the next one, so the count restarts at its own vertices.
			// An empty batch is never closed.
			if (verts > maxVerCount && cInstance.Count > 0)
			{
				arr.Add(cInstance.ToArray(typeof (CombineInstance)));
				y.Add(yFlag);
				yFlag = false;
				cInstance.Clear();
				verts = meshes[meshIndex].vertexCount;
				sublist++;
			}
			// Set after any batch close, so the current copy marks its own batch; a height of
			// 0.005 gives 5 < 10.
			yFlag |= getPositionFromMatrix(transforms[i]).y * 1000 < 10f;

			cInstance.Add(poL);
		}

		arr.Add(cInstance.ToArray(typeof (CombineInstance)));
		y.Add(yFlag);
		Mesh[] rM = new Mesh[arr.Count];
		mirrorOnGround = (bool[]) y.ToArray(typeof (bool));
		sublist = 0;
		foreach (CombineInstance[] cA in arr)
		{
			rM[sublist] = PresSymbolCombineUtility.Combine(cA, false);
			rM[sublist].name = meshes[0].name + "_" + sublist;
			sublist++;
		}

		DestroyImmediate(mirrorMesh, true);
		return rM;
	}
	
	/// <summary>
	/// When instantiate is false the given mesh itself is changed; mirrored scales also get
	/// reversed triangles, and normals and bounds are recalculated.
	/// </summary>
	Mesh getScaledMesh(Mesh mesh, bool instantiate, Vector3 scale)
	{
		Mesh newMesh;
		if (instantiate)
			newMesh = Instantiate(mesh) as Mesh;
		else
			newMesh = mesh;

		bool shadowMesh = mesh.name.ToLower().StartsWith("shd_occlusion");
		Vector3 scaleVec = scale;
		Vector3[] vertices = newMesh.vertices;
		int n = vertices.Length;
		for (int i = 0; i < n; i++)
		{
			// Shadow meshes (name starting with shd_occlusion, any case) keep z at 1, and vertices
			// above 0.5 are raised by scale.z - 1, so with scale.z 3 a top at 1 moves to 3 while
			// the base stays. Since scale.z is overwritten, the mirror test below sees z as 1 for
			// these meshes.
			if (shadowMesh) // ignore Z values on shadow
				scale.z = 1;
			vertices[i] = Vector3.Scale(vertices[i], scale);
			if (shadowMesh && vertices[i].z > 0.5f) // extend shadow while scaling
				vertices[i].z += (scaleVec.z - 1); //remove base scaling
		}

		newMesh.vertices = vertices;
		if (getMirrorValue(scale) > 0)
		{
			invertMesh(newMesh);
		}

		newMesh.RecalculateNormals();
		newMesh.RecalculateBounds();

		return newMesh;
	}

	void invertMesh(Mesh m)
	{
		//inverting triangles
		int[] tris = m.GetTriangles(0);
		// Reversing the index list flips each triangle's winding so faces stay outward after a
		// negative scale; only submesh 0 is changed.
		Array.Reverse(tris);
		m.SetTriangles(tris, 0);
	}

	/// <summary>
	/// Flag bits come from markers in the mesh name: _uvwNONE_LOGO leaves the UVs untouched,
	/// _uvwNONE sets 0x80, and each UvType name found adds its value; the scale comes from the
	/// copy's data row.
	/// </summary>
	void manipulateUVs(Mesh mesh, int transformIndex)
	{
		int logoUV = 0;
		foreach (Enums.UvType uvType in Enum.GetValues(typeof (Enums.UvType)))
		{
			if (mesh.name.Contains("_uvwNONE_LOGO"))
				return;
			if (mesh.name.Contains("_uvwNONE"))
				logoUV = 0x80;
			if (mesh.name.Contains(uvType.ToString()))
				logoUV |= (int) uvType;
		}

		manipulateUVs(mesh, logoUV, getScaleFromData(transformIndex));
	}

	/// <summary>
	/// Flags 0x02 and 0x04 force a projection plane, 0x08 selects multilogo sizing, 0x10 and 0x20
	/// keep the original uv, and a value of exactly 0x80 leaves uv unwritten; uv2 is always
	/// rewritten.
	/// </summary>
	void manipulateUVs(Mesh mesh, int logoUVType, Vector3 scale)
	{
		//scaling x/y for uvs + mirror shift
		bool isMirrored = getMirrorValue(scale) > 0;
		Vector2[] origUVs = mesh.uv;
		int UVCount = origUVs.Length;
		Vector2[] newUVs = new Vector2[UVCount];
		Vector2[] newUV2s = new Vector2[UVCount];
		Vector2[] logoUVPositions = new Vector2[]{
			new Vector2(0, 0),
			new Vector2(2000, 0),
			new Vector2(3000, 0),
			new Vector2(4000, 0),
			new Vector2(5000, 0),
			new Vector2(6000, 0)
		};

		Vector3[] normals = mesh.normals;
		
		float a = Mathf.Abs(scale.y);
		float b = Mathf.Abs(scale.x);
		float c = Mathf.Abs(scale.z);
		float max = 0f;
		for (int i = 0; i < origUVs.Length; i++)
		{
			// The scaled normal's axes are rotated and made absolute, and its largest component
			// picks the plane; 0x04 wins over 0x02 because it is checked later.
			Vector3 n = Vector3.Scale(normals[i], scale);
			Vector3 n1 = new Vector3(n.y, n.z, n.x); // correct sides
			n = new Vector3(Mathf.Abs(n1.x), Mathf.Abs(n1.y), Mathf.Abs(n1.z)).normalized; //abs values
			max = Mathf.Max(n.y, Mathf.Max(n.x, n.z));
			int uvType = max == n.x ? 0 : max == n.y ? 1 : 2; // 0 = YZ, 1 = XZ, 2 = XY
			if ((logoUVType & 0x02) > 0)
				uvType = 1;
			if ((logoUVType & 0x04) > 0)
				uvType = 0;

			Vector2 origUV = origUVs[i];
			Vector2 currUV = Vector2.zero;
			if (uvType == 0) // YZ, height = Y, width 
			{
				currUV.x = b;
				currUV.y = c;
			}
			else if (uvType == 1)// XZ
			{
				currUV.x = b;
				currUV.y = a;
			}
			else // XY
			{
				currUV.x = a;
				currUV.y = c;
			}

			if ((logoUVType & 0x08) > 0)
			{
				//multilogo
				if (uvType != 1)
				{
					// The width is half of Ramanujan's ellipse-perimeter approximation from a and
					// b; for a = b = 1, h is 0 and the width is π.
					float h = 3 * Mathf.Pow((a - b) / (a + b), 2);
					float result = (a + b) * Mathf.PI * (1 + h / (10 + Mathf.Sqrt(4 - h)));
					currUV = new Vector2(result / 2, c);
				}
				else
					currUV = new Vector2(a, b);
			}
			else if (isMirrored) // mirrored walls
				origUV.x = 1 - origUV.x;

			// Scaling and then adding (1 - size)/2 keeps the range centred on 0.5: with size 2, u
			// from 0 to 1 becomes -0.5 to 1.5.
			Vector2 newUV = Vector2.Scale(origUV, currUV); //vary uvs per mesh
			newUV += (new Vector2(1, 1) - currUV) / 2; //midle on surface 

//multilogo
			if ((logoUVType & 0x20) > 0)
			{
				currUV.y = 1;
				origUV = Vector2.Scale(origUV, currUV);
				origUV += (new Vector2(1, 1) - currUV) / 2;
			}

			if ((logoUVType & 0x20) > 0 || (logoUVType & 0x10) > 0)
				newUVs[i] = origUV;
			else
				newUVs[i] = newUV;
												
			if (isMirrored && uvType == 2)
				n1 *= -1;

//multilogo
			int index = n1[uvType] < 0 ? uvType * 2 : uvType * 2 + 1;
			if ((logoUVType & 0x08) > 0)
			{
				if (uvType == 1)
					index = 1;
				else
					index = 0;
			}
			newUV2s[i] = newUV + logoUVPositions[index];
		}

		if (!logoUVType.Equals(0x80))
			mesh.uv = newUVs;
		mesh.uv2 = newUV2s;
	}
	
	/// <summary>
	/// LOD 2 mesh pairs, normal then mirrored, mapped to their base material; only Update draws
	/// them.
	/// </summary>
	private Dictionary<Mesh[], Material> meshMatDic = new Dictionary<Mesh[], Material>();
	/// <summary>
	/// Read once when the component is created; if it is null then, Update never draws.
	/// </summary>
	private Camera cam = FPSWalker.mainCam;

	/// <summary>
	/// Draws the LOD 2 meshes of each copy on LOD_0 for this camera when the copy is no more than 1
	/// unit behind it, within the field-of-view angle and inside the distance bound.
	/// </summary>
	public void Update()
	{
		if (meshMatDic == null || meshMatDic.Count == 0 || transforms.Length == 0)
			return;
		if (cam == null)
			return;
		float maxDepth = cam.farClipPlane + 2;
		for (int i = 0; i < transforms.Length; i++)
		{
			Vector3 pos = cam.transform.InverseTransformPoint(getPositionFromMatrix(transforms[i]));
			if (pos.z < -1f)
				continue;
			pos = new Vector3(pos.x, 0, pos.z + 1f);
			float sqrDist = pos.sqrMagnitude;
			float angle = Quaternion.Angle(Quaternion.identity, Quaternion.LookRotation(pos));
			if (angle > cam.fieldOfView)
			{
				continue;
			}

			// The bound grows with the angle: at angle 0 with a far plane of 1000 it is 1002, so
			// copies nearer than that are drawn.
			float sqrMinDist = Mathf.Pow(maxDepth, 2) + Mathf.Pow(maxDepth * Mathf.Tan(Mathf.Deg2Rad * angle / 2) * cam.aspect, 2);
			if (sqrDist < sqrMinDist)
			{
				foreach (KeyValuePair<Mesh[], Material> meshMatPair in meshMatDic)
				{
					// mirrorValues[i] picks the normal or mirrored mesh of the pair, and the
					// copy's scale is applied here because these meshes are unscaled copies.
					Graphics.DrawMesh(meshMatPair.Key[mirrorValues[i]],
						transforms[i] * Matrix4x4.Scale(scaleVecs[i]), meshMatPair.Value, (int) Enums.Layers.LOD_0, cam);
				}
			}
		}
	}

	public override void destroyPO()
	{
		base.destroyPO();
	}
}
