// Replacement for the parts of the car-controller asset the scripts call: the dashboard's input values, the
// car camera that follows the player's car, and the skidmark component's vehicle reference.
using UnityEngine;

public class RCCDashboardInputs : MonoBehaviour
{
	public float RPM;
	public float KMH;
	public float Gear;
}

/// <summary>While enabled, stays behind and above playerCar, looking at it.</summary>
public class RCCCarCamera : MonoBehaviour
{
	public Transform playerCar;

	void LateUpdate()
	{
		if (playerCar == null) return;
		transform.position = playerCar.position - playerCar.forward * 6f + Vector3.up * 2.5f;
		transform.LookAt(playerCar.position + Vector3.up);
	}
}

public class RCCWheelSkidmarks : MonoBehaviour
{
	public CarControl vehicle;
}
