/*
 * A scrollable row item that shows one image on a quad in the preview layer and offers it as a
 * SET_TEXTURE drag source. INIT must run after the object is added: it builds the quad, then loads
 * or adopts the texture, then scales the width by the image aspect ratio.
 */
using System;
using System.IO;
using UnityEngine;

public class PresImagePlane : APresenterObject, IPresRowable
{


    private float xsize = 1f;

    public DateTime imgLastWriteTime;
    private PRES_Texture2D.ImageType type;

    protected Material material;


    // Use this for initialization
    void Awake()
    {

        material = gameObject.renderer.sharedMaterial;
        // Lets PresEditmode read a SET_TEXTURE drag object from this plane when it is clicked.
        gameObject.AddComponent<MB_DragNDrop>().INIT(Enums.Functions.SET_TEXTURE);


    }

    public PresImagePlane INIT(PresObjectRow parent, object imgFile)
    {
        //instantiate plane
        initializePlane(parent.gameObject.transform);

        //texture
        initializeTexture(imgFile);

        this.gameObject.AddComponent<MB_showNameOnOver>();

        // Width follows the image aspect ratio and height stays 1; PresEditmode derives the
        // preview size from this x/z ratio.
        xsize = P_Texture.ImgAspectRatio;

        transform.localScale = new Vector3(XSize, 1f, 1f);
        P_Texture.Base_Texture2D.name = "$$_" + P_Texture.Base_Texture2D.name;

        return this;
    }

    protected virtual void initializeTexture(object imgFile)
    {
        // A path string loads the image at size 512; an existing PRES_Texture2D is reused and
        // named after its file. Any other type leaves P_Texture unset.
        if (imgFile.GetType().Equals(typeof(String)))
        {
            string f = (string)imgFile;
            P_Texture = new PRES_Texture2D(f, 512, PRES_Texture2D.ImageType.TEXTURE);

            name = f;
        }
        else if (imgFile.GetType().Equals(typeof(PRES_Texture2D)))
        {
            P_Texture = (PRES_Texture2D)imgFile;
            name = P_Texture.fileName;
        }

        // The write time is recorded only when name is an existing file path.
        if (File.Exists(name)) imgLastWriteTime = File.GetLastWriteTime(name);
    }

    protected virtual void initializePlane(Transform parent)
    {
        transform.parent = parent;
        MeshFilter mf = GetComponent<MeshFilter>();
        // Replaces the material cached in Awake with a new VertexLit material.
        material = new Material(Shader.Find("VertexLit"));       

        // A temporary primitive only supplies the plane mesh for rendering and collision, and is
        // then destroyed.
        GameObject quad = GameObject.CreatePrimitive(PrimitiveType.Plane);
        
        transform.Rotate(90, 180, 0);

        mf.sharedMesh = quad.GetComponent<MeshFilter>().sharedMesh;
        GetComponent<MeshCollider>().sharedMesh = mf.sharedMesh;
        GameObject.DestroyImmediate(quad, true);

        renderer.sharedMaterial = material;
        // Preview_NonHit is the layer PresEditmode raycasts for clicks and hover previews.
        this.gameObject.layer = (int)Enums.Layers.Preview_NonHit;
        this.gameObject.tag = "imgPlane";
    }

    #region getter & setter
    internal void reloadImg()
    {
        // Reloads from the stored name and rescales, since the new image may have a different
        // aspect ratio.
        P_Texture.replaceContent(name);
        xsize = P_Texture.ImgAspectRatio;
        transform.localScale = new Vector3(XSize, 1f, 1f);
    }

 

    public float XSize
    {
        get { return xsize; }
    }

    public float XPosition
    {
        get { return transform.localPosition.x; }
        set { transform.localPosition = new Vector3(value, transform.localPosition.y, transform.localPosition.z); }
    }
    public Transform getTransform()
    {
        return transform;
    }

    public override string ToString()
    {
        return name;
    }

    #endregion getter & setter
    #region IPresRowable members
    public string getName()
    {
        return P_Texture.UniqueId;
    }

    public string getDesciption()
    {
        return Path.GetFileNameWithoutExtension(gameObject.name);
    }

    public object getContent()
    {
        return P_Texture;
    }


    public bool visible
    {
        get { return gameObject.active; }
        set { gameObject.active = value; }
    }

    public bool getTextureFromBin()
    {
        return P_Texture.fromBinfile;
    }

    public bool getUsed()
    {
        return P_Texture.UsedCount > 0;
    }

    public void destroy()
    {
        Debug.Log("DESTROYED  " + name);
        // Frees the texture asset, the material and the object together.
        DestroyImmediate(renderer.sharedMaterial.mainTexture, true);        
        Destroy(material, 0f);
        Destroy(gameObject,0f);
    }

    #endregion IPresRowable members
}
