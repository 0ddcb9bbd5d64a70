/*
 * Wraps a Unity material so that textures, colours and edit functions can be dropped onto it,
 * previewed while hovering, and then scaled and moved with the mouse every frame. On first hover,
 * setDragOver snapshots the material into tempMat and shows a preview, and it restores that
 * snapshot when the drag leaves. setDrop commits the function, keeps undo snapshots, and may
 * subscribe setTexProperty to ValroNo.mainloop until a left click. Three nested TextureSlot
 * objects each mirror one texture property's texture, offset and scale and write them back to the
 * material. getSettings and setSettings turn this state into a keyed row table held by Ba_Settings
 * and back again.
 */
using UnityEngine;
using Enums;
using Utils;
using System.Collections.Generic;

using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;


public class PRES_Material  : WRAPPER_Material { 
	
	
	/// <summary>
	/// Holds the row table that getSettings fills and setSettings reads back; each row is a pair of
	/// a "name#index" key and a value.
	/// </summary>
	public Ba_Settings settings = new Ba_Settings();
	#region TextureSlots
	/// <summary>
	/// One slot per entry of TexturePropertyNames, with the same index, created in initialize after
	/// the shader has been settled.
	/// </summary>
	private TextureSlot[] texSlots; 
	
	/// <summary>
	/// The order fixes the slot indices used throughout: 0 is the main texture, 1 the logo (the
	/// "special" layer), 2 the bump map.
	/// </summary>
	public static string[] TexturePropertyNames = new string[]  {"_MainTex", "_LogoTex", "_BumpMap"};
	public static string[] FloatNames = new string[]  {"_Color", "_Opacity", "_Reflection", "_Lighting"};
	
	#endregion
	
	
	/// <summary>
	/// Set by initialize from the material name and shader. Later checks there overwrite earlier
	/// ones, so for example a Billboard shader wins over GROUND or SKY.
	/// </summary>
	public specialMaterials isSpecialMat = specialMaterials.NONE;
	
	/// <summary>
	/// Looked up once when the type is initialised and shared by all instances; several methods
	/// compare shader references against these.
	/// </summary>
	public static Shader defaultShader = Shader.Find("Presenter_System/Diffuse");
	public static Shader panoShader = Shader.Find("Presenter_3/Panorama");
	public static Shader sceneryShader = Shader.Find("Presenter_3/Scenery");
	public static Shader cutOffShader = Shader.Find("Presenter_3/Cutoff");
	public static Shader clearShader = Shader.Find("Presenter/Clear");
	public static Shader lightShader = Shader.Find("Presenter_3/Special/Licht");
	
	/// <summary>
	/// Replaced in initialize by the optimised shader's name. hasChanged compares against it, and
	/// HIDE_MATERIAL and setOrigShader switch back to it.
	/// </summary>
	public string origShadername = "Presenter_System/Diffuse";
	
	private Utils.UndoHandler<PRES_Material> undoHandler = null;
	
	/// <summary>
	/// Snapshot taken on the first drag-over frame so that a preview can be undone when the drag
	/// leaves; setDrop destroys its material once the drop is committed.
	/// </summary>
	public PRES_Material tempMat;
	
	//Image-controlls
	private int currentTexSlot = 0; 
	/// <summary>
	/// The texture coordinate under the cursor on the frame the middle or right button went down;
	/// dragging then keeps that point under the cursor.
	/// </summary>
	private Vector2 texCoordOnDown = Vector2.zero;
	/// <summary>
	/// Working copies of the active slot's offset and scale, loaded by setTexSlotValues; scalevec
	/// is multiplied by the scroll factor on every frame of the edit loop.
	/// </summary>
	private Vector2 offsetvec = new Vector2(0,0);
	private Vector2 scalevec = new Vector2(1,1);
	/// <summary>
	/// True while an interactive edit is running, and set false again by the left click in
	/// setTexProperty that ends it.
	/// </summary>
	public bool isInLoop = false;
	
	
	/// <summary>
	/// Static, so every instance raises the same handlers: with true on each frame of an active
	/// edit loop and with false when the loop ends.
	/// </summary>
	private static EventHandler<MsgArgs1> mouseValuesActiveHandlers = null;
	public static event EventHandler<MsgArgs1> MouseValuesActive {
		add {
			mouseValuesActiveHandlers += value;
		}
		remove {
			mouseValuesActiveHandlers -= value;
		}
	}
	/// <summary>
	/// Kept only as an opaque array that is passed through getSettings and setSettings.
	/// </summary>
	public float[] animColors = null;
	#region serialisation
	public Ba_Settings getSettings(ref List<PRES_Texture2D> usedTextures, bool saveAll)
	{
		// Three rows per slot plus twelve fixed ones: with three slots that is 21 rows, slots
		// filling 0–8 and scalars 9–19. Rows whose condition fails stay null, and setSettings
		// skips null rows.
		settings.settingsTable = new object[texSlots.Length*3+12][];
		int sto = 0; 

		int i=0;
		for (; i < texSlots.Length; i++,sto+=3)
		{
			PRES_Texture2D tex = texSlots[i].GetTexture();
			if (tex != null)
			{
				settings.settingsTable[sto] = new object[]{"uniqueID#" + i, texSlots[i].GetTexture().UniqueId};
				settings.settingsTable[sto+1] = new object[]{"texoffset#" + i, Ba_Settings.Vector2Float(texSlots[i].offsetvec)};
				settings.settingsTable[sto+2] = new object[]{"texscale#" + i, Ba_Settings.Vector2Float(texSlots[i].scalevec)};
				// A texture used in several slots or materials is added to the caller's list only
				// once.
				if (!usedTextures.Contains(tex)) usedTextures.Add(tex);
			}
			else if (saveAll)
			{
				string propName = texSlots[i].getPropertyName();
				Texture2D t2 = (Texture2D)Base_Material.GetTexture(propName);
				if (t2 != null)
				{
					PRES_Texture2D tex2 = new PRES_Texture2D(t2);
					settings.settingsTable[sto] = new object[]{"uniqueID#" + i, tex2.UniqueId};
					settings.settingsTable[sto+1] = new object[]{"texoffset#" + i, Ba_Settings.Vector2Float(Base_Material.GetTextureOffset(propName))};
					settings.settingsTable[sto+2] = new object[]{"texscale#" + i, Ba_Settings.Vector2Float(Base_Material.GetTextureScale(propName))};
					usedTextures.Add(tex2);
				}
			}
		}
		settings.settingsTable[sto+0] = new object[]{"shader#0", Base_Material.shader.name};
		settings.settingsTable[sto+1] = new object[]{"color#0", Ba_Settings.Color2Int(color)};

		// Logo wrap, alpha and animation rows are written only when slot 1 holds a texture;
		// otherwise rows sto+2 to sto+4 stay null.
		if (texSlots[1].GetTexture() != null)
		{
			settings.settingsTable[sto+2] = new object[]{"repeatLogo#0", Ba_Settings.Vector2Float(GetVector("_WrapLogo"))};
			settings.settingsTable[sto+3] = new object[]{"logoAlpha#0", GetFloat("_LogoAlpha")};
			settings.settingsTable[sto+4] = new object[]{"animLogo#0", Ba_Settings.Vector2Float(GetVector("_AnimLogo"))};
		}
		if (this.HasProperty("_Opacity")) settings.settingsTable[sto+5] = new object[]{"opacity#0", GetFloat("_Opacity")};
		if (this.HasProperty("_Reflection")) settings.settingsTable[sto+6] = new object[]{"reflection#0", GetFloat("_Reflection")};
		if (this.HasProperty("_Bumpness")) settings.settingsTable[sto+7] = new object[]{"bumpness#0", GetFloat("_Bumpness")};
		if (this.HasProperty("_Lighting")) settings.settingsTable[sto+8] = new object[]{"brightness#0", GetFloat("_Lighting")};
		if (this.HasProperty("_Lighting")) settings.settingsTable[sto+9] = new object[]{"selfIllum#0", GetFloat("_SelfIllum")};
		if (animColors!= null) settings.settingsTable[sto+10] = new object[]{"animColors#0", animColors};
		return settings;
	}
	
	public void setSettings(BinaryReader br)
	{
		if (br == null) return;
		settings.readFromStream(br);
		// Before the first load an undo handler is created and given a snapshot of the state
		// before any row is applied.
		if (undoHandler == null)
		{
			undoHandler = new UndoHandler<PRES_Material>();
			undoHandler.UndoObject = duplicate();
		}
		for (int i=0; i<settings.settingsTable.Length; i++)
		{
			if (settings.settingsTable[i]==null) continue;
			// The key "texscale#2" gives fkt "texscale" and nr 2. For texture rows nr is the slot
			// index; for the other rows it is 0.
			string fkt = ((string)settings.settingsTable[i][0]).Split('#')[0];
			int nr = int.Parse(((string)settings.settingsTable[i][0]).Split('#')[1]);
			
			switch (fkt)
			{
				// The texture is looked up by its saved unique id and assigned through the
				// DnDTexture setter, which also updates usage counts and, for slot 0, resets
				// colour and lighting. Because the colour and brightness rows come after the slot
				// rows in the table, the saved values win over those resets.
				case "uniqueID":	PRES_Texture2D tex = ValroNo.getInstance().editBehaviour.getTextureFromRow((string)settings.settingsTable[i][1]);
									currentTexSlot = nr;
									DnDTexture = tex;
									break;
				case "texoffset":
									texSlots[nr].offsetvec =  Ba_Settings.Float2Vector((float[])settings.settingsTable[i][1]);
									break;
				case "texscale":
									// Scaling without centring keeps the offset read from the
									// preceding texoffset row and pushes both values to the
									// material.
									texSlots[nr].doScale(Ba_Settings.Float2Vector((float[])settings.settingsTable[i][1]), false);break;
				case "shader":
									shader = Shader.Find((string)settings.settingsTable[i][1]);break;
				case "color":
									SetColor("_Color", Ba_Settings.Int2Color((int)settings.settingsTable[i][1]));break;
				case "repeatLogo":
									SetVector("_WrapLogo", Ba_Settings.Float2Vector((float[])settings.settingsTable[i][1]));break;
				case "logoAlpha":
									SetFloat("_LogoAlpha", (float)settings.settingsTable[i][1]);
									break;
				case "animLogo":
									SetVector("_AnimLogo", Ba_Settings.Float2Vector((float[])settings.settingsTable[i][1]));
									break;
				case "opacity":
									SetFloat("_Opacity", (float)settings.settingsTable[i][1]);break;
				case "reflection":
									SetFloat("_Reflection", (float)settings.settingsTable[i][1]);break;
				case "bumpness":
									SetFloat("_Bumpness", (float)settings.settingsTable[i][1]);break;
				case "brightness":
									SetFloat("_Lighting", (float)settings.settingsTable[i][1]);break;
				case "selfIllum":
									SetFloat("_SelfIllum", (float)settings.settingsTable[i][1]);break;
				case "animColors":
									animColors = (float[])settings.settingsTable[i][1];break;
			}
		}
		if (matChangedEvent != null) matChangedEvent(this, "textureChanged");
		// The handler gets another snapshot once every row has been applied, so that the loaded
		// state is the newest undo level.
		undoHandler.UndoObject = this.duplicate();
	}
	#endregion

	
	
	bool changed = false;
	public bool isChanged 
	{
		get { return changed; }
		set { changed = value; }
	}
	/// <summary>
	/// True when any undo level beyond the first exists, when the shader differs from
	/// origShadername, or when isChanged was set from outside.
	/// </summary>
	public bool hasChanged()
	{
		return ((undoHandler != null && undoHandler.getcurrLevel() > 0) ||   base.shader.name != this.origShadername || isChanged );
	}
	
	
	
	//Init - Methods -------------------------------
	public PRES_Material() : base(defaultShader)
	{
		initialize(this.Base_Material);
	}
	public PRES_Material(UnityEngine.Shader shader):base(shader)
	{
		initialize(this.Base_Material);
	}
	public PRES_Material(Material material): base(material == null ? new Material(PRES_Material.defaultShader) : material)
	{
		initialize(this.Base_Material);
	}
	/// <summary>
	/// A null source falls back to a new default-shader material and the name "nullMaterial-null";
	/// otherwise the name is taken from the source's material.
	/// </summary>
	public PRES_Material(PRES_Material material): base(material == null ? new Material(PRES_Material.defaultShader) : material.Base_Material)
	{
		initialize(material == null ? null : material.Base_Material);
	}
	
	/// <summary>
	/// Order matters here: the special-material class is decided from the incoming shader, then the
	/// shader is normalised and optimised, and only then are the slots built, because TextureSlot
	/// reads offsets and scales through the final shader's properties.
	/// </summary>
	private void initialize(Material material)
	{
		if (material != null)
			this.name = material.name.Trim();
		else
			this.name = "nullMaterial-null";
		if(!shader.name.Contains("Presenter_System")) isSpecialMat = specialMaterials.NON_SYSTEM;
		if (name == "_ground_env") isSpecialMat = specialMaterials.GROUND;
		if (name == "_sky_env") isSpecialMat = specialMaterials.SKY;
		if (shader.name.Contains("Billboard")) isSpecialMat = specialMaterials.BILLBOARD;
		
		// Render-to-texture and shadow materials, recognised by name or shader, all go to the
		// shadow shader. Non-presenter shaders and shaders that cannot be found fall back to the
		// default diffuse shader.
		if (name.Contains("-rtt_") || name.Contains("-shd_") || shader.name == "Particles/Multiply" || shader.name == "Presenter/Shadow")
			shader = Shader.Find("Presenter_3/Shadow");
		else if (shader.name == "Presenter_3/Default")
			shader = Shader.Find("Presenter_System/Diffuse");
		else if (!shader.name.Contains("Presenter") || Shader.Find(shader.name) == null) 
		{
			//Null-Shader werden als Diffuse-Shader angezeigt
			shader = defaultShader;
			
		}
		
		// origShadername records the optimised name, so a later optimisation to a different
		// variant shows up in hasChanged.
		this.shader = getOptimizedShader(Base_Material);
		origShadername = shader.name;
		
		texSlots = new TextureSlot[TexturePropertyNames.Length];
		for(int i = 0; i<  TexturePropertyNames.Length; i ++) {
			texSlots[i] = new TextureSlot(this,TexturePropertyNames[i]);
		}
		// Cutoff and scenery shaders override every earlier classification.
		if (shader == cutOffShader || shader == sceneryShader) isSpecialMat = specialMaterials.NO_SHADOW;

	}
	
	
	
	public void setOrigShader()
	{
		shader = Shader.Find(origShadername);
	}
	
	/// <summary>
	/// Builds the name of a hidden, reduced shader variant by appending a suffix for each feature
	/// the material does not use. For example, "Presenter_System/Specular" with no bump texture
	/// becomes "Hidden/Presenter_System/Diffuse_noBUMP". Suffixes are always appended in the order
	/// BUMP, REFLECT, DISPLACE, TEX_DISPLACE, AUTO_ANIM, so a matching shader must exist under
	/// exactly that name.
	/// </summary>
	private Shader getOptimizedShader(Material mat)
	{
		string shadername = shader.name;
		if (shadername.StartsWith("Presenter_System"))
		{
			shadername = shadername.Replace("Specular", "Diffuse");
			shadername = "Hidden/" + shadername;
			if (mat.HasProperty("_BumpMap"))
			{
				if (mat.GetTexture("_BumpMap") == null || mat.GetFloat("_Bumpness") == 0f) shadername += "_noBUMP";
			}
			if (mat.HasProperty("_Cube"))
			{
				// A reflection of 0.001 or less counts as none.
				if (mat.GetTexture("_Cube") == null || mat.GetFloat("_Reflection") <= 0.001) shadername += "_noREFLECT";
			}			
			if (mat.HasProperty("_DisplaceMap"))
			{
				if (mat.GetTexture("_DisplaceMap") != null)
				{
					if (mat.GetFloat("_DisplaceAmount") == 0f) shadername += "_noDISPLACE";
					if (mat.GetFloat("_DisplaceTexAmount") == 0f) shadername += "_noTEX_DISPLACE";
				}
				else shadername += "_noDISPLACE_noTEX_DISPLACE";
			}
			if (mat.HasProperty("_AnimTex"))
			{
				// Auto animation is dropped only when both the logo and the texture animation
				// vectors are zero.
				if (mat.GetVector("_AnimLogo").sqrMagnitude == 0f && mat.GetVector("_AnimTex").sqrMagnitude == 0f) shadername += "_noAUTO_ANIM";
			}
		}
		return Shader.Find(shadername);
	}
	
	public event matChanged matChangedEvent;
	
	private PRES_Texture2D currDndTex;
	/// <summary>
	/// The setter expects a non-null texture and assigns it to the slot named by currentTexSlot, so
	/// callers set currentTexSlot first.
	/// </summary>
	public PRES_Texture2D DnDTexture
	{
		set
		{
			currDndTex = value;
			value.anisoLevel = 5;
			value.filterMode = FilterMode.Trilinear;
			// A new main texture resets tint to white and lighting to 1, and turns reflection off
			// when the material has a cubemap property but no cubemap.
			if (currentTexSlot == 0)
			{
				SetColor("_Color", Color.white);
				SetFloat("_Lighting", 1f);
				if(HasProperty("_Cube") && GetTexture("_Cube") == null)
				{
					SetFloat("_Reflection", 0.0f);
				}
			} 
			// The new texture's count goes up before the old one's goes down, so assigning the
			// texture already in the slot leaves its count unchanged.
			value.UsedCount ++;
			
			if (texSlots[currentTexSlot].GetTexture() != null) texSlots[currentTexSlot].GetTexture().UsedCount --;
			texSlots[currentTexSlot].setTexture(value);
		}
		get
		{
			return currDndTex;
		}
	}
	
	public void setTexProperty(System.Object sender, EventArgs e)
	{
		setTexProperty();
	}
	/// <summary>
	/// Runs every frame while subscribed to ValroNo.mainloop; a left click (or any frame on a
	/// SKY material) unsubscribes and takes an undo snapshot, but the current frame still finishes.
	/// </summary>
	public virtual void setTexProperty()
	{
		if (Input.GetKey(ApplicationStatus.altNaviKC)) return;
		int cts = currentTexSlot;
		// ----- Cancel Operation - undo = mouseDown
		if ((Input.GetMouseButtonDown(0) || isSpecialMat == specialMaterials.SKY))
		{
			if (mouseValuesActiveHandlers != null) mouseValuesActiveHandlers(this,new MsgArgs1(new object[]{false}));
			ValroNo.mainloop -= setTexProperty;
			isInLoop = false;
			undoHandler.UndoObject = this.duplicate();
		}
		//control = set values from Material
		if (mouseValuesActiveHandlers != null) mouseValuesActiveHandlers(this,new MsgArgs1(new object[]{true}));
		
		
		//Mouse-Scale Controll
		bool middleDown = (Input.GetMouseButton(2) || Input.GetMouseButton(1));
		// Scrolling gives a per-frame factor: an axis value of 0.1 yields 0.997, shrinking the
		// scale by 0.3%, and a negative axis value enlarges it. Holding X or Y limits the change
		// to one axis. Z_HIMMEL main textures always scale only in x.
		float scrollPerf = 1f - Input.GetAxis("Mouse ScrollWheel")*0.03f;
		if (Input.GetKey(KeyCode.X) || (isSpecialMat == specialMaterials.Z_HIMMEL && cts == 0))
		{ 
			scalevec.x *= scrollPerf;
		}
		else if (Input.GetKey(KeyCode.Y))
		{
			scalevec.y *= scrollPerf;
		}
		else scalevec *= scrollPerf; 

		//Texture Offset - Controll 
		if (dropHit.collider != null && middleDown && (cts == 1 || isSpecialMat != specialMaterials.Z_HIMMEL))
		{ 
			RaycastHit hit;
			// The ray is cast only against the collider stored by setDrop, up to 700 units.
			if (dropHit.collider.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 700)){
				//click center of texture to center on this point
				if (Input.GetMouseButtonDown(2) || Input.GetMouseButtonDown(1))
					texCoordOnDown = texSlots[currentTexSlot].offsetvec + Vector2.Scale(texSlots[cts].scalevec, hit.textureCoord);
				else
				{
					// Later frames set offset = texCoordOnDown − scale·uv, so the texture point
					// grabbed on press stays under the cursor. The logo slot is instead re-centred
					// on the hit point.
					if (cts==0)
						texSlots[cts].setOffsetValueAndScale(texCoordOnDown - Vector2.Scale(texSlots[cts].scalevec, hit.textureCoord), false);
					else 
						texSlots[cts].setOffsetValueAndScale(hit, true);
				}
			}
		}
		else texSlots[cts].doScale(scalevec, (cts !=0 || isSpecialMat == specialMaterials.Z_HIMMEL));
		return;
	}
	internal void resetTo(PRES_Material resetMaterial) 
	{
		if (resetMaterial == null) return;
		resetTo(resetMaterial, false );
	}

	/// <summary>
	/// With duplicate true, usage counts are left alone; snapshots and previews use this, while
	/// real restores move the counts. Slots whose property the shader lacks are skipped. Offsets
	/// and scales come from the source's material properties, with zero and one as defaults.
	/// CopyPropertiesFromMaterial then copies the remaining values.
	/// </summary>
	internal virtual void resetTo(PRES_Material resetMaterial, bool duplicate)
	{
		if (resetMaterial == null) return;
		for(int i = 0; i< TexturePropertyNames.Length; i ++) 
		{
			string propName = TexturePropertyNames[i];
			if (!HasProperty(propName)) continue;
			if (texSlots[i].GetTexture() != null && !duplicate)  texSlots[i].GetTexture().UsedCount --;
			if (resetMaterial.texSlots[i].GetTexture() !=null)
			{
				texSlots[i].setTexture(resetMaterial.texSlots[i].GetTexture());
				if (!duplicate) texSlots[i].GetTexture().UsedCount ++;
				texSlots[i].GetTexture().lastdropFkt = resetMaterial.texSlots[i].GetTexture().lastdropFkt;
			}
			else
			{
				texSlots[i].reset();
			}
			texSlots[i].offsetvec = resetMaterial.HasProperty(propName)? resetMaterial.GetTextureOffset(propName) : Vector2.zero;
			Vector3 scale = resetMaterial.HasProperty(propName)? resetMaterial.GetTextureScale(propName) : Vector2.one;
			texSlots[i].doScale(scale,false);
		}
		CopyPropertiesFromMaterial(resetMaterial.Base_Material); 
	}
	
	/// <summary>
	/// s must be one of TexturePropertyNames; otherwise IndexOf returns -1 and the array access
	/// throws. The material and the slot are updated together so that they stay in sync.
	/// </summary>
	internal void SetTextureOffsetFromProp(string s, Vector2 vector2) {
		SetTextureOffset(s, vector2);
		texSlots[System.Array.IndexOf(TexturePropertyNames, s)].offsetvec = vector2;
	}
	internal void SetTextureScaleFromProp(string s, Vector2 vector2) {
		SetTextureScale(s, vector2);
		texSlots[System.Array.IndexOf(TexturePropertyNames, s)].scalevec = vector2;
	}
	
	/// <summary>
	/// Builds a default-shader instance and copies this state into it with duplicate set to true,
	/// so making a snapshot never changes texture usage counts.
	/// </summary>
	internal PRES_Material duplicate() {
		PRES_Material pres_Mat = new PRES_Material();
		pres_Mat.resetTo(this,true);
		return pres_Mat;
	}
	//gets the alpha from the texture on the UV coordinates of the Hit
	public float getAlphaOnUV(RaycastHit hit)
	{
		
		if (Base_Material.shader == PRES_Material.clearShader) return 0f;
		else if ((				
				   Base_Material.GetTag("RenderType", true) == "Transparent"
				|| Base_Material.GetTag("WrapTex", false) != ""
				|| Base_Material.shader == PRES_Material.lightShader && ValroNo.isNight
				)
				&& (!HasProperty("_LogoAlpha") || GetFloat("_LogoAlpha") == 0f))
		{
			// The alpha is the main slot's alpha at the first UV set plus the logo slot's alpha at
			// the second UV set, so it can exceed 1, for example 0.6 + 0.7 = 1.3.
			return  (texSlots[0].getColorOnUV(hit.textureCoord).a + texSlots[1].getColorOnUV(hit.textureCoord2).a);
		}
		else if ( Base_Material.shader == PRES_Material.lightShader && !ValroNo.isNight) return 0;
		else return 1;
	}
	
	
	/// <summary>
	/// An alpha of -1 marks that no colour is saved. The NONE drag-over saves the real colour here
	/// before tinting red, and leaving or dropping puts it back.
	/// </summary>
	Color overColor = new Color(0,0,0,-1);
	//Prüft ob die gedroppete Textur auf dieses Obj gedroppt wird
	
	
	RaycastHit dropHit;
	public void setDrop(RaycastHit rayHit, MB_DragNDrop.DnDObject dragObject)
	{
		if (overColor.a > -1)
		{
			SetColor("_Color", overColor);
			overColor = new Color(0,0,0,-1);
		}
		// Disabled functions are ignored on drop, except the P3_FUNCTION content type.
		if (isDnDDisabled(dragObject) && dragObject.ContentType != Enums.ContentTypes.P3_FUNCTION) return;
		
		
		dropHit = rayHit;
		
		// The first undo snapshot prefers tempMat, the state before the hover preview, over the
		// current, already previewed state.
		if (undoHandler == null) 
		{
			undoHandler = new UndoHandler<PRES_Material>();
			undoHandler.UndoObject = (tempMat != null ?tempMat.duplicate() : duplicate());
		}
		if (tempMat != null) UnityEngine.Object.Destroy(tempMat.Base_Material, 0);
		tempMat = null;
		switch (dragObject.Function)
		{
			case (Enums.Functions.NONE): isInLoop = true;break;
			case (Enums.Functions.SET_COLOR):
					SetColor("_Color", (Color)dragObject.Content);
					undoHandler.UndoObject = duplicate();
					break;
			case (Enums.Functions.SET_TEXTURE):
					currentTexSlot = 0;
					
					DnDTexture = (PRES_Texture2D)dragObject.Content; 
					
					DnDTexture.lastdropFkt = dragObject.Function;
					if(matChangedEvent != null) matChangedEvent(this, "textureChanged");
					setTexSlotValues(currentTexSlot);break;
			case (Enums.Functions.SET_SPECIAL):
					// The logo is centred on the drop point only when slot 1 was empty before;
					// replacing an existing logo keeps its position.
					bool newLayer = texSlots[1].GetTexture() == null;
					currentTexSlot = 1;
					
					DnDTexture = (PRES_Texture2D)dragObject.Content;
					DnDTexture.lastdropFkt = dragObject.Function;
					if(newLayer) texSlots[currentTexSlot].setOffsetValueAndScale(rayHit, true);
					setTexSlotValues(currentTexSlot);break;
			case (Enums.Functions.SET_SYMBOL): break;
			case (Enums.Functions.RESET): 
				reset();
				break;
				
			case (Enums.Functions.UNDO):
				if (undoHandler != null) {
					resetTo(undoHandler.UndoObject);
				}
			break;
			case (Enums.Functions.REDO):
				if (undoHandler != null) {
					resetTo(undoHandler.RedoObject);
				}
			break;
			
			case (Enums.Functions.EDIT_TEXTURE):	setTexSlotValues(0); break;
			case (Enums.Functions.EDIT_SPECIAL):	setTexSlotValues(1); break;
			case(Enums.Functions.HIDE_MATERIAL):
					// Toggles between the clear shader and the shader recorded in origShadername.
					shader = (this.shader == clearShader) ? (shader = Shader.Find(origShadername)) : clearShader;
			break;
		}
	}
	
	/// <summary>
	/// Does nothing until an undo handler exists, which happens on the first drop or load.
	/// </summary>
	public void reset()
	{
		if (undoHandler != null) 
		{
			resetTo(undoHandler.ResetObject);
			if (matChangedEvent != null) matChangedEvent(this, "reset");
		}
	}
	
	/// <summary>
	/// Loads the slot's current offset and scale into the working fields so that scrolling
	/// continues from them. One pass runs at once, then setTexProperty runs each frame through
	/// mainloop.
	/// </summary>
	private void setTexSlotValues(int currSlot)
	{
		currentTexSlot = currSlot;
		offsetvec =texSlots[currentTexSlot].offsetvec;
		scalevec =texSlots[currentTexSlot].scalevec;
		setTexProperty();
		isInLoop = true;
		ValroNo.mainloop += setTexProperty;
	}
	
	bool dragDisabled = false;
	private bool isDnDDisabled(MB_DragNDrop.DnDObject dragObject)
	{
		// The function name is split on underscores: SET_TEXTURE gives "TEXTURE". Single-word
		// functions such as NONE, RESET or UNDO return false before any check, so they are never
		// disabled, not even on billboards.
		string[] splitted = dragObject.Function.ToString().Split(new char[]{'_'}, StringSplitOptions.RemoveEmptyEntries);
		if (splitted.Length < 2) return false;
		
		if (!shader.name.Contains("Billboard"))
		{
			//SpecialMats
			if (isSpecialMat == specialMaterials.SKY && (splitted[1] == "SPECIAL" || splitted[1] == "SYMBOL") )
				return true;
			
			if (isSpecialMat == specialMaterials.NON_EDITABLE) 
				return true;
			if (isSpecialMat == specialMaterials.NON_TEXTURE && splitted[1] == "TEXTURE")
				return true;
			if (isSpecialMat == specialMaterials.NON_SPECIAL && splitted[1] == "SPECIAL")
				return true;
		}
		else // Billboard disable
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// b is true on every frame the drag is over this material and false when it leaves. While
	/// over, each function is previewed directly on the material; on leaving, the tempMat snapshot
	/// taken on the first frame is restored and its material destroyed.
	/// </summary>
	public void setDragOver(RaycastHit rayHit, MB_DragNDrop.DnDObject dragObject, bool b)
	{
		if (b && isDnDDisabled(dragObject)) 
		{
			dragObject.disable(true);
			return;
		}
		dragObject.disable(false);
		if (b) 
		{
			if (tempMat == null ) 
			{
				tempMat = duplicate();
			}
			switch (dragObject.Function)
			{
				case (Enums.Functions.NONE):	if (overColor.a < 0 ) 
													{
														overColor = GetColor("_Color");
													}
													SetColor("_Color", Color.red);break;
				case (Enums.Functions.SET_COLOR):	SetColor("_Color", (Color)dragObject.Content);break;
				case (Enums.Functions.SET_TEXTURE):
						currentTexSlot = 0;
						if(isSpecialMat != specialMaterials.Z_HIMMEL && isSpecialMat != specialMaterials.SKY)texSlots[currentTexSlot].setOffsetValueAndScale(rayHit,true);
						
						DnDTexture = (PRES_Texture2D)dragObject.Content; 
						if(matChangedEvent != null) matChangedEvent(this, "textureChanged");
						break;
				case (Enums.Functions.SET_SPECIAL):
					currentTexSlot = 1;
						texSlots[currentTexSlot].setOffsetValueAndScale(rayHit, true);
					
						DnDTexture = (PRES_Texture2D)dragObject.Content; 
					break;
				
				case (Enums.Functions.RESET): 
					// Reset, undo and redo previews read snapshots by level and use duplicate
					// mode, so usage counts stay unchanged until the drop.
					if (undoHandler != null) resetTo(undoHandler.getLevel(0), true);
					break;
				case (Enums.Functions.UNDO):
					if (undoHandler != null) resetTo(undoHandler.getLevel(undoHandler.getcurrLevel()-1), true);
				break;
				case (Enums.Functions.REDO):
					if (undoHandler != null) resetTo(undoHandler.getLevel(undoHandler.getcurrLevel()+1), true);
				break;
			}
		}
		else 
		{
			if (tempMat != null)
			{
				resetTo(tempMat);
				UnityEngine.Object.Destroy(tempMat.Base_Material, 0);
				tempMat = null;
				if (overColor.a > -1)
				{
					SetColor("_Color", overColor);
					overColor = new Color(0,0,0,-1);
				}
				
			}
			
		}
	}
	
	
	public void destroy() {
		// allowDestroyingAssets is true, so the material is destroyed even when it is an asset.
		UnityEngine.Object.DestroyImmediate(Base_Material, true);
	}
	
	
	public class TextureSlot {
		private PRES_Material mat;
		private PRES_Texture2D texture;
		public Vector2 scalevec= new Vector2(1,1);
		public Vector2 offsetvec = Vector2.zero;
		private Vector2 temp_offsetvec = Vector2.zero;
		private string propertyName = "_MainTex";
		
		private float imgAspectRatio = 1;
		/// <summary>
		/// The material's offset for this property is first set to zero and then read back, so an
		/// existing offset is always discarded. Setting the aniso level fails when no Texture2D is
		/// assigned, and that exception is swallowed.
		/// </summary>
		public TextureSlot(PRES_Material _mat, string propName) {
			this.mat = _mat;
			this.propertyName = propName;
			if(mat.HasProperty(propertyName)) {
				mat.SetTextureOffset(propertyName, offsetvec);
				offsetvec = mat.GetTextureOffset(propertyName);
				scalevec = mat.GetTextureScale(propertyName);
				try {
					((Texture2D)mat.GetTexture(propertyName)).anisoLevel = 7;
				}
				catch (Exception) {}

			}
		}
		public string getPropertyName() {
			return this.propertyName;
		}
		public void setTexture(PRES_Texture2D tex)
		{
			if (tex != null && tex.Base_Texture2D != null) 
			{
				// For the main texture, the vertical scale follows the change in image aspect
				// ratio: going from ratio 1 to 2 doubles scalevec.y. Panorama, Z_HIMMEL and SKY
				// materials keep their scale. The changed scale reaches the material only with the
				// next doScale.
				if (mat.shader != PRES_Material.panoShader && mat.isSpecialMat != specialMaterials.Z_HIMMEL && mat.isSpecialMat != specialMaterials.SKY && propertyName == "_MainTex") // set original APPECT
				{
					scalevec.y *= (tex.ImgAspectRatio / imgAspectRatio); // set original APPECT
				}
				imgAspectRatio = tex.ImgAspectRatio;
			}
			texture = tex;
			if(mat.HasProperty(propertyName)) {
				mat.SetTexture(propertyName, tex.Base_Texture2D);
				
			}
		}
		public PRES_Texture2D GetTexture() {
			return this.texture;
		}
		
		/// <summary>
		/// With center set, the scale is applied around the texture centre: offset =
		/// (temp_offsetvec − 0.5)·scale + 0.5, so temp (0,0) and scale (2,2) give (−0.5,−0.5).
		/// Without it the offset stays, and temp_offsetvec is recomputed by the inverse formula so
		/// that later centred scaling starts from the current view.
		/// </summary>
		public void doScale(Vector2 v, bool center) {
			
			scalevec = v;
			mat.SetTextureScale(propertyName,scalevec);
			if(center) { 
					offsetvec = Vector2.Scale(temp_offsetvec- new Vector2(0.5f,0.5f), scalevec)+ new Vector2(0.5f,0.5f);
			}
			mat.SetTextureOffset(propertyName,offsetvec );
			if (!center) temp_offsetvec = Vector2.Scale(offsetvec- new Vector2(0.5f,0.5f),new Vector2(1/v.x, 1/v.y)) + new Vector2(0.5f,0.5f);
		}
		
		
		//Texture 'offsetvec' and 'scalevec' Functions #########*******************
		public void setOffsetValueAndScale(RaycastHit hit, bool center)
		{
			Vector2 textCoords = hit.textureCoord;
            if(propertyName=="_LogoTex") textCoords = hit.textureCoord2;
			// Sets the offset so that the hit point samples the texture centre. With uv (0.2,0.3)
			// and scale (2,2), centring gives offset (0.1,−0.1), and uv·scale + offset =
			// (0.5,0.5). The logo uses the second UV set.
			setOffsetValueAndScale(Vector2.one/2 -textCoords, center);
		}
		public void setOffsetValueAndScale(Vector2 v, bool center)
		{
			offsetvec = v; 
			temp_offsetvec = v; 
			doScale(scalevec, center);
		}

		/// <summary>
		/// Clears only the slot's own fields; the material's texture, offset and scale are not
		/// touched here.
		/// </summary>
		internal void reset() {
			texture = null;
			scalevec = new Vector2(1,1);
			offsetvec = Vector2.zero;
			imgAspectRatio = 1;
		}
		
		//returns the corresponding pixel from texture
		public Color getColorOnUV(Vector2 textureCoord) {
            Texture2D tex = null;
            if (texture != null) tex = texture.Base_Texture2D;
            if (tex == null && mat.Base_Material.mainTexture != null) tex = (Texture2D)mat.Base_Material.mainTexture;
            if (tex != null && isRedable(tex))
            {
                // The UV is transformed the same way the shader applies scale and offset. The logo
                // is clipped by _WrapLogo, read as max u, min u, max v, min v; when the WrapTex
                // tag contains "_V" or "_H", the main texture is clipped by _WrapTex in the same
                // layout.
                Vector2 uvCoord = new Vector2(textureCoord.x * scalevec.x + offsetvec.x, textureCoord.y * scalevec.y + offsetvec.y);
                if (propertyName == "_LogoTex" && (uvCoord.x > mat.GetVector("_WrapLogo").x || uvCoord.x < mat.GetVector("_WrapLogo").y
                    || uvCoord.y > mat.GetVector("_WrapLogo").z || uvCoord.y < mat.GetVector("_WrapLogo").w)) return Color.clear;
                else if (mat.GetTag("WrapTex", false).Contains("_V") && (uvCoord.y > (mat.GetVector("_WrapTex").z) || uvCoord.y < (mat.GetVector("_WrapTex").w))) return Color.clear;
                else if (mat.GetTag("WrapTex", false).Contains("_H") && (uvCoord.x > (mat.GetVector("_WrapTex").x) || uvCoord.x < (mat.GetVector("_WrapTex").y))) return Color.clear;
                else

                {
                    return tex.GetPixelBilinear(uvCoord.x, uvCoord.y);
                }
            }
			else
			{
				// Without a readable texture, the logo counts as fully transparent and other slots
				// as opaque white.
				if (propertyName == "_LogoTex") return Color.clear;
				else return Color.white;
			}
	}
		
		/// <summary>
		/// A texture counts as readable only if GetPixel succeeds; any exception means no.
		/// </summary>
		private bool isRedable(Texture2D tex)
		{
			try
			{
				tex.GetPixel(0,0);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
		
	}//TextureSlot End
	
	/// <summary>
	/// The string names the change, such as "textureChanged" or "reset".
	/// </summary>
	public delegate void matChanged(PRES_Material sender, string fkt);
	
	public enum specialMaterials
	{
		NONE,//0
		NON_SYSTEM, //1
		GROUND, //2
		SKY, //3
		AREA, //4
		BILLBOARD, //5
		NON_EDITABLE, //6.. all mats are disabled 
		NON_TEXTURE, //7 .. material-textures are disabled
		NON_SPECIAL,//8 .. mat-special textures are disabled
		Z_HIMMEL,//9 - mats without up-down effect
		NO_SHADOW//10 - mats without shadow(scenery mats)
	};

}
