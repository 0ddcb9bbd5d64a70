/*
 * When initialize runs, copies the inspector flags onto the PresenterSymbol_Geometry on the same
 * GameObject; without that component nothing changes, and test is not copied.
 */
using UnityEngine;

public class SymbolGeometrieProperties : APresenterSymbolScript {
	
public bool hasCollision=false,hasConstZ=false,isShadow=false,isSingle=false,forceMirror=false,test=false;

public override void initialize() {
		PresenterSymbol_Geometry geometry=this.gameObject.GetComponent<PresenterSymbol_Geometry>();
		
		if(geometry!=null) {
			geometry.isSingle=isSingle;
			geometry.hasConstZ=hasConstZ;
			geometry.hasCollision=hasCollision;
			geometry.isShadow=isShadow;
			geometry.forceMirror=forceMirror;
			}
	}
}
