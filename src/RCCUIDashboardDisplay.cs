/*
 * Copies RPM, KMH and Gear from the required RCCDashboardInputs into three Text labels every
 * frame, rounded to whole numbers.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RCCDashboardInputs))]
public class RCCUIDashboardDisplay : MonoBehaviour {

	RCCDashboardInputs inputs;
	public Text RPMLabel;
	public Text KMHLabel;
	public Text GearLabel;

	void Start () {
		inputs = GetComponent<RCCDashboardInputs>();
	}
	
	void Update () {
		RPMLabel.text = (inputs.RPM).ToString("0");
		KMHLabel.text = (inputs.KMH).ToString("0");
		// Gear is shown one lower than stored, so a stored 1 displays as 0.
		GearLabel.text = (inputs.Gear - 1f).ToString("0");
	}
}
