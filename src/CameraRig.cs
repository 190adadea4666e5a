/*
 * Third-person follow camera for `target`. Each LateUpdate builds a pivot above the target and
 * blends between near and far distance and side offset using target_blend. It applies mouse
 * rotation with clamped pitch, places the camera behind the pivot and pulls it in front of
 * obstacles. It then raycasts ahead to find the aim point served through iCharacterCamera. OnGUI
 * fades a centered crosshair in by the same blend.
 */
using UnityEngine;
using CharacterSystem;

public class CameraRig : MonoBehaviour, iCharacterCamera {
	
	public static CameraRig m_singleton;
	
	public Camera _cam;
	
	public Transform target;
	
	public	Transform m_target;
	
	public float dist1;
	public float dist2;
	/// <summary>
	/// Also used as crosshair alpha; Lerp clamps it to 0..1, e.g. 0.5 with dist1 4 and dist2 2
	/// gives distance 3.
	/// </summary>
	public float target_blend=0f;
	public float target_height;
	public float horizontal_offset=0f;
	
	public LayerMask mask;
	public	string RotationButton;
	
	float rotationY = 0F;
    float rotationX = 0F;
	public bool enableRotation = true;
    public float sensitivityX = 15F;
    public float sensitivityY = 15F;
    public float minimumX = -360F;
    public float maximumX = 360F;
    public float minimumY = -60F;
    public float maximumY = 60F;
	
	public LayerMask aim_mask;
	
	public Vector3 lookpoint;

	Ray ray;
	RaycastHit rhit;
	Camera cam;

	Vector3 targetpos;
	float dist;

	
	public Texture2D aimcross;
	public float aimcross_size;
	
	void Awake()
	{
		m_singleton = this;
		_cam = GetComponent<Camera>();
	}

	void LateUpdate () 
	{    
		
		if (target==null) 
		{
			return;
		}
		targetpos = target.position 
			+ Vector3.up*target_height
				+ transform.right*horizontal_offset * target_blend;
		
		dist = Mathf.Lerp(dist1,dist2,target_blend);
		
		// Raw axis delta times sensitivity is added per frame with no Time.deltaTime scaling.
		rotationX = ETCInput.GetAxis("Mouse X") * sensitivityX;
        rotationY = ETCInput.GetAxis("Mouse Y") * sensitivityY;

		if (enableRotation)
		{
			transform.localEulerAngles += new Vector3(-rotationY, rotationX, 0);

			Vector3 angles = transform.localEulerAngles;
			// localEulerAngles reports 0..360, so a pitch of 350 becomes -10 before clamping;
			// without this, looking up would jump to the clamp limit.
			if (angles.x > 180f) angles.x -= 360f;
			if (angles.x <= -180f) angles.x += 360f;
			angles.x = Mathf.Clamp(angles.x, minimumY, maximumY);
			// Roll is forced to zero every frame.
			angles.z = 0f;
			transform.localEulerAngles = angles;
		}
		
		transform.position = targetpos - transform.forward * dist ;
		
		ray.origin = targetpos;
	    ray.direction = -1f * transform.forward;
		
		// Casts from the pivot back toward the camera; on a hit the camera sits 0.1 units in front
		// of the hit point so it stays out of the geometry.
		if (Physics.Raycast(ray, out rhit, dist, mask,QueryTriggerInteraction.Ignore))
		{
			transform.position = rhit.point + transform.forward * 0.1f;
		}
		
		// Starts one unit ahead of the pivot, so surfaces within that first unit are skipped; on a
		// miss the aim point is 1000 units ahead of the camera.
		ray = new Ray(targetpos + transform.forward*1f,transform.forward);
		if (Physics.Raycast(ray, out rhit, float.PositiveInfinity, aim_mask)) {
				lookpoint = rhit.point;
		} else {
				lookpoint = transform.position + transform.forward*1000f;
		}
		
	}

	void Start () 
	{
		
		if (GetComponent<Rigidbody>()) GetComponent<Rigidbody>().freezeRotation = true;
			cam = GetComponent<Camera>();
		
	}
	
	void OnGUI()
	{
		if (aimcross!=null)
		{
			GUI.color = new Color(1,1,1,target_blend);
			// A square of aimcross_size pixels centered on the screen.
			Rect r = new Rect(
					  (Screen.width - aimcross_size)/2f,
					  (Screen.height - aimcross_size)/2f,
					  aimcross_size,
					  aimcross_size);
			GUI.DrawTexture(r,aimcross);
		}
	}

	public Vector3 GetAimPoint()
	{
		return lookpoint;
	}

    public Vector3 GetLookDirection()
	{
		return transform.forward;
	}
}
