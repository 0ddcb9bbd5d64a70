using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using F = Fixtures;

/// <summary>Every kind of symbol a scene holds, opened behind the check through Ba_Open_prs.openFile.</summary>
public class SymbolKindsTests
{
	static string S(float v) { return v.ToString(CultureInfo.InvariantCulture); }
	static string Box(string n, float sx = 1, float sy = 1, float sz = 1) { return F.BoxMesh(n, sx, sy, sz); }
	/// <summary>A wall of n quads (2n + 2 vertices), 1 wide and 1 high (z up), from x = x0.</summary>
	static string Ribbon(string name, int n, float x0 = 0)
	{
		var v = Enumerable.Range(0, n + 1).SelectMany(k => new[] { "[" + S(x0 + k / (float)n) + ",0,0]", "[" + S(x0 + k / (float)n) + ",0,1]" });
		var t = Enumerable.Range(0, n).SelectMany(k => new[] { 2 * k, 2 * k + 1, 2 * k + 2, 2 * k + 1, 2 * k + 3, 2 * k + 2 });
		return "{\"name\":\"" + name + "\",\"vertices\":[" + string.Join(",", v) + "],\"triangles\":[" + string.Join(",", t) + "]}";
	}
	static string Part(string name, string mesh, string mat, string script = null)
	{
		return F.Node(name, mesh, new[] { mat }, script == null ? null : "\"scripts\":[" + script + "]");
	}
	static void Sym(string symbol, string[] mats, params string[] parts)
	{
		F.Bundle(F.SymbolPath(Harness.Dir, symbol), F.Node(symbol, null, null, null, parts), mats);
	}
	/// <summary>A .prs row with upright axes: position, scale, turn (field 16) and field 17.</summary>
	static string Row(string symbol, float x, float y, float z, float sx = 1, float turn = 0)
	{
		return symbol + ";1;0;0;0;1;0;0;0;1;" + S(x) + ";" + S(y) + ";" + S(z) + ";" + S(sx) + ";1;1;" + S(turn) + ";0";
	}
	static Ba_Open_prs Open(params string[] rows)
	{
		string prs = Path.Combine(Harness.Dir, "scene" + rows.Length + ".prs");
		F.Prs(prs, rows);
		Ba_Open_prs open = ValroNo.getInstance().GetComponent<Ba_Open_prs>();
		open.openFile(prs);
		for (int i = 0; i < 200 && open.getErrorCode() > 0; i++) Host.Frames(1);
		Host.Frames(3);
		return open;
	}
	static T Po<T>(string key) where T : Component { return GameObject.Find((typeof(T) == typeof(PresenterSceneObject) ? "" : "PO_") + key + "&0&").GetComponent<T>(); }
	static Mesh MeshOf(string name) { return GameObject.Find(name).GetComponent<MeshFilter>().sharedMesh; }
	static void Near(Vector3 a, Vector3 b) { Assert.True((a - b).magnitude < 0.01f, a + " != " + b); }

	[Fact]
	public void SceneObjectsAreClonedPerRowPinnedAndHideTheGround()
	{
		Harness.Run(() =>
		{
			Harness.StartEditor();
			foreach (string s in new[] { "SC_HALLE", "SC_KGS_A", "TER_HILL" }) Sym(s, new string[0], Part("wall", Box("wall"), "X-wall"));
			Sym("SP_POOL", new string[0], Part("pond", Box("pond"), "X-water", "{\"type\":\"Water\"}"));
			Open(Row("SC_HALLE", 1, 2, 0), Row("SC_HALLE", 3, 4, 0.5f, 2, 90), Row("SC_KGS_A", 5, 5, 0), Row("TER_HILL", 0, 0, 0), Row("SP_POOL", 2, 2, 0));
			Transform t = GameObject.Find("SC_HALLE&0&1").transform;
			Near(new Vector3(-1, 0, -2), GameObject.Find("SC_HALLE&0&0").transform.position);
			Near(new Vector3(-3, 0.5f, -4), t.position);
			Near(new Vector3(2, 1, 1), t.localScale);
			Near(Vector3.forward, t.rotation * Vector3.right);
			Near(Vector3.zero, GameObject.Find("SC_KGS_A&0&0").transform.position);
			Assert.False(GameObject.Find("Ground").renderer.enabled);
			Assert.NotNull(Po<PresenterSceneObject>("SP_POOL"));
			Assert.NotNull(GameObject.Find("SP_POOL&0&0").GetComponentInChildren<Water>());
		});
	}

	[Fact]
	public void BillboardsMakeOneMeshSortedBackToFrontAsTheCameraMoves()
	{
		Harness.Run(() =>
		{
			Harness.StartEditor();
			Sym("SP_BB_TREE", new[] { "{\"name\":\"BB-tree\",\"shader\":\"Presenter/Billboard\",\"tags\":{\"RenderType\":\"Transparent\"}}" },
				Part("tree", Box("tree", 1, 0.2f, 2), "BB-tree"));
			Open(Row("SP_BB_TREE", 0, -2, 0), Row("SP_BB_TREE", 0, -40, 0), Row("SP_BB_TREE", 0, -20, 0));
			GameObject combined = GameObject.Find("SP_BB_TREE&0&").transform.Find("_combined").gameObject;
			Mesh m = combined.GetComponent<MeshFilter>().sharedMesh;
			Assert.Equal(72, m.vertexCount);
			Assert.Equal(72, m.colors.Length);
			Material mat = combined.renderer.sharedMaterial;
			Assert.True(mat.HasProperty("_Scale") && mat.HasProperty("_PivotOffset"));
			Harness.Do("key UpArrow down", "frames 5", "key UpArrow up", "frames 10");
			Assert.Equal(1, m.triangles[0] / 24);
			Assert.Equal(0, m.triangles[m.triangles.Length - 1] / 24);
		});
	}

	[Fact]
	public void SilhouetteCollidersPauseWhileTurningAndAreaHeightFollowsTheTexture()
	{
		Harness.Run(() =>
		{
			Harness.StartEditor();
			Sym("SP_AREA_A", new string[0], Part("area", Box("area"), "AREA-pic"));
			Sym("SP_SIL_MAN", new string[0], Part("man", Box("man", 1, 0.1f, 2), "SIL-man"));
			Open(Row("SP_AREA_A", 3, 3, 0), Row("SP_SIL_MAN", 0, -5, 0));
			MeshCollider col = GameObject.Find("PO_SP_SIL_MAN&0&").GetComponentInChildren<MeshCollider>();
			Harness.Do("mouse 500 300", "down 0", "mouse 600 300", "frames 3");
			Assert.False(col.enabled);
			Harness.Do("up 0", "frames 3", "down 0", "frames 1", "up 0");
			Assert.True(col.enabled);
			PresenterSpecialObject area = Po<PresenterSpecialObject>("SP_AREA_A");
			Assert.Equal(10f, area.transform.localScale.y);
			PRES_Material mat = area.getSymbol().GeomList[0].P_Material;
			var tex = new PRES_Texture2D { ImgAspectRatio = 2 };
			mat.setDrop(new RaycastHit(), new MB_DragNDrop.DnDObject { Function = Enums.Functions.SET_TEXTURE, ContentType = Enums.ContentTypes.TEXTURE, Content = tex });
			Assert.Equal(Mathf.PI / 2, area.transform.localScale.y, 3);
			mat.reset();
			Assert.Equal(10f, area.transform.localScale.y);
		});
	}
}
