/*
 * Produces an input value each frame from a UI element on this object: a held Button ramps it
 * between 0 and 1, and a Slider's value is copied.
 */
using UnityEngine;
using UnityEngine.EventSystems; 
using UnityEngine.UI;

public class RCCUIController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

	public float input;
	public float sensitivity = 3f;
	bool pressing;
	public Component SL;

	public void OnPointerDown(PointerEventData eventData){
		pressing = true;
	}

	public void OnPointerUp(PointerEventData eventData){
		pressing = false;
	}

	void Update () {

		if(GetComponent("Button") != null){
			if(pressing)
				input += Time.deltaTime * sensitivity;
			else
				input -= Time.deltaTime * sensitivity;

			// With sensitivity 3, a press starting from 0 reaches the upper clamp of 1 in about a
			// third of a second.
			if(input < 0)
				input = 0f;
			
			if(input > 1f)
				input = 1f;
		}

		if(GetComponent("Slider") != null){
			input = gameObject.GetComponent<Slider>().value;
		}

	}

}
