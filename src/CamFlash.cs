/*
 * Fades a full-screen tinted overlay. Any flash overload sets blend as the starting alpha. Update
 * eases blend toward zero and pushes the colour into the material. OnGUI draws the texture over
 * the whole screen while inWork stays set.
 */
using UnityEngine;
using System.Collections;

public class CamFlash : MonoBehaviour {
	public Color flashColor = Color.gray;
	private Material mat;
	public bool inWork=true;
	public Texture2D texture;
	public float blend=0;
	private float curvel=1;
	public float sTime =0.5f;
	void Awake () {
		// The texture falls back to a resource only when none was assigned in the inspector.
		mat  = new Material(Shader.Find ("FX/camFlash"));
		if(texture==null){
			texture=Resources.Load("16pixWhite", typeof( Texture2D ))as Texture2D;
		}
		mat.mainTexture=texture;
	}
	public void flash(){
		blend=1;
	}
	public void flash(float startAlpha){
		blend=startAlpha;
	}
	public void flash(float startAlpha,float length){
		sTime= length;
		blend=startAlpha;
	}
	public void flash(Color color,float length){
		flashColor=color;
		sTime= length;
		blend=1;
	}
	private IEnumerator doFlash(float startAlpha,float length){
		yield return new WaitForEndOfFrame();
		sTime= length;
		blend=startAlpha;
	}
	void Update () {
		if(blend>0.001){
			flashColor.a=blend;
            // The smoothing time shrinks with blend, so with sTime 0.5 and blend 0.4 it is 0.2 s.
            // The fade speeds up until it passes the 0.001 cut-off.
            blend = Mathf.SmoothDamp(blend, 0, ref curvel,sTime * Mathf.Min(1,blend));
			mat.color=flashColor;
			mat.SetColor( "_Emission" , flashColor);
			inWork=true;
		}else{
			inWork=false;
		}
	}
	
	
	void OnGUI () {
		if(!inWork)return;
        GUI.depth = 3;
		// Drawing only on Repaint keeps the overlay from being drawn once per GUI event.
		if(Event.current.type==EventType.Repaint){
            Graphics.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), texture, mat);
		}
	} 

}
