/*
 * Draws many copies of one symbol at positions from per-instance data rows, either as a single
 * combined billboard mesh or through the base symbol path. For names starting with SP_BB, Init
 * bakes the source child mesh and moves its orientation into a shared material, then merges one
 * copy per row into one mesh. On camera movement, Update sends the camera offset to the shader and
 * starts a coroutine. That coroutine re-sorts instances back to front and rewrites the triangle
 * order. For SP_AREA, the object's height follows the texture aspect ratio. Colliders are turned
 * off while the camera turns and back on with a left click.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PresenterSpecialObject : PresenterSymbolObject {

    //Billboard variables
    private bool isBillboard = false;
    private Mesh combinedBbMesh, combinedBbColliderMesh, billboardMesh;
    /// <summary>
    /// One row per instance: [instance index, 0, x*10, y*10, z*10, vertex count, then the source
    /// mesh's triangle indices]. Sorting reorders these rows.
    /// </summary>
    private int[][] iArray;
    private Material material_bb;
    /// <summary>
    /// Lets a texture change rescale the area only once between resets.
    /// </summary>
    private bool first = true;
    private Quaternion origRot;
    /// <summary>
    /// Stops a new sort from starting while one is still running, since they share iArray and the
    /// comparer's distance cache.
    /// </summary>
    private bool isSorting = false;
    private IntArrayComparer iSort = new IntArrayComparer();
    private bool optimize = true;
    /// <summary>
    /// Upper bound on how many times the sort coroutine yields per pass.
    /// </summary>
    private int optimizeval = 4;

    //hier wird das Init der Basisklasse ausgeführt., nachdem PresenterSymbol fully initialized wurde
    public IEnumerator Init(GameObject _go, float[][] data) {
        this.floatArray = data;

        // setVertColor must run before createCombinedMeshes and the transform loop, because it
        // assigns material_bb, which both read.
        if (_go.name.StartsWith("SP_BB")) {
            isBillboard = true;
            billboardMesh = setVertColor(_go.transform.GetChild(0).gameObject);
            createCombinedMeshes(billboardMesh);
            Destroy(_go, 0.1f);

            transforms = new Matrix4x4[data.Length];
            for (int i = 0; i < data.Length; i++) {
                transforms[i] = Matrix4x4.TRS(getPositionFromData(i), Quaternion.identity, (Vector3)material_bb.GetVector("_Scale"));
            }
        } else {
            yield return StartCoroutine(base.Init(_go, data));

            if (presenterSymbol.name.StartsWith("SP_AREA")) {
                PRES_Material pres_mat = presenterSymbol.GeomList[0].P_Material;
                pres_mat.matChangedEvent += Area_materialChanged;

                transform.localScale = new Vector3(1f, 10f, 1f);
            } else if (presenterSymbol.name.StartsWith("SP_SIL")) {
                isBillboard = true;
            }
        }
    }

    /// <summary>
    /// A reset puts the height back to 10 and allows one new rescale. The first textureChanged
    /// after that sets the height from the aspect ratio. With aspect 2 and a scale x/z of 1, height
    /// = 0.5 * PI ≈ 1.571.
    /// </summary>
    public void Area_materialChanged(PRES_Material material, string fkt) {
        if (fkt == "reset") {
            transform.localScale = new Vector3(transform.localScale.x, 10f, transform.localScale.z);
            first = true;
        } else if (fkt == "textureChanged") {
            if (!first) return;
            float imgAspectRatio = material.DnDTexture.ImgAspectRatio;
            Vector3 scaleVec = getScaleFromData(0);
            float height = 1f / imgAspectRatio * Mathf.PI * scaleVec.x / scaleVec.z;
            transform.localScale = new Vector3(1f, height, 1f);
            first = false;
        }

    }
    //Überschreibne der Meshes Methode
    public override void updateMeshes(float[][] data) {

        // A baked billboard mesh marks the billboard path. The base class handles every other
        // case.
        if (billboardMesh != null) {
            // Null data removes each child mesh and its object. Other data replaces the rows and
            // builds a new combined child.
            if (data == null) {
                MeshFilter mf;
                Component[] mfa = GetComponentsInChildren(typeof(MeshFilter));

                for (int i = 0; i < mfa.Length; i++) {
                    mf = (MeshFilter)mfa[i];

                    DestroyImmediate(mf.sharedMesh, true);
                    DestroyImmediate(mf.mesh, true);
                    DestroyImmediate(mf.gameObject, true);
                }
            } else {
                floatArray = data;
                createCombinedMeshes(billboardMesh);
            }
        } else {
            base.updateMeshes(data);
        }


    }

    /// <summary>
    /// Billboard objects build their combined mesh in createCombinedMeshes(Mesh), so the base build
    /// is skipped for them.
    /// </summary>
    public override void createCombinedMeshes(PresenterSymbol ps, bool isUpdate) {
        if (billboardMesh != null) {
            return;
        }
        base.createCombinedMeshes(ps, isUpdate);

    }

    private void createCombinedMeshes(Mesh m) {
        List<GameObject> list = new List<GameObject>();

        //CombineInstance Array mit Index der BillboardMeshes
        CombineInstance[] cis = new CombineInstance[floatArray.Length];
        iArray = new int[cis.Length][];

        int floatIndex = 0;
        for (int i = 0; i < floatArray.Length; i++) {
            cis[floatIndex] = new CombineInstance();
            Vector3 pos = getPositionFromData(floatIndex);
            cis[floatIndex].transform = Matrix4x4.TRS(pos, Quaternion.identity, Vector3.one);
            cis[floatIndex].mesh = m;

            // Positions are stored in tenths and truncated to int for the distance sort. For
            // example, x = 1.27 becomes 12.
            iArray[floatIndex] = new int[]{ floatIndex, 0, (int)(pos.x * 10f), (int)(pos.y * 10f), (int)(pos.z * 10f), m.vertices.Length};

            //Triangle Indicies anhängen
            int curLength = iArray[floatIndex].Length;
            // Each row carries its own copy of the triangle indices. Sorting can then rebuild the
            // index buffer as index + instance * vertexCount without reading the mesh again.
            Array.Resize(ref iArray[floatIndex], curLength + m.triangles.Length);
            for (int j = 0, ti = curLength; ti < iArray[floatIndex].Length; ti++, j++) {
                iArray[floatIndex][ti] = m.triangles[j];
            }

            floatIndex++;
        }


        GameObject combineChild = new GameObject();
        combineChild.name = "_combined";
        combineChild.transform.parent = gameObject.transform;
        combineChild.transform.localPosition = Vector3.zero;
        combineChild.transform.localEulerAngles = Vector3.zero;
        combineChild.transform.localScale = Vector3.one;

        MeshFilter meshFilter = combineChild.AddComponent<MeshFilter>();

        combinedBbMesh = PresSymbolCombineUtility.Combine(cis, false);
        meshFilter.sharedMesh = combinedBbMesh;
        MeshRenderer meshRenderer = combineChild.AddComponent<MeshRenderer>();
        meshRenderer.sharedMaterial = material_bb;
        list.Add(combineChild);

    }

    /// <summary>
    /// Only SP_BB and SP_SIL objects react. The camera deltas come from FPSWalker each frame.
    /// </summary>
    void Update() {
        if (!isBillboard) return;
        if (!Mathf.Approximately(FPSWalker.sqEuler,0f)) camRotChanged();
        if (!Mathf.Approximately(FPSWalker.sqDist, 0f))  camPosChanged();

        //Für Collider Enabling bei MouseClick
        if (Input.GetMouseButtonDown(0)) {
            MeshCollider[] cola = GetComponentsInChildren<MeshCollider>();
            for (int n = 0; n < cola.Length; n++) {
                MeshCollider col = cola[n];
                col.enabled = true;
            }
        }

    }

    private void camPosChanged() {
        if (billboardMesh != null) {

            // Only transparent billboards need back-to-front ordering. Opaque ones skip the sort.
            if (material_bb.GetTag("RenderType", false) == "Transparent" && !isSorting) {
                StartCoroutine(sort());
            }
        }
    }

    private void camRotChanged() {
        if (billboardMesh != null) {
            // Billboard orientation is done in the shader from this camera offset. Other objects
            // rotate their combined meshes about z by the camera yaw plus 180.
            material_bb.SetVector("_Distance", FPSWalker.camPosition - transform.position);
        } else {
            foreach (Mesh[] meshes in MeshList) {
                PresSymbolCombineUtility.rotateCombinesInMesh(meshes[0], transforms, meshes[1], Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0f, 0f, FPSWalker.mainCam.transform.eulerAngles.y + 180f), Vector3.one));
            }
        }

        MeshCollider[] cola = GetComponentsInChildren<MeshCollider>();
        for (int i = 0; i < cola.Length; i++) {
            MeshCollider col = cola[i];
            col.enabled = false;
        }
    }

    IEnumerator sort() {
        Mesh mesh = combinedBbMesh;
        isSorting = true;
        int[] tris = mesh.triangles;
        int index = 0;

        // A fresh array clears the cached distances so every sort uses the current camera
        // position.
        iSort.distArray = new float[iArray.Length];       
        // Sorts by descending squared distance, so the farthest instances are drawn first.
        Array.Sort<int[]>(iArray, iSort);
        int ial = iArray.Length;

        // Clamping to the entry count keeps ial / optimize at least 1 whenever there are
        // entries; the field keeps its value for later sorts. With 100 entries and a value of 4,
        // the coroutine yields after every 25 instances.
        int optimize = Mathf.Min(ial, optimizeval);
        for (int i = 0; i < ial; i++) {
            int v = iArray[i][0];
            int offset = iArray[i][5];
            int jlen = iArray[i].Length;
            for (int j = 6; j < jlen; j++) {
                // Shifts each local triangle index by the instance's vertex block. With 4 vertices
                // per copy, instance 3's index 2 becomes 14.
                tris[index] = iArray[i][j] + (v*offset);
                index++;
            }
            // Yields about optimize times per pass, spreading the rewrite across frames. The mesh
            // is updated only once the loop finishes.
            if ((i % (ial /optimize)) == 0) {
                yield return 0;
            }
        }
        mesh.triangles = tris;
        isSorting = false;
    }


    private Mesh setVertColor(GameObject go) {


        // The shared mesh is changed in place, so every user of that mesh sees the baked vertices
        // and colors.
        Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;


        go.transform.localEulerAngles = (transform.rotation * new Vector3(270f, 180f, 0f));
        go.transform.parent.localEulerAngles = Vector3.zero;

        origRot = go.transform.rotation;
        //Rotation wird auf relativ gerundeten wert reduziert
        Quaternion rotation = roundRotation(origRot);
        go.transform.localRotation = rotation;

        // Each size is clamped to at least 1, and then y and z are swapped. Bounds of (0.5, 2, 3)
        // give dim (1, 3, 2) and normScale (1, 1/3, 0.5).
        Vector3 dim = Vector3.Max(Vector3.one, mesh.bounds.size);
        dim = new Vector3(dim.x, dim.z, dim.y);
        Vector3 normScale = new Vector3(1f / dim.x, 1f / dim.y, 1f / dim.z);
        Vector3 scale = go.transform.rotation * Vector3.Scale(go.transform.localScale, dim);
        Vector3 offset = (Vector3.one * 0.5f) - (go.transform.rotation * mesh.bounds.center);

        //Transferieren der Variablen auf das Material
        material_bb = go.renderer.sharedMaterial;
        // Looks the shader up again by its own name and puts it back on the material. Scale, a
        // distant initial camera offset and the pivot offset are then stored for it.
        material_bb.shader = Shader.Find(go.renderer.sharedMaterial.shader.name);
        material_bb.SetVector("_Scale", new Vector4(scale.x, scale.y, scale.z, 1f));
        material_bb.SetVector("_Distance", Vector4.one * 1000);
        material_bb.SetVector("_PivotOffset", offset);

        go.transform.localScale = Vector3.one;
        Vector3[] verts = mesh.vertices;
        Color[] colors = new Color[verts.Length];
        Matrix4x4 matrix = go.transform.localToWorldMatrix;
        for (var i = 0; i < verts.Length; i++) {
            // MultiplyVector applies rotation and scale but not translation, so vertices stay
            // around the pivot. Each color is the vertex shifted by the pivot offset, with alpha
            // forced to 1.
            verts[i] = matrix.MultiplyVector(Vector3.Scale(normScale, verts[i]));
            colors[i] = (Vector4)(verts[i] + offset);
            colors[i].a = 1f;
        }


        mesh.colors = colors;
        mesh.vertices = verts;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        //vorhander BB - Vererbung wird aufgelöst
        transform.rotation = Quaternion.Euler(origRot.eulerAngles - go.transform.rotation.eulerAngles);

        return mesh;
    }

    public static Quaternion roundRotation(Quaternion q) {
        return Quaternion.Euler(roundEuler(q.eulerAngles));
    }

    /// <summary>
    /// Each angle is divided by 90, floored and then multiplied by its sign. 135 gives 90, while
    /// -135 gives floor(-1.5) = -2, times -1, which is 180.
    /// </summary>
    public static Vector3 roundEuler(Vector3 vec) {
        Vector3 newRot = vec / 90f;
        for (int i = 0; i < 3; i++) {
            newRot[i] = Mathf.Floor(newRot[i]) * (newRot[i] < 0 ? -1 : 1);
        }
        return newRot * 90f;
    }


	public override void destroyPO()
	{
		base.destroyPO ();
	}

    private class IntArrayComparer : IComparer<int[]> {
        public float[] distArray;

        /// <summary>
        /// Distances are cached per instance index for the length of one sort. The comparison is y
        /// against x, so larger squared distances sort first and equal ones compare as 0.
        /// </summary>
        public int Compare(int[] x, int[] y) {
            Vector3 camPosition = FPSWalker.camPosition;
            //squared-dist needed (more efficient); * 10 because of integer
            if (distArray[x[0]] == 0) distArray[x[0]] = ((x[2] - camPosition.x * 10) * (x[2] - camPosition.x * 10) + (x[3] - camPosition.y * 10) * (x[3] - camPosition.y * 10) + (x[4] - camPosition.z * 10) * (x[4] - camPosition.z*10));
            if (distArray[y[0]] == 0) distArray[y[0]] = ((y[2] - camPosition.x * 10) * (y[2] - camPosition.x * 10) + (y[3] - camPosition.y * 10) * (y[3] - camPosition.y * 10) + (y[4] - camPosition.z * 10) * (y[4] - camPosition.z*10));
            return distArray[y[0]].CompareTo(distArray[x[0]]);
        }
    }


}
