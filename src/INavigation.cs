/*
 * Declares the camera, enable switch and data exchange a navigation mode provides.
 */
using UnityEngine;

public interface INavigation
{	
	void disable( bool b);
	Camera getCamera();
	void setData(object[] o);
	object[] getData();		
}
