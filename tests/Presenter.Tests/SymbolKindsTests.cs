/*
 * Builds symbol bundles whose symbol and part names select kinds of content, writes .prs rows and
 * opens them straight through Ba_Open_prs.openFile, bypassing the menu. The tests then find the
 * created objects by name and check placement, layers, colliders, materials, meshes and cleanup.
 * Sym bundles a root node holding the parts together with any extra material JSON. Part and P make
 * one-material parts, optionally with a script, and Ribbon makes strip meshes of a chosen size.
 * Open polls getErrorCode each frame until it is no longer positive. Objects are named PO_ or
 * plain symbol plus "&0&", or part name plus "_" plus row index.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using F = Fixtures;

/// <summary>Every kind of symbol a scene holds, opened behind the check through Ba_Open_prs.openFile.</summary>
public class SymbolKindsTests
{
	/// <summary>
	/// Invariant culture keeps a dot as the decimal separator in rows. This matters in the
	/// animation test, which switches to de-DE before calling Row.
	/// </summary>
	static string S(float v) { return v.ToString(CultureInfo.InvariantCulture); }
	static string Box(string n, float sx = 1, float sy = 1, float sz = 1) { return F.BoxMesh(n, sx, sy, sz); }
	/// <summary>A wall of n quads (2n + 2 vertices), 1 wide and 1 high (z up), from x = x0.</summary>
	static string Ribbon(string name, int n, float x0 = 0)
	{
		// Worked example for n = 2, x0 = 0: the columns sit at x 0, 0.5 and 1. Each column has one
		// vertex at z 0 and one at z 1, giving 6 = 2n + 2 vertices.
		var v = Enumerable.Range(0, n + 1).SelectMany(k => new[] { "[" + S(x0 + k / (float)n) + ",0,0]", "[" + S(x0 + k / (float)n) + ",0,1]" });
		// Quad k uses vertices 2k to 2k+3 in two triangles, 6n indices in all. For k = 0 the
		// triangles are 0,1,2 and 1,3,2.
		var t = Enumerable.Range(0, n).SelectMany(k => new[] { 2 * k, 2 * k + 1, 2 * k + 2, 2 * k + 1, 2 * k + 3, 2 * k + 2 });
		return "{\"name\":\"" + name + "\",\"vertices\":[" + string.Join(",", v) + "],\"triangles\":[" + string.Join(",", t) + "]}";
	}
	/// <summary>
	/// The script JSON is wrapped in a scripts array only when one is given.
	/// </summary>
	static string Part(string name, string mesh, string mat, string script = null) { return F.Node(name, mesh, new[] { mat }, script == null ? null : "\"scripts\":[" + script + "]"); }
	static string P(string name, string mat, string script = null) { return Part(name, Box(name), mat, script); }
	/// <summary>
	/// mats are extra material definitions bundled with the symbol, such as BB or a te_schein
	/// material.
	/// </summary>
	static void Sym(string symbol, string[] mats, params string[] parts) { F.Bundle(F.SymbolPath(Harness.Dir, symbol), F.Node(symbol, null, null, null, parts), mats); }
	/// <summary>
	/// A billboard material with the Presenter/Billboard shader and a Transparent RenderType tag.
	/// Parts whose material name is BB-tree use it.
	/// </summary>
	const string BB = "{\"name\":\"BB-tree\",\"shader\":\"Presenter/Billboard\",\"tags\":{\"RenderType\":\"Transparent\"}}";
	/// <summary>A .prs row with upright axes: position, scale, turn (field 16) and field 17.</summary>
	static string Row(string symbol, float x, float y, float z, float sx = 1, float turn = 0)
	{
		// This writes nine identity orientation fields, the position, the scale as sx;1;1, the
		// turn and a final 0.
		return symbol + ";1;0;0;0;1;0;0;0;1;" + S(x) + ";" + S(y) + ";" + S(z) + ";" + S(sx) + ";1;1;" + S(turn) + ";0";
	}
	static void Open(params string[] rows)
	{
		// The file name depends on the row count. Two Opens with different counts write different
		// files, and equal counts overwrite the same file.
		string prs = Path.Combine(Harness.Dir, "scene" + rows.Length + ".prs");
		F.Prs(prs, rows);
		Ba_Open_prs open = ValroNo.getInstance().GetComponent<Ba_Open_prs>();
		open.openFile(prs);
		// Frames are waited while the error code is positive, for at most 200 frames, and then 3
		// more frames run.
		for (int i = 0; i < 200 && open.getErrorCode() > 0; i++) Host.Frames(1);
		Host.Frames(3);
	}
	/// <summary>
	/// A PresenterSceneObject is found without the PO_ prefix. For example,
	/// Po&lt;PresenterSpecialObject&gt;("SP_AREA_A") looks for "PO_SP_AREA_A&amp;0&amp;".
	/// </summary>
	static T Po<T>(string key) where T : Component { return GameObject.Find((typeof(T) == typeof(PresenterSceneObject) ? "" : "PO_") + key + "&0&").GetComponent<T>(); }
	static Mesh MeshOf(string name) { return GameObject.Find(name).GetComponent<MeshFilter>().sharedMesh; }
	/// <summary>
	/// The check allows a distance of up to 0.01 and puts both vectors in the exception message.
	/// </summary>
	static void Near(Vector3 a, Vector3 b) { if ((a - b).magnitude > 0.01f) throw new System.Exception(a + " != " + b); }

	[Fact]
	public void SceneObjectsAreClonedPerRowPinnedAndHideTheGround()
	{
		Harness.Run(() =>
		{
			Harness.StartEditor();
			foreach (string s in new[] { "SC_HALLE", "SC_KGS_A", "TER_HILL" }) Sym(s, new string[0], P("wall", "X-wall"));
			Sym("SP_POOL", new string[0], P("pond", "X-water", "{\"type\":\"Water\"}"));
			// The second SC_HALLE row is moved, raised, scaled by 2 and turned by 90.
			Open(Row("SC_HALLE", 1, 2, 0), Row("SC_HALLE", 3, 4, 0.5f, 2, 90), Row("SC_KGS_A", 5, 5, 0), Row("TER_HILL", 0, 0, 0), Row("SP_POOL", 2, 2, 0));
			// Each scene-object row becomes its own clone, named symbol&0& followed by the row
			// index.
			Transform t = GameObject.Find("SC_HALLE&0&1").transform;
			// Worked example: row (1,2,0) lands at (-1,0,-2), so the .prs x,y,z become scene -x,
			// z, -y.
			Near(new Vector3(-1, 0, -2), GameObject.Find("SC_HALLE&0&0").transform.position);
			Near(new Vector3(-3, 0.5f, -4), t.position);
			// The row's sx of 2 scales only local x.
			Near(new Vector3(2, 1, 1), t.localScale);
			Near(Vector3.forward, t.rotation * Vector3.right);
			// The SC_KGS_A row at (5,5) is expected at the origin, not at the row's position.
			Near(Vector3.zero, GameObject.Find("SC_KGS_A&0&0").transform.position);
			// Loading scene objects is expected to switch off the Ground renderer.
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
			Sym("SP_BB_TREE", new[] { BB }, Part("tree", Box("tree", 1, 0.2f, 2), "BB-tree"));
			// The three rows are expected at scene z 2, 40 and 20, in that row order.
			Open(Row("SP_BB_TREE", 0, -2, 0), Row("SP_BB_TREE", 0, -40, 0), Row("SP_BB_TREE", 0, -20, 0));
			GameObject combined = GameObject.Find("SP_BB_TREE&0&").transform.Find("_combined").gameObject;
			Near(new Vector3(0, 0, 21.05f), combined.renderer.bounds.center); // around the rows (z 2 to 40), not turned away
			Mesh m = combined.GetComponent<MeshFilter>().sharedMesh;
			// 72 = 3 rows × 24 vertices. Each row's box is one 24-vertex block of the combined
			// mesh, with per-vertex colours too.
			Assert.Equal(72, m.vertexCount);
			Assert.Equal(72, m.colors.Length);
			Material mat = combined.renderer.sharedMaterial;
			Assert.True(mat.HasProperty("_Scale") && mat.HasProperty("_PivotOffset"));
			// Holding UpArrow moves the camera, and the combined mesh is then expected to be
			// re-sorted.
			Harness.Do("key UpArrow down", "frames 5", "key UpArrow up", "frames 10");
			// A triangle index divided by 24 gives its row. The first triangle belongs to row 1
			// (farthest, z 40) and the last to row 0 (nearest, z 2).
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
			Sym("SP_AREA_A", new string[0], P("area", "AREA-pic"));
			Sym("SP_SIL_MAN", new string[0], Part("man", Box("man", 1, 0.1f, 2), "SIL-man"));
			Open(Row("SP_AREA_A", 3, 3, 0), Row("SP_SIL_MAN", 0, -5, 0));
			MeshCollider col = GameObject.Find("PO_SP_SIL_MAN&0&").GetComponentInChildren<MeshCollider>();
			// Pressing and dragging the mouse turns the view. While it is held, the silhouette
			// collider is expected to be off.
			Harness.Do("mouse 500 300", "down 0", "mouse 600 300", "frames 3");
			Assert.False(col.enabled);
			// After release, a further click lets the collider come back.
			Harness.Do("up 0", "frames 3", "down 0", "frames 1", "up 0");
			Assert.True(col.enabled);
			PresenterSpecialObject area = Po<PresenterSpecialObject>("SP_AREA_A");
			// An area symbol without a texture is expected to have a height scale of 10.
			Assert.Equal(10f, area.transform.localScale.y);
			PRES_Material mat = area.getSymbol().GeomList[0].P_Material;
			var tex = new PRES_Texture2D { ImgAspectRatio = 2 };
			mat.setDrop(new RaycastHit(), new MB_DragNDrop.DnDObject { Function = Enums.Functions.SET_TEXTURE, ContentType = Enums.ContentTypes.TEXTURE, Content = tex });
			// With an image aspect ratio of 2, the height is asserted to be π/2 to three places.
			// Resetting the material returns it to 10.
			Assert.Equal(Mathf.PI / 2, area.transform.localScale.y, 3);
			mat.reset();
			Assert.Equal(10f, area.transform.localScale.y);
		});
	}

	[Fact]
	public void PartsBehaveByTheirNamesAndScripts()
	{
		Harness.Run(() =>
		{
			Harness.StartEditor();
			Sym("Z_PARTS", new[] { F.Material("te_schein", "Diffuse", 1, 1, 0) }, P("body_coll", "Z-body"), P("side", "Z-side"),
				Part("shd_floor", Box("shd_floor", 1, 0, 1), "Z-shd"), P("top_constZ", "Z-top"), P("one_isSingle", "Z-one"),
				P("knob_NON_EDITABLE", "Z-knob"), P("lamp", "te_schein"), P("plate_uvwTOP", "Z-plate"),
				P("tagged", "Z-tag", "{\"type\":\"SymbolGeometrieProperties\",\"fields\":{\"isSingle\":true}}"),
				P("face", "Z-face", "{\"type\":\"Billboard1\"}"));
			Sym("Z_SK_CE_1", new string[0], P("sky", "Z-sky"));
			Open(Row("Z_PARTS", 0, 0, 0), Row("Z_PARTS", 5, 0, 0), Row("Z_SK_CE_1", 9, 9, 0));
			System.Func<string, PresenterObject_Geometry> geo = n => GameObject.Find(n).GetComponent<PresenterObject_Geometry>();
			// Part name suffixes select behaviour. _coll gives a solid collider, while a plain
			// part's collider is a trigger.
			Assert.False(geo("body_coll_0").collider.isTrigger);
			Assert.True(geo("side_0").collider.isTrigger);
			// shd_ parts go to layer 19 without a collider, and _constZ parts go to layer 12.
			Assert.Equal(19, geo("shd_floor_0").gameObject.layer);
			Assert.Null(geo("shd_floor_0").collider);
			Assert.Equal(12, geo("top_constZ_0").gameObject.layer);
			// A plain part has no object of its own for the second row. Parts named _isSingle, or
			// flagged isSingle by a SymbolGeometrieProperties script, do get one.
			Assert.Null(GameObject.Find("side_1"));
			Assert.NotNull(GameObject.Find("one_isSingle_1"));
			Assert.NotNull(GameObject.Find("tagged_1"));
			Assert.Equal(PRES_Material.specialMaterials.NON_EDITABLE, geo("knob_NON_EDITABLE_0").P_Material.isSpecialMat);
			// The te_schein material bundled with the symbol is expected to use the Licht special
			// shader.
			Assert.Equal("Presenter_3/Special/Licht", geo("lamp_0").P_Material.shader.name);
			// uvwTOP parts get every uv2.x in [3000, 5000), while a plain side part has some uv2.x
			// below 3000.
			Assert.True(MeshOf("plate_uvwTOP_0").uv2.All(u => u.x >= 3000 && u.x < 5000));
			Assert.Contains(MeshOf("side_0").uv2, u => u.x < 3000);
			Assert.True(GameObject.Find("Z_PARTS&0&").transform.Find("face").renderer.sharedMaterial.HasProperty("_Scale"));
			Renderer face = GameObject.Find("Z_PARTS&0&").transform.Find("face").renderer;
			Vector4 pivot = face.sharedMaterial.GetVector("_PivotOffset");
			// Deactivating and reactivating the billboard part must not change its _PivotOffset.
			face.gameObject.active = false;
			face.gameObject.active = true;
			Assert.Equal(pivot, face.sharedMaterial.GetVector("_PivotOffset"));
			// A symbol named Z_SK_CE_ gets the Z_HIMMEL special material.
			Assert.Equal(PRES_Material.specialMaterials.Z_HIMMEL, geo("sky_0").P_Material.isSpecialMat);
		});
	}

	[Fact]
	public void PlacementFollowsTheRowMirrorsAndStacksOnConstZParts()
	{
		Harness.Run(() =>
		{
			Harness.StartEditor();
			Sym("Z_FLOOR", new string[0], Part("floor_constZ", Box("floor_constZ", 4, 4, 0.2f), "F-floor"));
			Sym("G_WALL", new string[0], Part("wall", Ribbon("wall", 4, 0.5f), "W-wall"));
			// Rows: the floor, a wall on it, a wall mirrored by sx -1, and a wall raised by 0.5
			// and turned by 90.
			Open(Row("Z_FLOOR", 0, 0, 0), Row("G_WALL", 0, 1, 0), Row("G_WALL", -10, 0, 0, -1), Row("G_WALL", -20, 0, 0.5f, 1, 90));
			PresenterSymbolObject po = Po<PresenterSymbolObject>("G_WALL");
			// The wall row at (0,1,0) is lifted to y 0.2, the top of the 0.2-thick constZ floor.
			Near(new Vector3(0, 0.2f, -1), po.getPositionFromTransforms(0));
			// The mirrored row at prs x -10 sits at scene x 10.
			Near(new Vector3(10, 0, 0), po.getPositionFromTransforms(1));
			Near(new Vector3(20, 0.5f, 0), po.getPositionFromTransforms(2));
			Near(Vector3.up, po.transforms[2].MultiplyVector(Vector3.forward));
			Near(Vector3.forward, po.transforms[2].MultiplyVector(Vector3.right));
			Mesh m = MeshOf("wall_0");
			Vector3[] v = m.vertices;
			int[] t = m.triangles;
			// With n = 4 each wall row has 10 vertices, so 10 to 19 belong to the mirrored row.
			// Its local x from 0.5 to 1.5, mirrored to -1.5 to -0.5 and moved by 10, gives 8.5 to
			// 9.5.
			Assert.Equal(new[] { 8.5f, 9.5f }, new[] { v.Skip(10).Take(10).Min(p => p.x), v.Skip(10).Take(10).Max(p => p.x) });
			System.Func<int, Vector3> normal = k => Vector3.Cross(v[t[k + 1]] - v[t[k]], v[t[k + 2]] - v[t[k]]);
			// normal(k) takes the triangle starting at index k. Each row has 24 indices, and
			// t.Length/3 = 24 is row 1's first triangle, so its normal must point the same way
			// despite the mirroring.
			Assert.True(Vector3.Dot(normal(0), normal(t.Length / 3)) > 0);
		});
	}

	[Fact]
	public void LargeSymbolsGetRayMeshesAndLodMeshes()
	{
		Harness.Run(() =>
		{
			Harness.StartEditor();
			// Ribbon sizes give 5202 vertices (2600), 2602 (1300) and 5002 (2500). These parts are
			// meant to count as large.
			Sym("G_BIG", new string[0], Part("big", Ribbon("big", 2600), "B-big"));
			Sym("S_CHAIR", new string[0], Part("seat", Ribbon("seat", 1300), "C-seat"));
			Sym("T_DESK", new string[0], Part("desk", Ribbon("desk", 2500), "D-desk"));
			Sym("G_TREE", new[] { BB }, Part("trunk", Ribbon("trunk", 2600), "T-trunk"), Part("leaf", Box("leaf", 0.02f, 0.02f, 0.02f), "BB-tree"));
			Open(new[] { Row("G_BIG", 0, 0, 0), Row("G_BIG", -5, 0, 0), Row("S_CHAIR", 0, 10, 0), Row("S_CHAIR", -2, 10, 0), Row("G_TREE", 0, 30, 0, 1, 90) }
				.Concat(Enumerable.Range(0, 100).Select(i => Row("T_DESK", i, 20, 0))).ToArray());
			GameObject ray = GameObject.Find("PO_G_BIG&0&").transform.Find("cubus_0").gameObject;
			// The large symbol gets a hidden ray box on layer 21, and the part itself has no
			// collider.
			Assert.Equal(21, ray.layer);
			Assert.False(ray.renderer.enabled);
			Assert.Null(GameObject.Find("big_0").collider);
			// The ray is aimed at the second G_BIG row (prs x -5, scene x 5) and checks only layer
			// 21.
			Ray r = new Ray(new Vector3(5.5f, 0.5f, -5), Vector3.forward);
			RaycastHit hit;
			Assert.True(Physics.Raycast(r, out hit, 3000, 1 << 21));
			// setSymbolToId is asserted to give row index 1 and to leave the hit collider named
			// after the part.
			Assert.Equal(1, hit.collider.GetComponent<PresenterObject_Geometry>().setSymbolToId(ref hit, r));
			Assert.Equal("big", hit.collider.name);

			Transform chair = GameObject.Find("PO_S_CHAIR&0&").transform;
			// Chairs get LoD faces on layer 16 that show RenderTextures. Six cameras render into
			// target textures.
			Assert.Equal(16, chair.Find("front_0").gameObject.layer);
			Assert.IsType<RenderTexture>(chair.Find("front_0").renderer.sharedMaterial.mainTexture);
			Assert.Equal(6, GameObject.Find("S_CHAIR&0&").GetComponentsInChildren<Camera>().Count(c => c.targetTexture != null));
			Transform desk = GameObject.Find("PO_T_DESK&0&").transform;
			// With 100 desk rows, the desk part is replaced by the front_0 face.
			Assert.Null(desk.Find("desk_0"));
			Assert.NotNull(desk.Find("front_0"));
			// the ray box of a turned row turns with it, though the symbol's last part is a billboard
			Vector3 trunk = MeshOf("trunk_0").bounds.center, box = GameObject.Find("PO_G_TREE&0&").transform.Find("cubus_0").GetComponent<MeshFilter>().sharedMesh.bounds.center;
			Assert.True((trunk - box).magnitude < 0.1f, trunk + " " + box);
			RenderTexture[] rts = GameObject.Find("S_CHAIR&0&").GetComponentsInChildren<Camera>().Select(c => c.targetTexture).ToArray();
			Po<PresenterSymbolObject>("S_CHAIR").destroyPO();
			// A destroyed Unity object compares equal to null, so each render texture must have
			// been destroyed with the symbol.
			Assert.All(rts, t => Assert.True(t == null)); // the LoD faces' render textures go with the symbol
		});
	}

	[Fact]
	public void AnimatedPartsPlayNightPartsOnlyAtNightAndHoldWhileEdited()
	{
		Harness.Run(() =>
		{
			Harness.StartEditor();
			Sym("G_ANIM", new string[0], P("spin", "A-spin", "{\"type\":\"Animation\",\"clip\":\"turn\"}"),
				P("lamp_NONE_ANIM_NIGHT", "A-lamp", "{\"type\":\"Animation\",\"clip\":\"blink\"}"));
			Directory.CreateDirectory(Path.Combine(Harness.Dir, "Data/Symbole_3/animColorData"));
			// Each .cAnim line starts with a name. The test checks that "slow" reads 0.5 as its
			// first value.
			File.WriteAllText(Path.Combine(Harness.Dir, "Data/Symbole_3/animColorData/G_ANIM.cAnim"), "disco;2;1;0;0;1;0;0;1;1\nslow;0.5;1;0;0;1\n");
			// Under de-DE the decimal separator is a comma, so this checks that "0.5" in the
			// .cAnim file still parses as 0.5.
			System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE"); // a comma locale
			Open(Row("G_ANIM", 0, 0, 0));
			Animation spin = GameObject.Find("spin_0").animation, lamp = GameObject.Find("lamp_NONE_ANIM_NIGHT_0").animation;
			Assert.True(spin.isPlaying);
			// The part named _NONE_ANIM_NIGHT does not play until night is switched on.
			Assert.False(lamp.isPlaying);
			Harness.Do("button Nacht/Tag", "frames 2");
			Assert.True(lamp.isPlaying);

			PresenterObject_Geometry geo = spin.GetComponent<PresenterObject_Geometry>();
			Assert.Equal(0.5f, geo.animColorDic["slow"][0]);
			System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			// The culture is reset first. Applying the "disco" entry must give the material
			// Color.red.
			geo.setAnimColors(geo.animColorDic["disco"]);
			Assert.Equal(Color.red, geo.P_Material.Base_Material.color);
			var dnd = new MB_DragNDrop.DnDObject { Function = Enums.Functions.SET_COLOR, ContentType = Enums.ContentTypes.COLOR, Content = Color.blue };
			// A colour drag hovering over the part stops its animation. When the hover ends, the
			// animation plays again.
			geo.setDragOver(new RaycastHit(), dnd, true);
			Host.Frames(1);
			Assert.False(spin.isPlaying);
			geo.setDragOver(new RaycastHit(), dnd, false);
			Host.Frames(2);
			Assert.True(spin.isPlaying);
		});
	}

	[Fact]
	public void OpeningAnotherSceneDestroysTheOldOne()
	{
		Harness.Run(() =>
		{
			Harness.StartEditor();
			Sym("SC_HALLE", new string[0], P("wall", "X-wall"));
			Sym("SP_BB_TREE", new[] { BB }, P("tree", "BB-tree", "{\"type\":\"Billboard1\"}"));
			Sym("S_CHAIR", new string[0], Part("seat", Ribbon("seat", 1300), "C-seat", "{\"type\":\"Animation\",\"clip\":\"turn\"}"));
			Sym("G_BIG", new string[0], Part("big", Ribbon("big", 2600), "B-big"));
			Sym("G_OTHER", new string[0], P("other", "O-other"));
			Open(Row("SC_HALLE", 0, 0, 0), Row("SP_BB_TREE", 0, 0, 0), Row("S_CHAIR", 0, 0, 0), Row("S_CHAIR", 1, 0, 0), Row("G_BIG", 0, 0, 0));
			Open(Row("G_OTHER", 0, 0, 0));
			Host.Frames(15);
			// Any object whose lower-case name contains one of these fragments, or any
			// RenderTexture, counts as a leftover of the first scene.
			string[] old = { "halle", "tree", "chair", "big", "seat", "wall", "cubus_0", "scam_", "lod_rt", "_combined" };
			string left = string.Join(", ", Object.FindSceneObjectsOfType(typeof(Object)).Where(o => o is RenderTexture || old.Any(n => o.name.ToLower().Contains(n))));
			if (left != "") throw new System.Exception("left: " + left);
			Assert.NotNull(GameObject.Find("other_0"));
			// Destroying the old scene must not log an exception.
			Assert.DoesNotContain("Exception", Harness.Log);
		});
	}
}
