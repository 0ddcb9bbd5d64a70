// Stand-in of Unity's engine (not Unity's code): Transform (hierarchy and its maths).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Holds a parent link and child list; world values are derived on demand by walking up the
	/// parents.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		Transform par;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent
		{
			get { return par; }
			set
			{
				Vector3 p = position; Quaternion r = rotation;
				SetParentLocal(value);
				// Restores world position and rotation but not scale, unlike Unity, whose parent
				// setter also keeps world scale.
				position = p; rotation = r;
			}
		}
		internal void SetParentLocal(Transform value)
		{
			if (par != null) par.children.Remove(this); else Runtime.roots.Remove(gameObject);
			par = value;
			if (par != null) par.children.Add(this); else Runtime.roots.Add(gameObject);
		}
		public Transform root { get { Transform t = this; while (t.par != null) t = t.par; return t; } }
		public Transform GetChild(int i) { return children[i]; }
		/// <summary>
		/// Matches direct children by exact name only; Unity's Find also takes a slash-separated
		/// path.
		/// </summary>
		public Transform Find(string n) { return children.Find(c => c.name == n); }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
		internal IEnumerable<Transform> SelfAndDescendants(bool includeInactive = true)
		{
			if (!includeInactive && !gameObject.active) yield break;
			yield return this;
			foreach (Transform c in children.ToArray())
				foreach (Transform d in c.SelfAndDescendants(includeInactive)) yield return d;
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return par == null ? m : par.localToWorldMatrix * m;
			}
		}
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }
		public Vector3 position
		{
			get { return par == null ? localPosition : par.localToWorldMatrix.MultiplyPoint3x4(localPosition); }
			set { localPosition = par == null ? value : par.worldToLocalMatrix.MultiplyPoint3x4(value); }
		}
		public Quaternion rotation
		{
			get { return par == null ? localRotation : par.rotation * localRotation; }
			set { localRotation = par == null ? value : Quaternion.Inverse(par.rotation) * value; }
		}
		public Vector3 lossyScale { get { return par == null ? localScale : Vector3.Scale(par.lossyScale, localScale); } }
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }
		public void Rotate(float x, float y, float z) { localRotation = localRotation * Quaternion.Euler(x, y, z); }
		public void Translate(Vector3 v) { position += TransformDirection(v); }
	}
}
