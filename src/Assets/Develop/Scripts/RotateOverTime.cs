using UnityEngine;

public class RotateOverTime : MonoBehaviour {

	public Vector3 Rotation;
	
	// Update is called once per frame
	void Update () {
		Quaternion r = Quaternion.Euler(Rotation * Time.deltaTime);
		transform.rotation *= r;
	}
}
