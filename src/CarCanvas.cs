/*
 * Holds references to the car's on-screen gas, brake, steering and gear controls and its dashboard
 * needles, and publishes itself in Awake as a static singleton.
 */
using UnityEngine;

public class CarCanvas : MonoBehaviour 
{
	public static CarCanvas singleton;

	public RCCUIController Gaz;

	public RCCUIController Brake;

	public RCCUIController Left;

	public RCCUIController Right;

	public RCCUIController KPPD;

	public RCCUIController KPPR;

	public RCCDashboardInputs RCCCanvas;

	public RectTransform RPMNeedle;

	public RectTransform KMHNeedle;

	void Start()
	{
	}

	void Awake()
	{
		singleton = this;
	}

	void Update()
	{
		
	}
}
