/*
 * Runs drag and drop in the editor view: a left click on a preview-camera plane either scrolls the
 * image row or picks a colour, texture or function from an MB_DragNDrop plane and attaches it to a
 * drag cube that follows the cursor. While the cube is dragged, main-camera rays find the
 * PresenterObject_Geometry under the cursor, which is shown a hover preview and receives the drop
 * on release. Dropping on the colour plane or colour table repaints those generated textures
 * instead. With no button held, resting on an image plane shows an enlarged preview. Update does
 * nothing until enable(true) and disable(false) have both been called.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Enums;
using Utils;

/// <summary>
/// Main Script for DragNDrop operations in editor mode.
/// 
/// </summary>
public class PresEditmode : MonoBehaviour
{

    // Utilities
    private Transform tr;
    private Dictionary<string, Transform> positions = new Dictionary<string, Transform>();

    private Camera prevCam;

    // RayCast
    private RaycastHit dropHit;
    private RaycastHit dragHit;

    // DragVariables
    private GameObject dragCube, dragCubeTransform, moveTrans;

    /// <summary>
    /// Layer bitmasks built in Start. The first selects preview-camera targets; the second selects
    /// scene geometry for castSymbol.
    /// </summary>
    private int hitMask_buttonUp, hitMask_castSymbol;

    // Objects
    private GameObject colorPlane, colorTable, editPlane_0, editPlane_1, editPlane_2,
    resetPlane_0, resetPlane_1, resetPlane_2, imgPreview, previewBgr, imgScale,
    symbolCollection, symbolBlende;
    private PresObjectRow[] imgRows;
    private PresObjectRow userTextureRow, userGeomRow, fktRow;
    /// <summary>
    /// Index into imgRows of the row that is scrolled and updated. Start puts a single row in
    /// imgRows, so only 0 is valid.
    /// </summary>
    private int activeImgRowInd = 0;

    /// <summary>
    /// Raised with one or two bools: whether a drag or scroll is active, then whether it is a
    /// drag-cube drag.
    /// </summary>
    public static event EventHandler<MsgArgs1> DragActive;

    /// <summary>
    /// apso is the geometry under the cursor in this frame; last_apso is the one from the previous
    /// frame. A hover preview or a drop only happens when both are the same object.
    /// </summary>
    private PresenterObject_Geometry apso = null, last_apso = null;

    /// <summary>
    /// Latches once the mouse delay has passed over the current object, so its real preview stays
    /// shown and castSymbol stops rechecking transparency.
    /// </summary>
    private bool ignoreDelay = false;

    /// <summary>
    /// Sub-part id from setSymbolToId, or -1 when the hit object has no ray-collision parts.
    /// </summary>
    private int lastRayCollID = -1;

    /// <summary>
    /// World units per screen pixel for the image row, set by setImgSize as 25 / Screen.height (for
    /// example, 0.025 at 1000 px).
    /// </summary>
    public static float screenSizeFactor = 0.1f;

    // Tools
    private Color[] maincolors = new Color[]{
            Color.red, new Color(1.0f, 1.0f, 0.0f), Color.green, Color.cyan,
        Color.blue, Color.magenta, Color.red
        };


    /// <summary>
    /// Seconds the cursor has rested almost still over an image plane. The enlarged preview appears
    /// once this reaches mouseDelay.
    /// </summary>
    private float mousetime = 0.0f;
    public float mouseDelay = 0.5f;
    private Vector3 lastMP;


    private Texture2D ColorTex = null;
    private Vector2 pixelUV;
    private Texture2D ColorTableTex;
    private Color gray = Color.gray;

    /// <summary>
    /// Set by shift-clicking the hue row of the colour plane. The hue strip then spans two segments
    /// around the click instead of all six.
    /// </summary>
    private bool stretchColor = false;

    /// <summary>
    /// True only while the drag cube is being moved, not while the image row is being scrolled.
    /// </summary>
    public static bool drag = false;

    private bool enabled = false;
    /// <summary>
    /// Placeholder drag object holding red and Functions.NONE. It is shown as the hover preview
    /// before the delay passes, and it stands in when dragObject is null.
    /// </summary>
    private MB_DragNDrop.DnDObject overOnlydragObject;
    public static MB_DragNDrop.DnDObject dragObject;
    private bool disabled = true;

    void Start()
    {

        UnityEngine.Debug.Log("----------------Start PresEditmode");

        // Masks are combined with shifted layer bits, so each Layers value must be a valid layer
        // index from 0 to 31.
        hitMask_buttonUp = (1 << (int)Layers.Preview_True) | (1 << (int)Layers.Preview_NonHit);
        hitMask_castSymbol = (1 << (int)Layers.Default) | (1 << (int)Layers.Water) | (1 << (int)Layers.RaycheckForZ) | (1 << (int)Layers.Terrain)
            | (1 << (int)Layers.Preview_False) | (1 << (int)Layers.RayCollider) | (1 << (int)Layers.LOD_0_MirrorOnGround);
        // Every raycast for picking, the preview and drag-cube placement uses this camera; only
        // castSymbol uses the main camera.
        prevCam = GameObject.Find("PreviewCamera").camera;

        //init objects

        colorPlane = createFktPlane("ColorPlane", Functions.SET_COLOR);
        colorTable = createFktPlane("ColorTable", Functions.SET_COLOR);
        // The first call builds the 4x4 spectrum; the colour and coordinate passed here are not
        // used on that call.
        colorTable.renderer.sharedMaterial.mainTexture = setColorTable(Color.blue, new Vector2(0.6f, 0.6f));

        previewBgr = GameObject.Find("PreviewBlende_bgr");
        symbolBlende = GameObject.Find("PreviewBlende_symb");

        editPlane_0 = createFktPlane("EditPlane_0", Functions.EDIT_TEXTURE);
        editPlane_1 = createFktPlane("EditPlane_1", Functions.EDIT_SPECIAL);
        editPlane_2 = createFktPlane("EditPlane_2", Functions.EDIT_SYMBOL);

        imgPreview = GameObject.Find("imgPreview");
        resetPlane_0 = createFktPlane("ResetPlane_0", Functions.RESET);
        resetPlane_1 = createFktPlane("ResetPlane_1", Functions.UNDO);
        resetPlane_2 = createFktPlane("ResetPlane_2", Functions.REDO);


        imgScale = GameObject.Find("ImgScale");

        symbolCollection = GameObject.Find("SymbolCollection");
        dragCubeTransform = GameObject.Find("DragCube");
        dragCube = GameObject.Find("DragCubePlane");

        dragCube.AddComponent<MB_DragNDrop>();
        // With coordinate (0.6, 0.6) the texture row is (int)(0.6*4)=2, which builds the
        // light/dark shade row from blue without toggling stretch.
        colorPlane.renderer.sharedMaterial.mainTexture = setColorTexture(Color.blue, new Vector2(0.6f, 0.6f));
        colorPlane.renderer.sharedMaterial.mainTexture.name = "$$_colorPlane";
        // Sizes the image row and the drag cube for the current screen height; the screenChanged
        // subscription below repeats this on resize.
        setImgSize(null, new EventArgs());

        // Rows are INIT'd with a content type, a source folder and the imgScale transform they are
        // laid out under.
        userTextureRow = new GameObject().AddComponent<PresObjectRow>().INIT(ContentTypes.COLOR, ApplicationStatus.userPaths[0], imgScale);
        userGeomRow = new GameObject().AddComponent<PresObjectRow>().INIT(ContentTypes.SYMBOL, ApplicationStatus.userPaths[4], imgScale);
        fktRow = new GameObject().AddComponent<PresObjectRow>().INIT(ContentTypes.P3_FUNCTION, ApplicationStatus.DataPath + "functions", imgScale);

        imgRows = new PresObjectRow[] { userTextureRow };

        OptionsMenue.screenChanged += setImgSize;

        overOnlydragObject = new MB_DragNDrop.DnDObject(Enums.Functions.NONE);
        overOnlydragObject.Content = Color.red;
        UnityEngine.Debug.Log("----------------Startend PresEditmode");
    }
    /// <summary>
    /// Finds a scene object by name and tags it as a drag source or drop target for the given
    /// function. A missing object makes AddComponent fail on null.
    /// </summary>
    private GameObject createFktPlane(string objectName, Functions fkt)
    {
        GameObject plane = GameObject.Find(objectName);
        plane.AddComponent<MB_DragNDrop>().INIT(fkt);
        return plane;
    }

    public void OnEnable()
    {
    }


    void Update()
    {
        // Both flags must allow it: enable(true) sets enabled, and disable(false) clears disabled,
        // which starts as true.
        if (enabled == false || disabled == true) return;

        // While the navigation key is held, each frame reports drag inactive and skips all drag
        // handling.
        if (Input.GetKey(ApplicationStatus.altNaviKC))
        { //if in visor mode
            if (DragActive != null) DragActive(this, new MsgArgs1(new object[] { false }));
            return;
        }
        //------------------------------
        // ---		  dragSTART
        //------------------------------
        if (Input.GetMouseButtonDown(0))
        {
            // A new click hides the hover preview and restarts its timer.
            imgPreview.renderer.enabled = false;
            previewBgr.renderer.enabled = false;
            mousetime = 0.0f;
            Ray startDrag = prevCam.ScreenPointToRay(Input.mousePosition);


            // Only the scroll plane and preview planes take part; the ray length is 100.
            if (Physics.Raycast(startDrag, out dragHit, 100, (1 << (int)Layers.ScrollPlane) | (1 << (int)Layers.Preview_NonHit)))
            {

                // default Drag
                if (dragHit.collider.name.StartsWith("PreviewBlende"))
                {
                    if (drag == true) return;

                    // default active Drag
                    float YScreenPos = Input.mousePosition.y / Screen.height;
                    // Clicks in the top 20% of the screen (for example y=900 of 1000 gives 0.9)
                    // start scrolling the active image row; elsewhere, the current drag target is
                    // cleared.
                    if (YScreenPos > 0.8)
                        isDrag(imgRows[activeImgRowInd].gameObject);
                    else
                        isDrag(null);
                    return;
                }
                else
                { // drag from image/color

                    // The clicked plane must carry MB_DragNDrop; Awake of each image plane and
                    // createFktPlane both add one.
                    dragObject = dragHit.collider.GetComponent<MB_DragNDrop>().getDnDObject();

                    dragCubeTransform.transform.localScale = Vector3.one * 0.25f;

                    if (dragObject.Function == Functions.SET_COLOR)
                    {
                        // For colour sources, the dragged content is the texel under the click,
                        // not a stored value.
                        dragObject.Content = getPixColorFromHit(dragHit);
                        dragCube.GetComponent<MB_DragNDrop>().setDnDObject(dragObject);
                    }
                    else
                    {
                        //scale
                        Vector3 dragScale = dragHit.collider.transform.localScale;
                        dragCube.GetComponent<MB_DragNDrop>().setDnDObject(dragObject);
                        // Texture drags copy the source plane's scale, so the cube keeps the image
                        // aspect ratio.
                        if (dragObject.Function == Functions.SET_TEXTURE)
                            dragCubeTransform.transform.localScale = dragScale * 0.25f;

                    }


                    isDrag(dragCubeTransform);
                }
            }
        }
        else if (drag == true)
        {
            Ray ray = prevCam.ScreenPointToRay(Input.mousePosition);

            //------------------------------
            // ---	IF hit UNDERGROUND,BUTTONS hit
            //------------------------------
            if (Physics.Raycast(ray, out dropHit, 3000, hitMask_buttonUp))
            {
                // Releasing over a preview plane applies the dragged colour only when that plane
                // is the colour plane or the colour table; every preview hit also clears the hover
                // state.
                if (dropHit.collider.gameObject.layer == (int)Layers.Preview_NonHit)
                {
                    if (Input.GetMouseButtonUp(0))
                    {
                        if (dropHit.collider.gameObject == colorPlane) setColorTexture((Color)dragObject.Content, dropHit.textureCoord);
                        else if (dropHit.collider.gameObject == colorTable) setColorTable((Color)dragObject.Content, dropHit.textureCoord);

                    }
                }
                resetDragOver();
                apso = null;
            }
            //------------------------------
            // ---	IF dragObject == NULL
            //------------------------------
            else if (dragObject == null)
            {
                // Falls back to the placeholder so the code below always has a drag object.
                dragObject = overOnlydragObject;
                resetDragOver();
            }
            else
            {
                // Timer helper; delayed turns true once the mouse has lingered for 0.4 s.
                bool delayed = InputHelper.getMouseDelay(0.4f);

                castSymbol(Camera.mainCamera.ScreenPointToRay(Input.mousePosition), 0);
                if (apso != null)
                {
                    // Over the same object as last frame, it shows the red placeholder until the
                    // delay passes, then the real drag object. After that, ignoreDelay keeps the
                    // real preview even if the mouse moves.
                    if (last_apso == apso)
                    {
                        if (!delayed && !ignoreDelay)
                        {
                            apso.setDragOver(dropHit, overOnlydragObject, true);
                        }
                        else
                        {
                            apso.setDragOver(dropHit, dragObject, true);
                            ignoreDelay = true;
                        }
                    }
                    else
                    {
                        // The first frame over a new object clears the old object's preview and
                        // only records the new object, so a drop needs at least two frames on the
                        // same target.
                        resetDragOver();
                        last_apso = apso;
                        ignoreDelay = false;
                    }
                }
                else
                {
                    resetDragOver();
                    if (apso == null) dragObject.disable(true);
                }
            }
            if (Input.GetMouseButtonUp(0))
            {
                if (apso != null)
                {
                    if (last_apso == apso)
                    {
                        if (dragObject != null)
                        {
                            // For SET_ and EDIT_ functions, the sub-part chosen by castSymbol is
                            // applied before the drop.
                            if (lastRayCollID > -1)
                                if (dragObject.Function.ToString().StartsWith("SET_") || dragObject.Function.ToString().StartsWith("EDIT_"))
                                    apso.setSymbolToIDTransform(lastRayCollID);

                            apso.setDrop(dropHit, dragObject);
                            // Any successful drop marks the project unsaved.
                            ApplicationStatus.isSaved = false;
                        }
                    }
                }
                // Release ends the drag whether or not a drop happened.
                apso = last_apso = null;
                isDrag(null);
            }
        }
        //------------------------------
        // ---		  drag==true  === MOVE DRAGOBJECT
        //------------------------------	
        if (Input.GetMouseButton(0))
        {
            //if no dragObject, return
            if (moveTrans == null) return;
            // The cube is placed 0.01 beyond the preview camera's near plane, so it renders in
            // front of the preview planes.
            if (moveTrans == dragCubeTransform)
            {
                //move dragCube(ray)
                moveTrans.transform.position = prevCam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, prevCam.nearClipPlane + 0.01f));
            }
            else
            {
                // The image row moves by horizontal mouse motion scaled to screen size; the symbol
                // collection moves by a fixed 0.2 per unit of mouse motion.
                if (moveTrans == symbolCollection) moveTrans.transform.Translate(new Vector3(Input.GetAxis("Mouse X") * 0.2f, 0, 0));
                else
                    imgRows[activeImgRowInd].translateX(Input.GetAxis("Mouse X") * screenSizeFactor);

            }



        }
        //------------------------------
        // ---		  !drag==true
        //------------------------------
        else if (!Input.GetMouseButton(0))
        {
            Ray ray = prevCam.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            // The hover preview works only when no button is held.
            if (Physics.Raycast(ray, out hit, 100, (1 << (int)Layers.Preview_NonHit)))
            {
                if (hit.collider.gameObject.GetComponent<PresImagePlane>() != null)
                {

                    // Squared pixel distance; moving more than about 1.4 px restarts the wait, but
                    // only while the preview is not yet showing.
                    if (Vector2.SqrMagnitude(Input.mousePosition - lastMP) > 2)
                    {
                        lastMP = Input.mousePosition;
                        if (mousetime < mouseDelay) mousetime = 0.0f;
                    }
                    else
                        mousetime += Time.deltaTime;

                    if (mousetime < mouseDelay) return;

                    imgPreview.renderer.sharedMaterial.mainTexture = hit.transform.renderer.sharedMaterial.mainTexture;
                    imgPreview.renderer.enabled = true;
                    previewBgr.renderer.enabled = true;

                    // Plane x/z scale keeps the image's aspect ratio; for example, 1.5/1 gives a
                    // 0.3 by 0.2 preview.
                    float ratio = hit.collider.transform.localScale.x / hit.collider.transform.localScale.z;

                    imgPreview.transform.localScale = new Vector3(ratio * 0.2f, 1.0f, 0.2f);

                    // Cancels a pending hide started by the string-based StartCoroutine below,
                    // which is why both use the method name.
                    this.StopCoroutine("hidePrevImg");


                }
                else if (imgPreview.renderer.enabled) this.StartCoroutine("hidePrevImg");

            }

        }

    }



    #region helper
    /// <summary>
    /// Clears the hover preview on the previous target by passing an empty hit and false.
    /// </summary>
    private void resetDragOver()
    {
        if (last_apso != null) last_apso.setDragOver(new RaycastHit(), dragObject, false);
    }
    /// <summary>
    /// Finds the geometry under the cursor and stores the hit in dropHit, apso and lastRayCollID.
    /// Recursion continues the ray 0.0001 past a hit on a transparent texel or a missed sub-part.
    /// shotCount counts only the sub-part retries and stops them at 10. If a continued cast hits
    /// nothing, apso keeps the object found before it.
    /// </summary>
    private void castSymbol(Ray ray, int shotCount)
    {

        if (shotCount >= 10) return;

        if (Physics.Raycast(ray, out dropHit, 3000, hitMask_castSymbol))
        {
            lastRayCollID = -1;
            apso = dropHit.collider.GetComponent<PresenterObject_Geometry>();

            // Hits on objects without PresenterObject_Geometry leave apso null, which Update
            // treats as no drop target.
            if (apso == null) return;

            Vector3 p = dropHit.point;
            if (apso.isRayCollision)
            {
                lastRayCollID = apso.setSymbolToId(ref dropHit, ray);
                // setSymbolToId may clear the hit's collider when the ray missed every sub-part;
                // the cast then goes on past this object, and that cast decides apso.
                if (dropHit.collider == null)
                {
                    shotCount++;
                    castSymbol(new Ray(p + ray.direction.normalized * 0.0001f, ray.direction), shotCount);
                    return;
                }
                else
                    apso = dropHit.collider.GetComponent<PresenterObject_Geometry>();
            }

            //skip, if is same apso and dragFunction == SET_COLOR 
            if (last_apso != apso || dragObject.Function == Functions.SET_COLOR || ignoreDelay == false)

                //skip, if hit alphaColorTexture
                if (apso.P_Material.getAlphaOnUV(dropHit) < 0.2f
                && dragObject.Function != Functions.HIDE_MATERIAL && dragObject.Function != Functions.HIDE_SHADOW)

                    castSymbol(new Ray(p + ray.direction.normalized * 0.0001f, ray.direction), shotCount);
        }
    }
    /// <summary>
    /// hides the Preview window.
    /// </summary>
    IEnumerator hidePrevImg()
    {
        // The preview stays for 0.25 s after leaving a plane and is hidden at end of frame.
        yield return new WaitForSeconds(0.25f);
        yield return new WaitForEndOfFrame();
        imgPreview.renderer.enabled = false;
        previewBgr.renderer.enabled = false;
        // The timer reset waits a further 0.5 s, so an immediate return to a plane needs the full
        // hover delay again.
        yield return new WaitForSeconds(0.5f);
        mousetime = 0f;
    }
    #endregion helper 
    #region setImage
    /// <summary>
    /// getPixelColor from texture at hit.
    /// </summary>
    private Color getPixColorFromHit(RaycastHit hit)
    {
        Texture2D tex = hit.transform.renderer.sharedMaterial.mainTexture as Texture2D;
        pixelUV = hit.textureCoord;
        // UV is scaled to pixel indices; for example, u=0.5 on a 64-wide texture reads column 32.
        // The texture must be a readable Texture2D.
        pixelUV.x *= tex.width;
        pixelUV.y *= tex.height;
        return tex.GetPixel((int)pixelUV.x, (int)pixelUV.y);
    }

    /// <summary>
    /// set colorTable texture.
    /// </summary>
    public Texture2D setColorTable(Vector4 c, Vector2 txCoord)
    {
        // On the first call, the 16 texels are filled with a hue ramp: texel i uses stop i*6/16.
        // For example, i=8 gives 3.0, pure cyan, and i=15 mixes stops 5 and 6. Later calls write c
        // into the single texel at txCoord, for example (0.6, 0.6) gives (2, 2).
        if (ColorTableTex == null)
        {
            ColorTableTex = new Texture2D(4, 4, TextureFormat.RGB24, false);
            ColorTableTex.name = "$$_colorTable";
            // Point filtering keeps each of the 16 entries as a sharp swatch.
            ColorTableTex.filterMode = FilterMode.Point;
            Color[] cArray = new Color[ColorTableTex.width * ColorTableTex.height];

            for (int i = 0; i < cArray.Length; i++)
            {
                float lerpTo = ((float)i / cArray.Length) * (6);
                cArray[i] = Vector4.Lerp(maincolors[(int)Mathf.Floor(lerpTo)], maincolors[(int)Mathf.Ceil(lerpTo)], lerpTo % 1);
            }
            ColorTableTex.SetPixels(cArray);
        }
        else ColorTableTex.SetPixel((int)(txCoord.x * ColorTableTex.width), (int)(txCoord.y * ColorTableTex.height), c);
        ColorTableTex.Apply();
        return ColorTableTex;
    }

    public Color[] getColorTable()
    {
        return ColorTableTex.GetPixels();
    }
    /// <summary>
    /// Overwrites all texels; the spectrum must already exist from the other overload, and cc
    /// should hold 16 colours.
    /// </summary>
    public void setColorTable(Color[] cc)
    {
        ColorTableTex.SetPixels(cc);
        ColorTableTex.Apply();
    }

    /// <summary>
    /// set colorTexture.
    /// </summary>
    public Texture2D setColorTexture(Vector4 c, Vector2 txCoord)
    {
        if (ColorTex == null) ColorTex = new Texture2D(64, 4, TextureFormat.RGB24, false);
        Color[] blackWhite = new Color[]{
            Color.black, Color.white};

        int y = (int)(txCoord.y * ColorTex.height);
        // The cast covers the whole expression: u=0.5 gives (int)(3.5-1)=2, the first of the two
        // hue segments shown when stretched.
        int x = (int)(txCoord.x * (maincolors.Length) - 1);

        //toggle stretch
        if (y == 2 && Input.GetKey(KeyCode.LeftShift)) stretchColor = !stretchColor;
        else stretchColor = false;

        int m = stretchColor ? 2 : maincolors.Length - 1;

        ColorTex.filterMode = FilterMode.Point;
        ColorTex.wrapMode = TextureWrapMode.Clamp;

        Vector4 cout = Vector4.one;


        for (int width_ = ColorTex.width, height_ = ColorTex.height, i = 0; i < width_; i++)
        {
            // i runs from 0 to 63 and is divided by 65, so lerpTo stays below m and Ceil never
            // passes the last hue stop.
            float gl = (float)i / (width_ + 1);
            float lerpTo = i / ((float)(width_ + 1) / m) + (stretchColor ? Mathf.Min(x, maincolors.Length - 3) : 0);
            cout = Vector4.Lerp(maincolors[(int)Mathf.Floor(lerpTo)], maincolors[(int)Mathf.Ceil(lerpTo)], (gl * m) % 1);

            for (int j = 0; j < height_; j++)
            {
                float gl2 = (float)j / height_;
                Vector4 mix1 = new Vector4(gl, gl, gl);
                Color c1 = ColorTex.GetPixel(i, j);

                //black&White
                if (j == 3)
                {
                    if (gl < 0.1f) c1 = Color.black;
                    else if (gl < 0.2f) c1 = Color.white;
                    else c1 = Color.Lerp(blackWhite[0], blackWhite[1], (gl - 0.2f) / 0.8f);
                }
                else if (j == 2)
                    c1 = cout;
                else if (j == 1)
                {
                    float gl3 = (float)System.Math.Round(gl);
                    if (y == 2)
                    {
                        // gl3 selects black for gl below 0.5 and white above. The blend weight
                        // rises from 0 to 1 across each half; for example, gl=0.25 is halfway from
                        // c to black.
                        c1 = Color.Lerp((Color)c, blackWhite[(int)gl3], gl * 2 - gl3);

                    }
                }
                else
                {
                    // Uses the magnitude of all four components including alpha; for example,
                    // opaque red (1,0,0,1) gives about 0.414. The grey is updated only by clicks
                    // on row 1.
                    float intensity = c.magnitude - 1;
                    if (y == 1) gray = new Color(intensity, intensity, intensity);
                    if (y != 0)
                        c1 = Color.Lerp((Color)c, gray, gl);
                }
                ColorTex.SetPixel(i, j, c1);
            }
        }
        ColorTex.Apply(false);
        return ColorTex;
    }
    #endregion setImage
    #region set
    /// <summary>
    /// activates Drag and sets the Drag-Object.
    /// </summary>
    protected void isDrag(GameObject b)
    {
        drag = (b == dragCubeTransform);

        dragCube.GetComponentInChildren(typeof(Renderer)).renderer.enabled = drag;
        moveTrans = b;

        if (DragActive != null
            )
            DragActive(this, new MsgArgs1(new object[] { b != null, b == dragCubeTransform }));
    }
    #endregion set

    #region images
    /// <summary>
    /// adds a texture from Binary file to userimages and creates plane.
    /// </summary>
    internal object addTextureFromBin(object tex)
    {
        return userTextureRow.addItem(tex);
    }

    /// <summary>
    /// removes intern textures from userImages.
    /// </summary>
    internal void removeTexturesFromBin()
    {
        userTextureRow.removeInterntextures();
    }

    /// <summary>
    /// returns texture from userImages dictionary.
    /// </summary>
    internal PRES_Texture2D getTextureFromRow(string filename)
    {
        return userTextureRow.getTextureFromItem(filename);
    }
    #endregion images

    #region createImageRow
    /// <summary>
    /// loads images from assigned folders into texture dictionaries and edit objects.
    /// </summary>
    public void setImgageRow(int row, string folder, bool subdir, Enums.Functions fkt)
    {
        activeImgRowInd = row;
        for (int i = 0; i < imgRows.Length; i++)
        {
            if (i == row)
                this.StartCoroutine(imgRows[i].createImgPlanes(folder, subdir, fkt));
            else
                this.StartCoroutine(imgRows[i].createImgPlanes("", subdir, fkt));
        }
    }
    public void updateCurrImageRow()
    {
        imgRows[activeImgRowInd].updateRow();
    }
    #endregion createImageRow

    internal void setImgSize(object sender, EventArgs args)
    {
        // 2.5 planes per 10 units: for example, 800 px gives a factor of 0.03125, applied to the
        // row container and to scrolling.
        float nPlanes = 2.5f;
        screenSizeFactor = 10 * nPlanes / (float)Screen.height;
        imgScale.transform.localScale = new Vector3(screenSizeFactor, screenSizeFactor, 1f);
        dragCubeTransform.transform.localScale = new Vector3(0.25f, 0.25f, 1f);
    }

    /// <summary>
    /// sets mode to b.
    /// </summary>
    public void enable(bool b)
    {
        // Switches the preview camera with the mode and always reports drag inactive.
        enabled = b;
        if (prevCam) prevCam.enabled = b;
        if (DragActive != null) DragActive(this, new MsgArgs1(new object[] { false }));
    }

    /// <summary>
    /// sets disable.
    /// </summary>
    public void disable(bool b)
    {
        disabled = b;
    }


}
