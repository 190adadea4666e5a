using UnityEngine;

/// <summary>
/// A car's forward detector: counts the car bodies ("CarBo" colliders) inside its trigger.
/// </summary>
public class ObCol : MonoBehaviour 
{
	public int ObnVhCar;

	void OnTriggerEnter(Collider other)
	{
		if (other.tag == "CarBo")
			ObnVhCar++;
	}

	void OnTriggerExit(Collider other)
	{
		if (other.tag == "CarBo")
			ObnVhCar--;
	}
}
