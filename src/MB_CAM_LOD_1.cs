/*
 * Splits rendering at the main camera's far plane. While the user gives input or auto rotation
 * runs, Update adapts the far plane to the frame time; otherwise it uses 200. Before each main
 * render, a hidden child camera draws selected layers from just inside that plane out to 650. The
 * main camera then clears depth only, so the child camera's image stays behind it. Shadow distance
 * follows the main far plane.
 */
using UnityEngine;

public class MB_CAM_LOD_1 : MonoBehaviour
{
  private RenderTexture renderTexture;
  private GameObject shaderCamera;

  private int cullingMask = 0;

  public float maxdeltatime = 0.0667f;

  public float minLodDist = 30;
  public float maxLodDist = 400;

  private Camera mainCam;
  private float vel = 0.0f;

  /// <summary>
  /// Levels 1 to 3 raise the minimum distance and lower the target frame rate. Other values keep
  /// the current settings.
  /// </summary>
  public void setPerformance(int i)
  {
    switch (i)
    {
      case 1:
        minLodDist = 15;
        maxdeltatime = 1 / 25f;
        break;
      case 2:
        minLodDist = 20;
        maxdeltatime = 1 / 20f;
        break;
      case 3:
        minLodDist = 30;
        maxdeltatime = 1 / 15f;
        break;
    }
  }

  void Update()
  {
    if (mainCam == null)
      mainCam = FPSWalker.mainCam;

    if (Input.anyKey ||
      Input.GetAxis("Mouse ScrollWheel") != 0 || FPSWalker.doAutoRotate)
    {
      // The target is the far plane scaled by 1 + 5 × (maxdeltatime - deltaTime). Example: with
      // 0.0667 and a 0.05 frame, it grows about 8%; with a 0.1 frame, it shrinks about 17%. It
      // never drops below minLodDist.
      float dft = (maxdeltatime - Time.deltaTime);
      dft = mainCam.farClipPlane * (1 + Mathf.Sign(dft) * Mathf.Abs(dft * 5));
      dft = Mathf.Max(dft, minLodDist);
      // Starts from the current far plane capped at maxLodDist, and the result is capped too, so
      // the distance never goes beyond maxLodDist.
      mainCam.farClipPlane = Mathf.Min(maxLodDist, Mathf.SmoothDamp(Mathf.Min(maxLodDist, mainCam.far),
        dft, ref vel, 0.1f));
    }
    else
      mainCam.farClipPlane = 200;
    QualitySettings.shadowDistance = mainCam.farClipPlane;
  }

  void Awake()
  {
    // Only these layers are drawn by the far camera.
    cullingMask = (1 << (int)Enums.Layers.LOD_1) |
      (1 << (int)Enums.Layers.Terrain) |
      (1 << (int)Enums.Layers.RaycheckForZ) |
      (1 << (int)Enums.Layers.Water) |
      (1 << (int)Enums.Layers.TransparentFX) |
      (1 << (int)Enums.Layers.Default);
  }

  void OnDisable()
  {
    // Removing the far camera and clearing to a solid color again lets the main camera draw out to
    // 650 by itself.
    DestroyImmediate(shaderCamera);
    camera.clearFlags = CameraClearFlags.SolidColor;
    camera.farClipPlane = 650f;
  }

  void OnEnable()
  {
    camera.farClipPlane = 20;
  }

  void OnPreRender()
  {
    if (!enabled || !gameObject.active)
      return;

    // Create shader/filtering camera
    if (!shaderCamera)
    {
      shaderCamera = new GameObject("LOD Camera", typeof(Camera));
      shaderCamera.camera.enabled = false;
      shaderCamera.camera.depth = -3;

      shaderCamera.transform.parent = camera.transform;

      camera.clearFlags = CameraClearFlags.DepthOnly;
      Camera cam = shaderCamera.camera;
      cam.CopyFrom(camera);
      cam.enabled = false;
      cam.camera.backgroundColor = new Color(1, 1, 1, 0);
      cam.clearFlags = CameraClearFlags.SolidColor;
      cam.cullingMask = cullingMask;
    }

    // Overlapping the main far plane by 2 units avoids a gap between the two ranges. The camera is
    // disabled and rendered by hand here, before the main camera.
    shaderCamera.camera.nearClipPlane = camera.farClipPlane - 2;
    shaderCamera.camera.farClipPlane = 650;              
    shaderCamera.camera.Render();
  }
}
