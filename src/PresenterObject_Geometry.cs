/*
 * A Unity component for geometry that plays a material colour animation, reacts to drag-and-drop
 * edits, and maps hits on a combined mesh to per-instance ids. Start waits while text-only mode is
 * active, plays the clip, rebuilds colour curves from stored values and loads a colour table from
 * a .cAnim file. Clips named NONE_ANIM_NIGHT play only at night and follow the night event until
 * unregisterFromEvents is called. Drag-over and drop forward to P_Material and pause or resume the
 * animation through c_holdAnimForEdit. getId turns a triangle index into an instance id, and
 * setSymbolToId re-casts the ray in that instance's local space.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;
using Utils;
using Enums;
using static MB_DragNDrop;
using System.Collections;
using System.Globalization;

/// <summary>
/// class PresenterObject_Geometry
/// used for simple geometric objects, geometric objects with changing colors and animated geometric objects
/// </summary>
[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]//meshFilter and meshRenderer
public class PresenterObject_Geometry : APresenterObject, IDropable
{
    /// <summary>
    /// Supplies the symbol and the per-instance transforms and scales; it must be set before Start
    /// reaches readAnimColors and before any id method runs.
    /// </summary>
    public APresenterSymbolObject symbolObject;
    /// <summary>
    /// Filled by readAnimColors: each key is a line's first field, each value the rest of that line
    /// parsed as floats.
    /// </summary>
    public Dictionary<string, float[]> animColorDic;

    /// IDropable
    public int instanceCount = 0;
    /// <summary>
    /// Vertex budget of one split mesh; dividing it by refMesh's vertex count gives how many
    /// instances fit in each split, which getId uses as the id offset.
    /// </summary>
    public int maxVertexCount = 65000;
    public Mesh refMesh;

    /// <summary>
    /// Runs as a coroutine: without an animation clip it ends after wrapping the material,
    /// otherwise it waits one frame at a time until the text-only mode ends.
    /// </summary>
    private IEnumerator Start()
    {
        if (P_Material == null)
        {
            P_Material = new PRES_Material(gameObject.renderer.sharedMaterial);
        }

        if (animation != null && animation.clip != null)
        {
            aClip = animation.clip;
        }
        else
            yield break;

        while (Textout.currentMode == Textout.Modes.TEXTONLY)
        {
            yield return 0;
        }

        animation.Play();
        if (P_Material.animColors != null)
            setAnimColors(P_Material.animColors);
        readAnimColors();
        if (animation.name.Contains("NONE_ANIM_NIGHT"))
        {
            StartCoroutine(co_startAnim(ValroNo.isNight));
            ValroNo.setNightEvent += startAnimOnDay;
        }
    }

    /// <summary>
    /// The path uses the symbol name up to its first '&amp;' and falls back to default.cAnim; if
    /// neither file exists, animColorDic keeps its previous value.
    /// </summary>
    private void readAnimColors()
    {   
        string seqPath = ApplicationStatus.DataPath + "/animColorData/";
        string seqName = symbolObject.getSymbol().name.Split('&')[0];
        string filePath = seqPath + seqName + ".cAnim";
        if (!File.Exists(filePath))
            filePath = ApplicationStatus.DataPath + "/animColorData/default.cAnim";
        if (File.Exists(filePath))
        {
            using (StreamReader reader = new StreamReader(filePath))
            {
                animColorDic = new Dictionary<string, float[]>();
                while (!reader.EndOfStream)
                {
                    string s = reader.ReadLine();
                    // A line such as "red;1;0.5" yields the key "red" and the values [1, 0.5],
                    // while a line with only a key yields an empty array; a repeated key makes Add
                    // throw.
                    string[] ss = s.Split(';');
                    float[] ff = new float[ss.Length - 1];
                    for (int i =0; i < ff.Length; i++)
                    {
                        ff[i] = float.Parse(ss[i+1], CultureInfo.InvariantCulture);
                    }
                    animColorDic.Add(ss[0], ff);
                }
            }
        }		

    }

    /// <summary>
    /// ff[0] is the time step and the rest is groups of four r, g, b, a values; for ff = [0.5,
    /// 1,0,0,1, 0,0,1,1] there are (9-1)/4 = 2 groups, giving red keys (0,1), (0.5,0) and a closing
    /// key (1.0,1).
    /// </summary>
    public void setAnimColors(float[] ff)
    {
        P_Material.animColors = ff;
        P_Material.isChanged = true;
        AnimationCurve[] curves = new AnimationCurve[4];
        for (int j = 0; j < curves.Length; j++)
        {
            curves[j] = new AnimationCurve();
            int i = 0;
            while(i < (ff.Length-1)/4)
            {
                curves[j].AddKey(i*ff[0], ff[j+ i*4 +1]);
                i++;
            }
            // The closing key repeats the first group at the end time, so a looping clip returns
            // to its start colour.
            curves[j].AddKey(i*ff[0], ff[j+1]);
        }
        // The curves are written into aClip, which only Start assigns, so this needs an animation
        // clip to be present.
        aClip.SetCurve("", typeof(Material), "_Color.r", curves[0]);
        aClip.SetCurve("", typeof(Material), "_Color.g", curves[1]);
        aClip.SetCurve("", typeof(Material), "_Color.b", curves[2]);
        aClip.SetCurve("", typeof(Material), "_Color.a", curves[3]);
        P_Material.Base_Material.color = new Color(ff[1], ff[2], ff[3]);
    }

    public void unregisterFromEvents()
    {
        ValroNo.setNightEvent -= startAnimOnDay;
    }

    /// <summary>
    /// The first entry of the event's ret array is the night flag.
    /// </summary>
    private void startAnimOnDay(object sender, MsgArgs1 isNight)
    {
        if (animation != null && animation.clip != null)
            StartCoroutine(co_startAnim((bool) isNight.ret[0]));
    }

    /// <summary>
    /// At night the clip plays; by day it is rewound and stopped a frame later, so the parts stay
    /// at their first pose.
    /// </summary>
    private IEnumerator co_startAnim(bool isNight)
    {
        if (isNight)
        {
            animation.Play();
        } else
        {
            animation.Rewind();
            yield return 0;
            animation.Stop();
        }
    }

    private void rewindAnim()
    {
            animation.Rewind();
            animation.Stop();
    }

    //EVENTS TO PRESENTER OBJECT from Editor, EditorMenue etc.



    /// <summary>
    /// lets the client register to holdAnimForEdit
    /// </summary>
    public event holdAnimForEdit_del holdAnimForEdit_event;
    public delegate void holdAnimForEdit_del(bool b);

    /// <summary>
    /// starts the animation on Drag/Drop events(enter/leave)
    /// </summary>
    public void setDragOver(RaycastHit hit, DnDObject dndObject, bool b)
    {
        // Entering (b true) pauses the animation and shows the base material, leaving resumes it;
        // every content type except SYMBOL is then passed to P_Material.
        holdAnimForEdit(!b);
        switch (dndObject.ContentType)
        {
            case ContentTypes.NONE:
                P_Material.setDragOver(hit, dndObject, b);
                break;
            case ContentTypes.COLOR:
                P_Material.setDragOver(hit, dndObject, b);
                break;
            case ContentTypes.TEXTURE:
                P_Material.setDragOver(hit, dndObject, b);
                break;
            case ContentTypes.SYMBOL:
                break;
            default:
                P_Material.setDragOver(hit, dndObject, b);
                break;
        }
        if (symbolObject!= null && symbolObject.getSymbol() != null) symbolObject.getSymbol().updRenderTex();
    }

    /// <summary>
    /// sets the materials/animation after drop
    /// </summary>
    public void setDrop(RaycastHit hit, DnDObject dndObject)
    {
		// The edit material is cleared first; only a P3_FUNCTION drop other than HIDE_SHADOW sets
		// it again.
		EditorMenue.setEditMaterial(null, this);
        switch (dndObject.ContentType)
        {
            case ContentTypes.COLOR:
                P_Material.setDrop(hit, dndObject);
                break;
            case ContentTypes.TEXTURE:
                P_Material.setDrop(hit, dndObject);
                break;
            case ContentTypes.P3_FUNCTION:
                if (symbolObject != null && dndObject.Function == Functions.HIDE_SHADOW)
                {
                    symbolObject.getSymbol().switchShd();
                }
                else
                    EditorMenue.setEditMaterial(P_Material, this);
                P_Material.setDrop(hit, dndObject);
                break;
            default:
                P_Material.setDrop(hit, dndObject);
                break;
        }
        // Each drop ends by resuming the animation, which waits for the material's loop to finish.
        holdAnimForEdit(true);
    }

    /// <summary>
    /// fired from animation on drag and drop events/texture color changing events
    /// reset material to default = stop animation
    /// or the animation runs again when looping option is set
    /// </summary>
    public void holdAnimFromEvent(bool b)
    {
        // Unlike holdAnimForEdit, this does not raise holdAnimForEdit_event.
        StartCoroutine(c_holdAnimForEdit(b));
    }
    private void holdAnimForEdit(bool b)
    {
        if (holdAnimForEdit_event != null)
            holdAnimForEdit_event.Invoke(b);
        StartCoroutine(c_holdAnimForEdit(b));
    }


    /// <summary>
    /// false stops the animation and shows the base material; true waits until the material's loop
    /// finishes before replaying; NONE_ANIM_NIGHT parts then get their day or night state again.
    /// </summary>
    private IEnumerator c_holdAnimForEdit(bool b)
    {
        if (animation != null)
        {
            if (!b)
            {
                animation.Stop();
                gameObject.renderer.material = P_Material.Base_Material;
            }
            else
            {
                while (P_Material.isInLoop)
                {
                    yield return 0;
                }
                animation.Play();
                if (animation.name.Contains("NONE_ANIM_NIGHT"))
                    StartCoroutine(co_startAnim(ValroNo.isNight));
            }
        }
    }

    /// IDropable
    /// these functions are reimplementations for IDropable
    /// used for splitted multiple geometry categories
    public int getId(RaycastHit dropHit)
    {
        // Integer division: with 1000 vertices, 300 triangles and instanceCount 2, the offset is
        // 2*65 = 130, and triangle 750 gives 750/300 = 2, so the id is 132.
        int splitOffset = instanceCount * Mathf.FloorToInt(maxVertexCount / refMesh.vertexCount);
        return Mathf.FloorToInt(dropHit.triangleIndex / (refMesh.triangles.Length / 3)) + splitOffset;
    }

    /// <summary>
    /// Moves the symbol to the instance's mesh and resets its local pose. It then maps the ray
    /// through the inverse instance matrix. It raycasts up to 3000 units against the preview layer
    /// only and writes the hit back into dropHit.
    /// </summary>
    public int setSymbolToId(ref RaycastHit dropHit, Ray ray)
    {
        int id = getId(dropHit);
        symbolObject.getSymbol().setMeshToID(id);

        Matrix4x4 transform = symbolObject.transforms[id];
        symbolObject.getSymbol().transform.localPosition = Vector3.zero;
        symbolObject.getSymbol().transform.localRotation = Quaternion.identity;
        // The sum inside the call reduces to ray.origin, offset afterwards by the symbol's world
        // position.
        Vector3 origin = transform.inverse.MultiplyPoint3x4(dropHit.point + (ray.origin - dropHit.point)) + symbolObject.getSymbol().transform.position;
        Vector3 direction = transform.inverse.MultiplyVector(ray.direction);
        ray = new Ray(origin, direction);
        // The symbol is on the preview layer only for this raycast, so the cast sees nothing else.
        symbolObject.getSymbol().setPreviewLayer(Layers.Preview_True);
        Physics.Raycast(ray, out dropHit, 3000f, 1 << (int)Layers.Preview_True);
        symbolObject.getSymbol().setPreviewLayer(Layers.Preview_False);
        return id;
    }

    public void setSymbolToIDTransform(int id)
    {
        Matrix4x4 transform = symbolObject.transforms[id];
        // The matrix image of the origin is its translation; rotation comes from the transformed
        // forward and up axes.
        symbolObject.getSymbol().transform.position = transform.MultiplyPoint3x4(Vector3.zero);
        symbolObject.getSymbol().transform.rotation = Quaternion.LookRotation(transform.MultiplyVector(Vector3.forward), transform.MultiplyVector(Vector3.up));
    }

    public float getRayCheckY(RaycastHit hit)
    {
        // The mesh depth times the instance's z scale, e.g. bounds z 2 and scale z 1.5 give 3.
        return refMesh.bounds.size.z * symbolObject.getScaleFromData(getId(hit)).z;
    }
    
    public bool isRayCollision = false; //should actively be checked not with collider

    public AnimationClip aClip = null;
}
