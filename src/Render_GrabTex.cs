/*
 * Renders a hidden copy of this object's camera into a square render texture every frame,
 * including in the editor, and publishes it to all shaders as the global _GrabTexture.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Render_GrabTex : MonoBehaviour {
	
    public int mapSize = 1024;
    private Camera cam;
    public RenderTexture rtex;


    void Start ()
    {
        UpdateGrab();
    }

    void LateUpdate()
    {
        UpdateGrab();
    }

    void UpdateGrab()
    {
        if (!cam) {
            GameObject go = new GameObject("GrabCamera",typeof(Camera));
            go.transform.position = Vector3.zero;
            go.transform.rotation = Quaternion.identity;
            go.transform.parent = transform;
            cam = go.camera;
            // The new camera takes all settings from the camera on this object.
            cam.CopyFrom(camera);
            cam.farClipPlane = 100;
            // Disabled so it draws only on the explicit Render call below.
            cam.enabled = false;
        }
        if (!rtex) {
            // mapSize is read only when the texture is created, so later changes take effect only
            // after OnDisable destroys it.
            rtex = new RenderTexture (mapSize, mapSize, 16);
            rtex.isPowerOfTwo = true;
            rtex.isCubemap = false;
            cam.targetTexture = rtex;
        }
        cam.Render();
        Shader.SetGlobalTexture("_GrabTexture", rtex);
    }

    void OnDisable()
    {
        // Both objects are rebuilt on the next update.
        if (cam) DestroyImmediate(cam.gameObject);
        DestroyImmediate(rtex);
    }
}
