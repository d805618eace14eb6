/*
 * Writes Strength to the _Wind vector of every child renderer's own material, inactive ones
 * included.
 */
using UnityEngine;

public class WindSettings : MonoBehaviour
{
	public Vector4 Strength;

	public void ResetStrength()
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
		{
			r.material.SetVector("_Wind", Strength);
		}
	}
}
