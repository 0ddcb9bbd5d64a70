/*
 * Turns each data row into a viewpoint Vector4, with position in xyz and Y angle in w. It passes
 * the array to the FPSWalker on "First Person Controller". Init must run before updateMeshes,
 * which resends the viewpoints whenever data is non-null.
 */
using UnityEngine;

class PresenterVPObject : APresenterSymbolObject
{
	private FPSWalker walkScript;

	private ValroNo zentrale = ValroNo.getInstance();

	public PresenterVPObject Init(GameObject go, float[][] data)
	{
		walkScript = GameObject.Find("First Person Controller").GetComponent<FPSWalker>();
		floatArray = data;
		setVP(false);
		return this;
	}

	private void setVP(bool update)
	{
		Vector4[] pos = new Vector4[floatArray.Length];
		for (int i = 0; i < floatArray.Length; i++)
		{
			Vector3 vec = getPositionFromData(i);
			pos[i] = new Vector4(vec.x, vec.y, vec.z, getYAngle(i));
		}
		walkScript.setViewpoints(pos);
	}

	public override void updateMeshes(float[][] data)
	{
		base.updateMeshes(data);
		if (data != null) setVP(true);
	}
}
