/*
 * Rocks the object about Z by a sine of elapsed time, Magnitude degrees at Frequency cycles per
 * second, undoing last frame's offset first so rotation changes made elsewhere are kept.
 */
using UnityEngine;

public class RotateFishOnLine: MonoBehaviour
{
	float deltaTime;
	public float Frequency = 1f, Magnitude = 45f;
	public Quaternion AppliedRotation { get; private set; }
	
	void Start()
	{
		AppliedRotation = Quaternion.identity;
	}

	void Update()
	{
		// undo old applied rotation
		transform.rotation *= Quaternion.Inverse(AppliedRotation);
		
		deltaTime += Time.deltaTime;
		
		AppliedRotation = Quaternion.Euler(0f, 0f, Mathf.Sin(deltaTime * Frequency * Mathf.PI * 2f) * Magnitude);
		
		transform.rotation = transform.rotation * AppliedRotation;
	}
}
