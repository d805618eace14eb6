/*
 * Camera that follows a jigging lure and uses one of two sets of configured values, surface or
 * deep. The set is picked once when the lure is created, from the lure's buoyant depth. Each frame
 * the follow point eases toward the lure, the horizontal angle turns to face the boat, and the
 * field of view moves toward a zoom target. When a fish bites, a notification shakes the camera
 * and vibrates the device.
 */
using Rebar.Util;
using UnityEngine;

public class JiggingCameraController : FollowLureCameraController
{
    private Vector3 FollowingTargetVelocity;
    private bool SurfaceLure;

    public override void Start()
    {
        base.Start();
        NotificationCenter.DefaultCenter.AddObserver(FishBitLure, "FishBitLureNotification", null, false);
    }

    private void FishBitLure(Notification note)
    {
        Shake();
        AldedexSaveManager.Instance.CurrentSaveGame.Prefs.Vibrate();
    }

    protected override void LureCreated(LureBehavior lure)
    {
        base.LureCreated(lure);
        // The surface set is used when the negated buoyant depth is at or above the threshold;
        // with a depth of 1 and a threshold of -2, -1 >= -2 chooses the surface set.
        SurfaceLure = -Target.ReferenceLure.BuoyantDepth >= GameplayConfigurationConstants.Instance.CameraJiggingSurfaceDepth;
    }

    public override float GetHorizontalAngle()
    {
        Vector3 toBoat = Target.AttachedLine.Boat.transform.position - FollowingTarget;
        toBoat.y = 0f;
        float angle = Vector3.Angle(Vector3.forward, toBoat);
        // Vector3.Angle is unsigned (0 to 180), so the angle is negated when the boat lies toward
        // negative x, giving a signed heading.
        if (toBoat.x < 0f)
        {
            angle = -angle;
        }
        return angle;
    }

    public override float GetVerticalAngle()
    {
        if (SurfaceLure)
        {
            return GameplayConfigurationConstants.Instance.CameraJiggingSurfaceVerticalAngle;
        }
        return GameplayConfigurationConstants.Instance.CameraJiggingVerticalAngle;
    }

    protected override Vector3 UpdateFollowingTarget(Vector3 target)
    {
        GameplayConfigurationConstants instance = GameplayConfigurationConstants.Instance;
        Distance = ((!SurfaceLure) ? instance.CameraJiggingDistance : instance.CameraJiggingSurfaceDistance);
        Vector3 position = Target.transform.position;
        // The height is capped at -2.2, so a shallow lure with a depth of 1 gives -1, which is
        // clamped down to -2.2.
        position.y = Mathf.Min(-2.2f, -Target.ReferenceLure.BuoyantDepth);
        // SmoothDamp keeps its velocity in a field across frames.
        return Vector3.SmoothDamp(target, position, ref FollowingTargetVelocity, (!SurfaceLure) ? instance.CameraJiggingFollowSmoothTime : instance.CameraJiggingSurfaceFollowSmoothTime);
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
        GameplayConfigurationConstants instance = GameplayConfigurationConstants.Instance;
        float targetFov = ((!SurfaceLure) ? instance.CameraJiggingZoomFOV : instance.CameraJiggingSurfaceZoomFOV);
        float zoomSpeed = ((!SurfaceLure) ? instance.CameraJiggingZoomSpeed : instance.CameraJiggingSurfaceZoomSpeed);
        // MoveTowards changes the angle by at most zoomSpeed times deltaTime each frame and never
        // overshoots the target.
        Camera.fieldOfView = Mathf.MoveTowards(Camera.fieldOfView, targetFov, zoomSpeed * Time.deltaTime);
    }
}
