using UnityEngine;

public class WindSettings : MonoBehaviour
{
	public Vector4 Strength;

	public void ResetStrength()
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
		{
			foreach (Material m in r.sharedMaterials)
			{
				if (m) m.SetVector("_Wind", Strength);
			}
		}
	}
}
