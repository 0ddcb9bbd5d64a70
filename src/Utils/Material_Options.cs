/*
 * Keeps at most one material properties menu open: show closes any earlier menu, builds a new one
 * on its own GameObject and runs it. When the menu raises closed, its GameObject is destroyed 0.1
 * s later.
 */
using UnityEngine;


namespace Utils {
public static class Material_Options {
	
	public static Pres_materialPropsMenue menue;
	
	private static GameObject go=null;
	
	public static Pres_materialPropsMenue show(PRES_Material material, string titel, int mode) {
		if(Material_Options.go!=null) closed(null,null);
		Material_Options.go=new GameObject("materialoptions");
		Material_Options.menue=Material_Options.go.AddComponent(typeof(Pres_materialPropsMenue)) as Pres_materialPropsMenue;
		Material_Options.menue.closed+=Material_Options.closed;
		Material_Options.menue.run(material,true,mode,titel);

		return Material_Options.menue;	
		}

	private static void closed(object sender, System.EventArgs a) {
		GameObject.Destroy(go,.1f);
		go=null;
		
	}
	
	}
}
