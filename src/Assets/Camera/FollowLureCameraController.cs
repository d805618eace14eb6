/*
 * Orbits the camera around a followed point on the current lure at Distance, using angles from
 * configuration, and turns it gradually toward that point each LateUpdate. Move and turn steps
 * divide deltaTime by timeScale, so slowed time does not slow the camera, and frames with
 * timeScale 0 are skipped. A "WaterTransition" notification whose "below" value is true, or
 * absent, starts a roll shake that fades over TotalShakeTime. Subclasses can override the followed
 * point, the angles, positioning and rotation.
 */
using UnityEngine;
using Rebar.Util;

public class FollowLureCameraController : CameraController 
{
    public float Distance = 10.0f;

    protected Vector3 FollowingTarget;
    /// <summary>
    /// Set when a new lure is assigned; OnEnable consumes it to snap FollowingTarget onto that
    /// lure.
    /// </summary>
    private bool ShouldResetFollowingTarget;

    [Range(0,100)]
    public float FollowSpeed;

    public LureBehavior Target {
        get;
        set;
    }

    public bool StayUnderWater = true;
    
    public int ShakeRange;
    public int ShakeSpeed;
    public float TotalShakeTime;

    public float ShakeTimeRemaining
    {
        get;
        private set;
    }

    [Range(0.01f, 300f)]
    public float rotateSpeed;

    public virtual void Start() 
    {
        // Registered here and removed in OnDestroy.
        NotificationCenter.DefaultCenter.AddObserver(StartWaterChange, "WaterTransition");
    }

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    protected virtual void LureCreated(LureBehavior lure)
    {
        Target = lure;
        ShouldResetFollowingTarget = true;
        
    }

    public override void OnEnable()
    {
        // Resets only once per new lure; re-enabling with the same lure keeps the previous follow
        // point.
        if (Target != null && ShouldResetFollowingTarget)
        {
            FollowingTarget = Target.transform.position;
            ShouldResetFollowingTarget = false;
        }
    }

    /// <summary>
    /// The base version ignores the previous point and returns the lure position; overrides receive
    /// it for smoothing.
    /// </summary>
    protected virtual Vector3 UpdateFollowingTarget(Vector3 target)
    {
        return Target.transform.position;
    }

    protected virtual void LateUpdate()
    {
        // Protect against missing objects
        if ((!Target) || Time.timeScale == 0) return;

        // Pivot on our object
        FollowingTarget = UpdateFollowingTarget(FollowingTarget);

        // Position to pivot
        SetPosition();

        // Rotate to face target
        RotateToTarget();

        // Runs after RotateToTarget so the shake's roll replaces the z angle that rotation set.
        if (ShakeTimeRemaining > 0)
        {
            ShakeCamera();
        }
    }

    public void StartWaterChange(Notification note)
    {
        // Defaults to true when the key is missing.
        bool below = note.UserInfo.Get<bool, string, object>("below", true);
        
        if (below)
        {
            Shake();
        }
    }

    public void Shake()
    {
        ShakeTimeRemaining = TotalShakeTime;
    }
    public void ShakeCamera()
    {
        // Unscaled time keeps the shake running at normal speed in slow motion; the value is
        // clamped at 0.
        ShakeTimeRemaining -= Time.unscaledDeltaTime;
        if (ShakeTimeRemaining < 0)
        {
            ShakeTimeRemaining = 0;
        }

        float timeElapsed = TotalShakeTime - ShakeTimeRemaining;

        // PingPong output 0..1 is mapped to -ShakeRange..+ShakeRange and scaled by the remaining
        // fraction, so the amplitude falls linearly to 0. The 0.5 offset makes the roll start at
        // 0.
        float shake = ((Mathf.PingPong(ShakeSpeed * timeElapsed + 0.5f, 1) * ShakeRange * 2) - ShakeRange) * (ShakeTimeRemaining / TotalShakeTime);

        var eulerAngles = Camera.transform.eulerAngles;
        eulerAngles.z = shake;
        Camera.transform.eulerAngles = eulerAngles;
    }

    public virtual float GetHorizontalAngle()
    {
        return GameplayConfigurationConstants.Instance.CameraJiggingHorizontalAngle;
    }

    public virtual float GetVerticalAngle()
    {
        return GameplayConfigurationConstants.Instance.CameraCaughtVerticalAngle;
    }

    public virtual void SetPosition()
    {
        // Compute position
        float horizontalAngle = GetHorizontalAngle();
        // The horizontal angle is in degrees around the Y axis; 0 places the camera at +Z from the
        // target.
        float posX = FollowingTarget.x + Distance * Mathf.Sin(Mathf.Deg2Rad * horizontalAngle);
        float posZ = FollowingTarget.z + Distance * Mathf.Cos(Mathf.Deg2Rad * horizontalAngle);


        // The vertical value multiplies Distance directly: Distance 10 and 0.3 put the camera 3
        // units above.
        float posY = FollowingTarget.y + Distance * GetVerticalAngle();

        if (StayUnderWater)
        {
            posY = Mathf.Min(posY, Camera.GetComponent<WaterTransitionDetector>().TransitionBottomHeight);
        }

        // Move to position
        Vector3 destination = new Vector3(posX, posY, posZ);
        // The step is FollowSpeed × real seconds: deltaTime 0.01 at timeScale 0.5 allows 0.02 ×
        // FollowSpeed.
        Camera.transform.position = Vector3.MoveTowards(Camera.transform.position, destination, Time.deltaTime / Time.timeScale * FollowSpeed);
    }

    public virtual void RotateToTarget()
    {
        Vector3 dir = (FollowingTarget - Camera.transform.position).normalized;
        Quaternion look = Quaternion.LookRotation(dir);
        // Turns at most rotateSpeed degrees per real second.
        Camera.transform.rotation = Quaternion.RotateTowards(
            Camera.transform.rotation,
            look,
            Time.deltaTime / Time.timeScale * rotateSpeed);
    }
}
