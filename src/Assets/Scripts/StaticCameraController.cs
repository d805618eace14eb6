/*
 * Holds a camera at a captured pose and lets Pan orbit it around the Orbit transform's vertical
 * axis. The first time a linked camera is seen, in OnEnable or else in Start, its field of view,
 * position and rotation are stored as defaults. Enabling then restores that pose and field of view
 * and reapplies the current pan.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class StaticCameraController : CameraController
{
    /// <summary>
    /// A value of zero means the defaults have not been captured yet; CopyParameters uses this as
    /// its guard.
    /// </summary>
    private float DefaultFieldOfView;
    [NonSerialized] public Vector3 Position;
    [NonSerialized] public Quaternion Rotation;
    [NonSerialized] public Transform Orbit;
    private float pan;

    public float Pan
    {
        get { return pan; }
        set
        {
            if (pan != value)
            {
                pan = value;
                if (isActiveAndEnabled)
                {
                    // Each change starts again from the stored pose instead of the current
                    // transform, so pans do not add up: setting 30 and then 45 ends 45 degrees
                    // from the base.
                    Camera.transform.position = Position;
                    Camera.transform.rotation = Rotation;
                    Camera.transform.RotateAround(Orbit.position, Vector3.up, pan);
                }
            }
        }
    }

    private void Start()
    {
        if (DefaultFieldOfView == 0f && Camera)
        {
            Debug.LogWarning("Camera wasn't linked when enabling, but is linked on start");
            CopyParameters();
        }
    }

    private void CopyParameters()
    {
        if (DefaultFieldOfView == 0f)
        {
            DefaultFieldOfView = Camera.fieldOfView;
            Position = Camera.transform.position;
            Rotation = Camera.transform.rotation;
        }
    }

    public override void OnEnable()
    {
        if (Camera)
        {
            CopyParameters();
            Camera.transform.position = Position;
            Camera.transform.rotation = Rotation;
            float pan = this.pan;
            // Clearing the field first lets the saved value pass the setter's equality check, so
            // the pan is reapplied to the restored pose.
            this.pan = 0f;
            Pan = pan;
            Camera.fieldOfView = DefaultFieldOfView;
        }
        else
        {
            Debug.LogError("No camera linked when trying to start static camera");
        }
    }
}
