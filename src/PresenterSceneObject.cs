/*
 * Clones a template object once per data row and places each clone from its row, hiding all clones
 * when the data is null. Init first fixes shaders and colliders on the template, so the clones
 * inherit them, and then destroys the template. destroyPO removes the clones and itself after a
 * short delay.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class PresenterSceneObject : APresenterSymbolObject
{
    private GameObject[] sceneGo;
    private GameObject go;
/// <summary>
/// Matching clones are pinned to the origin and keep only their x rotation.
/// </summary>
private Regex noTrans = new Regex(@"\bSC_KGS|\bSC_KONFZ_I");

    public PresenterSceneObject Init(GameObject go, float[][] data)
    {
        floatArray = data;
        sceneGo = new GameObject[data.Length];

        Component[] ff = go.GetComponentsInChildren(typeof(MeshFilter));
        foreach(MeshFilter f in ff)
        {
            // Outside the editor, meshes lacking both a collider and an animation get a
            // MeshCollider so they can be hit.
            if (!ValroNo.isEditor() && f.collider == null && f.animation == null)
                f.gameObject.AddComponent<MeshCollider>();
            for (int i = 0; i < f.renderer.sharedMaterials.Length; i++)
            {
                Material mat = f.renderer.sharedMaterials[i];
                if (mat == null)
                    continue;
                // Two known shader names are remapped, names that no longer resolve fall back to
                // the default shader, and the rest are re-resolved by name.
                if (mat.shader.name == "Presenter_3/Default")//too set shaders of exported objects again
                    mat.shader = Shader.Find("Presenter_System/Diffuse");
                else if (mat.shader.name == "FX/Water")//too set shadder of exported water 
                    mat.shader = Shader.Find("Presenter/FX/Water");
                else if (Shader.Find(mat.shader.name) == null)
                    mat.shader = PRES_Material.defaultShader;
                else
                    mat.shader = Shader.Find(mat.shader.name);

            }
        }

        for (int i = 0; i < data.Length; i++)
        {
            sceneGo[i] = Instantiate(go) as GameObject;
            sceneGo[i].name = go.name + i;
            setTransform(i);
        }
        DestroyImmediate(go, true);
        return this;
    }
    //scene objects visibility -> floatArray == null -> invisible
    public override void updateMeshes(float[][] data)
    {
        base.updateMeshes(data);
        // Null data hides every clone; a visible SC_FAH_GEL clone hides the Ground renderer.
        bool isOn = (data == null) ? false : true;
        for (int i = 0; i < sceneGo.Length; i++)
        {
            if (sceneGo[i].name.StartsWith("SC_FAH_GEL"))
                GameObject.Find("Ground").renderer.enabled = !isOn;
            sceneGo[i].SetActiveRecursively(isOn);
            if (isOn)
                setTransform(i);
        }
    }

    private void setTransform(int i)
    { 
        // TER_DORINTH clones keep their pose untouched.
        if (sceneGo[i].name.StartsWith("TER_DORINTH"))
            return;
        if (noTrans.IsMatch(sceneGo[i].name))
        {
            sceneGo[i].transform.position = Vector3.zero;
            sceneGo[i].transform.localRotation = Quaternion.Euler(new Vector3(sceneGo[i].transform.eulerAngles.x, 0f, 0f));
        }
        else
        {

        sceneGo[i].transform.localPosition = getPositionFromData(i);
            sceneGo[i].transform.localRotation = Quaternion.Euler(new Vector3(sceneGo[i].transform.eulerAngles.x, getYAngle(i), 0f));
            Vector3 scale = getScaleFromData(i);
            // Data z becomes height y, so a scale of (1,2,3) is applied as (1,3,2).
            sceneGo[i].transform.localScale = new Vector3(scale.x, scale.z, scale.y);
        }
        if (sceneGo[i].name.StartsWith("SC_FAH_GEL"))
            GameObject.Find("Ground").renderer.enabled = false;
    }

    public override void destroyPO()
    {
        for(int i = 0; i < sceneGo.Length; i++){
            // Clones and this object go after 0.3 seconds.
            Destroy(sceneGo[i], 0.3f);
        }
        Destroy(gameObject, 0.3f);
    }
}
