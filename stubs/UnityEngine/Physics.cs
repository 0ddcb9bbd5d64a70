// Stand-in of Unity's engine (not Unity's code): ray casts against colliders, and the character controller.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public int triangleIndex;
		public Vector2 textureCoord, textureCoord2;
		public Collider collider;
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public static class Physics
	{
		/// <summary>Without a mask Unity leaves out layer 2 ("Ignore Raycast").</summary>
		public static bool Raycast(Ray ray, float distance)
		{
			RaycastHit hit;
			return Raycast(ray, out hit, distance, ~(1 << 2));
		}
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask)
		{
			return Cast(ray, out hit, distance, c => (layerMask & (1 << c.gameObject.layer)) != 0);
		}

		/// <summary>Nearest hit among enabled colliders of active scene objects that pass the filter.</summary>
		internal static bool Cast(Ray ray, out RaycastHit hit, float distance, Func<Collider, bool> accept)
		{
			hit = default(RaycastHit);
			bool found = false;
			foreach (Collider c in Collider.Live())
			{
				RaycastHit h;
				if (!c.enabled || !c.gameObject.activeInHierarchy || !accept(c) || !c.Raycast(ray, out h, distance)) continue;
				hit = h; distance = h.distance; found = true;
			}
			return found;
		}
	}

	public class Collider : Component
	{
		static readonly List<Collider> registry = new List<Collider>();
		public Collider() { registry.Add(this); }
		internal override void OnDestroyInternal() { registry.Remove(this); }
		internal static Collider[] Live() { registry.RemoveAll(c => c.destroyed); return registry.ToArray(); }

		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		/// <summary>Tests this collider alone; the hit is the nearest one within maxDistance.</summary>
		public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
		{
			hit = default(RaycastHit);
			Matrix4x4 w2l = transform.worldToLocalMatrix;
			Vector3 o = w2l.MultiplyPoint3x4(ray.origin), d = w2l.MultiplyVector(ray.direction);
			// World and local ray share the parameter, so it is the distance along the unit world direction.
			if (!LocalHit(o, d, maxDistance, ref hit)) return false;
			hit.collider = this;
			hit.distance = Mathf.Max(hit.distance, 0f);
			hit.point = ray.origin + ray.direction * hit.distance;
			if (Vector3.Dot(hit.normal, ray.direction) > 0) hit.normal = -hit.normal;
			return true;
		}
		internal virtual bool LocalHit(Vector3 o, Vector3 d, float max, ref RaycastHit hit) { return false; }

		/// <summary>World bounds of local points.</summary>
		internal Bounds WorldBounds(IEnumerable<Vector3> local)
		{
			Matrix4x4 m = transform.localToWorldMatrix;
			Bounds b = new Bounds(transform.position, Vector3.zero);
			bool first = true;
			foreach (Vector3 p in local)
			{
				Vector3 w = m.MultiplyPoint3x4(p);
				if (first) b = new Bounds(w, Vector3.zero); else b.Encapsulate(w);
				first = false;
			}
			return b;
		}
	}

	public class MeshCollider : Collider
	{
		Mesh mesh;
		bool meshSet;
		/// <summary>Unset, it takes the MeshFilter's mesh, as Unity does when the collider is added.</summary>
		public Mesh sharedMesh
		{
			get
			{
				if (!meshSet) { MeshFilter mf = GetComponent<MeshFilter>(); if (mf != null && mf.sharedMesh != null) sharedMesh = mf.sharedMesh; }
				return mesh;
			}
			set { mesh = value; meshSet = true; }
		}
		public override Bounds bounds { get { Mesh m = sharedMesh; return m == null ? base.bounds : WorldBounds(m.vertices); } }

		internal override bool LocalHit(Vector3 o, Vector3 d, float max, ref RaycastHit hit)
		{
			Mesh m = sharedMesh;
			if (m == null) return false;
			Vector3[] v = m.vertices;
			int[] t = m.triangles;
			int best = -1; float bu = 0, bv = 0;
			// Front faces only (clockwise seen from the ray), as Unity's mesh colliders; a mirroring transform turns them.
			Matrix4x4 toWorld = transform.localToWorldMatrix;
			bool mirrored = Vector3.Dot(Vector3.Cross(toWorld.GetColumn(0), toWorld.GetColumn(1)), toWorld.GetColumn(2)) < 0;
			for (int i = 0; i + 2 < t.Length; i += 3)
			{
				// Möller-Trumbore.
				Vector3 a = v[t[i]], e1 = v[t[i + 1]] - a, e2 = v[t[i + 2]] - a;
				Vector3 p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				if (mirrored ? det > -1e-12f : det < 1e-12f) continue;
				float inv = 1f / det;
				Vector3 s = o - a;
				float u = Vector3.Dot(s, p) * inv;
				if (u < 0f || u > 1f) continue;
				Vector3 q = Vector3.Cross(s, e1);
				float w = Vector3.Dot(d, q) * inv;
				if (w < 0f || u + w > 1f) continue;
				float dist = Vector3.Dot(e2, q) * inv;
				if (dist < 0f || dist > max) continue;
				max = dist; best = i; bu = u; bv = w;
			}
			if (best < 0) return false;
			int i0 = t[best], i1 = t[best + 1], i2 = t[best + 2];
			Matrix4x4 l2w = transform.localToWorldMatrix;
			Vector3 A = l2w.MultiplyPoint3x4(v[i0]);
			hit.normal = Vector3.Cross(l2w.MultiplyPoint3x4(v[i1]) - A, l2w.MultiplyPoint3x4(v[i2]) - A).normalized;
			hit.distance = max;
			hit.triangleIndex = best / 3;
			hit.textureCoord = Interpolate(m.uv, i0, i1, i2, bu, bv);
			hit.textureCoord2 = Interpolate(m.uv2, i0, i1, i2, bu, bv);
			return true;
		}
		static Vector2 Interpolate(Vector2[] uv, int i0, int i1, int i2, float u, float v)
		{
			if (uv == null || uv.Length <= Math.Max(i0, Math.Max(i1, i2))) return Vector2.zero;
			return uv[i0] * (1f - u - v) + uv[i1] * u + uv[i2] * v;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		Vector3 Corner(int k) { return center + Vector3.Scale(size * 0.5f, new Vector3((k & 1) * 2 - 1, (k & 2) - 1, (k & 4) / 2 - 1)); }
		public override Bounds bounds { get { var c = new List<Vector3>(); for (int k = 0; k < 8; k++) c.Add(Corner(k)); return WorldBounds(c); } }

		/// <summary>Slab test; a ray starting inside the box does not hit it.</summary>
		internal override bool LocalHit(Vector3 o, Vector3 d, float max, ref RaycastHit hit)
		{
			Vector3 lo = Corner(0), hi = Corner(7);
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			for (int i = 0; i < 3; i++)
			{
				if (d[i] == 0f) { if (o[i] < lo[i] || o[i] > hi[i]) return false; continue; }
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
				if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
				if (t1 > tmin) { tmin = t1; axis = i; }
				tmax = Math.Min(tmax, t2);
			}
			if (axis < 0 || tmin > tmax || tmin < 0f || tmin > max) return false;
			Vector3 n = Vector3.zero;
			n[axis] = d[axis] > 0 ? -1f : 1f;
			hit.normal = transform.localToWorldMatrix.MultiplyVector(n).normalized;
			hit.distance = tmin;
			return true;
		}
	}

	public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	/// <summary>Moves freely and stands on the first non-trigger collider below its feet.
	/// Rays do not hit the controller itself.</summary>
	public class CharacterController : Collider
	{
		const float stepOffset = 0.3f;
		public float height = 2f, radius = 0.5f;
		public Vector3 center;
		public bool isGrounded { get; private set; }
		public override Bounds bounds { get { return new Bounds(transform.position + center, new Vector3(radius * 2, height, radius * 2)); } }

		public CollisionFlags Move(Vector3 motion)
		{
			Vector3 pos = transform.position + motion;
			float half = height / 2, oldFoot = transform.position.y + center.y - half, newFoot = pos.y + center.y - half;
			// From a step above the higher of the old and new feet (or from the centre, when the feet
			// are in the floor) down to the new feet: a floor passed during the move or a step within
			// reach is stood on, and a controller sunk into a floor is pushed out, as in Unity.
			float top = Math.Max(Math.Max(oldFoot, newFoot) + stepOffset, transform.position.y + center.y);
			RaycastHit hit;
			isGrounded = Physics.Cast(new Ray(new Vector3(pos.x, top, pos.z), Vector3.down), out hit, top - newFoot,
				c => !c.isTrigger && c.gameObject != gameObject);
			if (isGrounded) pos.y = hit.point.y - center.y + half;
			transform.position = pos;
			return isGrounded ? CollisionFlags.Below : CollisionFlags.None;
		}
	}
}
