using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Components a scene or caller joins: each added to the host's scene as a scene would use it.</summary>
public class ComponentTests
{
	[Fact]
	public void ExamineWalkerOrbitsZoomsAndMovesSmoothlyToViewpointsWithAFlash()
	{
		Harness.Run(() =>
		{
			Harness.StartPlayer();
			// walker (body, yaw) > pivot (pitch) > camera (distance), the camera with its screen flash
			GameObject ex = new GameObject("Examine Controller"), pivot = new GameObject("Pivot"), cam = new GameObject("Examine Camera", typeof(Camera));
			pivot.transform.parent = ex.transform;
			cam.transform.parent = pivot.transform;
			cam.transform.localPosition = new Vector3(0, 0, -10);
			cam.active = false;
			CamScreenFlash flash = cam.AddComponent<CamScreenFlash>();
			flash.shader = Shader.Find("Hidden/ScreenFlash");
			cam.active = true;
			ExamineWalker w = ex.AddComponent<ExamineWalker>();
			Host.Frames(1);
			w.setFirstViewPoint();
			Host.Frames(2);
			Assert.Equal(new Vector3(-19, 15, 5), ex.transform.position);
			Assert.Equal(-54f, cam.transform.localPosition.z);
			Harness.Do("mouse 500 300", "down 0", "mouse 600 350", "up 0", "scroll 1");
			// The drag moves 100 pixels right and the heading must be 20; adding 360 to both sides
			// keeps the check clear of the wrap at 0.
			Assert.Equal(330f + 50, ex.transform.eulerAngles.y + 360, 1);
			Assert.InRange(pivot.transform.localEulerAngles.x, 5f, 20f);
			// One wheel step brings the camera 30 units closer, from -54 to -24.
			Assert.Equal(-24f, cam.transform.localPosition.z, 1);
			GameObject target = new GameObject("target");
			target.transform.position = new Vector3(10, 0, 0);
			w.setViewpointTo(target.transform);
			// The flash starts at full strength as soon as the move begins, before any frame runs.
			Assert.Equal(1f, flash.blend);
			Host.Frames(3);
			Assert.InRange(flash.blend, 0.0001f, 0.5f);
			// After three frames the walker has left -19 but not reached the target, so the move
			// is spread over frames.
			Assert.InRange(ex.transform.position.x, -18.99f, 0);
			Host.Frames(90);
			// 3 units before the target on the walker's side, 1 up
			Assert.True((ex.transform.position - new Vector3(7.04f, 1, 0.51f)).magnitude < 0.4f);
			// without animation the pitch stays; PageUp climbs as far in a second at 60 frames a second
			float pitch = pivot.transform.localEulerAngles.x;
			w.setViewpointTo(target.transform, false);
			Host.Frames(3);
			Assert.Equal(pitch, pivot.transform.localEulerAngles.x, 1);
			Harness.Do("key PageUp down");
			float y = ex.transform.position.y;
			Harness.Do("frames 30");
			float climb = ex.transform.position.y - y;
			// The 60 frames at 1/60 s must add as much as the first 30 did, for a total of 2 *
			// climb, so the climb follows time, not the frame count.
			Time.deltaTime = 1f / 60;
			Harness.Do("frames 60");
			Assert.Equal(2 * climb, ex.transform.position.y - y, 2);
		});
	}

	[Fact]
	public void FlashesFadeAndTheSplashImageShowsCentred()
	{
		Harness.Run(() =>
		{
			Host.Start(Harness.Dir);
			Host.Frames(3);
			// Centred on a 1024 x 768 screen: (1024 - 64) / 2 = 480 and (768 - 32) / 2 = 368; at
			// Scale 2, (1024 - 128) / 2 = 448.
			Assert.Contains("DrawTexture \"\" [480 368 64 32]", Harness.Do("screen"));
			((CamImage)UnityEngine.Object.FindObjectOfType(typeof(CamImage))).Scale = 2;
			Assert.Contains("DrawTexture \"\" [448 352 128 64]", Harness.Do("frames 3", "screen"));
			new GameObject("plain", typeof(Camera)).AddComponent<CamImage>().Scale = 2;
			Host.Frames(150);
			GameObject cam = FPSWalker.mainCam.gameObject;
			CamFlash cf = cam.AddComponent<CamFlash>();
			CamScreenFlash sf = cam.AddComponent<CamScreenFlash>();
			Host.Frames(1);
			// With no flash started, the screen flash has switched itself off after one frame.
			Assert.False(sf.enabled);
			cf.flash(1, 0.5f);
			Host.Frames(10);
			Assert.InRange(cf.blend, 0.5f, 0.8f);
			Assert.True(cf.inWork);
			Host.Frames(15);
			Assert.False(cf.inWork);
			cf.flash(Color.red, 2);
			Host.Frames(10);
			Assert.InRange(cf.blend, 0.8f, 1f);
		});
	}

	[Fact]
	public void FarPlaneFollowsInputGrabTextureRendersAndNoFrameRateOutsideTheEditor()
	{
		Harness.Run(() =>
		{
			Harness.StartPlayer();
			Camera cam = FPSWalker.mainCam;
			MB_CAM_LOD_1 lod = cam.GetComponent<MB_CAM_LOD_1>();
			Assert.Equal(20f, lod.minLodDist);
			Assert.Equal(200f, cam.farClipPlane);
			Assert.NotNull(cam.transform.Find("LOD Camera"));
			Harness.Do("key X down", "frames 10");
			// Holding X pushes the far plane out step by step, and letting go puts it straight
			// back to 200.
			Assert.InRange(cam.farClipPlane, 201f, 400f);
			Harness.Do("frames 40");
			Assert.InRange(cam.farClipPlane, 400f, 420f);
			Harness.Do("key X up");
			Assert.Equal(200f, cam.farClipPlane);
			Render_GrabTex grab = cam.gameObject.AddComponent<Render_GrabTex>();
			GameObject.Find("Textout").AddComponent<fpsCounter>();
			Host.Frames(2);
			Assert.Same(grab.rtex, cam.transform.Find("GrabCamera").camera.targetTexture);
			// GetGlobalTexture is not public on this Shader, so it is reached by reflection.
			Assert.Same(grab.rtex, typeof(Shader).GetMethod("GetGlobalTexture", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, new object[] { "_GrabTexture" }));
			Assert.Contains("GUIText Textout: pep PRESENTER", Harness.Do("screen"));
			// Turning the grab off and on again must not leave a second GrabCamera behind.
			grab.enabled = false;
			grab.enabled = true;
			Assert.Single(Harness.Do("frames 1", "objects GrabCamera").Trim().Split('\n'));
		});
	}

	[Fact]
	public void MouseEventsReachListeners()
	{
		Harness.Run(() =>
		{
			Harness.StartPlayer();
			GameObject ball = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			ball.transform.position = FPSWalker.mainCam.transform.position + FPSWalker.mainCam.transform.forward * 5;
			Bba_MouseEventBehaviour m = ball.AddComponent<Bba_MouseEventBehaviour>();
			int over = 0, click = 0, dbl = 0;
			m.onOver += (s, e) => over++;
			m.clicked += (s, e) => click++;
			m.dblClicked += (s, e) => dbl++;
			Harness.Do("mouse 10 10", "mouse 480 360");
			Assert.Equal(1, over);
			Harness.Do("down 0", "up 0");
			Assert.Equal(1, click);
			Assert.Equal(0, dbl);
			Harness.Do("down 0", "up 0", "mouse 10 10");
			Assert.Equal(2, click);
			Assert.Equal(1, dbl);
			Assert.Equal(5, over);
		});
	}

	static void WriteOldBin(string path, string version)
	{
		// Strings go out with BinaryWriter's length prefix, as the loader reads them back.
		using (BinaryWriter bw = new BinaryWriter(File.Create(path)))
		{
			bw.Write("pepPRESENTER binFile"); bw.Write("Presenter:" + version); bw.Write("old"); bw.Write(4);
			// The offset table is written as zeros first and rewritten at the end, once each
			// section's position is known; off[0] stays 0.
			long at = bw.BaseStream.Position;
			long[] off = new long[4];
			foreach (long o in off) bw.Write(o);
			off[1] = bw.BaseStream.Position; bw.Write("objects"); bw.Write(2);
			// One instance of 18 floats; the viewpoint below has two, set 20 apart in their first
			// value.
			bw.Write("Z_BOX&0&"); bw.Write(1); bw.Write(18);
			foreach (float v in new float[] { 2, 3, 0, 1, 1, 1, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, -1, 0 }) bw.Write(v);
			bw.Write("viewpoint&0&"); bw.Write(2); bw.Write(18);
			for (int r = 0; r < 2; r++)
				foreach (float v in new float[] { -10 - 20 * r, -20, 1, 1, 1, 1, 30, 0, 0, 1, 0, 0, 0, 0, 1, 0, -1, 0 }) bw.Write(v);
			// materials of a symbol the bin names (a colour, a texture's scale and offset), one texture
			off[2] = bw.BaseStream.Position; bw.Write("materials"); bw.Write(1);
			bw.Write("Z_BOX&0&"); bw.Write(1); bw.Write("body"); bw.Write("holz.png"); bw.Write("Diffuse");
			bw.Write(1); bw.Write("_Color"); bw.Write(1f); bw.Write(0f); bw.Write(0f); bw.Write(1f);
			bw.Write(1); bw.Write("holz.png"); bw.Write("_MainTex"); bw.Write(2f); bw.Write(2f); bw.Write(0.25f); bw.Write(0.25f);
			// One texture: its byte count, its bytes, then its name.
			off[3] = bw.BaseStream.Position; bw.Write("textures"); bw.Write(1); bw.Write(3); bw.Write(new byte[] { 1, 2, 3 }); bw.Write("holz.png");
			bw.BaseStream.Seek(at, SeekOrigin.Begin);
			foreach (long o in off) bw.Write(o);
		}
	}

	[Fact]
	public void OldBinOpensWithViewpointsAndNotesVersionOne()
	{
		Harness.Run(() =>
		{
			Harness.StartPlayer();
			Fixtures.Bundle(Fixtures.SymbolPath(Harness.Dir, "viewpoint"), Fixtures.Node("viewpoint", null, null));
			Fixtures.Bundle(Fixtures.SymbolPath(Harness.Dir, "Z_BOX"), Fixtures.Node("Z_BOX", null, null, null,
				Fixtures.Node("body", Fixtures.BoxMesh("body", 1, 1, 1), new[] { "holz" })), Fixtures.Material("holz", "Presenter_System/Diffuse", 1, 1, 1));
			WriteOldBin("old.bin", "2.00");
			new GameObject().AddComponent<LoadPrsBin_old>().openBin("old.bin");
			Host.Frames(10);
			Assert.Contains("end updateSymbols old.bin", Harness.Log);
			Assert.Contains("| material holz&Z_BOX0 shader Hidden/Presenter_System/Diffuse _Color RGBA(1.000, 0.000, 0.000", Harness.Do("objects PO_Z_BOX"));
			Assert.Contains("Camera Main Camera at (30.0, 1.7, 20.0) heading 330.0", Harness.Do("button Standpunkte", "button Standpunkte", "screen"));
			// The same file marked 1.00 brings up the old-version notice first, and the
			// Standpunkte button only follows it.
			WriteOldBin("old1.bin", "1.00");
			new GameObject().AddComponent<LoadPrsBin_old>().openBin("old1.bin");
			Assert.Contains("old Version", Harness.Do("frames 10", "screen"));
			Assert.Contains("Button \"Standpunkte\"", Harness.Do("frames 70", "screen"));
		});
	}

	[Fact]
	public void MaterialOptionsWindowChangesTheMaterialAndASecondShowClosesTheFirst()
	{
		Harness.Run(() =>
		{
			Harness.StartPlayer();
			PRES_Material m = new PRES_Material();
			m.SetFloat("_Opacity", 1);
			Utils.Material_Options.show(m, "holz", 0);
			string s = Harness.Do("slider Transparenz 0.4", "screen");
			Assert.Contains("Window #3 \"holz\"", s);
			Assert.Equal(0.4f, m.GetFloat("_Opacity"), 3);
			Assert.True(m.hasChanged());
			PRES_Material m2 = new PRES_Material();
			m2.SetFloat("_Lighting", 1);
			Utils.Material_Options.show(m2, "two", 0);
			s = Harness.Do("frames 10", "screen");
			Assert.DoesNotContain("holz", s);
			Assert.Contains("HorizontalSlider \"Helligkeit\" = 1", s);
			// Opening a second window closes the first, so only one materialoptions object is
			// left.
			Assert.Single(Harness.Do("objects materialoptions").Trim().Split('\n'));
		});
	}
}
