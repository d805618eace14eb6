/*
 * Lets the player turn a model by dragging after pressing on the Glass object, and zoom the main
 * camera with a two-finger pinch. Each frame runs one branch: a press starts a drag, a release
 * ends it, dragging turns viewport movement into a velocity, a pinch changes the field of view,
 * and otherwise the velocity eases to zero. The velocity is then applied as rotation every frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RotateFishOnDrag : MonoBehaviour
{
    Vector3 LastPosition;
    Vector3 Velocity;
    Vector3 VelocityVelocity;

    public GameObject Glass;

    private bool Dragging;

    public float RotationMultiplier = -360;
    public float SpinMultiplier = 360 * 1.5f;
    public float SlowDownSmoothTime = 0.2f;

    public float MinZoomFOV = 45;
    public float MaxZoomFOV = 20;
    public float ZoomSpeed = 0.125f;

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            if (EventSystem.current.currentSelectedGameObject == Glass)
            {
                Dragging = true;
                // Positions are in viewport units, where 1 is the full screen width, so a
                // full-width drag in one frame gives a delta of 1 and, at the default multiplier
                // of -360, a full turn.
                LastPosition = Camera.main.ScreenToViewportPoint(Input.mousePosition);
                VelocityVelocity = Vector3.zero;
                Velocity = Vector3.zero;
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            Dragging = false;
        }
        else if (Input.touchCount < 2 && Dragging)
        {
            var pos = Camera.main.ScreenToViewportPoint(Input.mousePosition);
            var delta = pos - LastPosition;
            LastPosition = pos;
            // With a smooth time of zero the velocity follows this frame's delta almost exactly,
            // so the model tracks the finger while dragging.
            Velocity = Vector3.SmoothDamp(Velocity, delta, ref VelocityVelocity, 0);
        }
        else if (Input.touchCount >= 2)
        {
            Dragging = false;
            
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);
            
            Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
            Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;
            
            float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
            float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;
            
            // This is positive when the fingers move together, which raises the field of view and
            // zooms out; e.g. 200 px apart last frame and 180 now gives 20, adding 2.5 degrees at
            // the default speed.
            float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

            Camera.main.fieldOfView += deltaMagnitudeDiff * ZoomSpeed;

            // MaxZoomFOV holds the smaller angle, so it is the lower bound; with the defaults the
            // view stays between 20 and 45 degrees.
            Camera.main.fieldOfView = Mathf.Clamp(Camera.main.fieldOfView, MaxZoomFOV, MinZoomFOV);
        }
        else
        {
            // After release the spin keeps going and eases to a stop over roughly
            // SlowDownSmoothTime.
            Velocity = Vector3.SmoothDamp(Velocity, Vector3.zero, ref VelocityVelocity, SlowDownSmoothTime);
        }

        // Horizontal movement turns the model about the Y axis and vertical movement tilts it
        // about the X axis.
        transform.Rotate(0, Velocity.x * RotationMultiplier, 0);

        transform.Rotate(Velocity.y * SpinMultiplier, 0, 0);
    }
}
