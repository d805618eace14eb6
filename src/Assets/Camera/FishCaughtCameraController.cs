/*
 * Frames a renderer by working out, from its bounds, the camera's field of view and a screen
 * sub-rectangle, a camera position and look point, then eases the camera to that position at
 * MoveSpeed. Setting Target computes the pose, saves a return pose and snaps the camera there.
 * Update disables the component once it arrives, and ResumeAnimation re-enables it from the saved
 * pose.
 */
using UnityEngine;

public class FishCaughtCameraController : CameraController 
{
    public float MinDistance = 0.1f;
    public float MoveSpeed = 1f;
    
    private Renderer target;
    public Renderer Target
    {
        get
        {
            return target;
        }
        set
        {
            target = value;

            CalculateIdealPosition();
            // The saved pose keeps the ideal x and z but the camera's earlier height, so
            // ResumeAnimation replays only a vertical approach.
            SavedPosition = IdealPosition;
            SavedPosition.y = Camera.transform.position.y;
            SavedRotation = Camera.transform.rotation;

            Camera.transform.position = IdealPosition;
            Camera.transform.LookAt(IdealTarget);
        }
    }

    private Vector3 SavedPosition;
    private Quaternion SavedRotation;
    public Rect AvailableScreenArea;
    public float AltitudeDegrees;
    private Vector3 IdealPosition;
    private Vector3 IdealTarget;

    void Update()
    {
        Camera.transform.position = Vector3.MoveTowards(Camera.transform.position, IdealPosition, Time.deltaTime * MoveSpeed);
        if (Camera.transform.position == IdealPosition)
        {
            this.enabled = false;
        }

        var target = IdealTarget;
        // Clamping the look point to the camera's height keeps the camera from tilting upward
        // while it is still below the target.
        target.y = Mathf.Min(Camera.transform.position.y, target.y);
        Camera.transform.LookAt(target);
    }

    public void ResumeAnimation()
    {
        this.enabled = true;
        Camera.transform.position = SavedPosition;
        Camera.transform.rotation = SavedRotation;
    }

    [ContextMenu("Recalculate")]
    private void CalculateIdealPosition()
    {
        if (Target == null) return;
        
        var tanHalfFOV = Mathf.Tan(Camera.fieldOfView * Mathf.Deg2Rad * 0.5f);
        var tanHalfHFOV = tanHalfFOV * Camera.aspect;

        float distanceToFitWidth = Target.bounds.extents.x / tanHalfHFOV;
        float distanceToFitHeight = Target.bounds.extents.y / tanHalfFOV;

        // AvailableScreenArea is read as fractions of the screen. With extents.x 1 and tanHalfHFOV
        // 0.5 the distance is 2, and a width of 0.5 doubles it to 4.
        distanceToFitWidth /= AvailableScreenArea.width;
        distanceToFitHeight /= AvailableScreenArea.height;

        float distance = Mathf.Max(new float[]{distanceToFitHeight, distanceToFitWidth, MinDistance});

        float planeWidth = distance * tanHalfHFOV * 2;
        float planeHeight = distance * tanHalfFOV * 2;

        // These offsets shift the look point so the bounds centre lands on the rectangle's centre;
        // center.x 0.25 with planeWidth 8 adds 2.
        float horizontalTargetOffset = planeWidth * (0.5f - AvailableScreenArea.center.x);
        float verticalTargetOffset = planeHeight * (0.5f - AvailableScreenArea.center.y);

        // This is the camera's up direction when pitched down by AltitudeDegrees, so the vertical
        // offset moves along the view plane.
        var normalAltitude = new Vector3(0, Mathf.Cos(Mathf.Deg2Rad * AltitudeDegrees), Mathf.Sin(Mathf.Deg2Rad * AltitudeDegrees));

        IdealTarget = Target.bounds.center;
        IdealTarget += new Vector3(horizontalTargetOffset, 0, 0) + normalAltitude * verticalTargetOffset;
        float altitudeRadians = AltitudeDegrees * Mathf.Deg2Rad;
        IdealPosition = new Vector3(IdealTarget.x, IdealTarget.y + distance * Mathf.Sin(altitudeRadians), IdealTarget.z - distance * Mathf.Cos(altitudeRadians));
    }
}
