/*
 * Splash-screen bootstrap. It picks editor or player settings and the splash image by whether a
 * license file exists, then overlays the image. After the configured delay it sizes the window and
 * loads scene 1. One frame later it applies the performance setting and removes itself.
 */
using UnityEngine;
using System.Collections;
using static OptionsMenue;
using Utils;

public class preStart : MonoBehaviour {

	private EditorOptionSettings settings;
	private CamImage ci;
	private PRES_Texture2D startimage;
	private float splashDuration = 3;

	void Awake () {
		print ("prestart wake");
		
		if(Utils.WebIO.File.Exists("presenter.license")) {
			settings = new EditorOptionSettings(Application.dataPath+"/editorSettings.dat");
			startimage = new PRES_Texture2D(Application.dataPath+"/splash.jpg", 512 ,PRES_Texture2D.ImageType.TEXTURE);
		} else {
			settings = new EditorOptionSettings("playerSettings.dat");
			startimage = new PRES_Texture2D("playerSplash.jpg", 512 ,PRES_Texture2D.ImageType.TEXTURE);
		}
		
		
		Ba_TextFromCSV.currentLanguage = (int)settings.getCurrent("lang");

		ci = gameObject.AddComponent<CamImage>();
		ci.overlayImage = startimage.Base_Texture2D;
		ci.dir = CamImage.Direction.Centred;
		ci.ready = true;
		splashDuration = (float)settings.getCurrent("splashDuration");
		// Keeps this object alive across the level load so the coroutine can finish.
		DontDestroyOnLoad(this);
		StartCoroutine(loadLevelAfterSplash());
		
	}

	IEnumerator loadLevelAfterSplash() {
		yield return new WaitForSeconds(splashDuration);
		
		ci.ready = false;
		
		float aspect = (float)settings.getCurrent("aspect");
		if(!settings.isFullscreen()) {
			// Window height is the screen height divided by size, and width follows the aspect. A
			// 1080 screen with size 2 and aspect 1.78 gives 961×540.
			int h=(int)(Screen.currentResolution.height/(float)settings.getCurrent("size"));
			Screen.SetResolution((int)(h*aspect),h,false);
		}else
			Screen.SetResolution(Screen.currentResolution.width-1, Screen.currentResolution.height-20,false);
		
		// Waits one frame so the resolution change applies before the scene switch.
		yield return 0;
		Application.LoadLevel(1);
		yield return 0;
		ValroNo.setPerformance((int)settings.getCurrent("perf"));
		Destroy(this.gameObject);
		
		
	}
		
	/// <summary>
	/// Adds 100 spheres every frame until a frame takes at least 0.1 seconds. time counts those
	/// frames.
	/// </summary>
	IEnumerator buildPerfCheck() {
		int time = 0;
		while(Time.deltaTime<0.1f) {
			time++;
			for(int i=0;i<100;i++) GameObject.CreatePrimitive(PrimitiveType.Sphere);
			yield return 0;
		}
	}
}
