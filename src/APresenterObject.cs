/*
 * Keeps a presenter material and texture on a GameObject and pushes them into its renderer's
 * shared material. Setting P_Texture sends the texture through the stored material if one is set.
 * Otherwise it writes the texture straight into the renderer's shared material, creating one from
 * PRES_Material.defaultShader when there is none. The Layer property copies its value onto the
 * GameObject's layer.
 */
using UnityEngine;

/// <summary>
/// Attach this script to all GameObjects that show Presenter Textures and Presenter Materials
/// </summary>
public class APresenterObject : MonoBehaviour
{
    private PRES_Material p_material;
    private PRES_Texture2D p_texture;


    /// <summary>
    /// A non-null value replaces the renderer's shared material with its Base_Material, and null
    /// clears the shared material, so whichever was set last wins.
    /// </summary>
    public virtual PRES_Material P_Material
    {
        set
        {
            p_material = value;
            if (value != null)
            {
                if (renderer != null)
                {
                    renderer.sharedMaterial = p_material.Base_Material;
                }
            }
            else
                renderer.sharedMaterial = null;
        }
        get { return p_material; }
    }


    public PRES_Texture2D P_Texture
    {
        get { return p_texture; }
        set
        {
            p_texture = value;
            if (value != null)
            {
                if (p_material != null)
                    p_material.DnDTexture = value;
                else
                {
                    if (renderer.sharedMaterial == null)
                        renderer.sharedMaterial = new Material(PRES_Material.defaultShader);
                    renderer.sharedMaterial.mainTexture = value.Base_Texture2D;
                }
            }
        }
    }

    /// <summary>
    /// Sets/Gets the GameObject's layer
    /// </summary>
    public Enums.Layers Layer
    {
        set
        {
            // The enum's numeric value is used directly as the Unity layer index.
            layer = value;
            gameObject.layer = (int)value;
        }
        get { return layer; }
    }

    private Enums.Layers layer = Enums.Layers.Default;

}
