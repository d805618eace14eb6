/*
 * Marks one lake's icon on the globe: it holds the lake ID and the globe rotation that faces it,
 * shows lock visuals with the unlock level, and hides beta lakes unless configured.
 */
using UnityEngine;
using UnityEngine.UI;

public class LakeIconIdentifier : MonoBehaviour {

	public string tackleBoxID;
	public float globeRotationX;
	public float globeRotationZ;
	public GameObject Lock;
	public Text UnlockLevelNumber;
	public bool BetaLake;

	public void SetLocked(bool locked, int level) {
		Lock.gameObject.SetActive(locked);
		GetComponent<SaturationBrightnessContrast>().enabled = locked;

		UnlockLevelNumber.text = "LVL " + level;
	}

	void Start() {

		var show = GameplayConfigurationConstants.Instance.ShowBetaLakesInNonBeta;

		if(BetaLake && !show) {
			gameObject.SetActive(false);
		}
	}
}
