// Replacement for the ETCInput touch joystick/button asset: reads the engine's Input axes and buttons of the
// same names, which the host sets.
using UnityEngine;

public static class ETCInput
{
	public static float GetAxis(string axisName) { return Input.GetAxis(axisName); }
	public static bool GetButton(string buttonName) { return Input.GetButton(buttonName); }
	public static bool GetButtonDown(string buttonName) { return Input.GetButtonDown(buttonName); }
}
