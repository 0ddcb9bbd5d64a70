/*
 * Holds the per-mesh state that PresenterSymbol.prepare fills in: name-derived flags, vertex
 * count, animation, cloned mesh, and manipulatedMeshes, which setMeshToID indexes.
 */
using UnityEngine;
using System.Collections;

[RequireComponent (typeof (MeshRenderer), typeof (MeshFilter))]

public class PresenterSymbol_Geometry : PresenterObject_Geometry
{
	public Animation anim;
	public Mesh[] manipulatedMeshes;
	public string attachedScriptName;
	public int vertexCount=0;

	public bool hasCollision=false;
	public bool hasConstZ = false;
	public bool isShadow = false;
	public bool castShadow=true;
	public bool isRay=false;
	public bool isLoD=false;
	public bool isSingle = false;
	public bool forceMirror = false;
	public bool isBillboard = false;

	public Hashtable scaleToMesh = new Hashtable();
}
