/*
 * Prepares a mesh for a billboard shader and keeps that shader fed with the camera offset.
 * initialize runs setVertColor, which copies the material, writes scale and pivot vectors into it,
 * and turns the vertices into world orientation with y and z swapped, storing each unswapped
 * vertex plus the pivot offset as its color. Update then sends the camera-minus-object vector
 * every frame, and OnDisable and OnEnable switch the material between fixed values and the stored
 * ones.
 */
using UnityEngine;
public class Billboard1 : APresenterSymbolScript {
    Quaternion origRot;
    Vector4 shaderScale;
    Vector3 shaderPivotOffset;
    public bool YAxisOnly = true;
    public override void initialize()
    {
        setVertColor();
    }
    void Awake()
    {
    }
    public void Start()
    {
    }
    /**
     * @link http://forum.unity3d.com/threads/make-billboards-axis-aligned-using-shader.142879/#post-2031396
     */
    public bool setVertColor()
    {
        Mesh mesh = GetComponent<MeshFilter>().mesh;
        // Each bounds dimension is raised to at least 1 so invSize never divides by zero; e.g.
        // size (0,2,0.5) becomes (1,2,1), then (1,1,2) after the y/z swap.
        Vector3 size = Vector3.Max(Vector3.one, mesh.bounds.size);
        size = new Vector3(size.x, size.z, size.y);
        Vector3 invSize = new Vector3(1f / size.x, 1f / size.y, 1f / size.z);
        Vector3 scale = transform.rotation * Vector3.Scale(transform.localScale, size);
        Vector3 pivotOffset = Vector3.one * 0.5f - transform.rotation * mesh.bounds.center;

        // A new material copied from the shared one is assigned, so these writes and those in
        // Update do not change the original material.
        var r = new Material(renderer.sharedMaterial);
        shaderScale = new Vector4(scale.x, scale.y, scale.z, 1);
        shaderPivotOffset = pivotOffset;
        r.SetVector("_Scale", shaderScale);
        r.SetVector("_Distance", Vector4.one * 1000);
        r.SetVector("_PivotOffset", pivotOffset);
        renderer.sharedMaterial = r;
        Debug.Log("pivotOffset  " + pivotOffset);
        // The scale now lives in _Scale, so the transform is reset to unit scale before m is read;
        // m then carries rotation, and MultiplyVector ignores its translation.
        transform.localScale = Vector3.one;
        Vector3[] vertices = mesh.vertices;
        Color[] colors = new Color[vertices.Length];
        Matrix4x4 m = transform.localToWorldMatrix;
        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i] = (m.MultiplyVector(Vector3.Scale(invSize, vertices[i])));
            colors[i] = (Vector4)(vertices[i] + pivotOffset);
            colors[i].a = 1;
            vertices[i] = new Vector3(vertices[i].x, vertices[i].z, vertices[i].y);
        }
        mesh.colors = colors;
        mesh.vertices = vertices;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return true;
    }
    public static Quaternion roundRotation(Quaternion q)
    {
        return Quaternion.Euler(Billboard1.roundEuler(q.eulerAngles));
    }
    public static Vector3 roundEuler(Vector3 vec)
    {
        Vector3 tVec = vec / 90.0f;
        for (int i = 0; i < 3; ++i)
        {
            // E.g. 135 degrees gives 1.5, floored to 1, so the result is 90.
            tVec[i] = Mathf.Floor(tVec[i]) * (tVec[i] < 0 ? -1 : 1);
        }
        return tVec * 90.0f;
    }
    void Update()
    {
        if (enabled) renderer.sharedMaterial.SetVector("_Distance", Camera.main.transform.position - transform.position);
    }
    void OnEnable()
    {
        // Puts back the values setVertColor computed; zero until it has run.
        if (shaderScale != Vector4.zero)
        {
            renderer.sharedMaterial.SetVector("_Scale", shaderScale);
            renderer.sharedMaterial.SetVector("_PivotOffset", shaderPivotOffset);
        }
    }
    void OnDisable()
    {
        // These put fixed values back into the shared material when disabled; OnEnable puts the
        // computed ones back.
        renderer.sharedMaterial.SetVector("_Scale", Vector4.one);
        renderer.sharedMaterial.SetVector("_PivotOffset", Vector3.one);
    }
}
