/*
 * Overlays one texture on a camera's view and can place another beneath the scene. Setting the
 * image or the scale restarts initialize, which waits for the end of a frame, scales the image
 * size and offset, then picks a screen anchor. OnGUI then draws the overlay at that anchor plus
 * the offset, and OnPreRender blits the underlay, both only while ready is true.
 */
using UnityEngine;
using System.Collections;
// Attach this script to a Camera objectto overlay 
//   the image passed in onto the viewing display pipeline.

[ExecuteInEditMode]
public class CamImage:MonoBehaviour {
	public enum Direction {TopLeft, TopRight, BottonLeft,BottonRight,Centred};
	
	public Texture overlayImage = null;
	public Texture underlayImage = null;
	
	private Material mat;
 	private float  scale = 1.0f;
	private Vector2  imgDim;
 	private float  xPos = 0;
 	private float  yPos = 0;
	
	public Direction dir = Direction.TopLeft;
	public Vector2 Offset = Vector2.zero;
	private Vector2 offset = Vector2.zero;
	public bool ready = false;
	
	private Camera cam;
	
	public  Texture OverlayImage {
    	get {
        	return overlayImage;
    	}
		
		set {
        	overlayImage = value;
			StartCoroutine( initialize () );
		}
	}
	
	public  Texture UnderlayImage {
    	get {
        	return underlayImage;
    	}
		
		set {
        	underlayImage = value;
			// With no underlay the camera clears to a solid color; with one it clears depth only,
			// so the image blitted in OnPreRender stays behind the rendered scene.
			if(value == null)
				cam.clearFlags = CameraClearFlags.SolidColor;
			else
				cam.clearFlags = CameraClearFlags.Depth;
		}
	}
	
  	public  float Scale {
    	get {
        	return scale;
    	}
		set {
        	scale = value;
			StartCoroutine( initialize () );
		}
	}
 
	
	void Awake() {

		cam = camera;
		StartCoroutine( initialize () );
 		mat = new Material( Shader.Find("VertexLit"));	
	}
	
	public IEnumerator initialize () {
		
			yield return new WaitForEndOfFrame();
			if(underlayImage != null && camera.clearFlags != CameraClearFlags.Depth) 
				Debug.Log ("!!!!!!!!!!!! underlayImage !!!!!!!!!!!!!!!");
			if(overlayImage != null) {
				yield return new WaitForEndOfFrame();
				setOverlayImgScale(scale);
				// The offset scales with the image, so Offset (10,20) at scale 1.5 moves the drawn
				// image by (15,30).
				offset = Offset * scale;
				setDirection();
			}
		}  

	void OnEnable () {
 		if(Application.isEditor) 

			StartCoroutine( initialize () );
	}
	
	void setOverlayImgScale(float scale) {
	
 		imgDim = new Vector2(overlayImage.width,overlayImage.height)*scale;

	}
	
	public void setDirection () {

 		// Anchors are GUI pixels measured from the top-left corner. With a 1920x1080 screen and
 		// imgDim 300x150, BottonRight gives (1620, 930) and Centred gives (810, 465).
 		switch(dir) {
			case(Direction.TopLeft):
				xPos = 0;
				yPos = 0;
				break;
			
			case(Direction.TopRight):
				xPos = Screen.width-imgDim.x;
				yPos = 0;
				break;

			
			case(Direction.BottonLeft):
				xPos = 0;
				yPos = Screen.height-imgDim.y;
				break;
			
			case(Direction.BottonRight):
				xPos = Screen.width-imgDim.x;
				yPos = Screen.height-imgDim.y;
				break;
			
			case(Direction.Centred):
				xPos = (Screen.width-imgDim.x)/2;
				yPos = (Screen.height-imgDim.y)/2;
				break;
		}	
		
	}
	


	void OnPreRender() {

		if(underlayImage != null && ready)
			Graphics.Blit(underlayImage,null);

	}
	
	void OnGUI() {
		
		if(!ready) return;
		
 		if(overlayImage != null && Event.current.type == EventType.Repaint) {

						GUI.DrawTexture(
							new Rect(xPos+offset.x,yPos+offset.y,imgDim.x,imgDim.y),
 							overlayImage,
							ScaleMode.ScaleAndCrop, true);

		}
	}
}
