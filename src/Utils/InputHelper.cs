/*
 * Singleton MonoBehaviour created on a new "Utils" GameObject by the static constructor when the
 * class is first used. Update runs each frame: it ages the double-click timer, clears the forced
 * click flags set during the previous frame, records the squared mouse movement and saves the
 * scene on Ctrl+S. The static queries read this per-frame state.
 */
using UnityEngine;

namespace Utils {
public class InputHelper : MonoBehaviour  {
    
	private static readonly InputHelper instance;

	private Vector3 lastMPos;
	
	static InputHelper() {
		instance=new GameObject("Utils").AddComponent<InputHelper>();
		dblClickTime=0.5f;
		dblClickTimer=dblClickTime;		
		forceVirtClickVal=false;
		forceDblClickVal=false;
		print ("Static constructor - InputHelper");
		}
	
	private InputHelper() {
		print ("normal constructor - InputHelper");
		
		}
	
	public static InputHelper Instance	{
		get
        {return instance;}
    }
	
	void Start() {
		print ("InputHelper inited");
		dblClickTimer=dblClickTime;
		}
	
	void Update() {
		if(dblClickTimer<dblClickTime) dblClickTimer+=Time.deltaTime;
		forceDblClickVal=false;
		forceVirtClickVal=false;
		mouseDistance=(Input.mousePosition-lastMPos).sqrMagnitude;
		lastMPos=Input.mousePosition;
	
		if(Input.GetKey(KeyCode.LeftControl)&&Input.GetKeyDown(KeyCode.S)) 
				Ba_Save_scene.save();
	}

	
	static bool forceVirtClickVal, forceDblClickVal;
	static float dblClickTime, dblClickTimer;
	static float mouseDistance, mousedelayTimer=0;
	
	/// <summary>
	/// A release counts as a double click only while the timer is between 0 and dblClickTime; a
	/// miss sets it to 0 so Update times from this click. With 0.5 s, a release at 0.3 s returns
	/// true.
	/// </summary>
	static bool DblClick {
		get {
			if(dblClickTimer<dblClickTime && dblClickTimer>0) {
				// Pushes the timer to its limit so a third click does not count as another double
				// click.
				dblClickTimer=dblClickTime;
				return true;
				}
			else {
				dblClickTimer=0;
				return false;
				}
			}
		set {
			// True starts timing at 0; false sets 1, past the default 0.5 s window.
			dblClickTimer=value?0:1;
			}
		}

	public static bool isVirtClick() {
		return forceVirtClickVal;	
		}

	public static void forceVirtClick() {
		forceVirtClickVal=true;	
		}
	
	public static bool isDblClick() {
		return (Input.GetMouseButtonUp(0)&&DblClick) || forceDblClickVal;
	}
	
	public static void blockDblClickVal() {
		dblClickTimer=dblClickTime;
		}
	
	public static void forceDblClick() {
		forceDblClickVal=true;	
		}
	
	public static int getMouseDistance() {
		return (int)mouseDistance;
		}
	
	
	/// <summary>
	/// Adds frame time while the squared mouse movement is under 1 and resets on any movement, so
	/// each call in a frame adds time again.
	/// </summary>
	public static bool getMouseDelay(float time) {
		
		if(InputHelper.getMouseDistance()<1) mousedelayTimer+=Time.deltaTime;
		else mousedelayTimer=0;
		return (mousedelayTimer)>time;		
		}
}
}
