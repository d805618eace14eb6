/*
 * Turns mouse or touch drags into an angular velocity that spins this object each frame and decays
 * over time. The object's local Y angle is held at 90, and spin is stopped once it passes the X or
 * Z angle limits. Update reads input only while MessageQueue.ActiveQueue is null, passes the drag
 * delta to UpdateRotation, trims the velocity in CheckBoundaries, then rotates and damps.
 * RotateToTarget and AnimateToYPosition start timed animations that Update advances each frame,
 * calling an optional callback when they finish.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class GlobeController : MonoBehaviour {

	/// <summary>
	/// Centre of the allowed Z range: CheckBoundaries lets eulers.z move within startingZ ±
	/// zAngleLimit.
	/// </summary>
	private float startingZ = 90;

	public float xAngleLimit;
	public float zAngleLimit;

	private float startingX;

	public bool playerInputActive = true;
	private bool DragAllowed;

	/// <summary>
	/// Converts pixel deltas into degrees per frame, so a 30-pixel drag adds 0.24 to the velocity.
	/// </summary>
	private float scrollSensitivity = 0.008f;	
	private float maxSpeed = 0.47f;

	private Vector3 lastPosition;
	private Vector3 currentPosition;

	private Vector3 currentDelta;
	/// <summary>
	/// Passed to transform.Rotate in world space each frame, so each component is degrees per frame
	/// about that world axis.
	/// </summary>
	public Vector3 currentVelocity;

	//Rotation
	private bool rotatingToTarget;
	private Vector3 targetRotation;
	private Vector3 startingRotation;
	private float rotateTime;
	private float remainingRotateTime;
	private System.Action currentRotateCallback;

	//Elevation
	private bool movingToTarget;
	private float positionTime;
	private float remainingPositionTime;
	private System.Action currentPositionCallback;
	private float targetYPosition;
	private float startingYPosition;

	private int screenRightSidePalmRejection;
	private int screenLeftSidePalmRejection;

	public UnityEvent BeginDrag;
	public UnityEvent EndDrag;


	//*************************************************************
	// Touch Checking
	//*************************************************************

	private bool TouchBegan {
		get {
			// A press over a UI element does not count, so clicks on UI never start a drag.
			if(EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject()) {
				return Input.GetMouseButtonDown(0);
			}
			return false;
		}
	}

	private bool TouchActive {
		get {
			// DragAllowed is set only by a press that TouchBegan accepted, so holding a press that
			// began over UI does not rotate.
			return DragAllowed && Input.GetMouseButton(0); 
		}
	}

	private bool TouchEnded {
		get {
			return Input.GetMouseButtonUp(0);
		}
	}

	//*************************************************************
	//
	// Update Loop
	//
	//*************************************************************

	void Update () {

		// While a message queue is active, input, boundary checks and the inertial spin all pause,
		// but timed animations still advance below.
		if(MessageQueue.ActiveQueue == null) {

			if(TouchBegan) {
				BeginDrag.Invoke();
				DragAllowed = true;
			}
			else if(TouchEnded) {
				EndDrag.Invoke();
				DragAllowed = false;
			}

			if(TouchActive) {

				if(playerInputActive) {

					if(Input.touchSupported) {
						if(Input.touchCount > 0) {
							currentDelta = Input.touches[0].deltaPosition;
							// The touch X delta is negated to match the sign that the mouse path
							// gets from lastPosition - currentPosition.
							currentDelta.x *= -1;
						}
					}
					else {
						currentPosition = Input.mousePosition;

						// On the press frame, velocity is cleared and lastPosition is zeroed, so
						// no delta is taken until a second sample exists.
						if(TouchBegan) {
							currentVelocity = Vector3.zero;
							lastPosition = Vector3.zero;
						}

						if(lastPosition != Vector3.zero) {
							currentDelta = lastPosition - currentPosition;
							currentDelta.y *= -1;
						}

						lastPosition = currentPosition;				
					}

					UpdateRotation();
				}
			}             

			CheckBoundaries();

			transform.Rotate(currentVelocity, Space.World);
			Vector3 eulers = transform.localEulerAngles;
			// Forcing local Y back to 90 after the world rotation keeps the globe tilting only
			// about X and Z.
			eulers.y = 90;
			transform.localEulerAngles = eulers;
			// At 0.89 per frame, the spin falls to about 31% after ten frames (0.89^10 ≈ 0.312).
			currentVelocity *= 0.89f;		
		}

		if(rotatingToTarget) {
			RotateTowardsTarget();
		}

		if(movingToTarget) {
			MoveTowardsTarget();
		}
			
	}
		
	void CheckBoundaries() {
		
		// Angles above 180 become negative first, so 350 reads as -10 and compares correctly with
		// the limits.
		Vector3 eulers = GetZeroFocusedVector(transform.localEulerAngles);		

		// Only the component pushing further past a limit is zeroed, so the globe can still move
		// back. Example: with startingZ 90 and zAngleLimit 30, at z = 120 a positive velocity.x is
		// dropped.
		if(eulers.x <= startingX - xAngleLimit && currentVelocity.z > 0) {
			currentVelocity.z = 0;
		}
		else if(eulers.x >= startingX + xAngleLimit && currentVelocity.z < 0) {
			currentVelocity.z = 0;
		}

		if(eulers.z <= startingZ - zAngleLimit && currentVelocity.x < 0) {
			currentVelocity.x = 0;
		}
		else if(eulers.z >= startingZ + zAngleLimit && currentVelocity.x > 0) {
			currentVelocity.x = 0;
		}

	}

	void UpdateRotation() {			

		float newYVel = currentDelta.x;
		float newXVel = currentDelta.y;

		// A drag opposite to the current spin clears that component first, so the reversal takes
		// effect at once.
		if(newXVel < 0 && currentVelocity.x > 0) {
			currentVelocity.x = 0;
		}
		else if(newXVel > 0 && currentVelocity.x < 0) {
			currentVelocity.x = 0;
		}

		if(newYVel < 0 && currentVelocity.y > 0) {
			currentVelocity.y = 0;
		}
		else if(newYVel > 0 && currentVelocity.y < 0) {
			currentVelocity.y = 0;
		}

		currentVelocity += new Vector3(newXVel, 0, newYVel) * scrollSensitivity;
		// Caps the whole vector's length, not each axis, at maxSpeed.
		currentVelocity = Vector3.ClampMagnitude(currentVelocity, maxSpeed);
	}

	void RotateTowardsTarget() {
		
		remainingRotateTime -= Time.deltaTime;

		// Progress runs from 0 to 1. With time 2, after 0.5 s remaining is 1.5, giving t = 0.25.
		Vector3 newRotation = Vector3.Slerp(startingRotation, targetRotation, 1 - Mathf.Clamp01(remainingRotateTime/rotateTime));		
		transform.eulerAngles = newRotation;

		if(remainingRotateTime <= 0) {

			// Finishing a rotation turns player input back on.
			playerInputActive = true;
			rotatingToTarget = false;

			if(currentRotateCallback != null) {
				currentRotateCallback();
			}

		}
	}

	void MoveTowardsTarget() {
		
		remainingPositionTime -= Time.deltaTime;

		float yPos = Mathf.Lerp(startingYPosition, targetYPosition, 1 - remainingPositionTime/positionTime);
		Vector3 pos = transform.position;
		pos.y = yPos;

		transform.position = pos;

		if(remainingPositionTime <= 0) {

			movingToTarget = false;

			if(currentPositionCallback != null) {
				currentPositionCallback();
			}

		}
	}

	public void RotateToTarget(float globeXRotation, float globeZRotation, float time, System.Action callback = null) {

		targetRotation = GetZeroFocusedVector(new Vector3(globeXRotation, 90, globeZRotation)); 
		startingRotation = GetZeroFocusedVector(transform.localEulerAngles);

		if(time > 0) {
			
			rotateTime = time;
			remainingRotateTime = time;
			currentRotateCallback = callback;

			rotatingToTarget = true;

		}
		else {
			
			if(callback != null) {
				callback();
			}
			transform.eulerAngles = targetRotation;
		}

	}

	public void RotateToTarget(float globeXRotation, float globeZRotation, float maxTime, float maxAngleDistance, System.Action callback = null) {

		float distance = GetAngleDistanceFromTarget(globeXRotation, globeZRotation);
		// Duration scales linearly with angular distance. With maxAngleDistance 90, distance 45
		// and maxTime 2, it lasts 1 s; any distance beyond 90 uses the full 2 s.
		float r = distance > maxAngleDistance ? 1 : distance/maxAngleDistance;
		RotateToTarget(globeXRotation, globeZRotation, r * maxTime, callback);
	}

	public float GetAngleDistanceFromTarget(float globeXRotation, float globeZRotation) {

		Vector3 currentAngles = GetZeroFocusedVector(transform.localEulerAngles);
		Vector3 targetAngles = GetZeroFocusedVector(new Vector3(globeXRotation, 0, globeZRotation));

		// Sum of the absolute X and Z differences; Y is ignored.
		return Mathf.Abs(targetAngles.x - currentAngles.x) + Mathf.Abs(targetAngles.z - currentAngles.z);
	}

	Vector3 GetZeroFocusedVector(Vector3 input) {

		// Only values above 180 shift, so 270 becomes -90 and 180 stays 180.
		if(input.x > 180) {
			input.x -= 360;
		}
		if(input.y > 180) {
			input.y -= 360;
		}
		if(input.z > 180) {
			input.z -= 360;
		}

		return input;
	}

	public void AnimateToYPosition(float targetYPos, float time, System.Action callback = null) {
		
		// Starting a height animation stops any inertial spin.
		currentVelocity = Vector3.zero;

		// A negative time snaps to the target height immediately and then calls the callback.
		if(time >= 0) {

			positionTime = time;
			remainingPositionTime = time;
			currentPositionCallback = callback;
			startingYPosition = transform.position.y;
			targetYPosition = targetYPos;

			movingToTarget = true;

		}
		else {

			Vector3 pos = transform.position;
			pos.y = targetYPos;
			transform.position = pos;

			if(callback != null) {
				callback();
			}
		}
	}

}
