using UnityEngine;

/// <summary>
/// Writes the car's engine RPM, speed and gear to the dashboard while enabled, and turns the
/// needles in proportion to RPM and speed; at the maximum a needle has turned 180 degrees.
/// </summary>
public class CarUi : MonoBehaviour 
{
	public RCCDashboardInputs UIInputs;
	public RectTransform RPMNeedle;
	public RectTransform KMHNeedle;

	CarControl _car;

	void Awake()
	{
		_car = GetComponent<CarControl>();
	}

	void Update()
	{
		UIInputs.RPM = _car.EngineRPM;
		UIInputs.KMH = _car.speed;
		UIInputs.Gear = _car.currentGear;

		RPMNeedle.localEulerAngles = new Vector3(0, 0, -180f * _car.EngineRPM / _car.maxEngineRPM);
		KMHNeedle.localEulerAngles = new Vector3(0, 0, -180f * _car.speed / _car.maxspeed);
	}
}
