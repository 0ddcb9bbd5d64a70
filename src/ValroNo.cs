/*
 * Coordinates the scene from one component. Start stores the singleton, finds the sun light and
 * the navigation controller, and waits for the licence check. By the check's result it adds a
 * player or an editor menu and subscribes handlers to menu, drag and text events.
 * HandleMenueBehaviourOK maps each menu number to opening, saving, styling, screenshot, panorama
 * or editing calls. The static state (isNight, Sunlight, settings) is what getSettings writes and
 * setSettings reads back. The static getters dereference INSTANCE, so they work only after Start
 * has run, and Update relays each frame to mainloop subscribers.
 */
using UnityEngine;
using System.Collections;
using System;
using Utils;
using static FilesMenue.FileMenueSettings;

/// <summary>
/// Klasse verfügt über einen singleton Mechanismus für Zugriff von außen.
/// Weiterhin stellt diese Klasse Referenzen für andere konfigurierbare
/// public Verhalten bereit, die von dieser Instanz aus koordiniert werden können. 
/// </summary>
[RequireComponent(typeof(Ba_Register), typeof(Ba_TextFromCSV))]
public class ValroNo : MonoBehaviour
{
	// einige Felder 
	public static Light Sunlight;
	/// <summary>
	/// Assigned in Start, so it is null until this component's Start runs.
	/// </summary>
	private static ValroNo INSTANCE;
	/// <summary>
	/// Backing delegate of the mainloop event, invoked from Update with this component as sender.
	/// </summary>
	private static EventHandler mainloopHandlers;
	private bool mouseOverMenu=false;
	public Ba_Register registerBehaviour;
	public IMenue menueBehaviour;
	public IOpenFile openFile;
	public INavigation navigationBehaviour;
	public PlayerLib playerLibBehaviour;
	public PresEditmode editBehaviour;
	public GUISkin skin;
	public float nightVal=0.0f;
	/// <summary>
	/// Set once the save prompt is answered, so the following OnApplicationQuit lets the quit
	/// through instead of asking again.
	/// </summary>
	private bool ignoreCheckSaved=false;
	/// <summary>
	/// Subscribers of setNightEvent, notified at the end of set_Night and cleared by reset.
	/// </summary>
	private static EventHandler<MsgArgs1> nightHandlers;

	public static Ba_Settings settings = new Ba_Settings();
	/// <summary>
	/// Stays PLAYER until Start stores the licence check result.
	/// </summary>
	public static Ba_Register.RegisterResult registerType=Ba_Register.RegisterResult.PLAYER;
	public static bool isPirated=false;
	public static bool isNight=false;
	#region Settings
	
	/// <summary>
	/// Rebuilds the four name/value pairs from the live state on each call, so Sunlight must
	/// already be assigned. setSettings matches entries by these names, not by position.
	/// </summary>
	public static Ba_Settings getSettings(){
		//Namensgleichheit nicht nötig
		settings.settingsTable = new object[4][];
		settings.settingsTable[0]=new object[]{"isNight",isNight};
		settings.settingsTable[1]=new object[]{"sun",Sunlight.enabled};
		settings.settingsTable[2]=new object[]{"shadow",Sunlight.shadows!=LightShadows.None};
		settings.settingsTable[3]=new object[]{"sunIntensity",Sunlight.intensity};
		
		return settings;
	}
	/// <summary>
	/// Fills the table from the stream and applies each entry by name. Null rows and unknown names
	/// are skipped, so tables with fewer or reordered entries still load. Each unboxing cast needs
	/// the exact type getSettings stored: bool, or float for sunIntensity.
	/// </summary>
	public static void  setSettings (System.IO.BinaryReader br){
		settings.readFromStream(br);
		for(int i=0;i<settings.settingsTable.Length;i++){
			if(settings.settingsTable[i]==null)continue;
			 switch((string)settings.settingsTable[i][0]){
			 case "isNight":
				set_Night((bool)settings.settingsTable[i][1]);
				break;
			 case "sun":
				Sunlight.enabled = (bool)settings.settingsTable[i][1];
				break;
			 case "shadow":
				// Only "not None" was stored, so a saved true restores soft shadows whatever the
				// earlier shadow type was.
				Sunlight.shadows = ((bool)settings.settingsTable[i][1])?LightShadows.Soft:LightShadows.None;
				break;
			 case "sunIntensity":
				Sunlight.intensity = (float)settings.settingsTable[i][1];
				break;
				
			}
		}
	}
	#endregion
	/// <summary>
	/// Methode für die Darstellung von außen (ohne Referenz)
	/// </summary>
	/// <returns>
	/// Die Objektreferenz der Singleton-Klasse.
	/// </returns>
	public static ValroNo getInstance(){
		// Returns null before Start has run.
		return INSTANCE;
	}
	/// <summary>
	/// Public Event für die Emittierung von Update Ereignissen.
	/// Das Verhalten veröffentlicht kein Start Event, da Behaviour nicht
	/// garantieren können, dass sie nach wie vor angehängt sind zum
	/// Zeitpunkt des Emittierens. Obgleich noch mehr möglich wären.
	/// </summary>
	public static event EventHandler mainloop{
		// The subscriptions are static, so they stay registered beyond the lifetime of this
		// component until removed.
		add{
			mainloopHandlers += value;
		}
		remove{
			mainloopHandlers -= value;
		}
	}
	/// <summary>
	/// Statische "deferred-consistent" Zugriffsmethoden werden bereitgestellt
	/// für Fälle, bei denen es lästig sein könnte eine Referenz auf vorhandenen
	/// Inhalte zu holen. Die Methoden sind immer erfolgreich, auch wenn set()
	/// Methoden keine Bedeutung haben.
	/// </summary>
	public static  Ba_Register getRegisterBeh(){
		// Throws a NullReferenceException if called before Start has set INSTANCE.
		return INSTANCE.registerBehaviour;
	}
	public static  IMenue getMenueBeh(){
		return INSTANCE.menueBehaviour;
	}
	public static  IOpenFile getopenFileBeh(){
		return INSTANCE.openFile;
	}
	public static INavigation getNavBeh(){
		return INSTANCE.navigationBehaviour;
	}
	public static PlayerLib getplayerLibBeh(){
		return INSTANCE.playerLibBehaviour;
	}
	/// <summary>
	/// Alle anderen Awake() Methoden müssen in dieser Klasse ihre Initialisierungen
	/// erwarten. 
	/// </summary>
	void Awake ()
	{
		// Logs the last write time of the built script assembly, identifying which build is
		// running.
		Ba_Debug.Log("********************** AWAKE "+System.IO.File.GetLastWriteTime(Application.dataPath+"/Managed/Assembly-CSharp.dll"));
		
		Application.runInBackground = false;
		// Starts in day mode for shaders; set_Night later switches this value to 0.7 for night.
		Shader.SetGlobalFloat("_PRES_AMBIENT_GLOBAL", 0);
		Shader.SetGlobalFloat("_PRES_SHOW_HIDDEN_SYNBOLS", 0);
		Shader.SetGlobalTexture("_PRES_HIDDEN_TEX", Resources.Load("checker_alpha")  as Texture );
		
		//Osten Süden Wiese
		GameObject.Find("Ground").transform.position = new Vector3(120, -0.001f, 120);
	}
	/// <summary>
	/// Hier kann also bei Bedarf weiterbehaviour referenziert werden.
	/// Im Bsp aber nur der koordinierende C# Klassenname.
	/// </summary>
	public IEnumerator Start ()
	{
		Ba_Debug.Log("START ");
		
		//Singleton
		INSTANCE = GetComponent (typeof(ValroNo)) as ValroNo;
		Utils.ApplicationStatus.skin=skin;
		gameObject.AddComponent<ColorTable>();
		
		//shadows
		Sunlight= GameObject.Find("Sun").light;
		// Shadows stay off until loaded settings switch them on.
		Sunlight.shadows = LightShadows.None;
		
		//WALKER/Sidekick
		navigationBehaviour = GameObject.Find ("First Person Controller").GetComponent (typeof(INavigation)) as INavigation;
		editBehaviour = gameObject.GetComponent<PresEditmode>();
		//Events
		Textout.ModeChanged += new EventHandler<MsgArgs1>(HandleTextoutModeChanged);
		//Registry
		registerBehaviour = gameObject.GetComponent<Ba_Register>();
		// Start is a coroutine so it can wait here for the licence check. The menu and file
		// behaviours are set only after checkLizense completes, and until then menueBehaviour is
		// null.
		yield return StartCoroutine(registerBehaviour.checkLizense());
		registerType = registerBehaviour.getResult();
		Utils.ApplicationStatus.registerType=registerType;
		Ba_Debug.Log("registerType "+registerType);
		//file 
		openFile =  gameObject.GetComponent (typeof(IOpenFile)) as IOpenFile;
		//menu 
		if((int)registerType<(int)Ba_Register.RegisterResult.EDITOR){
			menueBehaviour = gameObject.AddComponent<PlayerMenue>();
			menueBehaviour.MenueSelectionEvt += new EventHandler<MsgArgs1>(HandleMenueBehaviourOK);
			openBinFile("presenterplayer.bin");
		}
		else{
			menueBehaviour = gameObject.AddComponent<EditorMenue>();
			menueBehaviour.MenueSelectionEvt += new EventHandler<MsgArgs1>(HandleMenueBehaviourOK);
			playerLibBehaviour = gameObject.AddComponent<PlayerLib>();
			MenueWindow_abstract.MouseOverMenue+=new EventHandler<MsgArgs1>(HandleMouseOverMenue);
			PresEditmode.DragActive+=new EventHandler<MsgArgs1>(HandleEditActive);
			PRES_Material.MouseValuesActive+=new EventHandler<MsgArgs1>(HandleEditActive);
		}
		menueBehaviour.setSkin(skin);
		InputHelper.forceVirtClick();
	}
	public static bool isEditor(){
		// Compares exact values, so only DEMO and EDITOR return true.
		return registerType==Ba_Register.RegisterResult.DEMO||registerType==Ba_Register.RegisterResult.EDITOR;
	}
	public void HandleMouseOverMenue (object sender, MsgArgs1 e)
	{
		// The single flag in e.ret[0] disables, or re-enables, both walking and edit input
		// together.
		mouseOverMenu=(bool)e.ret[0];
		navigationBehaviour.disable(mouseOverMenu);
		editBehaviour.disable(mouseOverMenu);
	}
	public void HandleEditActive (object sender, MsgArgs1 e){
		bool b=(bool)e.ret[0];
		navigationBehaviour.disable(b);
		// When deactivating, billboards are always shown again. When activating, they are hidden
		// only if a second true flag is present, so a one-element event never hides them.
		if(!b||(e.ret.Length>1&&(bool)e.ret[1]))Shader.SetGlobalFloat("_HIDE_BILLBOARD_GLOBAL", b?1:0);
		
	}
	private void HandleTextoutModeChanged (object sender, MsgArgs1 e)
	{
		//Texttafelnavigation disable
		Textout.Modes mode = (Textout.Modes)e.ret[0];
		// Only ALLCAMS clears navigation data and restores the main camera and the menu; every
		// other mode hides the menu.
		if(mode==Textout.Modes.ALLCAMS){
			navigationBehaviour.setData(null);
			FPSWalker.mainCam.enabled=true;
			menueBehaviour.setInvisible(false);
		}else{
			menueBehaviour.setInvisible(true);
		}
	}
	public void openBinFile(string  filename){
		// The cast requires the IOpenFile component to be a Ba_Open_prs.
		StartCoroutine( ((Ba_Open_prs)getopenFileBeh()).openBin(filename,true));
	}
	
	/// <summary>
	/// Sub behaviour callouts einbinden
	/// </summary>
	private void HandleMenueBehaviourOK(object sender, MsgArgs1 e){
		// Payload order is menu number, folder path, file name, toggle flag.
		if(e.ret==null)return;
		int menunr = (int)e.ret[0];
		string path = e.ret[1] as string;
		string filename = e.ret[2] as string;
		bool on_off = (bool)e.ret[3];
		// Backslashes become slashes before joining, e.g. folder "dir\sub" and file "f" give
		// "dir/sub/f".
		string p = path.Replace("\\","/")+"/"+filename;
		switch(menunr){
		// Cases mix setting and Enums.Functions values; the compiler rejects any two that share a
		// number.
		case (int)setting.open:
			openFile.openFile(p);
			Ba_Debug.Log(p+" Errorcode: "+openFile.getErrorCode());
			break;
		case (int)setting.save:
			Ba_Save_scene.saveAs(p);
			break;
		case (int)setting.player:
			getplayerLibBeh().init (p,on_off);
			break;
		case (int)setting.screenshot:
			screenshot(p,on_off);
			break;
		case (int)setting.importStyle:
			ColorTable.resetMaterials();
			StartCoroutine(((Ba_Open_prs)getopenFileBeh()).updateSymboleProps(p));
			break;
		case (int)setting.exportStyle:
			Ba_Save_scene.writeBin(p);
			break;
		case (int)setting.pano:
			pano(p,on_off);
			break;
		case (int)setting.textures:
			// These three pass only the folder path, not the joined file path.
			editBehaviour.setImgageRow(0,path,on_off,Enums.Functions.SET_TEXTURE);
			break;
		case (int)setting.images:
			editBehaviour.setImgageRow(0,path,on_off,Enums.Functions.SET_SPECIAL);
			break;
		case (int)setting.geometrie:
			editBehaviour.setImgageRow(2,path,on_off,Enums.Functions.SET_SYMBOL);
			break;
		case (int)Enums.Functions.VIEWPOINTS:
			navigationBehaviour.setData(new object[]{"next"});
			break;
		case (int)Enums.Functions.EDIT_MODE:
			editBehaviour.enable(on_off);
			break;
		case (int)Enums.Functions.NIGHT_DAY:
			// Flips the current state, which also marks the scene unsaved.
			set_Night(!isNight);
			break;
		}
	}
	public static event EventHandler<MsgArgs1> setNightEvent{
		add{
			nightHandlers += value;
		}
		remove{
			nightHandlers -= value;
		}
	}
	/// <summary>
	/// Clears per-scene state: materials, navigation, bin textures and sun lighting. Night
	/// subscribers are dropped before set_Night(false), so they are not notified of this reset.
	/// </summary>
	public static void reset(){
		ColorTable.instance.destroyMaterials();
		getNavBeh().setData(new object[]{"reset"});
		getInstance().editBehaviour.removeTexturesFromBin();
		Sunlight.enabled=false;
		Sunlight.shadows = LightShadows.None;
		Utils.ApplicationStatus.isSaved=false;
		nightHandlers=null;
		set_Night(false);
	}
	public static void set_Night(bool b){
		// Any day/night change marks the scene unsaved.
		Utils.ApplicationStatus.isSaved=false;
		ValroNo.isNight=b;
		Shader.SetGlobalFloat("_PRES_AMBIENT_GLOBAL", (ValroNo.isNight?0.7f:0));
		
		GameObject l;
		l = GameObject.Find("Lights_day");
		l.SetActiveRecursively(!isNight);
		// Each lights root is set active again after its children are switched, so
		// GameObject.Find, which skips inactive objects, still finds it next time.
		l.active=true;
		l = GameObject.Find("Lights_night");
		l.SetActiveRecursively(isNight);
		l.active=true;
		RenderSettings.ambientLight = isNight?Color.white*0.1f:Color.white*0.2f;
		// Subscribers receive the new state as the only element of ret.
		if(nightHandlers!=null)nightHandlers(null, new MsgArgs1(new object[]{isNight}));
	}
	void Update(){
		if(mainloopHandlers!=null)mainloopHandlers(this, new System.EventArgs());
	}
	
	void OnApplicationQuit(){
		//editorMode
		if(registerType>=Ba_Register.RegisterResult.EDITOR){
			string m="";
			if(!ApplicationStatus.isSaved && !ignoreCheckSaved){
				m = Ba_TextFromCSV.getMsgText("msg_saveChanged");
				Ba_Message.show_YES_NO (m).MessageReturn+=HandleMessageReturn_save;
				// The quit is cancelled while the yes/no dialog is open; HandleMessageReturn_save
				// then quits again.
				Application.CancelQuit();
			}
		}
	}
	/// <summary>
	/// YES saves then quits, and NO quits without saving. Any other answer keeps the application
	/// running, and ignoreCheckSaved stays false, so the next quit prompts again.
	/// </summary>
	internal void HandleMessageReturn_save (object sender, MsgArgs e) {
		if(e.ret == MsgReturns.YES){
			Ba_Save_scene.save();
			ignoreCheckSaved=true;
			Application.Quit();
		}else if(e.ret == MsgReturns.NO){
			ignoreCheckSaved=true;
			Application.Quit();
		}
	}
	
	
	
	
	#region screenshot
	public static void setPerformance(int i){
		FPSWalker.mainCam.GetComponent<MB_CAM_LOD_1>().setPerformance(i);
	}
	
	internal void screenshot(string p,bool toggle){
		// Appends .png unless that is already the extension, e.g. "shot" gives "shot.png" and
		// "shot.jpg" gives "shot.jpg.png".
		if(System.IO.Path.GetExtension(p)!=".png")p += ".png";
		menueBehaviour.setInvisible(true);
		// Holding left Alt picks the render-texture capture instead of the screen capture.
		if(Input.GetKey(KeyCode.LeftAlt))
			StartCoroutine(co_screenshot_high(p,toggle));
		else
			StartCoroutine(co_screenshot(p,toggle));
		
		
	}
	/// <summary>
	/// normal Auflösung Bildschirm
	/// </summary>
	public IEnumerator co_screenshot(string p,bool toggle){
		p = System.IO.Path.GetFullPath(p);
		// Waits one frame so the hidden menu is no longer drawn. The half-second wait lets the
		// capture be written before the file is opened and the menu reappears.
		yield return 0;
		Application.CaptureScreenshot(p);
		yield return new WaitForSeconds(0.5F);
		if(toggle)Application.OpenURL (p);
		menueBehaviour.setInvisible(false);
	}
	internal void pano(string p,bool toggle){
		if(System.IO.Path.GetExtension(p)!=".png")p += ".png";
		menueBehaviour.setInvisible(true);
		StartCoroutine(co_pano(p,toggle));
	}
	
	public IEnumerator co_screenshot_high(string p,bool toggle){
		yield return 0;
		// Renders Camera.main once into a temporary screen-sized texture while the camera is
		// disabled, then reads it back to PNG.
		RenderTexture renderTexture=RenderTexture.GetTemporary(Screen.width, Screen.height, 32, RenderTextureFormat.ARGB32);
		Camera cam = Camera.main;
		cam.targetTexture = renderTexture;
		RenderTexture.active = cam.targetTexture;
		cam.enabled = false;
		cam.clearFlags = CameraClearFlags.SolidColor;
		cam.DoClear();
		cam.Render();
		var tex = new Texture2D(RenderTexture.active.width, RenderTexture.active.height);
		tex.ReadPixels(new Rect(0, 0, RenderTexture.active.width, RenderTexture.active.height), 0, 0,false);
		tex.Apply();
		yield return 0;
		byte[] bytes = tex.EncodeToPNG();
		Destroy(tex);
		System.IO.File.WriteAllBytes(p, bytes);
		RenderTexture.active = null;
		RenderTexture.ReleaseTemporary(renderTexture);
		cam.targetTexture=null;
		cam.enabled = true;
		// Clear flags go back to Depth, and the camera renders to the screen again.
		cam.clearFlags = CameraClearFlags.Depth;
		if(toggle)Application.OpenURL (p);
		menueBehaviour.setInvisible(false);
	}
	public IEnumerator co_pano(string p,bool toggle){
		p = System.IO.Path.GetFullPath(p);
		yield return 0;
		
		navigationBehaviour.disable(true);
		Camera cam =Camera.main;
		Vector2 size = new Vector2(640,480);
		
		// Centres a 640x480 viewport on the screen; each slice is read from a column at its
		// middle.
		cam.pixelRect = new Rect(Screen.width/2-size.x/2,Screen.height/2-size.y/2,size.x,size.y) ;
		
		cam.transform.localEulerAngles = Vector3.zero;
		((FPSWalker)navigationBehaviour).rotationY=0;
		((FPSWalker)navigationBehaviour).rotationX=180;
		int width = (int)cam.pixelWidth;
		int height = (int)cam.pixelHeight;
		
		// With a 60 degree field of view, n = (45/60)*8 = 6. The strip is then 480*6 = 2880 px
		// wide, built from rn = 2880/6 = 480 slices of 6 px, each r = 0.75 degrees apart, covering
		// 360 degrees.
		int n = (int)((45/cam.fieldOfView)*8);//strahlen
		int cw = height*n;
		int w=6;
		int rn = cw / w;
		float r = 360.0f / rn;
		// Left edge of the 6-pixel centre column in screen coordinates.
		float posx=width/2-w/2+cam.pixelRect.x;
		float posy=cam.pixelRect.yMin;
		Texture2D pano = new Texture2D (cw, height,TextureFormat.RGB24,false);
		yield return 0;
		for(int i=0;i<rn;i++){
			((FPSWalker)navigationBehaviour).rotationX=(r*i)+180;
			// Each slice waits for the frame to finish rendering at the new yaw before reading.
			// The column lands at x = 6*i in the panorama.
			yield return new WaitForEndOfFrame();
			pano.ReadPixels(new Rect(posx,posy,w,height),w*i,0);
		}
		pano.Apply();
		// Resets the normalised rect to the full screen, undoing the pixelRect set above.
		cam.rect=new Rect(0,0,1,1);
		var bytes = pano.EncodeToPNG ();
		Destroy(pano);
		
		System.IO.File.WriteAllBytes(p, bytes);
		//ptviewer.jar
		System.IO.File.Copy( Application.dataPath+"\\panosource\\ptviewer.jar",System.IO.Path.GetDirectoryName(p)+"\\ptviewer.jar",true );
		//_pano.htm
		string html = System.IO.File.ReadAllText(Application.dataPath+"\\panosource\\default.html" );
		// Fills the template placeholders with the image file name and the viewport size.
		html = html.Replace("__pano__",System.IO.Path.GetFileName(p) );
		html = html.Replace("__size__","width=\""+size.x+"\" height=\""+size.y+"\"" );
		// The page is named after the image, e.g. "view.png" gives "view.htm".
		string pHtml= p.Replace(".png",".htm");
		System.IO.File.WriteAllText(pHtml,html );
		menueBehaviour.setInvisible(false);
		
		navigationBehaviour.disable(false);
		yield return new WaitForSeconds(0.5F);
		if(toggle)Application.OpenURL ("file://"+pHtml);
		
	}
	#endregion
}
