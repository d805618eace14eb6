/*
 * Each frame, keeps a 2D pointer over this object by projecting its 3D position to the viewport
 * and back out through the 2D camera.
 */
using UnityEngine;

public class TargetingReticle : MonoBehaviour
{
	public Transform ViewportPointer;

	LakeController Lake;
	float TouchOffset;

	void Start()
	{

	}

	public void Initialize(LakeController lake, float touchOffset)
	{
		Lake = lake;
		TouchOffset = touchOffset;
	}

	void Update()
	{
		Vector3 cast = Lake.Camera3D.WorldToViewportPoint(transform.position);
		// A z of 1 puts the point one unit in front of the 2D camera, and the offset shifts it
		// down in viewport units.
		cast.z = 1f;
		cast.y -= TouchOffset;

		ViewportPointer.position = Lake.Camera2D.ViewportToWorldPoint(cast);
	}
}
