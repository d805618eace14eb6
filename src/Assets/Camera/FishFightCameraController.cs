/*
 * Drives the camera during a fish fight, following the target fish. While this controller is
 * enabled, the camera's water-transition band uses the jump-specific heights, and the saved
 * heights are put back on disable. Each LateUpdate first copies the target's jump flag into
 * wasJumping. It then eases field of view, position and rotation toward goals computed from the
 * target. Rotation imitates a LookAt aimed at a shifted viewport point, so the fish can drift
 * inside a central band of the screen before the camera turns to follow it.
 */
using UnityEngine;

public class FishFightCameraController : CameraController 
{
    public FishFightBehavior Target;

    public float JumpTransitionTopHeight = 0.2f;
    public float JumpTransitionBottomHeight = -0.2f;

    private Vector3 currentPositionVelocity = Vector3.zero;
    private Vector3 rotationVelocity = Vector3.zero;
    /// <summary>
    /// Mirrors Target.Jumping as of this frame; read by the position offset and by the vertical
    /// aim.
    /// </summary>
    private bool wasJumping = false;


    /// <summary>
    /// Detector heights saved in OnEnable and written back in OnDisable.
    /// </summary>
    private float originalTransitionTopHeight;
    private float originalTransitionBottomHeight;

    protected virtual void LateUpdate()
    {
        // Protect against missing objects
        if (!Target) return;

        // Runs before the camera update so position and aim use this frame's jump state.
        HandleJumping();
        UpdateCameraPositionAndRotation(Target.transform.position);
    }

    private void HandleJumping()
    {
        // Net effect is wasJumping = Target.Jumping.
        if (Target.Jumping && !wasJumping)
        {
            wasJumping = true;
        }
        else if (!Target.Jumping && wasJumping)
        {
            wasJumping = false;
        }
    }

    public override void OnEnable()
    {
        // Saves the detector's heights before overwriting them so OnDisable can restore them.
        WaterTransitionDetector transitionDetector = Camera.GetComponent<WaterTransitionDetector>();
        originalTransitionTopHeight = transitionDetector.TransitionTopHeight;
        originalTransitionBottomHeight = transitionDetector.TransitionBottomHeight;

        transitionDetector.TransitionTopHeight = JumpTransitionTopHeight;
        transitionDetector.TransitionBottomHeight = JumpTransitionBottomHeight;

        transitionDetector.enabled = true;
    }

    public override void OnDisable()
    {
        // Unity's bool check also catches a camera that has already been destroyed, for example
        // during scene teardown.
        if (Camera)
        {
            WaterTransitionDetector transitionDetector = Camera.GetComponent<WaterTransitionDetector>();
            transitionDetector.TransitionTopHeight = originalTransitionTopHeight;
            transitionDetector.TransitionBottomHeight = originalTransitionBottomHeight;

            transitionDetector.enabled = false;
        }
    }

    /// <summary>
    /// Maps a viewport coordinate (0 to 1) to the coordinate to aim at: 0.5 (no turn) while inside
    /// the band, otherwise centre plus the overshoot. For y with edge 0.2 and bottom addition 0.1,
    /// the band is 0.3 to 0.8; a coordinate of 0.25 returns 0.45. For x, a coordinate of 0.9
    /// returns 0.6.
    /// </summary>
    float ComputeLookAtForScreenCoordinate(float screenCoordinate, bool yDirection)
    {
        
        // While jumping, vertical aim goes straight at the target, so the camera tracks the fish's
        // height fully.
        if (yDirection && wasJumping)
        {
            return screenCoordinate;
        }
        var percentEdgeStart = GameplayConfigurationConstants.Instance.CameraFightingScreenPercentEdge 
            + (yDirection ? GameplayConfigurationConstants.Instance.CameraFightingScreenPercentAddedFromBottom : 0);
        var percentEdgeEnd = 1 - GameplayConfigurationConstants.Instance.CameraFightingScreenPercentEdge;
        // If the bottom addition pushes the start past the end, the band collapses to a single
        // point.
        if (percentEdgeEnd < percentEdgeStart)
        {
            percentEdgeEnd = percentEdgeStart; //prevent any weird issues, this is mainly just to stop the camera from twitching back and forward for one frame
        }
        if (screenCoordinate < percentEdgeStart)
        {
            return 0.5f + screenCoordinate - percentEdgeStart;
        }
        else if (screenCoordinate > percentEdgeEnd)
        {
            return screenCoordinate - 0.5f + GameplayConfigurationConstants.Instance.CameraFightingScreenPercentEdge;
        }
        return 0.5f;
    }

    private void UpdateCameraPositionAndRotation(Vector3 target)
    {
        float targetFOV = GameplayConfigurationConstants.Instance.CameraFightingZoomFOV;
        if (Target.Fighting)
        {
            // DeltaAngle gives -180..180, so this ranges from -1 to 1, and Lerp clamps negatives
            // to 0. A swim angle of 0 gives 0.5, so 0.875 × FOV; a swim angle of 90 gives 0, so
            // 0.65 × FOV.
            float zeroToOnePercentOfZoomToPull = Mathf.DeltaAngle(Target.SwimAngle(), 90) / 180;
            
            targetFOV = Mathf.Lerp(targetFOV * 0.65f, targetFOV * 1.1f, zeroToOnePercentOfZoomToPull);
        }
        // Field of view changes by at most CameraFightingZoomSpeed per second.
        Camera.fieldOfView = Mathf.MoveTowards(Camera.fieldOfView, targetFOV, GameplayConfigurationConstants.Instance.CameraFightingZoomSpeed * Time.deltaTime);
        
        //position calculations
        var desiredPosition = target;

        if (wasJumping)
        {
            // Lerp clamps t, so for JumpElapsedPercent up to 0.5 the offset is +2; at 0.75, t is
            // 0.25 and the offset is +1; at 1 it is 0.
            desiredPosition.y += Mathf.Lerp(2, -2,Target.JumpElapsedPercent - 0.5f);

            // While the camera is above y = 0, the pull-back depends on the jump size; otherwise
            // the normal fighting distance applies.
            if (Camera.transform.position.y > 0)
            {
                desiredPosition.z -= (Target.BigJump ? GameplayConfigurationConstants.Instance.CameraFightingDistanceBigJump : GameplayConfigurationConstants.Instance.CameraFightingDistanceLittleJump);
            }
            else
            {
                desiredPosition.z -= GameplayConfigurationConstants.Instance.CameraFightingDistance;
            }
        }
        else
        {
            desiredPosition.y += 0.3f;
            desiredPosition.z -= GameplayConfigurationConstants.Instance.CameraFightingDistance;
        }

        // currentPositionVelocity carries SmoothDamp's velocity between frames.
        Camera.transform.position = Vector3.SmoothDamp(Camera.transform.position, desiredPosition, ref currentPositionVelocity, GameplayConfigurationConstants.Instance.CameraFightingPositionSmoothTime);
        
        //rotation calculations
        var origEulerAngles = Camera.transform.eulerAngles;

        // Mimic a LookAt, but accommodating for easier on-screen placement
        var targetViewport = Camera.WorldToViewportPoint(target);

        float x = ComputeLookAtForScreenCoordinate(targetViewport.x, false);
        float y = ComputeLookAtForScreenCoordinate(targetViewport.y, true);

        // Keep depth the same
        var fakeTarget = new Vector3(x, y, targetViewport.z);
        // This snap is only used to read the goal angles; the smoothed result replaces it below.
        Camera.transform.LookAt(Camera.ViewportToWorldPoint(fakeTarget));

        // Smooth rotation (even handle cases where the angle of the target shifts suddenly)
        var newRotation = Camera.transform.eulerAngles;
        newRotation.z = origEulerAngles.z; //no roll please!
        // Euler angles come back in 0..360, so 350 to 10 would smooth the long way round. Shifting
        // values of 180 or more by -360 turns this into -10 to 10.
        if (Mathf.Abs(origEulerAngles.x - newRotation.x) >= 180)
        {
            if (origEulerAngles.x >= 180) origEulerAngles.x -= 360;
            if (newRotation.x >= 180) newRotation.x -= 360;
        }
        if (Mathf.Abs(origEulerAngles.y - newRotation.y) >= 180)
        {
            if (origEulerAngles.y >= 180) origEulerAngles.y -= 360;
            if (newRotation.y >= 180) newRotation.y -= 360;
        }
        // rotationVelocity persists across frames, like the position velocity.
        Camera.transform.eulerAngles = Vector3.SmoothDamp(origEulerAngles, newRotation, ref rotationVelocity, GameplayConfigurationConstants.Instance.CameraFightingRotationSmoothTime); 
    }
}
