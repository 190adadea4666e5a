/*
 * Component with empty Start and Update, adding no behaviour.
 */
using UnityEngine;

public class IKObject : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}
}
