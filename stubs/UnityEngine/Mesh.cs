// Stand-in of Unity's engine (not Unity's code): Mesh, MeshFilter, Renderer, MeshRenderer, CombineInstance.
using System;
using System.Linq;

namespace UnityEngine
{
	/// <summary>Arrays are stored as given copies and never changed in place, so clones may share them.</summary>
	public sealed class Mesh : Object
	{
		internal Vector3[] verts = new Vector3[0], norms = new Vector3[0];
		internal Vector2[] uvs = new Vector2[0], uvs2 = new Vector2[0];
		internal Color[] cols = new Color[0];
		internal int[][] subs = new int[0][];
		Bounds box;
		/// <summary>The MeshFilter whose `mesh` made this instance copy.</summary>
		internal MeshFilter owner;

		static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }
		public Vector3[] vertices { get { return Copy(verts); } set { verts = Copy(value); RecalculateBounds(); } }
		public Vector3[] normals { get { return Copy(norms); } set { norms = Copy(value); } }
		public Vector2[] uv { get { return Copy(uvs); } set { uvs = Copy(value); } }
		public Vector2[] uv2 { get { return Copy(uvs2); } set { uvs2 = Copy(value); } }
		public Color[] colors { get { return Copy(cols); } set { cols = Copy(value); } }
		/// <summary>All submeshes one after the other; setting makes one submesh.</summary>
		public int[] triangles { get { return subs.SelectMany(s => s).ToArray(); } set { subs = new[] { Copy(value) }; } }
		public int vertexCount { get { return verts.Length; } }
		public int subMeshCount
		{
			get { return subs.Length; }
			set { int[][] a = new int[value][]; for (int i = 0; i < value; i++) a[i] = i < subs.Length ? subs[i] : new int[0]; subs = a; }
		}
		public int[] GetTriangles(int submesh) { return Copy(subs[submesh]); }
		public void SetTriangles(int[] tris, int submesh)
		{
			// A submesh index past the end grows subMeshCount here to take it, unlike Unity, which
			// reports an out-of-bounds error and leaves the mesh as it was.
			if (submesh >= subs.Length) subMeshCount = submesh + 1;
			int[][] a = (int[][])subs.Clone(); a[submesh] = Copy(tris); subs = a;
		}
		public Bounds bounds { get { return box; } }
		public void RecalculateBounds()
		{
			if (verts.Length == 0) { box = new Bounds(Vector3.zero, Vector3.zero); return; }
			Vector3 lo = verts[0], hi = verts[0];
			foreach (Vector3 v in verts) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
			box = new Bounds((lo + hi) * 0.5f, hi - lo);
		}
		/// <summary>Each vertex gets the sum of its triangles' area-weighted face normals (clockwise fronts), normalised.</summary>
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[verts.Length];
			foreach (int[] t in subs)
				for (int i = 0; i + 2 < t.Length; i += 3)
				{
					Vector3 f = Vector3.Cross(verts[t[i + 1]] - verts[t[i]], verts[t[i + 2]] - verts[t[i]]);
					n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
				}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			norms = n;
		}
		public void Clear()
		{
			verts = new Vector3[0]; norms = new Vector3[0]; uvs = new Vector2[0]; uvs2 = new Vector2[0]; cols = new Color[0];
			subs = new int[0][]; box = new Bounds(Vector3.zero, Vector3.zero);
		}
		internal Mesh Copy()
		{
			return new Mesh { name = name, verts = verts, norms = norms, uvs = uvs, uvs2 = uvs2, cols = cols, subs = subs, box = box };
		}
		internal override Object CloneForInstantiate() { return Copy(); }

		/// <summary>Plane: 10 x 10 units in XZ facing +y, 11 x 11 vertices. Sphere: radius 0.5. Cube (and the rest): 1 unit.</summary>
		internal static Mesh CreatePrimitiveMesh(PrimitiveType type)
		{
			var v = new System.Collections.Generic.List<Vector3>(); var n = new System.Collections.Generic.List<Vector3>();
			var uv = new System.Collections.Generic.List<Vector2>(); var t = new System.Collections.Generic.List<int>();
			if (type == PrimitiveType.Plane || type == PrimitiveType.Sphere)
			{
				bool plane = type == PrimitiveType.Plane;
				int rows = plane ? 10 : 12, cols = plane ? 10 : 16;
				for (int i = 0; i <= rows; i++)
					for (int j = 0; j <= cols; j++)
					{
						double th = Math.PI * i / rows, ph = 2 * Math.PI * j / cols;
						Vector3 p = plane ? new Vector3(j - 5f, 0, i - 5f)
							: new Vector3((float)(Math.Sin(th) * Math.Cos(ph)), (float)Math.Cos(th), (float)(Math.Sin(th) * Math.Sin(ph))) * 0.5f;
						v.Add(p); n.Add(plane ? Vector3.up : p * 2f);
						uv.Add(new Vector2((float)j / cols, plane ? (float)i / rows : 1f - (float)i / rows));
					}
				for (int i = 0; i < rows; i++)
					for (int j = 0; j < cols; j++)
					{
						int a = i * (cols + 1) + j, b = a + 1, c = a + cols + 1, d = c + 1;
						// Plane rows go along +z, sphere rows go down from the top: both clockwise seen from outside.
						t.AddRange(plane ? new[] { a, c, d, a, d, b } : new[] { a, b, c, b, d, c });
					}
			}
			else
			{
				// Every primitive type other than Plane and Sphere gets this 24-vertex cube,
				// unlike Unity, where the quad, capsule and cylinder primitives have shapes of
				// their own.
				Vector3[] faces = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
				foreach (Vector3 f in faces)
				{
					Vector3 t1 = f.y != 0 ? Vector3.forward : Vector3.up, t2 = Vector3.Cross(f, t1);
					int k = v.Count;
					for (int c = 0; c < 4; c++)
					{
						float s1 = c % 2 == 0 ? -0.5f : 0.5f, s2 = c < 2 ? -0.5f : 0.5f;
						v.Add(f * 0.5f + t1 * s1 + t2 * s2); n.Add(f); uv.Add(new Vector2(s1 + 0.5f, s2 + 0.5f));
					}
					t.AddRange(new[] { k, k + 3, k + 2, k, k + 1, k + 3 });
				}
			}
			Mesh m = new Mesh { name = type.ToString() };
			m.vertices = v.ToArray(); m.normals = n.ToArray(); m.uv = uv.ToArray(); m.triangles = t.ToArray();
			return m;
		}
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	}

	public class MeshFilter : Component
	{
		Mesh shared;
		public Mesh sharedMesh { get { return shared; } set { shared = value; } }
		/// <summary>The first read makes this filter's own copy of the shared mesh, as Unity does.</summary>
		public Mesh mesh
		{
			get
			{
				if (shared == null || shared.owner == this) return shared;
				// The copy keeps the shared mesh's name, unlike Unity, whose instance copy gets "
				// Instance" added to its name.
				shared = shared.Copy();
				shared.owner = this;
				return shared;
			}
			set { shared = value; }
		}
	}

	public class Renderer : Component
	{
		Material[] mats = new Material[0];
		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;

		public Material sharedMaterial
		{
			get { return mats.Length > 0 ? mats[0] : null; }
			set { Material[] a = mats.Length > 0 ? (Material[])mats.Clone() : new Material[1]; a[0] = value; mats = a; }
		}
		public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = value == null ? new Material[0] : (Material[])value.Clone(); } }
		/// <summary>The first read makes this renderer's own copy of the material, as Unity does.</summary>
		public Material material
		{
			get
			{
				Material m = sharedMaterial;
				if (m == null || m.owner == this) return m;
				sharedMaterial = m = new Material(m) { owner = this };
				return m;
			}
			set { sharedMaterial = value; if (value != null) value.owner = this; }
		}
		public Material[] materials
		{
			get
			{
				Material[] a = (Material[])mats.Clone();
				for (int i = 0; i < a.Length; i++) if (a[i] != null && a[i].owner != this) a[i] = new Material(a[i]) { owner = this };
				mats = a;
				return (Material[])a.Clone();
			}
			set { sharedMaterials = value; foreach (Material m in mats) if (m != null) m.owner = this; }
		}
		/// <summary>World axis-aligned bounds of the MeshFilter's mesh.</summary>
		public Bounds bounds
		{
			get
			{
				MeshFilter mf = GetComponent<MeshFilter>();
				if (mf == null || mf.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds b = mf.sharedMesh.bounds;
				Matrix4x4 m = transform.localToWorldMatrix;
				Bounds w = new Bounds(m.MultiplyPoint3x4(b.min), Vector3.zero);
				for (int i = 1; i < 8; i++)
					w.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z)));
				return w;
			}
		}
	}

	public class MeshRenderer : Renderer { }
}
