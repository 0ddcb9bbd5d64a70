/*
 * Draws the editor's top menu bar, its file and publish menus and a sliding side panel of drag
 * buttons and material and environment options, all with Unity's immediate-mode GUI. OnGUI
 * rebuilds the whole interface on every GUI event. Menu choices are collected in args1 during a
 * pass and sent at its end through MenueSelectionEvt; file dialogs go to the FilesMenue and
 * OptionsMenue components that Start adds. The nested GUIDragButton stacks panel rows through
 * static counters that its run() resets every pass, so each row call must follow run() in drawing
 * order. The static setEditMaterial chooses the material the option rows edit and loads their
 * starting values from it.
 */
using System;
using System.Linq;
using UnityEngine;
using Utils;
using static MB_DragNDrop;
using static FilesMenue.FileMenueSettings;
using Enums;

public class EditorMenue : MonoBehaviour, IMenue
{
    /// <summary>
    /// Start replaces this with a newly added component, and its OK event is routed to HandleFmOK.
    /// </summary>
    public FilesMenue fm;
    public OptionsMenue om;
    public GUISkin skin;

    /// <summary>
    /// Index 0 is the highlighted style for the selected Texture or Logo button and index 1 is the
    /// plain button style.
    /// </summary>
    private GUIStyle[] buttonstyle;

    internal string[] bs;

    public bool invisible = false;
	
	////interne Menues ein/aus:
	private bool editMode = false;

	/// <summary>
	/// -1 hides the file menu, 0 shows the full file menu, 1 the publish menu and 2 the menu with
	/// only "open".
	/// </summary>
	private int subMenueIndex = -1;
    /// <summary>
    /// Stays -1 until edit mode is first switched on, then holds 1 while the texture list is
    /// selected and 2 while the image list is selected.
    /// </summary>
    private int buttonClick = -1;
    private Light sunLight;
    /// <summary>
    /// Reused on every pass; ret is cleared at the top of OnGUI and, when a button fills it, sent
    /// at the end of that same pass.
    /// </summary>
    private MsgArgs1 args1 = new MsgArgs1();

    internal int selected = 0;
    /// <summary>
    /// Holds the side panel: rows 25 px high and 165 px wide, starting just off the right screen
    /// edge at y = 150.
    /// </summary>
    private GUIDragButton db = new GUIDragButton(new Vector2(Screen.width, 150), 25, 165f);

    /// <summary>
    /// Both helper menus share this GameObject and the skin, and a GameObject named "Sun" has to
    /// exist, because its light is used without a null check.
    /// </summary>
    public void Start()
    {
        fm = this.gameObject.AddComponent<FilesMenue>();
        fm.skin = skin;
		fm.OK += HandleFmOK;

        om = this.gameObject.AddComponent<OptionsMenue>();
        om.skin = skin;
        sunLight = GameObject.Find("Sun").light;
    }

    void Update()
    {
        // Input.mousePosition counts y from the bottom and GUI rects count it from the top, so y
        // is flipped; with a screen 800 high, a mouse y of 100 becomes 700. A click that starts
        // over the open panel in edit mode blocks navigation.
        if (Input.GetMouseButtonDown(0) && db.getRectAll().Contains(new Vector2(Input.mousePosition.x,Screen.height- Input.mousePosition.y)) && editMode)
        {
            db.blockNavi(true);
        }
    }


    /// <summary>
    /// Forwards a choice only when there are listeners and arguments, and always closes the file
    /// menu afterwards.
    /// </summary>
    private void HandleFmOK(object sender, MsgArgs1 e)
    {
        
        if (MenueSelectionEvt != null && e!=null)
	            MenueSelectionEvt(sender, e);
        hideSubmenue();
    }
    /// <summary>
    /// Payloads for the drag buttons; PresEditmode receives one as its dragObject while that button
    /// is being dragged.
    /// </summary>
    private MB_DragNDrop.DnDObject dragHideShadow=new DnDObject(Functions.HIDE_SHADOW, ContentTypes.P3_FUNCTION);
    private MB_DragNDrop.DnDObject dragHideMaterial=new DnDObject(Functions.HIDE_MATERIAL, ContentTypes.P3_FUNCTION); 
    /// <summary>
    /// One payload with Functions.NONE serves all three option buttons, which only pick an option
    /// page.
    /// </summary>
    private MB_DragNDrop.DnDObject dragSetOption=new DnDObject(Functions.NONE, ContentTypes.P3_FUNCTION);
    private MB_DragNDrop.DnDObject dragAnimColors=new DnDObject(Functions.SET_ANIMCOLORS, ContentTypes.P3_FUNCTION);
    
    private bool showEnvOptions=false;
    /// <summary>
    /// Option page shown this pass: -1 none, 0 transparency, 1 logo, 2 material, 10 environment.
    /// </summary>
    private int optionSubInd=-1;

    public void OnGUI()
    {
        // The reset comes before the invisible check, so a hidden menu never sends anything.
        args1.ret = null;
        GUI.skin = skin;
        // Rebuilt after GUI.skin is assigned so that the styles come from this skin.
        buttonstyle =new GUIStyle[]{GUI.skin.customStyles[2], GUI.skin.button};
		if(invisible)return ;

        GUILayout.BeginHorizontal();
        if (GUILayout.Button(Ba_TextFromCSV.getMsgText("file")))
        {
            // Outside ALLCAMS mode the file button opens only the reduced menu (index 2); a second
            // click closes either menu.
            if (Textout.currentMode == Textout.Modes.ALLCAMS)
            {
                subMenueIndex = subMenueIndex == -1 ? 0 : -1;
            }
            else
            {
                subMenueIndex = subMenueIndex == -1 ? 2 : -1;
            }
        }
       
        if (Textout.currentMode == Textout.Modes.ALLCAMS)
        {
            // These two buttons use fixed rects at the top right corner, outside the horizontal
            // layout.
            if (GUI.Button(new Rect(Screen.width - 100, 0, 100, 20), Ba_TextFromCSV.getMsgText("viewpoints")))
            {
                args1.ret = new object[] { Functions.VIEWPOINTS, "viewpoints", "", false };
            }
            if (GUI.Button(new Rect(Screen.width - 205, 0, 100, 20), Ba_TextFromCSV.getMsgText("Night/Day")))
            {
                args1.ret = new object[] { Functions.NIGHT_DAY, "night/day", "", false };
            }
            if (GUILayout.Button(Ba_TextFromCSV.getMsgText("editmode")))
            {
                editMode = !editMode;
                // The new editMode value goes out as the fourth element of ret, and any open file
                // menu is closed.
                args1.ret = new object[] { Functions.EDIT_MODE, "editmode", "", editMode };
                subMenueIndex = -1;
                // On the first switch to edit mode the texture list is selected once without a
                // visible title.
                if (buttonClick < 0)
                {
                    fm.run(true, (int)setting.textures, "_silentMode_");
                    buttonClick = 1;
                }
            }
            if (this.editMode)
            {
                if (GUILayout.Button(Ba_TextFromCSV.getMsgText("Texture"), buttonstyle[buttonClick == 1 ? 0 : 1]))
                {
                    // A click on an unselected button only selects its list (silent run); a click
                    // on the button already selected calls run with the visible title.
                    if (buttonClick == 1)
                        this.fm.run(true, (int)setting.textures, "Texture");
                    else
                    {
                        this.fm.run(true, (int)setting.textures, "_silentMode_");
                        buttonClick = 1;
                    }
                }
                if (GUILayout.Button(Ba_TextFromCSV.getMsgText("Logo"), buttonstyle[buttonClick == 2 ? 0 : 1]))
                {
                    if (buttonClick == 2)
                        this.fm.run(true, (int)setting.images, "Logo");
                    else
                    {
                        this.fm.run(true, (int)setting.images, "_silentMode_");
                        buttonClick = 2;
                    }
                }
                // Shows the static status text, or the loaded scene label when status is empty.
                if (status != "")
                    GUILayout.Box(status);
                else
                    GUILayout.Box("Szene: " + Ba_TextFromCSV.getMsgText("_loadedFile"));

                actionMenue();
            }
        }  

		GUILayout.EndHorizontal();
		// Drawn after EndHorizontal so the menu column appears below the bar.
		subMenue();
		// Dispatch goes through HandleFmOK, so any button that fills ret also closes the file
		// menu.
		if(args1.ret!=null) HandleFmOK(this, args1);
    }
	private void subMenue()
	{
		// Cases 0 and 2 break out to the shared option and exit rows and the EndVertical at the
		// end; case 1 closes its own column and returns without them.
		switch (this.subMenueIndex)
		{
			case 0:
				{
					
					GUILayout.BeginVertical();
						if (GUILayout.Button(Ba_TextFromCSV.getMsgText("open")))
						{
							this.fm.run(true, (int)setting.open, "open");
						}
                        if (GUILayout.Button(Ba_TextFromCSV.getMsgText("save")))
                        {
                            // Saves directly, without a dialog, and closes the menu.
                            Ba_Save_scene.save();
                            subMenueIndex = -1;
                        }
						if (GUILayout.Button(Ba_TextFromCSV.getMsgText("saveAs")))
						{
							this.fm.run(true, (int)setting.save, "save");
						}
						if (GUILayout.Button(Ba_TextFromCSV.getMsgText("importStyle")))
						{
							this.fm.run(true, (int)setting.importStyle, "importStyle");
						}
						if (GUILayout.Button(Ba_TextFromCSV.getMsgText("exportStyle")))
						{
							this.fm.run(true, (int)setting.exportStyle, "exportStyle");
						}
						if (GUILayout.Button(Ba_TextFromCSV.getMsgText("publish")))
						{
							// Replaces the file menu with the publish menu on the next pass;
							// "back" in that menu returns to index 0.
							this.subMenueIndex = 1;
						}
					
					break;
				}
			case 1:
				{
					
					GUILayout.BeginVertical();
						if (GUILayout.Button(Ba_TextFromCSV.getMsgText("player")))
						{
							this.fm.run(true, (int)setting.player, "player");
						}
						if (GUILayout.Button(Ba_TextFromCSV.getMsgText("screenshot")))
						{
							this.fm.run(true, (int)setting.screenshot, "screenshot");
						}
						if (GUILayout.Button(Ba_TextFromCSV.getMsgText("pano")))
						{
							this.fm.run(true, (int)setting.pano, "pano");
						}
						if (GUILayout.Button(Ba_TextFromCSV.getMsgText("back")))
						{
							this.subMenueIndex = 0;
						}
					GUILayout.EndVertical();
					return;
				}
			case 2:
				{
					GUILayout.BeginVertical();
					if (GUILayout.Button(Ba_TextFromCSV.getMsgText("open")))
					{
						this.fm.run(true, (int)setting.open, "open");
					}
                    break;
				}
            case 10:
                break;
			default:
				{
					return;
				}
		}
        // Shared tail of the file menus: a gap, options, exit, and the EndVertical matching the
        // BeginVertical of the case that broke here.
        GUILayout.Space(10);
		if (GUILayout.Button(Ba_TextFromCSV.getMsgText("option")))
		{
			this.om.run(true, 0, "options");
		}
		if (GUILayout.Button(Ba_TextFromCSV.getMsgText("exit")))
		{
			Application.Quit();
		}
		GUILayout.EndVertical();
	}
    public void hideSubmenue()
    {
        this.subMenueIndex = -1;
    }

   

    /// <summary>
    /// Draws the panel rows in a fixed order. db.run() must come first because it resets the row
    /// counter, so every later getRect or run call takes the next row slot. With the counter at 0,
    /// the environment toggle takes slot 0, switchShadow 1, switchVisibility 2, setLogoProps 3,
    /// setTransparenz 4 and setMaterialProps 5, followed by the option rows and the tooltip.
    /// </summary>
    private void actionMenue()
    {
        // Buttons are widened only while the panel is drawn; the last line sets them back to 100.
        GUI.skin.button.fixedWidth = 150;
        optionSubInd = -1;
        db.run();
        showEnvOptions=GUI.Toggle(db.getRect(), showEnvOptions, new GUIContent(Ba_TextFromCSV.getMsgText("environment"), Ba_TextFromCSV.getMsgText("environment_help")), GUI.skin.button);
        // The environment page is chosen first, so a selected option button below replaces it on
        // this pass.
        if(showEnvOptions)
        {
            optionSubInd = 10;
        }
        db.run("switchShadow", dragHideShadow);
        db.run("switchVisibility", dragHideMaterial);
        // Each run returns true for the button last released after a drag, so its page stays open
        // until a click outside the panel clears it.
        if (db.run("setLogoProps", dragSetOption))
        {
            optionSubInd = 1;
        }
        if (db.run("setTransparenz", dragSetOption))
        {
            optionSubInd = 0;
        }
        if (db.run("setMaterialProps", dragSetOption))
        {
            optionSubInd = 2;
        }
        // An empty label only takes up a row slot, which spaces the heading below away from the
        // buttons.
        GUI.Label(db.getRect(), "");
        if(optionSubInd>-1)GUI.Label(db.getRect(), Ba_TextFromCSV.getMsgText("option"));
        else if(dropMaterial!=null)dropMaterial.isInLoop = false; 
        optionsSub(optionSubInd);
        // Draws the tooltip text (the "_help" entries) in the next slot.
        db.end();
        GUI.skin.button.fixedWidth = 100;
    }

    public void setInvisible(bool b)
    {
        this.invisible = b;
    }

    public void setSkin(GUISkin _skin)
    {
        this.skin = _skin;
    }

	/// <summary>
	/// Receives the args whose ret array starts with a Functions value, followed by a name, an
	/// empty string and a bool.
	/// </summary>
	public event EventHandler<MsgArgs1> MenueSelectionEvt;

    /// <summary>
    /// Static, so any code can set the text shown in the edit bar.
    /// </summary>
    public static string status = "";
    /// <summary>
    /// Places GUI rows in one vertical stack. The slot counter, the dragged slot and the stack
    /// origin are static, so every instance shares them.
    /// </summary>
    public class GUIRect
    {
        /// <summary>
        /// Next free row slot; each getRect call advances it and GUIDragButton.run sets it back to
        /// 0.
        /// </summary>
        internal static int refInd = 0;
        /// <summary>
        /// Slot of the button being dragged; -1 at start and -2 after a mouse release both mean
        /// none.
        /// </summary>
        internal static int activeInd = -1;

        public static Vector2 BasisPos = Vector2.zero;
        internal float width = 100f;
        internal float heigth = 33f;

        /// <summary>
        /// Writes to the shared static origin, so the last instance created decides where every
        /// stack starts.
        /// </summary>
        public GUIRect(Vector2 basisPos, float heigth, float width)
        {
            this.width = width;
            this.heigth = heigth;
            BasisPos = basisPos;
        }

        public Rect getRect()
        {
            return getRect(ref refInd, 0);
        }
        public Rect getRect(int offsetX)
        {
            return getRect(ref refInd, offsetX);
        }
        /// <summary>
        /// The dragged slot follows the mouse; every other slot sits heigth * index below the
        /// origin. With the origin at y = 150 and heigth 25, index 2 lands at y = 200. The index
        /// advances either way, so the rows below keep their positions while one is dragged.
        /// </summary>
        public Rect getRect(ref int index, int offsetX)
        {
            Rect r;
            if (index == activeInd)
            {
                r = new Rect(Event.current.mousePosition.x, Event.current.mousePosition.y, width, heigth);
            }
            else
                r = new Rect(BasisPos.x + offsetX, BasisPos.y + (heigth * index), width, heigth);
            index++;
            return r;
        }
    }


    /// <summary>
    /// A slide-in side panel whose buttons can be dragged out into the scene. Dragging sets
    /// PresEditmode's drag state, and releasing makes the dragged button the active one.
    /// </summary>
    public class GUIDragButton : GUIRect
    {
        /// <summary>
        /// Static; set by any MouseDrag event and cleared on MouseUp.
        /// </summary>
        private static bool isDrag = false;
        private bool show = true;
        /// <summary>
        /// Slot of the button last released after a drag; it chooses which option page is shown.
        /// </summary>
        internal int activeButton = -1;
        /// <summary>
        /// Area of the whole panel, from 15 px left of the origin and one row above it down to the
        /// screen bottom; run() rebuilds it every pass.
        /// </summary>
        Rect rAll = new Rect();
        /// <summary>
        /// Rebuilds the panel area outside run(); it calls getRect, so the shared slot counter also
        /// advances.
        /// </summary>
        public Rect getRectAll()
        {
            Rect r = getRect();
            return new Rect(EditorMenue.GUIRect.BasisPos.x - 15, EditorMenue.GUIRect.BasisPos.y - this.heigth, r.xMax, Screen.height);
        }

        // Loaded on the first run, because Resources.Load is not allowed while a MonoBehaviour is
        // being constructed.
        Texture hideIcon;
        Texture showIcon;
        public GUIDragButton(Vector2 basisPos, GUISkin skin)
            : base(basisPos, skin.button.fixedHeight, skin.button.fixedWidth)
        {
            
        }
        public GUIDragButton(Vector2 basisPos, float heigth, float width)
            : base(basisPos, heigth, width)
        {
            
        }


        /// <summary>
        /// Handles the mouse state, draws the panel background and show/hide toggle, moves the
        /// panel one step, then resets the slot counter and returns the dragged slot.
        /// </summary>
        public int run()
        {
            isDrag|= Event.current.type == EventType.MouseDrag;
            // Taken before the reset below, so this row is placed by the counter left over from
            // the previous pass.
            Rect r = getRect();
            rAll = new Rect(EditorMenue.GUIRect.BasisPos.x - 15, EditorMenue.GUIRect.BasisPos.y - this.heigth, r.xMax, Screen.height);

            // A release ends any drag: the dragged slot becomes the active button, navigation is
            // unblocked and the global shader flag set in run(s, dnd) is cleared.
            if (Event.current.type == EventType.MouseUp)
            {
                isDrag = false;
                if (activeInd > -1)
                {
                    activeButton = activeInd;
                }
                activeInd = -2;
                blockNavi(false);
                Shader.SetGlobalFloat("_PRES_SHOW_HIDDEN_SYNBOLS", 0);
            }
            else if (Event.current.type == EventType.MouseDown && !Input.GetKey(ApplicationStatus.altNaviKC) && !rAll.Contains(Event.current.mousePosition))
            {
                // A click outside the panel, without the alternative navigation key held, closes
                // the active option page.
                activeButton = -1;
            }
            GUI.Box(rAll,"");
            if (hideIcon == null)
            {
                hideIcon = Resources.Load("Icons/vorwaerts") as Texture;
                showIcon = Resources.Load("Icons/zurueck") as Texture;
            }
            // The toggle sits in the row above the origin; its icon shows which way the panel will
            // move.
            this.show = GUI.Toggle(new Rect(EditorMenue.GUIRect.BasisPos.x - 15, EditorMenue.GUIRect.BasisPos.y - this.heigth, r.width, r.height-5), this.show, this.show?hideIcon:showIcon, GUI.skin.label);
            // One step a frame (on Repaint, not on every GUI event).
            int step = Event.current.type == EventType.Repaint ? Mathf.CeilToInt(170.0f * Time.smoothDeltaTime) : 0;
            // At 60 fps smoothDeltaTime is about 0.0167, so step = ceil(2.83) = 3 px per repaint.
            if (show)
            {
                // This slides the panel toward its open x (Screen.width - 170) or its hidden x
                // (Screen.width) at about 170 px/s. Steps are rounded up and stop at the target.
                if (EditorMenue.GUIRect.BasisPos.x > Screen.width - 170)
                {
                    EditorMenue.GUIRect.BasisPos.x = Mathf.Max(Screen.width - 170, EditorMenue.GUIRect.BasisPos.x - step);
                }
                else
                {
                    EditorMenue.GUIRect.BasisPos.x = Mathf.Min(Screen.width - 170, EditorMenue.GUIRect.BasisPos.x + step);
                }
            }
            else
            {
                if (EditorMenue.GUIRect.BasisPos.x < Screen.width)
                {
                    EditorMenue.GUIRect.BasisPos.x = Mathf.Min(Screen.width, EditorMenue.GUIRect.BasisPos.x + step);
                }
                else
                {
                    EditorMenue.GUIRect.BasisPos.x = Mathf.Max(Screen.width, EditorMenue.GUIRect.BasisPos.x - step);
                }
            }
            // Reset here so that the first row drawn after run() takes slot 0.
            refInd = 0;
            return activeInd;
        }

        /// <summary>
        /// Measures the tooltip height at the panel width and places the text area 20 px above the
        /// screen bottom, starting at the panel's x.
        /// </summary>
        public void end()
        {
            Rect r = getRect();
            float h= GUI.skin.GetStyle("TextArea").CalcHeight(new GUIContent(GUI.tooltip), r.width);
            r = new Rect(r.x, Screen.height-h-20, r.width+500, h+500);
            GUI.TextArea(r, GUI.tooltip);
        }

        /// <summary>
        /// Draws a plain panel button with an empty drag payload and ignores whether it is the
        /// active one.
        /// </summary>
        public void run(string s)
        {
            run(s, new DnDObject(Functions.NONE, ContentTypes.NONE));
        }
        
        /// <summary>
        /// getRect is called inside the button call, so refInd - 1 is this button's slot. Holding
        /// the button while the mouse drags makes it the dragged slot and hands dnd to
        /// PresEditmode. Dragging the hide-material payload also sets a global shader flag, which
        /// is cleared again on release.
        /// </summary>
        public bool run(string s, DnDObject dnd)
        {
            if (GUI.RepeatButton(getRect(), new GUIContent(Ba_TextFromCSV.getMsgText(s), Ba_TextFromCSV.getMsgText(s+"_help")), GUI.skin.customStyles[4])
               
                && isDrag
                && activeInd != (refInd - 1))
            {
                activeInd = refInd - 1;
                blockNavi(true);
                PresEditmode.drag = true;
                PresEditmode.dragObject = dnd;
                if (dnd.Function == Functions.HIDE_MATERIAL)
                    Shader.SetGlobalFloat("_PRES_SHOW_HIDDEN_SYNBOLS", 1);
            }
            else
            if (activeInd == (refInd - 1))
            {
                // While dragged, the payload is withheld as long as the mouse is still over the
                // panel, so a drop inside the panel carries nothing.
                PresEditmode.dragObject = rAll.Contains(Event.current.mousePosition) ? null : dnd;
            }
            // True for every pass until a new drag ends or a click outside the panel clears
            // activeButton.
            return (activeButton == refInd - 1);
        }

        /// <summary>
        /// Passes b, together with true, to ValroNo's HandleEditActive; the sliders call it with
        /// the mouse-button state so that navigation stays blocked only while the mouse is held.
        /// </summary>
        public void blockNavi(bool b)
        {
            ValroNo.getInstance().HandleEditActive(this, new MsgArgs1(new object[]{b,true}));
        }
    }


    //###########edit-options#####################

    private static bool repeatLogo = false;
    /// <summary>
    /// The option values are static and mirror the one material set by setEditMaterial; they keep
    /// their values until it is called again.
    /// </summary>
    private static bool logoAlpha = true;
    private static bool animLogo = false;
    private static float xAnimLogo = 0;
    private static float yAnimLogo = 0;
    private static bool isTransparent = false;
    private static float opacity = 0.5f;
    private static int layer = 0;
    private bool layerChanged = false;
    /// <summary>
    /// Material edited by the option pages; while it is null, pages 0 to 2 draw nothing.
    /// </summary>
    private static PRES_Material dropMaterial = null;
	
	/// <summary>
	/// Draws the rows of one option page into the next panel slots and writes changes straight to
	/// the material or the light. Any change marks the scene as unsaved.
	/// </summary>
	private void optionsSub(int mode)
	{
        bool change = false;
        bool val = false;
        string nr;
        float val1;
		switch (mode)
		{
			case 0:
                // The page is skipped when the material's GetTag returns a non-empty value for
                // WrapTex.
                if (dropMaterial == null||dropMaterial.GetTag("WrapTex",false)!="")
                {
                    break;
                }
                val = false;
                val=GUI.Toggle(db.getRect(), isTransparent, Ba_TextFromCSV.getMsgText("Transparent"));
                if (isTransparent != val || layerChanged)
                {
                    isTransparent = val;
                    // Each rebuild starts from the original shader (without the auto-anim suffix
                    // while the logo animates), so layered and plain transparent variants never
                    // stack.
                    dropMaterial.shader = Shader.Find(animLogo?dropMaterial.origShadername.Replace("_noAUTO_ANIM", ""): dropMaterial.origShadername);
                   
                    if (isTransparent)
                    {
                        if(layer!=0)
                        {
                            // The layer sign is always written, giving names such as "_-1" or
                            // "_+2"; setEditMaterial reads these last two characters back.
                            nr = layer<0? layer.ToString():"+"+layer;
                            dropMaterial.shader = Shader.Find("Presenter_3/Special/Layered_Transparent_" + nr);
                            
                        }
                        else 
                        {
                            if (!dropMaterial.shader.name.Contains("/Transparent"))
                                dropMaterial.shader = Shader.Find(dropMaterial.shader.name.Replace("/Diffuse", "/Transparent/Diffuse"));
                        }
                        layerChanged = false;
                    }
                    else
                    {
                        if (dropMaterial.shader.name.Contains("/Transparent/Diffuse"))
                            dropMaterial.shader = Shader.Find(dropMaterial.shader.name.Replace("/Transparent/Diffuse", "/Diffuse"));
                        // Going back to opaque also resets _Opacity to fully opaque.
                        dropMaterial.SetFloat("_Opacity", 1.0f);
                    }
                    change = true;
                }       
                
                if (isTransparent)
                {
                    GUI.Label(db.getRect(),Ba_TextFromCSV.getMsgText("transparenz"));
                    // The minimum and maximum are given as 0.9 and 0.0, so moving the thumb right
                    // lowers the opacity toward 0.
                    val1 = GUI.HorizontalSlider(db.getRect(), opacity, 0.9f, 0.0f); 
                    if (opacity != val1)
                    {
                        opacity = val1;
                        db.blockNavi(Input.GetMouseButton(0));
                        dropMaterial.SetFloat("_Opacity", opacity);
                        change = true;
                    }
                    GUI.Label(db.getRect(), Ba_TextFromCSV.getMsgText("layer") + " "+layer);
                    val1 = GUI.HorizontalSlider(db.getRect(), layer, -2, 3);
                    if (layer != val1)
                    {
                        // The cast truncates toward zero, so 2.6 gives 2 and -1.6 gives -1.
                        // layerChanged makes the next pass rebuild the shader above even when the
                        // transparent toggle is unchanged.
                        layer = (int)val1;
                        db.blockNavi(Input.GetMouseButton(0));
                        layerChanged = true;
                    }
                }
				break;
		    
			case 1:
                // The logo page appears only when the material has a _LogoTex texture.
                if (dropMaterial != null)
                if (dropMaterial.Base_Material.GetTexture("_LogoTex") != null)
				{
                    val = GUI.Toggle(db.getRect(), repeatLogo, Ba_TextFromCSV.getMsgText("repeatLogo"));
                    if (repeatLogo != val)
                    {
                        repeatLogo = val;
                        // setEditMaterial reads repeat as _WrapLogo.x > 1, which the max-value
                        // vector gives and the (1, 0, 1, 0) vector does not.
                        if (repeatLogo)
                            dropMaterial.SetVector("_WrapLogo", new Vector4(float.MaxValue, float.MinValue, float.MaxValue, float.MinValue));
                        else
                            dropMaterial.SetVector("_WrapLogo", new Vector4(1, 0, 1, 0));
                        change = true;
                    }

                    val = GUI.Toggle(db.getRect(), logoAlpha, Ba_TextFromCSV.getMsgText("alphaLogo"));
                    if (logoAlpha != val)
                    {
                        logoAlpha = val;
                        // The stored value is inverted: alpha on writes 0, and setEditMaterial
                        // reads "approximately 0" back as on.
                        if (logoAlpha)
                            dropMaterial.SetFloat("_LogoAlpha", 0);
                        else dropMaterial.SetFloat("_LogoAlpha", 1);
                        change = true;
                    }

                    val = GUI.Toggle(db.getRect(), animLogo, Ba_TextFromCSV.getMsgText("animLogo"));
                    if (animLogo != val)
                    {
                        animLogo = val;

                        if (animLogo)
                        {
                            // Removing _noAUTO_ANIM from the shader name turns on the animating
                            // variant. Switching off restores origShadername, or while transparent
                            // puts the suffix back (a layered shader has none).
                            dropMaterial.shader = Shader.Find(dropMaterial.shader.name.Replace("_noAUTO_ANIM", ""));
                            // The unsquared values written here are replaced on the same pass by
                            // the squared form below.
                            dropMaterial.SetVector("_AnimLogo", new Vector4(xAnimLogo, yAnimLogo,0,0));
                            
                        }
                        else
                        {
                            dropMaterial.SetVector("_AnimLogo", Vector4.zero);
                            if (!isTransparent)
                                dropMaterial.shader = Shader.Find(dropMaterial.origShadername);
                            else if (layer == 0 && dropMaterial.origShadername.EndsWith("_noAUTO_ANIM"))
                                dropMaterial.shader = Shader.Find(dropMaterial.shader.name + "_noAUTO_ANIM");
                        }

                        change = true;
                    }
                    if (animLogo)
                    {
                            GUI.Label(db.getRect(), Ba_TextFromCSV.getMsgText("xAnimLogo"));
                            
                            val1 = GUI.HorizontalSlider(db.getRect(), xAnimLogo, -10.0f, 10.0f);
                            // Slider values within ±0.66 snap to 0 without marking a change, which
                            // gives a dead zone around the middle.
                            if (xAnimLogo != val1 && Mathf.Abs(val1)>0.66f)
                            {
                                xAnimLogo = val1;
                                db.blockNavi(Input.GetMouseButton(0));
                                change = true;
                            }
                            else
                            if(Mathf.Abs(val1)<=0.66f)
                            xAnimLogo = 0;

                            GUI.Label(db.getRect(), Ba_TextFromCSV.getMsgText("yAnimLogo"));
                            
                            val1 = GUI.HorizontalSlider(db.getRect(), yAnimLogo, -10.0f, 10.0f);
                            if (yAnimLogo != val1 && Mathf.Abs(val1) > 0.66f)
                            {
                                yAnimLogo = val1;
                                db.blockNavi(Input.GetMouseButton(0));
                                change = true;
                            }
                            else
                                if (Mathf.Abs(val1) <= 0.66f)
                            yAnimLogo = 0;

                            // The shader receives -sign(v) * v²: a slider value of 3 is stored as
                            // -9, and setEditMaterial turns -9 back into sqrt(9) * sign(9) = 3.
                            dropMaterial.SetVector("_AnimLogo", new Vector4(xAnimLogo * xAnimLogo * Mathf.Sign(-xAnimLogo), yAnimLogo * yAnimLogo * Mathf.Sign(-yAnimLogo), 0, 0));
                      
                        
                    }
				}
				break;
			case 2:
                if (dropMaterial == null)
                {
                    break;
                }
                // Set to false only by the four slider blocks; the animation color buttons do not
                // count as entries.
                bool noProps = true;
                float f;
                // Reflection and bump sliders appear only for Presenter_System shaders whose names
                // do not carry the matching "_no" suffix.
                if (dropMaterial.shader.name.Contains("Presenter_System") && !dropMaterial.shader.name.Contains("_noREFLECT"))
                {
                    f = dropMaterial.GetFloat("_Reflection");
                    GUI.Label(db.getRect(), Ba_TextFromCSV.getMsgText("reflectionStrength"));
                    val1 = GUI.HorizontalSlider(db.getRect(), f, 0.0f, 1.0f);
                    if (f != val1)
                    {
                        db.blockNavi(Input.GetMouseButton(0));
                        dropMaterial.SetFloat("_Reflection", val1);
                        change = true;
                    }
                    noProps = false;
                }
                if (dropMaterial.shader.name.Contains("Presenter_System") && !dropMaterial.shader.name.Contains("_noBUMP"))
                {
                    f = dropMaterial.GetFloat("_Bumpness");
                    GUI.Label(db.getRect(), Ba_TextFromCSV.getMsgText("bumpness"));
                    val1 = GUI.HorizontalSlider(db.getRect(), f, 0.0f, 1.0f);
                    if (f != val1)
                    {
                        db.blockNavi(Input.GetMouseButton(0));
                        dropMaterial.SetFloat("_Bumpness", val1);
                        change = true;
                    }
                    noProps = false;
                }
                if (dropMaterial.HasProperty("_Lighting"))
                {
                    f = dropMaterial.GetFloat("_Lighting");
                    GUI.Label(db.getRect(), Ba_TextFromCSV.getMsgText("brightness"));
                    val1 = GUI.HorizontalSlider(db.getRect(), f, 0.0f, 2.0f);
                    if (f != val1)
                    {
                        db.blockNavi(Input.GetMouseButton(0));
                        dropMaterial.SetFloat("_Lighting", val1);
                        change = true;
                    }
                    noProps = false;
                }
                if (dropMaterial.HasProperty("_SelfIllum"))
                {
                    f = dropMaterial.GetFloat("_SelfIllum");
                    GUI.Label(db.getRect(), Ba_TextFromCSV.getMsgText("selfIllum"));
                    val1 = GUI.HorizontalSlider(db.getRect(), f, 0.0f, 1.0f);
                    if (f != val1)
                    {
                        db.blockNavi(Input.GetMouseButton(0));
                        dropMaterial.SetFloat("_SelfIllum", val1);
                        change = true;
                    }
                    noProps = false;
                }
                // One button per animColorDic key, labelled through the text table; a click
                // applies that entry to the geometry.
                if (geom.animColorDic != null)
                {
                    foreach (string s in geom.animColorDic.Keys)
                    {
                        if (GUI.Button(db.getRect(), (Ba_TextFromCSV.getMsgText(s))))
                        {
                            geom.setAnimColors(geom.animColorDic[s]);
                            change = true;
                        }
                    }
                }
                if(noProps)
                GUI.Label(db.getRect(), Ba_TextFromCSV.getMsgText("noEntries"));
				break;
            

            case 10:
            // The ground material with the key "_ground_env" counts as mirroring whenever its
            // shader is not the plain Diffuse shader.
            PRES_Material mat = ColorTable.materials["_ground_env"];
            bool isOn = mat.shader != Shader.Find("Diffuse");
            // The environment rows are drawn 11 px to the right of the other rows.
            bool newIsOn = GUI.Toggle(db.getRect(11), isOn, Ba_TextFromCSV.getMsgText("mirror"));
            if (isOn != newIsOn)
            {
                isOn = newIsOn;
                mat = ColorTable.materials["_ground_env"];
                // Off switches to Diffuse; on restores the material's original shader.
                if (!isOn)mat.shader = Shader.Find("Diffuse");
                else mat.setOrigShader();
                change = true;
            }
            {
                isOn = sunLight.enabled;
                newIsOn = GUI.Toggle(db.getRect(11), isOn, Ba_TextFromCSV.getMsgText("sun"));
                if (isOn != newIsOn)
                {
                    isOn = newIsOn;
                    sunLight.enabled = isOn;
                    change = true;
                }
               
                // The intensity and shadow rows are shown only while the sun is on.
                if (isOn)
                {
                    val1 = sunLight.intensity;
                    GUI.Label(db.getRect(11), Ba_TextFromCSV.getMsgText("intensity"));
                    float f1 = GUI.HorizontalSlider(db.getRect(11), val1, 0.0f, 1.0f);
                    if (val1 != f1)
                    {
                        val1 = f1;
                        sunLight.intensity = val1;
                        change = true;
                        db.blockNavi(Input.GetMouseButton(0));
                    }
                    bool b1 = sunLight.shadows != LightShadows.None;
                    newIsOn = GUI.Toggle(db.getRect(11), b1, Ba_TextFromCSV.getMsgText("shadow"));
                    if (b1 != newIsOn)
                    {
                        b1 = newIsOn;
                        // Switching shadows on always selects soft shadows.
                        sunLight.shadows = b1 ? LightShadows.Soft : LightShadows.None;
                        change = true;
                    }
                }
            }
            break; 
		}
        // Changes on the environment page also mark the edited material as changed when one is
        // set.
        if (change)
        {
            ApplicationStatus.isSaved = false;
            if (dropMaterial != null)
                dropMaterial.isChanged = true;
        }
	}

    /// <summary>
    /// Stores the material and geometry that the option pages edit, and loads the static option
    /// values from the material so the toggles and sliders start out matching it. A null material
    /// keeps the earlier values.
    /// </summary>
    public static void setEditMaterial(PRES_Material mat, PresenterObject_Geometry pog)
    {
        dropMaterial = mat;
        geom = pog;
        if (dropMaterial != null)
        {
            string shader = dropMaterial.shader.name;
            // These two values use the same encodings that the logo page writes.
            repeatLogo = dropMaterial.GetVector("_WrapLogo").x > 1;
            logoAlpha = Mathf.Approximately(dropMaterial.GetFloat("_LogoAlpha"), 0);
            // The animating variant also serves a texture animation, so the logo's own vector is
            // checked too.
            animLogo = !shader.Contains("_noAUTO_ANIM") && dropMaterial.GetVector("_AnimLogo").sqrMagnitude != 0;
            float f = dropMaterial.GetVector("_AnimLogo").x;
            // Reverses the squared encoding written on the logo page.
            xAnimLogo = Mathf.Sqrt(Mathf.Abs(f))*Mathf.Sign(-f);
            float g = dropMaterial.GetVector("_AnimLogo").y;
            yAnimLogo = Mathf.Sqrt(Mathf.Abs(g)) * Mathf.Sign(-g);

            // Also true for the layered variants, whose names contain "Layered_Transparent_".
            isTransparent = dropMaterial.shader.name.Contains("Transparent");
            opacity = dropMaterial.GetFloat("_Opacity");
            layer = 0;
            // Reads the signed layer from the last two characters, so "…_+2" gives 2 and "…_-1"
            // gives -1; when they do not parse, TryParse leaves layer at 0.
            int.TryParse(shader.Substring(shader.Length - 2, 2), out layer);
        }

    }
    /// <summary>
    /// Geometry whose animation colors the material page offers; set together with dropMaterial.
    /// </summary>
    private static PresenterObject_Geometry geom;
	
}
