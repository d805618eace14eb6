/*
 * Applies Aspect to the attached camera at start and again whenever the inspector value changes.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraAspectSetter : MonoBehaviour 
{
    public float Aspect = 1;
	
    void Start()
    {
        this.GetComponent<Camera>().aspect = Aspect;
    }

    void OnValidate()
    {
        this.GetComponent<Camera>().aspect = Aspect;
    }
}
