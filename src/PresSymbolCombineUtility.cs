using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Merges mesh instances into one mesh, instance after instance, so instance i's vertices and
/// triangles start at i times the counts of its source mesh.
/// </summary>
public static class PresSymbolCombineUtility {

	/// <summary>
	/// Vertices and normals are moved by each instance's transform; uv, uv2 and colours are kept.
	/// generateStrips is not supported: the result is always a plain triangle list.
	/// </summary>
	public static Mesh Combine(CombineInstance[] combines, bool generateStrips) {
		List<Vector3> verts = new List<Vector3>(), normals = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>(), uv2 = new List<Vector2>();
		List<Color> colors = new List<Color>();
		List<int> tris = new List<int>();
		foreach (CombineInstance ci in combines) {
			Mesh m = ci.mesh;
			int offset = verts.Count;
			foreach (Vector3 v in m.vertices) verts.Add(ci.transform.MultiplyPoint3x4(v));
			foreach (Vector3 n in m.normals) normals.Add(ci.transform.MultiplyVector(n).normalized);
			uv.AddRange(m.uv);
			uv2.AddRange(m.uv2);
			colors.AddRange(m.colors);
			foreach (int t in m.triangles) tris.Add(t + offset);
		}
		Mesh mesh = new Mesh();
		mesh.vertices = verts.ToArray();
		// A channel is kept only when every instance had it.
		if (normals.Count == verts.Count) mesh.normals = normals.ToArray();
		if (uv.Count == verts.Count) mesh.uv = uv.ToArray();
		if (uv2.Count == verts.Count) mesh.uv2 = uv2.ToArray();
		if (colors.Count == verts.Count) mesh.colors = colors.ToArray();
		mesh.triangles = tris.ToArray();
		if (normals.Count != verts.Count) mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}

	/// <summary>
	/// Rewrites instance i's copy of refMesh in combined as refMesh turned by rotation in the
	/// instance's own frame, then placed by transforms[i].
	/// </summary>
	public static void rotateCombinesInMesh(Mesh combined, Matrix4x4[] transforms, Mesh refMesh, Matrix4x4 rotation) {
		Vector3[] refVerts = refMesh.vertices, refNormals = refMesh.normals;
		Vector3[] verts = combined.vertices, normals = combined.normals;
		int count = refVerts.Length;
		int instances = Mathf.Min(verts.Length / count, transforms.Length);
		bool withNormals = refNormals.Length == count && normals.Length == verts.Length;
		for (int i = 0; i < instances; i++) {
			Matrix4x4 mx = transforms[i] * rotation;
			for (int j = 0; j < count; j++) {
				verts[i * count + j] = mx.MultiplyPoint3x4(refVerts[j]);
				if (withNormals) normals[i * count + j] = mx.MultiplyVector(refNormals[j]).normalized;
			}
		}
		combined.vertices = verts;
		if (withNormals) combined.normals = normals;
		combined.RecalculateBounds();
	}
}
