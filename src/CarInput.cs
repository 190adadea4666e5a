using UnityEngine;

/// <summary>
/// Feeds the on-screen pedals, arrows and D/R buttons into the CarControl on this object while
/// enabled. CarControl.SetControlState(Player) assigns the controls.
/// </summary>
public class CarInput : MonoBehaviour 
{
	public RCCUIController gasPedalUI;
	public RCCUIController brakePedalUI;
	public RCCUIController leftArrowUI;
	public RCCUIController rightArrowUI;
	public RCCUIController KPPD;
	public RCCUIController KPPR;

	CarControl _car;

	void Awake()
	{
		_car = GetComponent<CarControl>();
	}

	void Update()
	{
		_car.Gaz = gasPedalUI.input;
		_car.Brake = brakePedalUI.input;
		_car.steerInput = rightArrowUI.input - leftArrowUI.input;

		// A button counts as held while its ramped input is above zero.
		if (KPPD.input > 0)
			_car.KPPD();
		if (KPPR.input > 0)
			_car.KPPR();
	}
}
