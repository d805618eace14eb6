/*
 * A component holding a reference to a lake and a flag that marks the hotspot as secret.
 */
using UnityEngine;

public class HotspotMarker : MonoBehaviour
{
	public LakeController Lake;
	public bool IsSecret;
}
