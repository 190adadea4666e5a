/*
 * Drives a CarControl through the "CarTraffic" point set. Start takes the nearest point as the
 * first target. Each Update keeps a three-point history, with Toch1 as the newest head of the
 * PointWanderingAI path, then Toch2 and Toch3. It picks throttle or brake from the angle between
 * the directions to Toch1 and Toch2, capped by speed and overridden by the probe objects' ObCol
 * counts. Steering compares the move direction, written through the move property, with the
 * direction to Vperd. The three probe objects stretch with speed and turn with the steering value.
 */
using UnityEngine;
using CharacterSystem;

public class CarAi : HumanControllerBase
{
	public Vector3 Toch1;
	public Vector3 Toch2;
	public Vector3 Toch3;
	public Vector3 Vect1;
	public Vector3 Vect2;
	private float dot;
	private float lengthProduct;
	public float UglPovorota;
	public Transform TochP;
	public Transform Vperd;
	public Vector3 DirToToch2;
	public Vector3 DirToVperd;
	public float Ug1;
	public float Ug2;
	public float Ug3;
	public float Ug4;
	public float SpeedL;
	public float SpeedT;
	public float SpeedM;
	public float Dist1;
	public float Dist2;
	public float RndF;
	public int RndI;
	public GameObject PeredColOb;
	public GameObject PeredColObL;
	public GameObject PeredColObP;
	public bool SmenT1;
	public bool SmenT2;
	public CarControl CarControl;
	
	public int m_pointLayer;
	
	PointSet _wanderpoints;
	PointSet.Point _curpoint;
	PointWanderingAI _wander;

	void Start()
	{
		_wanderpoints = PointSet.GetPointSet ("CarTraffic");
		
		_curpoint = _wanderpoints.GetNearestPoint(transform.position);
		
		Toch2 = _curpoint.m_pos; //стартовая точка
		
		this.CarControl = GetComponent<CarControl>();
		
		_wander = GetComponent<PointWanderingAI>();
		
	}


	/// <summary>
	/// Backed by DirToToch2, which Update uses only as the desired heading for steering.
	/// </summary>
	public override Vector3 move {

		get{
			return DirToToch2;
		}
		set{
			DirToToch2 = value;
		}
		
	}
	
	public override Vector3 aim {
		
		get;
		set;	
	}
	
	public override void SetState(string newstate)
	{
		
	}

	public override void UniqueInput()
	{
	}
	
	void Update () 
	{
		SpeedM = this.CarControl.speed;
		
		// Probes lengthen with speed, e.g. speed 10 gives x scale 5 for the center probe and 2.5
		// for each side probe; below the thresholds they keep their last scale.
		if (SpeedM > 2)
		{
			PeredColOb.transform.localScale = new Vector3 (SpeedM / 2, 1, 1);
		}
		if (SpeedM > 4)
		{
			PeredColObL.transform.localScale = new Vector3 (SpeedM / 4, 1, 1);
			PeredColObP.transform.localScale = new Vector3 (SpeedM / 4, 1, 1);
		}
		
		// Uses last frame's Ug4, since Ug4 is recomputed further down; full steer -1 gives yaw 45.
		PeredColOb.transform.localEulerAngles = new Vector3 (270,90 + Ug4 * 45,0);
		PeredColObL.transform.localEulerAngles = new Vector3 (270,90 + Ug4 * 45,0);
		PeredColObP.transform.localEulerAngles = new Vector3 (270,90 + Ug4 * 45,0);
		
		Dist1 = Mathf.Sqrt(Mathf.Pow(Toch2.x - transform.position.x,2) + Mathf.Pow(Toch2.y - transform.position.y,2) + Mathf.Pow(Toch2.z - transform.position.z,2));
		Dist2 = Mathf.Sqrt(Mathf.Pow(Toch3.x - transform.position.x,2) + Mathf.Pow(Toch3.y - transform.position.y,2) + Mathf.Pow(Toch3.z - transform.position.z,2));

		// When the path head changes, the history shifts by one: Toch1 becomes Toch2 and Toch2
		// becomes Toch3.
		if (Toch1 != _wander._path.First.Value.m_pos)
		{
			Toch3 = Toch2;
			Toch2 = Toch1;
			Toch1 = _wander._path.First.Value.m_pos;
		}
		

		Vect1 = Toch1 - transform.position;
		Vect2 = Toch2 - transform.position;
		
		dot = Vect1.x * Vect2.x + Vect1.y * Vect2.y + Vect1.z * Vect2.z;
		lengthProduct = Mathf.Sqrt((Vect1.x * Vect1.x) + (Vect1.y * Vect1.y) + (Vect1.z * Vect1.z)) * Mathf.Sqrt((Vect2.x * Vect2.x) + (Vect2.y * Vect2.y) + (Vect2.z * Vect2.z));
		
		// Zero when the car sits exactly on Toch1 or Toch2; the previous angle is then kept.
		if (lengthProduct != 0)
		{
			UglPovorota = Mathf.Acos(Mathf.Clamp(dot / lengthProduct, -1, 1)) * Mathf.Rad2Deg;
		}
		
		Debug.DrawLine(transform.position,Toch1,Color.red);
		Debug.DrawLine(transform.position,Toch2,Color.yellow);
		Debug.DrawLine(transform.position,Toch3,Color.green);
		
		// Keeps the car in gear 2 or higher.
		if (CarControl.currentGear < 2)
		{
			CarControl.currentGear = 2;
		}
		
		// Full throttle when nearly straight (under 10 degrees) and under speed 50. Otherwise it
		// brakes above speed 20 and throttles below it, e.g. 30 degrees at speed 25 brakes and at
		// speed 10 accelerates; throttle is cut at 50 or more.
		if (UglPovorota < 10 && SpeedM < 50)
		{
			CarControl.Gaz = 1;
			CarControl.Brake = 0;
		}
		else
		{
			if (SpeedM > 20)
			{
				CarControl.Gaz = 0;
				CarControl.Brake = 1;
			}
			else
			{
				CarControl.Gaz = 1;
				CarControl.Brake = 0;
			}
			if (SpeedM >= 50)
			{
				CarControl.Gaz = 0;
			}
		}
		// Runs after the throttle logic, so an obstacle seen by any probe always forces a full
		// brake.
		if (PeredColOb.GetComponent<ObCol>().ObnVhCar > 0 || PeredColObL.GetComponent<ObCol>().ObnVhCar > 0 || PeredColObP.GetComponent<ObCol>().ObnVhCar > 0)
		{
			CarControl.Gaz = 0;
			CarControl.Brake = 1;
		}
		
		Debug.DrawRay(transform.position + Vector3.up, DirToToch2 * 10, Color.cyan);
		
		// Keeps the NavMeshAgent's velocity equal to the rigidbody's.
		GetComponent<UnityEngine.NavMeshAgent>().velocity = GetComponent<Rigidbody>().velocity;
		DirToVperd = (Vperd.transform.position - transform.position).normalized;
		
		Ug1 = Mathf.Atan2(DirToToch2.x, DirToToch2.z) * Mathf.Rad2Deg;
		Ug2 = Mathf.Atan2(DirToVperd.x, DirToVperd.z) * Mathf.Rad2Deg;
		// Headings from Atan2 lie in -180..180; when they straddle the ±180 seam, one is shifted
		// by 360, e.g. Ug1 170 and Ug2 -170 become 170 and 190, giving a difference of 20 rather
		// than -340.
		if (Ug1 > 90 && Ug2 < -90 || Ug1 < -90 && Ug2 > 90)
		{
			if (Ug1 > 0 && Ug2 < 0)
			{
				Ug2 = 360 + Ug2;
			}
			if (Ug2 > 0 && Ug1 < 0)
			{
				Ug1 = 360 + Ug1;
			}
		}
		Ug3 = Ug2 - Ug1;
		// Maps the difference linearly to steering, e.g. 20 degrees gives about -0.44; beyond 45
		// it saturates at ±1, and at exactly ±45 Ug4 keeps its previous value.
		if (Ug3 < 45 && Ug3 > -45)
		{
			Ug4 = -Ug3/45;
		}
		else
		{
			if (Ug3 > 45)
			{
				Ug4 = -1f;
			}
			if (Ug3 < -45)
			{
				Ug4 = 1f;
			}
		}
		
		CarControl.steerInput = Ug4;
	}
}
