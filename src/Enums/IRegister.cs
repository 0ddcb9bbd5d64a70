/*
 * Declares shared enums for content kinds, editor functions, combinable UV mapping flags and
 * layers, plus an interface with two IEnumerator-returning license methods and an integer result
 * getter.
 */
using System.Collections;

namespace Enums
{
	public enum ContentTypes {NONE,COLOR,TEXTURE,SYMBOL,P3_FUNCTION};
	public enum Functions{NONE,SET_SYMBOL,SET_COLOR,SET_TEXTURE,SET_SPECIAL,RESET,UNDO,REDO,EDIT_TEXTURE,EDIT_SPECIAL,EDIT_SYMBOL,HIDE_SHADOW,HIDE_MATERIAL,SET_ANIMCOLORS,VIEWPOINTS=10,EDIT_MODE=11,NIGHT_DAY=12};
	/// <summary>
	/// Zero is _uvwLOGO, meaning no flags set; every other value is one bit, so _uvwTOP|MIRROR
	/// gives 66.
	/// </summary>
	[System.Flags]
	public enum UvType {_uvwLOGO=0,_uvwDUPLICATE=1,_uvwTOP=2,_uvwFRONT=4,_uvwCYL=8,_NOSCALE=16,_NOXSCALE=32,MIRROR=64,LOGO_ONLY=128};
  	public enum Layers{Default, TransparentFX, IgnoreRaycast, Intern1,Water, Intern2, Intern3, Intern4, Preview_True, Preview_NonHit, DragCube, Text,RaycheckForZ,WaterReflektion, Terrain, LOD_1, LOD_0, LOD_RenderTexture,Preview_False,Shadow,ScrollPlane,RayCollider, LOD_0_MirrorOnGround};
}
public interface IRegister  {
	
    IEnumerator checkLizense();
    IEnumerator clearLicense();
    int getResult();
}
