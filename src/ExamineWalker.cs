/*
 * Runs an orbit-style inspection camera on a CharacterController body. Each frame Update reads
 * keys, mouse buttons and the wheel, yaws the body, pitches the camera's parent pivot and slides
 * the camera along its local z to set the viewing distance, then moves the body. Yaw is held as
 * originalRotation combined with an accumulated rotationX, and releasing a drag folds the sum back
 * into originalRotation. Viewpoint jumps go through the setViewpoint coroutine, which flashes a
 * CamScreenFlash on the camera, refuses overlapping jumps through a static flag, and either snaps
 * or lerps the body. Start has to run before Update, because it caches the controller and the
 * camera.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class ExamineWalker : MonoBehaviour, INavigation
{
    public bool flyMode = true;
    public bool doFlash = true;
    public float flashTime = 0.1f;
    public float flashDelay = 0;
    float sensitivityX = 7F;
    float sensitivityY = 15F;
	#region angles
	float minimumX = -360F;
	float maximumX = 360F;
	float minimumY = -90F;
    float maximumY = 60F;
    #endregion
    public float rotationX = 0F;
    public float rotationY = 0F;
    /// <summary>
    /// Each viewpoint is six numbers, in the order setViewpoint reads them: the body's x, y and z,
    /// its yaw in degrees about up, the pitch stored into rotationY, and the camera's local z
    /// offset from its pivot.
    /// </summary>
    float[][] startVPs = new float[][]{
       new float[] {0,15,5,325,-35,-39},
        new float[] {-19,15,5,330,-27,-54}
    };
    float[][] viewpoints;
    public float projectSpeed = 6;
    public float mouseDensity = 1;
    float gravity = 0;
    Vector3 moveDirection = Vector3.zero;
    bool grounded = false;
    bool isUp = true;
    Vector3 mPosOnDown = Vector3.zero;
        float dblClickCounter = 0;
    int dblSpeed = 1;
    /// <summary>
    /// The applied yaw is originalRotation times an AngleAxis of rotationX. Copying the current
    /// rotation here and zeroing rotationX therefore leaves the view unchanged.
    /// </summary>
    public Quaternion originalRotation;
    CharacterController controller;
    static Camera mainCam;
    float maxdeltatime = 0.0667f;
    float minLodDist = 12;
    float maxLodDist = 33;
    int vpCounter = 0;
	float angle = 0;
	
	/// <summary>
	/// Because this is static, one running viewpoint coroutine blocks jumps on every ExamineWalker,
	/// not only on this one.
	/// </summary>
	static bool inAnim = false;
	public RenderTexture rTex;
	static float camViewAngle = 0.09f;
	static float currLookUp = 0;
	Material material;
	public Shader shader;
	bool doAutoRotate =false, disabled = false;
    public void Start()
    {
        controller = GetComponent<CharacterController>();
        mainCam = GetComponentInChildren<Camera>();
        viewpoints = startVPs;
        if (rigidbody)
            rigidbody.freezeRotation = true;
        rotationX = 0;
        rotationY = 0;
        mainCam = GetComponentInChildren<Camera>();
    }
    /// <summary>
    /// Sets the near LOD distance to 10·i and the far one to 15·i above it. For example, i = 2
    /// gives 20 and 50.
    /// </summary>
    public void setPerformance(int i)
    {
        minLodDist = 10 * i;
        maxLodDist = minLodDist + (i * 15);
    }

    void Update()
    {
		if(disabled)
			return;
        mainCam.farClipPlane = 500;
        if (Input.GetKeyDown(KeyCode.Pause))
			doAutoRotate = !doAutoRotate;

        // Auto-rotation takes over the whole frame and returns before any input is read. Mouse and
        // keys stay inert until Pause is pressed again.
        if (doAutoRotate)
        {
            autoRotate();
            return;
        }

        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(2))
            mPosOnDown = Input.mousePosition;
        Vector3 clickAxis = Input.mousePosition - mPosOnDown;
        // Ending a left drag, or releasing an arrow while holding right Ctrl, folds the
        // accumulated yaw into the base so that later turning starts from the current heading.
        if (Input.GetMouseButtonUp(0 )|| (Input.GetKey(KeyCode.RightControl)&& (Input.GetKeyUp(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.RightArrow))))
        {
            originalRotation = transform.localRotation;
            rotationX = 0;
        }
        Vector3 targ = Vector3.zero;
        bool isArrow = false;
        float modSpeed;
        modSpeed = Input.GetKey(KeyCode.LeftShift) || (Input.GetKey(KeyCode.RightShift)) ? 3 : 1;
		// Double-tap boost. While Vertical is idle the counter grows; after more than 0.5 s idle
		// it is parked at 1 and dblSpeed drops to 1. Pressing Vertical within 0.25 s of releasing
		// it (for example, 0.1 s) raises dblSpeed by one. A press between 0.25 and 0.5 s, or a
		// held key, just zeroes the counter.
		if (Input.GetAxisRaw("Vertical") == 0 && dblClickCounter <= 0.5f)
            dblClickCounter += Time.deltaTime;

        else if (dblClickCounter < 0.25f && dblClickCounter > 0)
		{
		    dblSpeed++;
		    dblClickCounter = 0;
		}
		else if (Input.GetAxisRaw("Vertical") == 0 && dblClickCounter >= 0.25f)
		{
			dblClickCounter = 1;
		    dblSpeed = 1;
		}
        else
            dblClickCounter = 0;
		if(getArrowKeys())
        {
            // With Ctrl held, the arrows turn by one degree per frame (three with Shift) instead
            // of strafing, and up/down still move forward and back.
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                rotationX += Input.GetAxisRaw("Horizontal") * 1 * modSpeed;
                {
						targ += new Vector3(0, 0, Input.GetAxisRaw("Vertical") * modSpeed*dblSpeed);
					}
                }
                else
                {
                    targ += new Vector3(Input.GetAxisRaw("Horizontal") * modSpeed*dblSpeed, 0, Input.GetAxisRaw("Vertical") * modSpeed*dblSpeed);	
                }
            // Unless the left button is held, pitch decays by 10% per frame, so the view levels
            // out while the arrows are in use.
            if (!Input.GetMouseButton(0))
                rotationY *= 0.9f;

            isArrow = true;
        }
        else
        {
                Vector3 avoidCross = new Vector3(Input.GetAxisRaw("Horizontal") * dblSpeed * modSpeed, 0, Input.GetAxisRaw("Vertical") * dblSpeed * modSpeed);	
			// In fly mode, non-arrow axis input is carried from the pitched pivot's space into the
			// body's local space. Forward then follows where the camera looks, including up or
			// down. This needs the camera to have a parent.
			if(flyMode)
		                avoidCross = transform.InverseTransformDirection(mainCam.transform.parent.TransformDirection(avoidCross));
		            targ += avoidCross;
		}
		
        if (Input.GetMouseButton(0))
        {
            rotationX += Input.GetAxis("Mouse X") * 5 * mouseDensity;
            rotationY += Input.GetAxis("Mouse Y") * 3 * mouseDensity;
        }
        // Middle or right drag pans. The pan is opposite to the mouse motion and scaled by 2 plus
        // half the camera distance, so at local z = -10 it moves 7 units per unit of mouse axis.
        // The middle button also pulls the camera 10% closer to the pivot each frame.
        if (Input.GetMouseButton(2) || Input.GetMouseButton(1))
        {
            if (Input.GetMouseButton(2))
                mainCam.transform.localPosition *= 0.9f;
            Vector3 rightDir = new Vector3(-Input.GetAxis("Mouse X"), -Input.GetAxis("Mouse Y"), 0) *
                               (2 + (-mainCam.transform.localPosition.z) / 2);
            // The pan is expressed with the body and pivot rotations snapped to multiples of 90°,
            // then mapped back into body-local space for the TransformDirection below. As a
            // result, panning follows axis-aligned directions.
            targ += Quaternion.Inverse(transform.rotation) * roundRotation(transform.rotation) *
                roundRotation(mainCam.transform.parent.localRotation) * rightDir;
        }
        else
        {
            // Without a pan, movement is divided by the distance plus one (at z = -4 it runs at
            // one fifth). Any movement also draws the camera 10% closer to the pivot each frame.
            targ *= 1/(-mainCam.transform.localPosition.z+1);
            if (targ.sqrMagnitude != 0)
                mainCam.transform.localPosition *= 0.9f;
	   }
	   
        float wheel = Input.GetAxis("Mouse ScrollWheel") * 30*modSpeed;
        mainCam.transform.localPosition += Vector3.forward * wheel;
        // The component-wise minimum with zero keeps every camera offset at or below zero, so the
        // wheel cannot push the camera past the pivot.
        mainCam.transform.localPosition = Vector3.Min(Vector3.zero, mainCam.transform.localPosition);
	        
        // Pitch is limited to −90..60. Yaw is only wrapped once by 360 and kept within ±360.
        rotationY = ClampAngle(rotationY, minimumY, maximumY);
        Quaternion yQuaternion = Quaternion.AngleAxis(rotationY, Vector3.left);
        rotationX = ClampAngle(rotationX, minimumX, maximumX);
        Quaternion xQuaternion = Quaternion.AngleAxis(rotationX, Vector3.up);
        transform.localRotation = originalRotation * xQuaternion;

        moveDirection = transform.TransformDirection(targ);
        moveDirection *= projectSpeed;
        
		// The PageUp and PageDown climb rates replace the vertical component after projectSpeed
		// has been applied. They are 100/30 units per second, or 10 with Shift.
		if (Input.GetKey(KeyCode.PageUp))
		   moveDirection.y = 100 / 30f * modSpeed;
        else if (Input.GetKey(KeyCode.PageDown)) 
    	   moveDirection.y = - 100 / 30f * modSpeed;
    	
        controller.Move(moveDirection * Time.deltaTime);
					// The body gets the yaw and the camera's parent gets the pitch, so moving the
					// body never tilts it.
					mainCam.transform.parent.localRotation = yQuaternion;
			
    }
    public bool getArrowKeys()
    {
        return Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.LeftArrow)
        || Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.RightArrow);
    }

    /// <summary>
    /// Rounds the angles of a vector to the nearest 90 degree values.
    /// works similar to Quaternion.EulerAngles but with rounding.
    /// doesn't automatically normalize the angles of the vectors. 
    /// </summary>
    /// <param name="vec">the vector to be rounded.</param>
    /// <returns>a rounded vector</returns>
    public static Vector3 roundVector(Vector3 vec)
    {
        // Each unit-vector component snaps to ±1 when its square rounds to 1 (a size of about
        // 0.707 or more) and to 0 otherwise, and the original length is then restored. For
        // example, (3,4,0) normalizes to (0.6,0.8,0) and becomes (0,5,0). For (1,1,1) all squares
        // are about 0.33, so the result is zero.
        Vector3 norm = vec.normalized;
        for (int i =0;i<3;i++)
            norm[i] = Mathf.Round(norm[i]*norm[i])*(norm[i]<0?-1:1);
		return norm * vec.magnitude;
    }
    /// <summary>
    /// rounds a quaternion rotation
    /// </summary>
    /// <param name="q">the quaternion to round</param>
    /// <returns>the rounded quaternion</returns>
    public static Quaternion roundRotation(Quaternion q)
    {
        // Snaps each Euler angle of the rotation to a multiple of 90° and rebuilds the quaternion.
        return Quaternion.Euler(roundEuler(q.eulerAngles));
    }
    /// <summary>
    /// Rounds Euler angles
    /// </summary>
    /// <param name="vec">euler angles</param>
    /// <returns>rounded euler angles</returns>
    public static Vector3 roundEuler(Vector3 vec)
    {
		// Divides by 90, rounds, and multiplies back. For the non-negative angles that eulerAngles
		// returns, 130° becomes 90° and 310° becomes 270°. Mathf.Round sends halves to the even
		// integer, so 135° becomes 180°.
		Vector3 norm = vec/90;
        for (int i =0;i<3;i++)
        {
            norm[i] = Mathf.Round(norm[i])*(norm[i]<0?-1:1);
        }
        return norm*90;
    }
    public void autoRotate()
    {
        // Adds 6° per second about up and replaces the local rotation with that pure yaw. It also
        // stores the result as the base yaw used once manual control resumes.
        angle = transform.localEulerAngles.y + 6 * Time.deltaTime;
         
        transform.localRotation = Quaternion.AngleAxis(angle, Vector3.up);
        originalRotation = transform.localRotation;
    }

	
    public void setData(object[] o)
    {

    }
    
    public void setViewpoints(float[][] vp)
    {
        vpCounter = 0;
        viewpoints = vp;
    }

    internal void setFirstViewPoint()
    {
        // Uses the entry at index 1, without animation, so the viewpoint list must hold at least
        // two entries.
        StartCoroutine(setViewpoint(viewpoints[1], false));
    }


    public void setNextViewPoint()
    {
        // The counter advances before use and wraps to 0 after the last entry. The first call
        // after reset or setViewpoints therefore shows index 1.
        if (vpCounter < viewpoints.Length - 1)
            vpCounter++;
        else
            vpCounter = 0;
        StartCoroutine(setViewpoint(viewpoints[vpCounter],true));
    }

    public void setViewpointTo(Transform t)
    {
        setViewpointTo( t,true);
    }

    public void setViewpointTo(Transform t,bool animated)
    {
        // Takes the horizontal direction from this body to t, scales it to length 3 and points it
        // back toward the body. It turns that direction by t's rotation and adds it to t's
        // position. The new yaw, pitch and camera distance are copied from the current view, and
        // the height is raised by 1. If both sit on the same vertical line, the offset is zero.
        Vector3 newPos = (t.TransformDirection((Vector3.Scale(t.position, new Vector3(1, 0, 1)) -
            Vector3.Scale(transform.position, new Vector3(1, 0, 1))).normalized * -3)) + t.position;
        float[] arr = new float[]{newPos.x, newPos.y + 1, newPos.z, transform.localEulerAngles.y,
        rotationY,mainCam.transform.localPosition.z};
        StartCoroutine(setViewpoint(arr, animated));
    }
    private IEnumerator setViewpoint(float[] vp, bool animated)
    {
        // A jump requested while another is still running is dropped, not queued.
        if (inAnim)
            yield break;
        inAnim = true;
        // The flash runs before the move, which waits one frame end, so the jump happens under the
        // flash. The camera must carry a CamScreenFlash.
        if(doFlash)
            mainCam.GetComponent<CamScreenFlash>().flash(1 + flashDelay,flashTime);
        yield return new WaitForEndOfFrame();
		Vector3 newPos = new Vector3(vp[0], vp[1], vp[2]);
        Quaternion newRotX = Quaternion.AngleAxis(vp[3], Vector3.up);
        Vector3 newCamPos = new Vector3(0,0,vp[5]);
			
        originalRotation = newRotX;
        rotationX = 0;
            // The base yaw is replaced at once even in animated mode. Update rebuilds the body
            // rotation from it each frame, so the heading snaps while the position glides. The
            // stored pitch is applied only in the unanimated case.
            mainCam.transform.localEulerAngles = Vector3.zero;
			
        if (!animated)
        {
            transform.position = newPos;
            transform.localRotation = newRotX;
            mainCam.transform.localPosition = newCamPos;
            rotationY = vp[4];
        }
        else
        {
            float lerpTime = 0;
            // lerpTime rises by deltaTime/10 per frame and is applied against the current position,
            // so the approach speeds up. The loop ends within about 0.32 units of the target, or
            // exactly on it once lerpTime reaches 1 after 10 s.
            while ((transform.position - newPos).sqrMagnitude > 0.1f)
            {
                yield return 0;
            lerpTime += Time.deltaTime / 10;
            transform.position = Vector3.Lerp(transform.position, newPos, lerpTime);
            mainCam.transform.localPosition = Vector3.Lerp(mainCam.transform.localPosition, newCamPos, lerpTime);
        }
		}
        inAnim = false;
        yield return new WaitForEndOfFrame();
		// After the move, isUp records whether no collider lies within one unit below the body.
		isUp = !Physics.Raycast(new Ray(transform.position, Vector3.down), 1.0f);
		Debug.Log("isUp "+isUp+" orig "+ transform.position);
    }
	
	internal float[][] getViepoints()
    {
        return viewpoints;
    }

    public Vector3 getPosition()
    {
        return transform.position;
    }
    public void flash()
    {
		mainCam.GetComponent<CamScreenFlash>().flash(1+flashDelay,flashTime);
    }
    public void reset()
    {
        vpCounter = 0;
		// Restores the built-in viewpoints and the counter and levels the camera. The body
		// position and the pivot pitch are left as they are.
		viewpoints = startVPs;
        mainCam.transform.localEulerAngles = Vector3.zero;
    }
	
    public static float ClampAngle(float angle, float min, float max)
    {
        // Wraps only once. For example, 370 becomes 10, and −400 becomes −40, which is then
        // clamped to min.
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
    /// <param name="cam"></param>
    /// <returns>The speed at which to do the dragging</returns>
    private static float setPerspectiveOffCenter(float lookUp, Camera cam)
    {
        // Builds an asymmetric frustum whose near-plane half-width is camViewAngle and whose
        // half-height is that value times height/width, shifted vertically by lookUp/100 and
        // limited to ±0.05. It returns 3 while the shift is under the limit and 0.5 once it is
        // clamped. For example, lookUp 2 gives a shift of 0.02 and returns 3, while lookUp 10 is
        // clamped to 0.05 and returns 0.5.
        float aspect = (float)Screen.height / (float)Screen.width;
        lookUp *= 0.01f;
        lookUp = Mathf.Clamp(lookUp, -0.05f, 0.05f);
        float top = camViewAngle * aspect + lookUp;
        float bottom = -camViewAngle * aspect + lookUp;
        cam.projectionMatrix = PerspectiveOffCenter(-camViewAngle, camViewAngle, bottom, top,
            cam.nearClipPlane, cam.farClipPlane);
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
        // This is the standard glFrustum projection matrix. Left must differ from right, bottom
        // from top, and near from far, or a division by zero occurs.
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
	public Camera getCamera()
	{
		return mainCam;
	}
	
	public object[] getData()
	{
		// Returns the yaw offset, the pitch and the world position, in that order, boxed.
		return new object[] {rotationX,rotationY,getPosition()	};
	}	
}
