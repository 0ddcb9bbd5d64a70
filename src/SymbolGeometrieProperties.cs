using UnityEngine;

/// <summary>
/// Copies the inspector flags to the geometry symbol of the same object, if it has one.
/// </summary>
public class SymbolGeometrieProperties : APresenterSymbolScript {
	
public bool hasCollision=false,hasConstZ=false,isShadow=false,isSingle=false,forceMirror=false,test=false;

public override void initialize() {
		PresenterSymbol_Geometry sea2d=this.gameObject.GetComponent<PresenterSymbol_Geometry>();
		
		if(sea2d!=null) {
			sea2d.isSingle=isSingle;
			sea2d.hasConstZ=hasConstZ;
			sea2d.hasCollision=hasCollision;
			sea2d.isShadow=isShadow;
			sea2d.forceMirror=forceMirror;
			}
	}
}
