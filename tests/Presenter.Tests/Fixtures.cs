using System.Globalization;
using System.IO;
using System.Linq;

/// <summary>Writes user content for tests: symbol bundles (the stand-in's JSON bundle format) and .prs scenes.</summary>
public static class Fixtures
{
	static string F(float v) { return v.ToString("0.###", CultureInfo.InvariantCulture); }

	/// <summary>A box mesh (24 vertices with uv) of the given size, standing on y = 0.</summary>
	public static string BoxMesh(string name, float sx, float sy, float sz)
	{
		float x = sx / 2, z = sz / 2;
		float[][] faces = {
			new float[]{-x,0,-z, x,0,-z, x,sy,-z, -x,sy,-z}, new float[]{x,0,z, -x,0,z, -x,sy,z, x,sy,z},
			new float[]{-x,0,z, -x,0,-z, -x,sy,-z, -x,sy,z}, new float[]{x,0,-z, x,0,z, x,sy,z, x,sy,-z},
			new float[]{-x,sy,-z, x,sy,-z, x,sy,z, -x,sy,z}, new float[]{-x,0,z, x,0,z, x,0,-z, -x,0,-z} };
		var verts = faces.SelectMany(f => Enumerable.Range(0, 4).Select(i => "[" + F(f[i * 3]) + "," + F(f[i * 3 + 1]) + "," + F(f[i * 3 + 2]) + "]"));
		var uv = faces.SelectMany(f => new[] { "[0,0]", "[1,0]", "[1,1]", "[0,1]" });
		var tris = Enumerable.Range(0, 6).SelectMany(i => new[] { i * 4, i * 4 + 2, i * 4 + 1, i * 4, i * 4 + 3, i * 4 + 2 });
		return "{\"name\":\"" + name + "\",\"vertices\":[" + string.Join(",", verts) + "],\"uv\":[" + string.Join(",", uv)
			+ "],\"triangles\":[[" + string.Join(",", tris) + "]]}";
	}

	/// <summary>A node of the object tree; extra is more JSON members (e.g. "\"scripts\":[...]").</summary>
	public static string Node(string name, string mesh, string[] materials, string extra = null, params string[] children)
	{
		return "{\"name\":\"" + name + "\"" + (mesh != null ? ",\"mesh\":" + mesh : "")
			+ (materials != null ? ",\"materials\":[" + string.Join(",", materials.Select(m => "\"" + m + "\"")) + "]" : "")
			+ (extra != null ? "," + extra : "") + ",\"children\":[" + string.Join(",", children) + "]}";
	}

	/// <summary>A material with _Color, and the textures/floats given as extra JSON members.</summary>
	public static string Material(string name, string shader, float r, float g, float b, string extra = null)
	{
		return "{\"name\":\"" + name + "\",\"shader\":\"" + shader + "\",\"colors\":{\"_Color\":[" + F(r) + "," + F(g) + "," + F(b) + ",1]}"
			+ (extra != null ? "," + extra : "") + "}";
	}

	/// <summary>Writes a bundle; a symbol goes to Data/Symbole_3/symbole/&lt;prefix&gt;/&lt;name&gt;.unity3d.</summary>
	public static void Bundle(string path, string main, params string[] materials)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, "{" + (main != null ? "\"main\":" + main + "," : "") + "\"materials\":[" + string.Join(",", materials) + "]}");
	}
	public static string SymbolPath(string dir, string symbol)
	{
		int u = symbol.IndexOf('_');
		return Path.Combine(dir, "Data/Symbole_3/symbole", symbol.Substring(0, u > 0 ? u : 1), symbol + ".unity3d");
	}

	/// <summary>A .prs row: symbol; fields 1-9 (a turn matrix); x; y; z (z up); scale x, y, z; yaw; field 17 (the group).</summary>
	public static string Row(string symbol, float x, float y, float z, float yaw = 0, int f17 = 0)
	{
		return symbol + ";1;0;0;0;0;1;0;-1;0;" + F(x) + ";" + F(y) + ";" + F(z) + ";1;1;1;" + F(yaw) + ";" + f17;
	}
	public static void Prs(string path, params string[] rows) { File.WriteAllText(path, string.Join("\r\n", rows) + "\r\n"); }
}
