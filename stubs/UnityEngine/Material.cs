// Stand-in of Unity's engine (not Unity's code): Material, Shader.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>There are no shader files: every name is found, one Shader per name.</summary>
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		static readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		static readonly Dictionary<string, Matrix4x4> matrices = new Dictionary<string, Matrix4x4>();
		static readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public static Shader Find(string name)
		{
			if (name == null) return null;
			Shader s;
			if (!found.TryGetValue(name, out s) || s == null) found[name] = s = new Shader { name = name };
			return s;
		}
		public bool isSupported { get { return true; } }

		public static void SetGlobalFloat(string name, float value) { floats[name] = value; }
		public static void SetGlobalMatrix(string name, Matrix4x4 value) { matrices[name] = value; }
		public static void SetGlobalTexture(string name, Texture value) { textures[name] = value; }
		internal static float GetGlobalFloat(string name) { float v; floats.TryGetValue(name, out v); return v; }
		internal static Matrix4x4 GetGlobalMatrix(string name) { Matrix4x4 v; return matrices.TryGetValue(name, out v) ? v : Matrix4x4.identity; }
		internal static Texture GetGlobalTexture(string name) { Texture v; textures.TryGetValue(name, out v); return v; }
	}

	/// <summary>Holds named colours, floats, vectors, textures (with offset and scale) and tags;
	/// HasProperty is true for what it holds (set, or read from a bundle).</summary>
	public class Material : Object
	{
		internal sealed class TexProp { internal Texture tex; internal Vector2 offset = Vector2.zero, scale = Vector2.one; }

		internal Dictionary<string, Color> colors = new Dictionary<string, Color>();
		internal Dictionary<string, float> floats = new Dictionary<string, float>();
		internal Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
		internal Dictionary<string, TexProp> textures = new Dictionary<string, TexProp>();
		internal Dictionary<string, string> tags = new Dictionary<string, string>();
		/// <summary>The Renderer whose `material` made this instance copy.</summary>
		internal Renderer owner;

		public Material(Shader shader) { this.shader = shader; }
		/// <summary>A copy of everything: shader, name, properties and tags.</summary>
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			CopyPropertiesFromMaterial(source);
			tags = new Dictionary<string, string>(source.tags);
		}
		public Shader shader { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetColor(string n, Color c) { colors[n] = c; }
		public Color GetColor(string n) { Color c; colors.TryGetValue(n, out c); return c; }
		public void SetFloat(string n, float v) { floats[n] = v; }
		public float GetFloat(string n) { float v; floats.TryGetValue(n, out v); return v; }
		public void SetVector(string n, Vector4 v) { vectors[n] = v; }
		public Vector4 GetVector(string n) { Vector4 v; vectors.TryGetValue(n, out v); return v; }
		TexProp Tex(string n) { TexProp t; if (!textures.TryGetValue(n, out t)) textures[n] = t = new TexProp(); return t; }
		public void SetTexture(string n, Texture t) { Tex(n).tex = t; }
		public Texture GetTexture(string n) { TexProp t; return textures.TryGetValue(n, out t) ? t.tex : null; }
		/// <summary>Offset and scale of a texture property the material lacks are not kept (Unity: its shader lacks it).</summary>
		public void SetTextureOffset(string n, Vector2 v) { TexProp t; if (textures.TryGetValue(n, out t)) t.offset = v; }
		public Vector2 GetTextureOffset(string n) { TexProp t; return textures.TryGetValue(n, out t) ? t.offset : Vector2.zero; }
		public void SetTextureScale(string n, Vector2 v) { TexProp t; if (textures.TryGetValue(n, out t)) t.scale = v; }
		public Vector2 GetTextureScale(string n) { TexProp t; return textures.TryGetValue(n, out t) ? t.scale : Vector2.one; }
		public bool HasProperty(string n) { return colors.ContainsKey(n) || floats.ContainsKey(n) || vectors.ContainsKey(n) || textures.ContainsKey(n); }
		/// <summary>The tag's value, or "" when the material has none.</summary>
		public string GetTag(string tag, bool searchFallbacks) { string v; return tags.TryGetValue(tag, out v) ? v : ""; }
		internal void SetTag(string tag, string value) { tags[tag] = value; }

		/// <summary>Takes the other material's properties; shader, name and tags stay.</summary>
		public void CopyPropertiesFromMaterial(Material m)
		{
			colors = new Dictionary<string, Color>(m.colors);
			floats = new Dictionary<string, float>(m.floats);
			vectors = new Dictionary<string, Vector4>(m.vectors);
			textures = new Dictionary<string, TexProp>();
			foreach (var p in m.textures) textures[p.Key] = new TexProp { tex = p.Value.tex, offset = p.Value.offset, scale = p.Value.scale };
		}
		internal override Object CloneForInstantiate() { return new Material(this); }
	}
}
