/*
 * Holds one symbol's data as rows of floats, one row per mesh instance, and derives Unity
 * positions, rotations and scales from those rows. updateMeshes replaces the rows. The getters
 * read position from indices 0–2, scale from 3–5, a Y angle from 6 and basis vectors from 9–17.
 * removeMirror takes the absolute value of index 3 in every row. destroyPO drops the rows,
 * destroys the PresenterSymbol if there is one and removes the GameObject after 0.1 seconds.
 */
using System.Globalization;
using UnityEngine;
using System;

/// <summary>
/// This script handles the data containted of one Presenter Symbol and the methods asociated with it
/// </summary>
public abstract class APresenterSymbolObject : MonoBehaviour
{
    /// <summary>
    /// getTransformMatrix reads up to index 17, so rows passed to it need at least 18 entries,
    /// while getFloatArray's fallback row has only 7.
    /// </summary>
    protected float[][] floatArray;
    public Matrix4x4[] transforms;
    public int[] mirrorValues;

    protected Vector3[] scaleVecs;
    public bool centredXPivot = false;

	public PresenterSymbol getSymbol() {
		return presenterSymbol;
	}

    protected PresenterSymbol presenterSymbol = null;
    /// <summary>
    /// en-US formatting gives a '.' decimal separator whatever the machine's culture.
    /// </summary>
    protected NumberFormatInfo nfi = (new CultureInfo("en-US", false)).NumberFormat;

    private bool hasRayColl = false;
    public bool HasRayColl
    {
        get { return hasRayColl; }
        set { hasRayColl = value; }
    }
    

    /// <summary>
    /// used for Mirror-Tool
    /// </summary>
    /// <param name="data"></param>
    public virtual void updateMeshes(float[][] data)
    {
        floatArray = data;
    }

    /// <summary>
    /// Merges the different mirror-meshes together
    /// </summary>
    public void removeMirror()
    {
        // floatArray must be set here; before updateMeshes, or after destroyPO sets it to null,
        // this loop throws.
        for (int i = 0; i < floatArray.Length; i++)
        {
            floatArray[i][3] = Math.Abs(floatArray[i][3]);
        }
    }

    public virtual void saveAs(string s) { }

    void start()
    {
    }
	
	public virtual void destroyPO() {
		updateMeshes(null);
		if(presenterSymbol != null)
			presenterSymbol.destroy();
		Destroy(gameObject,0.1f);
	}

    public float[][] getFloatArray()
    {
        // The default of one row of seven zeros is stored, so later calls return the same array.
        if (floatArray==null) {
            floatArray = new float[1][];
            floatArray[0] = new float[7];
        }
        return floatArray;
    }



    //*********  THESE METHODS MAKE IT POSSIBLE TO GET POSITION,ROTATION, etc FROM INDIVIDUAL DATA MESHES ******
    public Matrix4x4 getTransformMatrix(int index)
    {
        return getTransformMatrix(floatArray[index]);
    }

    /// <summary>
    /// The columns are the negated 9–11, then 15–17, the negated 12–14, and the position 0–2. This
    /// is wrapped between a 90° X rotation with scale -1 on every axis and a local rotation of 270°
    /// about X and minus index 6 about Y. Scale stays one here, so callers read it separately from
    /// indices 3–5.
    /// </summary>
    protected Matrix4x4 getTransformMatrix(float[] sdata)
    {
        Matrix4x4 mx = new Matrix4x4();
        mx.SetColumn(0, new Vector3(-sdata[9], -sdata[10], -sdata[11]));
        mx.SetColumn(1, new Vector3(sdata[15], sdata[16], sdata[17]));
        mx.SetColumn(2, new Vector3(-sdata[12], -sdata[13], -sdata[14]));
        mx.SetColumn(3, new Vector4(sdata[0], sdata[1], sdata[2], 1));
        Vector3 scale = Vector3.one;
        return Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(90, 0, 0), Vector3.one*-1) * mx *
                                Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(270, -sdata[6], 0), scale);
    }

    protected Vector3 getPositionFromMatrix(Matrix4x4 mx)
    {
        return new Vector3(mx.m03,mx.m13,mx.m23);
    }

    public int getMirrorValue(Vector3 vs)
    {
        // XOR of the sign bits gives 1 when an odd number of components is negative, for example
        // (-1,1,1) gives 1 and (-1,-1,1) gives 0.
        return (vs.x < 0 ? 1 : 0) ^ (vs.y < 0 ? 1 : 0) ^ (vs.z < 0 ? 1 : 0);
    }

    public Vector3 getScaleFromMatrix(Matrix4x4 mx)
    {
        // If mx is not in transforms, IndexOf returns -1 and the row lookup throws.
        return getScaleFromData(Array.IndexOf(transforms, mx));
    }

    public Vector3 getScaleFromData(int ind)
    {
        return new Vector3(floatArray[ind][3], floatArray[ind][4], floatArray[ind][5]);
    }

    /// <summary>
    /// Same as getScaleFromData but with Y and Z swapped.
    /// </summary>
    public Vector3 getScaleFromDataYZ(int ind)
    {
        return new Vector3(floatArray[ind][3], floatArray[ind][5], floatArray[ind][4]);
    }


    public Quaternion getRotationFromData(int ind)
    {
        Matrix4x4 mx = getTransformMatrix(ind);
        // The rotation is rebuilt from where the matrix sends the forward and up axes, so its
        // translation plays no part.
        return Quaternion.LookRotation(mx.MultiplyVector(Vector3.forward), mx.MultiplyVector(Vector3.up));
    }

    public Vector3 getPositionFromData(int ind)
    {
        return getPositionFromMatrix(getTransformMatrix(ind));
    }

    public Vector3 getPositionFromTransforms(int ind)
    {
        return getPositionFromMatrix(transforms[ind]);
    }

    protected float getYAngle(int ind)
    {
        return -floatArray[ind][6];
    }

    public bool isBiggerThan(Vector3 size, Vector3 vec)
    {
        // Returns true at the first scaleVecs entry that, scaled component-wise by size, is at
        // least vec on every axis. For example, size (2,2,2) with entry (1,1,1) gives (2,2,2);
        // against vec (1,3,1), Max is (2,3,2), so that entry fails.
        for (int i = 0; i < scaleVecs.Length; i++)
        {
            Vector3 newScale = Vector3.Scale(size, scaleVecs[i]);

            if (Vector3.Max(vec, newScale) == newScale)
                return true;
        }

        return false;
    }
}
