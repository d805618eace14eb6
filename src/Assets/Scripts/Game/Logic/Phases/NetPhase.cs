/*
 * Lifts a netted fish out of the water. Update relies on SetFish having provided Fish, and
 * OnEnable records the lure's position as the start. Each frame the lure and fish move toward the
 * fisherman's display point while the fish turns toward a fixed pose. Once the water transition
 * reports its center above water, the fish snaps to that pose, gains a gentler wobble, and
 * FishCaughtPhase takes over.
 */
using UnityEngine;

// When a fish is in the net in between the fisherman and the boat.
public class NetPhase : GenericPhase
{
	private Vector3 startPosition;
	public float RotateSpeed = 180;
	public float RiseSpeed = 0.5f;
	private GameObject Fish;
	private float percentComplete;

	protected override void OnEnable()
	{
		base.OnEnable();
		
		Lake.Status.SetResetButtonToNothing();
		Lake.FishingLine.ReelInPercent = 1;
		
		startPosition = Lure.transform.position;
		percentComplete = 0;
		
		Lake.WaterTransition.enabled = true;
	}
	
	protected override void Update()
	{
		base.Update();
	
		// Keeps the z angle from the wobble so the fish still sways while it turns.
		Quaternion targetRotation = Quaternion.Euler(270, 270, Fish.GetComponent<RotateFishOnLine>().AppliedRotation.eulerAngles.z);
		
		Fish.transform.rotation = Quaternion.RotateTowards(Fish.transform.rotation, targetRotation, Time.deltaTime * RotateSpeed);
		
		// RiseSpeed 0.5 reaches 1 after two seconds; Lerp clamps any overshoot.
		percentComplete += Time.deltaTime * RiseSpeed;
		
		Vector3 endPosition = Lake.Fisherman.DisplayFishPosition.position;
		
		// Reaching the surface ends the rise whatever the progress.
		if (Lake.WaterTransition.CenterAboveWater) {
			percentComplete = 1;
			Fish.transform.rotation = targetRotation;
			Fish.transform.localScale = Vector3.one;
			Fish.GetComponentInChildren<Renderer>().useLightProbes = false;
			
			RotateFishOnLine rotator = Fish.AddComponent<RotateFishOnLine>();
			rotator.Frequency = 0.5f;
			rotator.Magnitude = 20;
		}
		
		Lure.transform.position = Vector3.Lerp(startPosition, endPosition, percentComplete);
		
		// Subtracting the mouth offset puts the mouth, not the pivot, on the lure's point.
		Vector3 mouthOffset = Fish.GetComponent<FishSwimBehavior>().Mouth.transform.position - Fish.transform.position;
		
		Fish.transform.position = Vector3.Lerp(startPosition, endPosition, percentComplete) - mouthOffset;
		
		if (Lake.WaterTransition.CenterAboveWater) {
			SwitchToPhase<FishCaughtPhase>().SetFish(Fish);
		}
	}
	
	public void SetFish(GameObject fish)
	{
		Fish = fish;
		
		RotateFishOnLine rotator = Fish.AddComponent<RotateFishOnLine>();
		rotator.Frequency = 0.7f;
		rotator.Magnitude = 30;
	}
	
	protected override bool Countdown
	{
		get
		{
			return false;
		}
	}
}
