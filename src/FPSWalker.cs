/*
 * Walks a first-person body on a CharacterController under gravity. Update turns mouse drags, axis
 * input and the wheel into yaw on the body, pitch on the child camera and a local move, then adds
 * vertical motion from a hover flag. Start registers the walker as
 * Utils.ApplicationStatus.currNav, places the body at the first viewpoint and looks up the BgrCube
 * object. Update calls Start again whenever the static camera is null. Viewpoints are Vector4
 * entries applied by the setViewpoint coroutine, which uses a raycast to decide whether the body
 * hovers or falls, and static fields publish how far the view changed each frame.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class FPSWalker : MonoBehaviour, INavigation
{
    float sensitivityX = 7F;
    float sensitivityY = 15F;
    float minimumX = -360F;
    float maximumX = 360F;
    float minimumY = -90F;
    float maximumY = 60F;
    public float rotationX = 0F;
    public float rotationY = 0F;
    /// <summary>
    /// Each viewpoint is x, y, z for the body position and w for the yaw in degrees about up.
    /// </summary>
    Vector4[] startVPs = new Vector4[]{
        new Vector4(5,0,5,222),
    };
    Vector4[] viewpoints;
    float overallspeed = 6;
    float mouseDensity = 2;
    float gravity = 100;
    Vector3 moveDirection = Vector3.zero;
    bool grounded = false;
    bool isUp = false;
    Vector3 mPosOnDown = Vector3.zero;
        float dblClickCounter = 0;
    int dblSpeed = 1;
    public Quaternion originalRotation;
    CharacterController controller;
    public static Camera mainCam;
    GameObject bgrCube;
	
	float angle = 0;
	
	int vpCounter = 0;
    static float camViewAngle = 0.09f;
    static float currLookUp = 0;
    bool disabled = false;
    /// <summary>
    /// Because this is static, Pause toggles auto-rotation for every FPSWalker at once.
    /// </summary>
    public static bool doAutoRotate = false;
	public static Vector3 camEuler = Vector3.zero;
	public static float sqEuler = 1;
	public static Vector3 camPosition = Vector3.zero;
	public static float sqDist = 1;
    public void Start()
    {
        Debug.Log("start FPSWalker");
        Utils.ApplicationStatus.currNav = this;
        controller = GetComponent<CharacterController>();
        mainCam = GetComponentInChildren<Camera>();
        vpCounter = 0;
        viewpoints = startVPs;
        // Applies viewpoint 0 and leaves the counter at 1, so this also returns the body to the
        // start whenever Start is re-run.
        setNextViewPoint();
        if (rigidbody)
            rigidbody.freezeRotation = true;
        rotationX = 0;
        rotationY = 0;
        bgrCube = GameObject.Find("BgrCube");
    }
	
    void Update()
    {
        Vector3 targ = Vector3.zero;
        float modSpeed = 1;
        // Re-runs the whole Start, which moves the body back to a viewpoint and registers the
        // walker again.
        if (mainCam == null)
            Start();
		if (Input.GetKeyDown(KeyCode.Pause))
			doAutoRotate = !doAutoRotate;
        // Being disabled only stops input. The rotation, gravity and move below still run every
        // frame with zero input.
        if (!disabled)
        {
            if (doAutoRotate)
            {
                // Auto-rotation grows rotationX by 6° per second. The rotation it assigns directly
                // is rebuilt from originalRotation and rotationX further down in the same frame.
                angle = rotationX + 6 * Time.deltaTime;
                rotationX = angle;
                transform.localRotation = Quaternion.AngleAxis(angle, Vector3.up);
            }
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(2))
                mPosOnDown = Input.mousePosition;
            if (Input.GetMouseButtonUp(0) || (Input.GetKey(KeyCode.RightControl)&&(Input.GetKeyUp(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.RightArrow))))
            {
                originalRotation = transform.localRotation;
                rotationX = 0;
            }
            Vector3 clickAxis = Input.mousePosition - mPosOnDown;
            bool isArrow = false; 
            // Shift raises the base speed from 0.3 to 1.3.
            modSpeed = Input.GetKey(KeyCode.LeftShift) || (Input.GetKey(KeyCode.RightShift)) ? 1.3f : 0.3f;

            // Double-tap boost, as in the examine walker but with one 0.5 s window. Re-pressing
            // Vertical within 0.5 s of releasing it raises dblSpeed by one, and idling longer
            // resets it to 1.
            if (Input.GetAxisRaw("Vertical") == 0 && dblClickCounter <= 0.5f)
                dblClickCounter += Time.deltaTime;
            else if (dblClickCounter < 0.5f && dblClickCounter > 0)
            {
                dblSpeed++;
                dblClickCounter = 0;
            }
            else if (Input.GetAxisRaw("Vertical") == 0 && dblClickCounter >= 0.5f)
            {
                dblClickCounter = 1;
                dblSpeed = 1;
            }
            else
                dblClickCounter = 0;
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    
                    rotationX += Input.GetAxisRaw("Horizontal") * 4 * modSpeed;
					targ += new Vector3(0, 0, Input.GetAxisRaw("Vertical") * modSpeed*dblSpeed);
				}
				Vector3 avoidCross = new Vector3(Input.GetAxisRaw("Horizontal") * dblSpeed * modSpeed, 0, Input.GetAxisRaw("Vertical") * dblSpeed * modSpeed);	
				targ += avoidCross;
				
                if (avoidCross.sqrMagnitude != 0)
                {
                    if (Input.GetMouseButton(0))
                    {
                        // While axis keys move the body, a left drag sets the yaw and pitch
                        // absolutely from the drag offset. A 100 px drag right gives 20° of yaw,
                        // and pitch is damped for vertical drags under 50 px.
                        rotationX = clickAxis.x / 5;
                        rotationY = clickAxis.y / 10;
                        if (Mathf.Abs(clickAxis.y) < 50)
                            rotationY *= 0.9f;
                    }
                    isArrow = true;
                }
            }
            if (!isArrow && Input.GetMouseButton(0))
            {
                // With no axis input, a left drag drives: vertical offset divided by 100, limited
                // to ±2, sets forward speed (150 px gives 1.5, 300 px gives 2), and horizontal
                // offset sets the yaw.
                targ += new Vector3(0, 0, Mathf.Clamp(clickAxis.y / 100, -2, 2));
                rotationX = clickAxis.x / 5;
                if (Mathf.Abs(clickAxis.y) > 50)
                    rotationY *= 0.9f;
            }
            else if (Input.GetMouseButton(2))
                targ += new Vector3(-Input.GetAxis("Mouse X"), 0, Input.GetAxis("Mouse Y"));
            // The wheel tilts the pitch by twice its axis value per frame.
            rotationY += Input.GetAxis("Mouse ScrollWheel") / 0.5f;
        }
        rotationY = ClampAngle(rotationY, minimumY, maximumY);
        Quaternion yQuaternion = Quaternion.AngleAxis(rotationY, Vector3.left);
        rotationX = ClampAngle(rotationX, minimumX, maximumX);
        Quaternion xQuaternion = Quaternion.AngleAxis(rotationX, Vector3.up);
        transform.localRotation = originalRotation * xQuaternion;

        moveDirection = transform.TransformDirection(targ);
        moveDirection *= overallspeed;
		// While active, the background object is turned opposite to the body's yaw, so it keeps a
		// fixed heading in the world.
		if (bgrCube.active)
			bgrCube.transform.localRotation = Quaternion.Euler(270,-transform.localEulerAngles.y,0);
			
        // PageUp climbs and enters hover, where vertical motion is 0. PageDown leaves hover, and
        // the body then falls at 10 units a second.
        if (Input.GetKey(KeyCode.PageUp))
        {
            moveDirection.y = 10 * modSpeed;
            isUp = true;
        }
        else if (isUp)
            moveDirection.y = 0;
        if (Input.GetKeyDown(KeyCode.PageDown))
            isUp = false;
        if (!isUp)
            moveDirection.y -= 10;
        controller.Move(moveDirection * Time.deltaTime);
        mainCam.transform.localRotation = yQuaternion ;
        // Publishes the body's yaw alone, as a rotation matrix, to every shader through a global
        // property.
        Shader.SetGlobalMatrix("_CAM_ROTATION_MATRIX", Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, transform.eulerAngles.y, 0), Vector3.one));
        
		// These two fields hold the squared change in position and in Euler angles since the last
		// frame. Euler angles wrap, so turning from 359° to 1° reads as a large change.
		sqDist = (camPosition - transform.position).sqrMagnitude;
		camPosition = transform.position;
		sqEuler = (camEuler - transform.eulerAngles).sqrMagnitude;
		camEuler = transform.eulerAngles;
    }

    public void setViewpoints(Vector4[] vp)
    {
        vpCounter = 0;
        viewpoints = vp;
    }

    public void setFirstViewPoint()
    {
        vpCounter = 0;
        StartCoroutine(setViewpoint());
    }
    public void setNextViewPoint()
    {
        
        StartCoroutine(setViewpoint());
    }
    private IEnumerator setViewpoint()
    {
        mainCam.transform.localEulerAngles = Vector3.zero;
        Vector4 newPos = viewpoints[vpCounter];
        transform.position = new Vector3(newPos.x, newPos.y + 0.1f, newPos.z);
        // Yaw comes from w, and it becomes the base rotation with rotationX cleared, so the next
        // Update keeps that heading.
        transform.localRotation = Quaternion.AngleAxis(newPos.w, Vector3.up);
        originalRotation = transform.localRotation;
        rotationX = 0;
        yield return new WaitForEndOfFrame();
        // Once the move has settled, the body hovers if no collider lies within 1.5 units below
        // it. Otherwise it falls.
        isUp = !Physics.Raycast(new Ray(transform.position, Vector3.down), 1.5f);
		Debug.Log("isUp "+isUp+" orig "+ transform.position);
        // Advances after use, so setNextViewPoint shows the current index (setFirstViewPoint
        // index 0) and then steps, wrapping to 0. An empty list throws.
        vpCounter = (vpCounter < viewpoints.Length - 1)?vpCounter + 1:0;
			// Setting both change values to 1 marks the jump as motion for whatever reads them.
			sqDist = 1;
			sqEuler = 1;
    }

    internal Vector4[] getViepoints()
    {
        return viewpoints;
    }

    public Vector3 getPosition()
    {
        return transform.position;
    }
    
    public void reset()
    {
        vpCounter = 0;
		viewpoints = startVPs;
        mainCam.transform.localEulerAngles = Vector3.zero;
    }
    public static float ClampAngle(float angle, float min, float max)
    {
        if (angle < -360F)
            angle += 360F;
        if (angle > 360F)
            angle -= 360F;
        return Mathf.Clamp(angle, min, max);
    }

    /// <summary>
    /// sets the off center matrix for perspective
    /// </summary>
    /// <param name="lookUp"></param>
    private static float setPerspectiveOffCenter(float lookUp)
    {
        // Uses the static camera, so it must have been found by Start first. The frustum and
        // return value match the examine walker's version.
        float aspect = (float)Screen.height / (float)Screen.width;
        lookUp *=.01f ;
        lookUp = Mathf.Clamp(lookUp, -0.05f, 0.05f);
        float top = camViewAngle * aspect + lookUp;
        float bottom = -camViewAngle * aspect + lookUp;
        mainCam.projectionMatrix = PerspectiveOffCenter(-camViewAngle, camViewAngle, bottom, top,
            mainCam.nearClipPlane, mainCam.farClipPlane);

        return (Mathf.Abs(lookUp) < 0.05 ? 3 : 0.5f);
    }
    /// <summary>
    /// builds an off center perspective projection matrix
    /// </summary>
    /// <param name="left"></param>
    /// <param name="right"></param>
    /// <param name="bottom"></param>
    /// <param name="top"></param>
    /// <param name="near"></param>
    /// <param name="far"></param>
    /// <returns></returns>
    private static Matrix4x4 PerspectiveOffCenter(float left, float right, float bottom, float top, float near, float far)
    {
        // This is the standard glFrustum projection matrix. Equal left and right, bottom and top,
        // or near and far values divide by zero.
        float x = (2.0F * near) / (right - left);
        float y = (2.0F * near) / (top - bottom);
        float a = (right + left) / (right - left);
        float b = (top + bottom) / (top - bottom);
        float c = -(far + near) / (far - near);
        float d = -(2.0F * far * near) / (far - near);
        float e = -1.0F;
        Matrix4x4 m = new Matrix4x4();
        m[0, 0] = x; m[0, 1] = 0; m[0, 2] = a; m[0, 3] = 0;
        m[1, 0] = 0; m[1, 1] = y; m[1, 2] = b; m[1, 3] = 0;
        m[2, 0] = 0; m[2, 1] = 0; m[2, 2] = c; m[2, 3] = d;
        m[3, 0] = 0; m[3, 1] = 0; m[3, 2] = e; m[3, 3] = 0;
        return m;
    }

    public void disable(bool b)
    {
        disabled = b;
    }
	
	public object[] getData()
	{
		return new object[] {rotationX,rotationY,getPosition()	};
	}	
	
	public Camera getCamera()
	{
		return mainCam;
	}
	
	public void setData(object[] o)
	{
		// A null array is ignored, and a non-string first element does nothing. The string "reset"
		// re-runs Start, which returns to the built-in list's first viewpoint, and any other
		// string steps to the next viewpoint. An empty array throws on the index.
		if(o==null)
			return;
		if(o[0].GetType()==typeof(string))
		{
		switch((string)o[0])
			{
			case "reset":
				Start();
			break;
			default:
			setNextViewPoint();
			break;
			}
		}
	}	
}
