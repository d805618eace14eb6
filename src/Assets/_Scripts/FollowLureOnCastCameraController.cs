/*
 * Moves the camera while a cast lure is in flight. On enable, a coroutine walks targetDistance,
 * targetRise and the approach speed through timed phases and switches slow motion on and off. Each
 * LateUpdate eases the current values toward those targets and places the camera. For Normal or
 * Secret hotspot casts the camera orbits behind the lure's path; for other casts it only turns
 * toward the lure and snaps behind it once the lure reaches the water. Nothing happens until
 * LureCreated has set the target.
 */
using System.Collections;
using UnityEngine;

public class FollowLureOnCastCameraController : CameraController
{
    public TimeScaleController TimeController;

    public float TimeToStartEvent = 0.2f, TimeToZoomIn = 0.85f, TimeToStayZoomedIn = 0.5f, TimeToZoomOut = 0.5f;
    public float FinalRise = -90f, RiseSpeed = 25f;

    /// <summary>
    /// Units per real second that curDistance moves toward targetDistance; each phase of Enabled
    /// sets it again.
    /// </summary>
    private float currentDistanceDeltaSpeed = 8f;

    public GameObject WaterSplashParticlesPrefab;

    private float curDistance, curRise, targetDistance, targetRise;

    private bool canShowSplashParticle;

    private Vector3 prevPosition;

    private LureBehavior target;

    public override void OnEnable()
    {
        base.StartCoroutine(Enabled());
    }

    public override void OnDisable()
    {
        base.StopAllCoroutines();
        TimeController.SetSlowMotion(1f, 0f);
        // Offsetting prevPosition makes the lure look as if it moved, so the forced LateUpdate
        // below skips the no-movement early return and places the camera one last time.
        prevPosition = target.transform.position + Vector3.back;
        LateUpdate();
    }

    private IEnumerator Enabled()
    {
        this.targetDistance = GameplayConfigurationConstants.Instance.CameraOnCastStartDistance;
        this.targetRise = FinalRise;
        this.currentDistanceDeltaSpeed = GameplayConfigurationConstants.Instance.CameraOnCastStartToMidSpeed;
        this.canShowSplashParticle = false;
        yield return new WaitForSeconds(TimeToStartEvent);

        this.canShowSplashParticle = true;

        TimeController.SetSlowMotion(GameplayConfigurationConstants.Instance.CameraOnCastTimeScaleWhenSlowed, TimeToZoomIn);

        this.targetDistance = GameplayConfigurationConstants.Instance.CameraOnCastMidDistance;
        this.currentDistanceDeltaSpeed = GameplayConfigurationConstants.Instance.CameraOnCastStartToMidSpeed;

        float zoomTime = TimeToZoomIn;

        // Time.deltaTime is scaled, so dividing by Time.timeScale counts real seconds: at scale
        // 0.25 a 0.004 s frame removes 0.016, and the zoom lasts TimeToZoomIn real seconds despite
        // slow motion.
        while (zoomTime > 0f)
        {
            zoomTime -= Time.deltaTime / Time.timeScale;
            yield return null;
        }

        // WaitForSeconds runs on scaled time, so multiplying by the current scale makes the pause
        // about TimeToStayZoomedIn real seconds while the scale holds steady.
        yield return new WaitForSeconds(TimeToStayZoomedIn * Time.timeScale);

        TimeController.SetSlowMotion(1f, TimeToZoomOut);

        targetDistance = GameplayConfigurationConstants.Instance.CameraOnCastEndDistance;
        currentDistanceDeltaSpeed = GameplayConfigurationConstants.Instance.CameraOnCastMidToEndSpeed;

        // Keeps the end framing until the lure is at or below height 0, then eases rise and
        // distance to zero.
        while (this.target.transform.position.y > 0f)
        {
            yield return null;
        }

        targetRise = 0;
        targetDistance = 0f;
    }

    private void LureCreated(LureBehavior lure)
    {
        target = lure;
        curDistance = Vector3.Distance(target.transform.position, Camera.transform.position);
        curRise = 0f;
        prevPosition = lure.transform.position;
    }

    private void LateUpdate()
    {
        // A zero time scale is ruled out because both camera paths divide Time.deltaTime by it.
        if (!target || Time.timeScale == 0)
        {
            return;
        }

        if (target.CastResult.Hotspot == HotspotType.Normal || target.CastResult.Hotspot == HotspotType.Secret)
        {
            UpdatePerfectCastAnimation();
        }
        else
        {
            WaitForLure();
        }
    }

    private void UpdatePerfectCastAnimation()
    {
        curDistance = Mathf.MoveTowards(curDistance, targetDistance, Time.deltaTime / Time.timeScale * currentDistanceDeltaSpeed);
        curRise = Mathf.MoveTowards(curRise, targetRise, Time.deltaTime / Time.timeScale * RiseSpeed);

        float angle = 180f;

        if (target.transform.position != prevPosition)
        {
            Vector3 dirVector = (target.transform.position - prevPosition);
            // The Vector2 values become (x, z, 0), so this is the unsigned angle, from 0 to 180,
            // between the horizontal travel and (0, -1). For travel straight along +z, 180 * 0.97
            // = 174.6, which turns forward almost to -z and puts the camera behind the lure.
            angle = Vector3.Angle(new Vector2(0f, -1f), new Vector2(dirVector.x, dirVector.z)) * .97f;
            if (dirVector.x > 0)
            {
                angle = -angle;
            }
        }
        else
        {
            // With no movement there is no heading, so the camera stays where it is and
            // prevPosition is unchanged.
            return;
        }

        // Pitch curRise lifts the offset: at FinalRise -90, forward turns straight up, so the
        // camera sits curDistance above the lure.
        Vector3 pos = (Quaternion.Euler(curRise, angle, 0f) * Vector3.forward) * curDistance + target.transform.position;
        Camera.transform.position = pos;

        Quaternion rot = Quaternion.LookRotation(target.transform.position - Camera.transform.position);
        Camera.transform.rotation = rot;

        // Fires once, because ShowWaterSplashParticle clears the flag, which Enabled sets only
        // after TimeToStartEvent.
        if (target.transform.position.y <= .2f && canShowSplashParticle)
            ShowWaterSplashParticle();

        prevPosition = target.transform.position;
    }

    private void WaitForLure()
    {
        Vector3 pos = target.transform.position;

        if (pos.y <= .2f && canShowSplashParticle)
            ShowWaterSplashParticle();

        if (target.transform.position.y <= 0f)
        {
            // Euler(0, 180, 0) * forward is -z, so the camera sits CameraOnCastEndDistance behind
            // the lure along world -z.
            Camera.transform.position = (Quaternion.Euler(0f, 180f, 0f) * Vector3.forward) * GameplayConfigurationConstants.Instance.CameraOnCastEndDistance + target.transform.position;
        }

        // Turns at most 45 degrees per real second toward the lure instead of snapping to it.
        Camera.transform.rotation = Quaternion.RotateTowards(Camera.transform.rotation, Quaternion.LookRotation(target.transform.position - Camera.transform.position), Time.deltaTime / Time.timeScale * 45f);
    }

    private void ShowWaterSplashParticle()
    {
        // Cleared before the prefab check, so one enable tries the splash at most once, even when
        // there is no prefab.
        this.canShowSplashParticle = false;

        if (WaterSplashParticlesPrefab != null)
        {
            GameObject particleObj = (GameObject)GameObject.Instantiate(WaterSplashParticlesPrefab);
            particleObj.transform.parent = target.transform.parent;
            // Placed at height 0 under the lure's horizontal position.
            particleObj.transform.position = new Vector3(target.transform.position.x, 0, target.transform.position.z);
        }
    }
}
