/*
 * Base for camera behaviours whose Camera property lazily takes the 3D camera of a LakeController
 * found in the scene, searching again on each access until one is found; the enable hooks are
 * empty virtuals.
 */
using UnityEngine;

public abstract class CameraController : MonoBehaviour
{
    private Camera linkedCamera;

    public Camera Camera
    {
        get
        {
            if (!linkedCamera)
            {
                LakeController lake = FindObjectOfType<LakeController>();
                if (lake)
                {
                    linkedCamera = lake.Camera3D;
                }
            }
            return linkedCamera;
        }
    }

    public virtual void OnEnable()
    {
    }

    public virtual void OnDisable()
    {
    }
}
