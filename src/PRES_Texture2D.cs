using System;
using System.Text.RegularExpressions;
using System.IO;
using UnityEngine;

/// <summary>
/// Presentator specific wrapper around Unity.Texture2D
/// 
/// String ImageData filname and modifytime, i.e. filename@lws:3232133455
/// Image data is saved this way to achieve an unique id for the texture 
/// that includes time information to check changed content
/// </summary>

public class PRES_Texture2D : WRAPPER_Texture2D {
    public enum ImageType { NONE, TEXTURE, LOGO, SKYBOX, BUMP };

    public Ba_Settings settings = new Ba_Settings();

    public ImageType imageType = ImageType.NONE;

    public Enums.Functions lastdropFkt = Enums.Functions.NONE;

    private float imgAspectRatio = 1f;
    private bool hasMipmap = true;
    
    public String fileName = "NONE";

    public Boolean fromBinfile = false;

    public Boolean originalFileExist = false;

    private int maxSize = 512;

    private Byte[] imgDataBytes=new byte[0];

    private TextureFormat currFormat = TextureFormat.ARGB32;

    /// <summary>
    /// Default id, used until a file or saved settings supply one. The GUID keeps unloaded
    /// instances from sharing an id.
    /// </summary>
    private String uniqueId="none"+filenameSeparator[0]+Guid.NewGuid();

    private int usedCount=0;

    /// <summary>
    /// Separator between the file name and the change stamp in ids. It is also used to split a
    /// stored id back into its file name.
    /// </summary>
    public static String[] filenameSeparator = {"@lwt:"};

    public FileInfo fiOrig=null;
    
    /// <summary>
    /// File names matching these words keep their loaded size and format and get no edge alpha, so
    /// wide images are not shrunk.
    /// </summary>
    private Regex noOptimize = new Regex("billboard|hintergrund|background|panorama|fullsky");

    /// <summary>
    /// Set by checkFirstLine and read by setAlpha, so the check must run first.
    /// </summary>
    bool firstLineEquals = true;

    Vector4 firstPixel = Vector4.one;

// properties
    /// <summary>
    /// get/set image aspect ratio as recalculated at rescale to PoT 
    /// </summary>
    public float ImgAspectRatio { get { return imgAspectRatio; } set { imgAspectRatio=value; } }
    
    /// <summary>
    /// Nice, unique id consisting of filename and modifytime information.
    /// Used to check for changes on file
    /// </summary>
    public String UniqueId { get { return uniqueId; } }

    /// <summary>
    /// times the instance is used in the current material
    /// </summary>
    public int UsedCount { get { return usedCount; } set {usedCount=value;} }


    /// <summary>
    /// Blank texture: a 4x4 image filled with white, applied so it can be used at once.
    /// </summary>
    public PRES_Texture2D() : base(4,4,TextureFormat.ARGB32, false){

        name="prestexture";

        Color[] cc=new Color[16];
        for (int i=0;i<cc.Length;i++)
            cc[i]=Color.white;
        SetPixels(cc);
        Apply();
    }


	/// <summary>
	/// The id is the name plus the PNG byte length. For example, 2048 bytes gives "name@lwt:2048",
	/// so a texture with the same name and size gets the same id.
	/// </summary>
	public PRES_Texture2D(Texture2D tex) : base(4,4,TextureFormat.ARGB32, false){

        imgDataBytes=tex.EncodeToPNG();

        name=tex.name;
        fileName=tex.name;
        uniqueId=fileName + filenameSeparator[0]+ imgDataBytes.Length.ToString();
        setImageData();
	}

    /// <summary>
    /// Loads the file right away. The size caps the image side when it is rescaled.
    /// </summary>
    public PRES_Texture2D(String filename, int size, ImageType type) : base(4,4,TextureFormat.ARGB32, true) {

        maxSize=size;

        fileName=filename;
        name=filename;
        imageType=type;
        wrapMode=TextureWrapMode.Repeat;
        hasMipmap=true;

        downloadImg(filename);
	}


    /// <summary>
    /// Fill settings table with the texture's state
    /// </summary>
    public Ba_Settings getSettings() {
        // Only slots 0 to 3 are filled; the other four stay null, and setSettings skips them.
        settings.settingsTable=new object[8][];
        settings.settingsTable[0]=new object[] {"lastFkt", lastdropFkt};
        settings.settingsTable[1]=new object[] {"uniqueID", uniqueId};
        settings.settingsTable[2]=new object[] {"texType", imageType.ToString()};
        settings.settingsTable[3]=new object[] {"origData", imgDataBytes};
        return settings;
    }

    /// <summary>
    /// Restore the texture's state from stream.
    /// Image is reloaded from file if the file is unchanged, otherwise the stored data is used
    /// </summary>
    public void setSettings(BinaryReader br) {
        settings.readFromStream(br);

        for (int i=0; i<settings.settingsTable.Length; i++) {
            if (settings.settingsTable[i]==null)
                continue;

            switch ((String)settings.settingsTable[i][0]) {
                case "lastFkt":
                    lastdropFkt=(Enums.Functions)settings.settingsTable[i][1];
                    break;
                case "uniqueID":
                    uniqueId=(String)settings.settingsTable[i][1];
                    // The file name is taken from the stored id, so "lastFkt" and "uniqueID"
                    // entries must come before "origData" for the check below to use the right
                    // name.
                    fileName=uniqueId.Split(filenameSeparator, StringSplitOptions.None)[0];
                    break;
                case "origData":
                    // If the file still has the same change time, it is reloaded from disk;
                    // otherwise the image bytes stored with the settings are used instead.
                    if (getUniqueID(fileName)==uniqueId) {
                        downloadImg(fileName);
                    } else {
                        imgDataBytes=(Byte[])settings.settingsTable[i][1];
                        setImageData();
                        fromBinfile=true;
                    }
                    break;
                case "texType":
                    // Parsing ignores case. A name not in ImageType throws.
                    imageType=(ImageType)Enum.Parse(typeof(ImageType), (String)settings.settingsTable[i][1], true);
                    break;
                case "texscale1":
                    break;
            }
        }
    }


    /// <summary>
    /// Set texture quality
    /// 
    /// </summary>
    /// <param name="q">q=0 is good, q=1 is high, q=any should be brilliant</param>
	public void setQuality(int q) {

        switch (q) {
            case 0:
                anisoLevel=0;
                filterMode=FilterMode.Bilinear;
                break;
            case 1:
                anisoLevel=5;
                filterMode=FilterMode.Trilinear;
                break;
            default:
                anisoLevel=9;
                filterMode=FilterMode.Trilinear;
                break;
        }
	}

    /// <summary>
    /// Set Format and hasMipmap status
    /// </summary>
    public void setTexProps(TextureFormat format, bool mipmap) {
        hasMipmap=mipmap;
        // The content is saved as PNG before resizing, because Resize discards the pixels; it is
        // then loaded back in.
        Byte[] data=EncodeToPNG();
        Resize(width,height,format,mipmap);
        LoadImage(data);
    }

    /// <summary>
    /// Download image from file to GPU, fix size if necessary
    /// </summary>
    private void downloadImg(String filename){

        //only works with filename loaded from csv like: e.g. filename.png@lwt:34535523
        //fullfills a security mechanism: check for file change since last execution
        uniqueId=getUniqueID(filename);

        // A missing file is not read, so the texture stays blank.
        if (File.Exists(filename)) {
            name=filename;
            imgDataBytes=File.ReadAllBytes(filename);
            setImageData();
        }
    }

    /// <summary>
    /// Load image to GPU and resize to PoT if necessary
    /// 
    /// It is assumed that imgData is filled with data from file
    /// </summary>
    private void setImageData(){

        LoadImage(imgDataBytes);
        
        // The ratio is taken from the loaded size before any rescale. For example, 1000x250 gives
        // 4.
        imgAspectRatio=(float)width/height;

        resizeToPoT_alpha(maxSize, 1, hasMipmap);
        setQuality(1);
    }
    

    /// <summary>
    /// Compose difference id from filename+separator+lastWritetime
    /// </summary>
    /// <returns>difference id from filename+separator+lastWritetime</returns>
    public static String getUniqueID(String fname) {
        // The change time in ticks makes the id differ after every write to the file.
        if (File.Exists(fname))
            return fname+filenameSeparator[0]+ new FileInfo(fname).LastWriteTime.Ticks.ToString();
        else
            return "none"+filenameSeparator[0]+"0";
    }

    /// <summary>
    /// Attention!!! orgiginal texture will not be destroyed
    /// </summary>
    public void replaceContent(String filéname) {
        fileName=filéname;
        downloadImg(filéname);
    }

    /// <summary>
    /// Resize texture to properties of original images, to maintain correct aspect ratio
    /// Do not destroy original texture2D.
    /// 
    /// Looks cheesy, but does its job
    /// </summary>
    private void resizeToPoT_alpha(int max, int algo, bool mipmap) {

        // Only RGB24 and ARGB32 textures are touched; other formats keep their loaded size and get
        // no edge alpha.
        if ((format!=TextureFormat.RGB24 && format != TextureFormat.ARGB32) || noOptimize.IsMatch(fileName.ToLower()))
            return;


        checkFirstLine();


        // A side is a power of two exactly when n & (n-1) is 0. Only images with a side that is
        // not a power of two, or that is above max, are rescaled.
        if ((height & (height-1))!=0 || (width & (width-1))!=0 || (width >max || height >max)) {

            // SpecialHandling for panorama Textures with wide aspect ratios

            if (imgAspectRatio > 4 )
                max = 2048;

            if (width>max || height>max)
                Debug.Log("rescaleTexture " + name +"  " +Math.Max(width, height));

            int targetWidth=Mathf.Min(max, Mathf.ClosestPowerOfTwo(width));
            int targetHeight=Mathf.Min(max, Mathf.ClosestPowerOfTwo(height));

            // The longer side is derived from the shorter one through the ratio. For example,
            // 1000x250 has ratio 4, so the height becomes 256 and the width becomes min(512, 1024)
            // = 512.
            if (imgAspectRatio>1)
                targetWidth=Mathf.Min(max, Mathf.ClosestPowerOfTwo(Mathf.RoundToInt(targetHeight*imgAspectRatio)));
            else
                targetHeight=Mathf.Min(max, Mathf.ClosestPowerOfTwo(Mathf.RoundToInt(targetWidth*(1/imgAspectRatio))));

            // A copy of the source is kept, because Resize below discards the pixels that are
            // interpolated from.
            Texture2D src = (Texture2D) Instantiate(Base_Texture2D, Vector3.zero, Quaternion.identity);


            Resize(targetWidth,targetHeight, TextureFormat.ARGB32,hasMipmap);

            //algo 1: Bilinear-Interpolation
            if (algo==1) {

                float px, py, mx, my, cx, cy;
                int imx, imy, ipx, ipy;
                Color p11, p12, p21, p22;
                float r, g, b, a;

                float xFactor=(float)src.width/width ;
                float yFactor=(float)src.height/height ;

                for (int x=0; x<width; ++x ) {
                    for (int y = 0; y < height; ++y) {

                        ipx=(int)Mathf.Floor(x*xFactor);
                        ipy=(int)Mathf.Floor(y*yFactor);

                        // At the last row or column the neighbour is clamped to the same pixel so
                        // reads stay in bounds.
                        imx = ipx+1; if (imx>=src.width) imx=ipx;
                        imy = ipy+1; if (imy>=src.height) imy=ipy;

                        //weights

                        px=x * xFactor-ipx;
                        py=y * yFactor-ipy;

                        mx=1f-px;
                        my=1f-py;

                        //interpolation points from source-image
                        p11=src.GetPixel(ipx, ipy);
                        p12=src.GetPixel(imx, ipy);
                        p21=src.GetPixel(ipx, imy);
                        p22=src.GetPixel(imx, imy);

                        cx=mx * p11.b + px * p12.b ;
                        cy=mx * p21.b + px * p22.b;
                        b=my*cx+py*cy ;
                        
                        cx=mx * p11.g + px * p12.g ;
                        cy=mx * p21.g + px * p22.g;
                        g=my*cx+py*cy ;

                        cx=mx * p11.r + px * p12.r ;
                        cy=mx * p21.r + px * p22.r;
                        r=my*cx+py*cy ;


                        cx=mx * p11.a + px * p12.a ;
                        cy=mx * p21.a + px * p22.a;
                        a=my*cx+py*cy ;

                        SetPixel(x,y,new Color(r,g,b,a));
                    }
                }
                Apply(true);
            } else
                Debug.Log("not implemented");

            // The temporary copy is destroyed here. Skipping this would leak one texture per
            // rescale.
            DestroyImmediate(src, true);
        } else {
            setTexProps(format, mipmap);
        }
        setAlpha();
    }

    void checkFirstLine() {
        
      firstPixel=GetPixel(0,height-1);
      Color[] firstline=GetPixels(0, height-1, width, 1);


      int differentCnt=0;
        for (int i=0; i<firstline.Length; i++) {
            if (((Vector4)(firstline[i])-firstPixel).sqrMagnitude>0.0001)
                differentCnt++;
        }
        // The top row counts as uniform when fewer than 20% of its pixels differ from the first
        // one.
        firstLineEquals=((float)differentCnt/ (float)firstline.Length)<0.2f;

    }


   private  void  setAlpha() {

       if (firstLineEquals) {
           Color[] cc;
            for (int mip = 0; mip < mipmapCount; mip++) {
                cc=GetPixels(mip);

                for (int i=0; i<cc.Length; i++) {
                    // Any pixel that is already not fully opaque aborts the whole pass, and mip
                    // levels written so far are not applied.
                    if (cc[i].a!=1.0f) {
                        return;
                    }

                    if (Mathf.Abs(Vector3.Angle(((Vector4) cc[i]).normalized,((Vector4) firstPixel).normalized)) <  20f                            //tested interval for test fragment
                            && Mathf.Abs(((Vector4)cc[i]).magnitude - firstPixel.magnitude) < 0.4f)
                        cc[i].a = Mathf.Abs(((Vector4)cc[i]).magnitude - firstPixel.magnitude) / 0.4f;                          //tested interval for test fragment
                }
                SetPixels(cc, mip);
            }
            Apply(true);
        }
    }

    private  void  setAlpha(ref Color[] cc) {
        
            for (int i=0; i<cc.Length; i++) {
                cc[i].a=0.0f;
            }
        }

}
