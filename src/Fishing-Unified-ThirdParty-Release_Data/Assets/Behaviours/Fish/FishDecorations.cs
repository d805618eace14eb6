/*
 * Spawns effect prefabs on fish. Each Do method passes one prefab and the fish's transform to
 * Spawn, which places the effect at the fish's position and rotation and parents it to the fish.
 * An unassigned prefab spawns nothing.
 */
using UnityEngine;

public class FishDecorations : MonoBehaviour
{
	public GameObject GlowPrefab;
	public GameObject SonarPrefab;
	public GameObject DartPrefab;
	public GameObject SadFacesPrefab;
	public GameObject SnappedLineTrailPrefab;

	public void DoGlow(FishSwimBehavior fish)
	{
		Spawn(GlowPrefab, fish.transform);
	}

	public void DoEchoTheDolphinSonar(FishSwimBehavior fish)
	{
		Spawn(SonarPrefab, fish.transform);
	}

	public void DoDartEffect(FishSwimBehavior fish)
	{
		Spawn(DartPrefab, fish.transform);
	}

	public void DoSadFaces(FishFightBehavior fish)
	{
		Spawn(SadFacesPrefab, fish.transform);
	}

	public void DoSnappedLineTrail(FishFightBehavior fish)
	{
		Spawn(SnappedLineTrailPrefab, fish.transform);
	}

	private void Spawn(GameObject prefab, Transform fish)
	{
		if (prefab)
		{
			GameObject effect = (GameObject)Instantiate(prefab, fish.position, fish.rotation);
			// Passing true keeps the spawn placement unchanged while the effect then moves with
			// the fish.
			effect.transform.SetParent(fish, true);
		}
	}
}
