/*
 * Flashes the camera view with a color that fades out. A flash call sets blend, and Update eases
 * it toward zero with SmoothDamp, writing it into the alpha of the material color. OnRenderImage
 * copies the frame into rTex through the material when a new flash starts, and OnGUI draws rTex
 * over the screen while inWork is set.
 */
using UnityEngine;
using System.Collections;

[RequireComponent (typeof(Camera))]

public class CamScreenFlash : ImageEffectBase {
	public Color flashColor = Color.gray;
	public Texture2D backgroundTex;
	public bool inWork = true;
	public float  blend = 0.0f;
	public RenderTexture rTex;
	private float cur=1.0f;
	public float sTime = 0.5f;
	
	// Use this for initialization
	
	void Awake () {

		material.SetTexture("_bgrTex",backgroundTex);
	}
	
	public void flash() {
		blend = 1.0f;
	}
	
	public void flash(float startAlpha) {
		blend = startAlpha;
	}
	
	public void flash(float startAlpha,float length) {
		sTime = length;
		blend = startAlpha;
	}
	
	IEnumerator doFlash (float startAlpha, float length) {
		yield return new WaitForEndOfFrame();
			sTime = length;
			blend = startAlpha;
	}

	
	void Update () {
		if(blend > 0.001) {
			flashColor.a = blend;
			// The smoothing time shrinks with blend, so a flash started below 1 fades faster;
			// blend 0.5 with sTime 0.5 uses 0.25 seconds.
			blend = Mathf.SmoothDamp(blend,0.0f,ref cur,sTime*Mathf.Min(1.0f,blend));
			material.color = flashColor;
			material.SetColor("_Emission",flashColor);
		} else {
			inWork = false;
		}
	}
	void OnRenderImage (RenderTexture source, RenderTexture destination) {

		if(rTex == null || rTex.width != source.width || rTex.height != source.height ) {
			DestroyImmediate(rTex);
			rTex = new RenderTexture(source.width,source.height,0);
			Graphics.Blit(source,rTex);
		}
		if(blend > 0.1f && !inWork) {
			Graphics.Blit(source,rTex,material);
			material.SetTexture("_MainTex", rTex);
			inWork = true;
		}
	}
	 void OnGUI () {
		 
		if (Event.current.type.Equals(EventType.Repaint))
        {
			 if (enabled && inWork && rTex!= null) { 
				GUI.depth = 3; 
	        	Graphics.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), rTex, material);
 			}
        }
	}
}
