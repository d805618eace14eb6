/*
 * Tracks whether this object is above or below the water line and switches supplemental objects
 * and underwater camera effects to match, posting a WaterTransition notification on each change.
 * The two heights form a dead band, so small bobbing at the surface does not flip the state back
 * and forth.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Rebar.Util;

public class WaterTransitionDetector : MonoBehaviour
{
	public const string WaterTransitionNotification = "WaterTransition";
	public const string BelowKey = "below";

	public float TransitionTopHeight = 0.1f;
	public float TransitionBottomHeight = -0.1f;
	public List<GameObject> SupplementalAboveWater = new List<GameObject>();
	public List<GameObject> SupplementalBelowWater = new List<GameObject>();
	public DepthOfField DepthOfField;

	private bool centerAboveWater = true;

	public bool CenterAboveWater
	{
		get { return centerAboveWater; }
	}

	public void PreloadUnderWater()
	{
		// Uses only the bottom threshold and posts no notification, so at y 0 the state is above.
		centerAboveWater = transform.position.y > TransitionBottomHeight;
		ApplyState();
	}

	private void LateUpdate()
	{
		float height = transform.position.y;
		bool above = centerAboveWater;
		// Between the heights the previous state holds: coming from above, y -0.05 stays above,
		// and only y below -0.1 flips to below.
		if (height > TransitionTopHeight)
		{
			above = true;
		}
		else if (height < TransitionBottomHeight)
		{
			above = false;
		}

		if (above != centerAboveWater)
		{
			centerAboveWater = above;
			ApplyState();
			// The payload's below entry is true when the object has just gone under.
			NotificationCenter.DefaultCenter.PostNotification(WaterTransitionNotification, this, new Dictionary<string, object>() { { BelowKey, !above } });
		}
	}

	private void ApplyState()
	{
		foreach (GameObject item in SupplementalAboveWater)
		{
			if (item) item.SetActive(centerAboveWater);
		}
		foreach (GameObject item in SupplementalBelowWater)
		{
			if (item) item.SetActive(!centerAboveWater);
		}

		GameplayConfigurationConstants constants = GameplayConfigurationConstants.Instance;
		bool below = !centerAboveWater;
		// Each effect runs only underwater and only when its configuration flag is on.
		SetEffect<VignetteAndChromaticAberration>(below && constants.ShowVignette);
		SetEffect<DepthOfField>(below && constants.ShowDOF);
		SetEffect<BlurOptimized>(below && constants.ShowBlur);
		SetEffect<Twirl>(below && constants.ShowTwirlAndVortex);
		SetEffect<Vortex>(below && constants.ShowTwirlAndVortex);
	}

	private void SetEffect<T>(bool shouldBeEnabled) where T : MonoBehaviour
	{
		// Only effects on this same GameObject are switched; a missing one is skipped.
		T effect = GetComponent<T>();
		if (effect)
		{
			effect.enabled = shouldBeEnabled;
		}
	}
}
