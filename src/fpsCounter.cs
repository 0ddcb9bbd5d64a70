/*
 * In the editor only, shows 1 over the smoothed frame time in the GUIText.
 */
using UnityEngine;

public class fpsCounter : MonoBehaviour {

void Start () {

	}

void Update () {	
	if(Application.isEditor)
		((GUIText)GetComponent(typeof(GUIText))).text=(1/Time.smoothDeltaTime).ToString();
	}
}
