/*
 * Moves the lure once it is in the water. Each frame it does one of four things: follows a jig in
 * progress, turns a detected flick into a jig, builds velocity toward the boat while input is
 * held, or lets the lure settle back to its rest depth. It then places the lure and updates the
 * finder display and the line. Flick directions go into a short history that is checked against
 * the lure's pattern; matched steps raise jig power, play rising sounds, save progress and post
 * the two notifications. While MidJig is set, LateUpdate runs the frame logic instead of Update,
 * and a coroutine clears it when the line stops moving. A bite switches to the hook phase, and
 * coming within one unit of the boat resets to the first phase.
 */
using UnityEngine;
using System.Collections.Generic;
using Rebar.Ui;
using Rebar.Util;

public class JiggingPhase : InputPhase
{
	public const string JigPatternStepCompletedNotification = "JigPatternStepCompletedNotification";
	public const string JigPatternFinishedNotification = "JigPatternFinishedNotification";

	private const int MaximumSwipePatternLength = 6;

	// Editor fields
	public float FlickDistance = 0.5f;
	public float FlickSpeed = 0.05f;
	
	[Range(0.01f, 0.79f)]
	public float MinJigPower = 0.125f;
	
	[Tooltip("Minimum time between jigs")]
	public float MinJigDelay = 0.25f;
	
	[Tooltip("Immediate velocity of the lure when a flick occurs")]
	public float JigVelocity = 0.5f;
	
	[Tooltip("Velocity while the lure is being reeled in without jigging")]
	public float ReelVelocity = 0.25f;

	public float StartReelDelay = 0.1f;
	
	[Tooltip("Velocity magnitude decrease per second")]
	public float VelocityDecay = 0.5f;
	
	[Tooltip("Velocity magnitude increase per second while reeling")]
	public float VelocityBuild = 1.5f;
	
	[Tooltip("Minimum depth the lure can be when jigging upward")]
	public float LureCeiling = -1;
	
	/// <summary>
	/// World units per second, applied to the lure position at the end of every DoUpdate.
	/// </summary>
	private Vector3 LureVelocity;
	/// <summary>
	/// Set when the line starts a jig and cleared by the coroutine callback once the line reports
	/// it has finished moving.
	/// </summary>
	private bool MidJig;
	/// <summary>
	/// Holds at most Pattern.Length directions. It is cleared after a pause of more than a second,
	/// an off-axis flick, a miss or a completed pattern.
	/// </summary>
	private List<LureSwipeDirection> RecentSwipes = new List<LureSwipeDirection>();
	/// <summary>
	/// Best pattern length reached with this lure. It is loaded in LureCreated and written back
	/// whenever it is beaten.
	/// </summary>
	private int KnownJiggingSteps;
	
	private float lastJigTime;
	private float startInputTime;
	
	protected override void OnEnable()
	{
		base.OnEnable();
		
		Lake.Status.SetResetButtonToRecast();
		Lake.Findicator.SetShowFishNotLure(false);
		Lake.Findicator.gameObject.SetActive(true);

		NotificationCenter.DefaultCenter.AddObserver(FishBitLure, "FishBitLureNotification");
		NotificationCenter.DefaultCenter.AddObserver(FishAttractionChanged, "FishChangedAttractionStateNotification");
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		
		NotificationCenter.DefaultCenter.RemoveObserver(this, "FishBitLureNotification");
		NotificationCenter.DefaultCenter.RemoveObserver(this, "FishChangedAttractionStateNotification");
	}
	
	protected override void LureCreated(LureBehavior lure)
	{
		base.LureCreated(lure);
		
		// Must be loaded before any swipe so AddSwipeToSequence compares against saved progress.
		KnownJiggingSteps = Lake.SaveGame.GameData.Equipment.GetLureStepsDiscovered(lure.OriginalLure.ID);
	}
	
	private void FishBitLure(Notification note)
	{
		Lure.FishBitLure();
		// The notification's sender is cast to the fish that becomes the hook phase's attacker.
		SwitchToPhase<HookPhase>().AttackingFish = (FishSwimBehavior)note.Sender;
	}
	
	private void FishAttractionChanged(Notification note)
	{
		LureBehavior.AttractionType type = (LureBehavior.AttractionType)(int)note.UserInfo["FishChangedAttractionStateKey"];
		LureBehavior.AttractionType currentType = LureBehavior.AttractionType.None;
		
		FishSwimBehavior fish = (FishSwimBehavior)note.Sender;
		
		if (Lake.Status.CurrentFish != null) {
			currentType = Lake.Status.CurrentFish.CurrentAttraction;
		}
		
		if (Lake.Status.CurrentFish == fish) {
			// Check if we should clear it
			if (type == LureBehavior.AttractionType.None) {
				Lake.Status.CurrentFish = null;
			}
		} else {
			// Check if it's a bigger deal than the current fish
			if (type >= currentType) {
				// A tie goes to the newcomer because of >=. With no current fish, the comparison
				// is against None, so any fish is taken.
				Lake.Status.CurrentFish = fish;
			}
		}
	}
	
	// Gives a direction vector to the boat from the current point, skewed by angle degrees
	private Vector3 VectorToBoat(float angle)
	{
		Vector3 boatPosition = Lake.Boat.transform.position;
		
		Vector3 boatVector = Lure.transform.position - boatPosition;
		boatVector.y = 0;
		boatVector.Normalize();
		
		float absoluteDepth = Lure.transform.position.y + Lure.ReferenceLure.BuoyantDepth;
		
		// Hand-wavey thing here to adjust for angle
		boatVector.y = Mathf.Lerp(-0.2f, 0.0f, Mathf.Clamp01(absoluteDepth / 0.5f));
		
		// The lerp above tilts the vector down by up to 0.2 at rest depth or deeper and flattens
		// it from 0.5 above. For example, 0.25 gives -0.1. Angle 0 points away from the boat and
		// 180 points toward it.
		Quaternion rotation = Quaternion.LookRotation(boatVector);
		
		Vector3 axis =  rotation * Vector3.up;
		Vector3 vector = Vector3.ProjectOnPlane(rotation * Vector3.forward, axis);
		
		Quaternion angleRotation = Quaternion.AngleAxis(angle, axis);

		return angleRotation * vector;
	}
	
	protected override void Update()
	{
		base.Update();
		
		if (!MidJig) {
			DoUpdate();
		}
	}
	
	private void DoUpdate()
	{
		// Handle lingering glow
		if (lastJigTime < Time.time - 1) {
			Lure.Powerful = false;
		}
		
		float percent;
		
		// Are we doing something right now?
		if (MidJig) {
			// The velocity carries the lure to the line end within this single frame, so it tracks
			// the line during a jig.
			LureVelocity = (Lure.AttachedLine.EndOfLine - Lure.transform.position) / Time.deltaTime;
		} else if (lastJigTime + MinJigDelay < Time.time && CheckFlicked(FlickDistance, FlickSpeed, out percent)) { // Did we just flick?
			float angle = GetCurrentAngle();
			
			float jigPower = AddSwipeToSequence(angle);
			
			lastJigTime = Time.time;
			
			// A flick within 45 degrees of 0 still counts toward the pattern and restarts the
			// delay, but it moves nothing. Wider angles snap to ±165, which is 15 degrees off the
			// direction toward the boat.
			if (angle > -165 && angle < 165) {
				if (angle < -45) {
					// Force a near-vertical jig
					angle = -165;
				} else if (angle > 45) {
					angle = 165;
				} else {
					// No jig!
					return;
				}
			}

			Lake.Tutorials.Jigged();
			
			ResetStartPosition();
			
			// Sideways swirling
			Vector3 direction = VectorToBoat(angle);
			
			Lure.AttachedLine.Jigged(direction);
			MidJig = true;
			StartCoroutine(new WaitUntilConditionAction(() => Lure != null && Lure.AttachedLine.PercentMoving >= 1).ThenRun(() =>
			{
				MidJig = false;
				
				if (Lure)
				{
					Lure.Jigged(jigPower);
					LureVelocity = direction.normalized * JigVelocity;
				}
			}).AsCoroutine());
		} else if (InputActive) {
			// Are we holding?
			if (InputBegan)
			{
				startInputTime = Time.time;
			}
			else if (!MidJig && Time.time > startInputTime + StartReelDelay) {
				ReelingSounds.CurrentSpeed = 0;
				
				// Reeling in
				Lure.AttachedLine.Reeling = true;
			
				Vector3 direction = VectorToBoat(180.0f);
				// Reeling is horizontal only; depth is left to the ceiling clamp and terrain
				// check.
				direction.y = 0;
				Vector3 velocity = direction.normalized * ReelVelocity;
				
				LureVelocity = Vector3.MoveTowards(LureVelocity, velocity, VelocityBuild * Time.deltaTime);
			}
		} else {
			Lure.AttachedLine.Reeling = false;
			ReelingSounds.CurrentSpeed = -1;

			if (!MidJig) {
				// Nothing, waiting to lower
				float absoluteDepth = Lure.transform.position.y + Lure.ReferenceLure.BuoyantDepth;
				// The target speed is proportional to height above rest depth. For example, 2
				// units above gives 2 per second downward, and below rest depth the target points
				// upward.
				Vector3 velocity = Vector3.down * absoluteDepth;
				LureVelocity = Vector3.MoveTowards(LureVelocity, velocity, VelocityDecay * Time.deltaTime);
			}
		}
		
		// Move
		Vector3 delta = LureVelocity * Time.deltaTime;
		Vector3 lurePosition = Lure.transform.position + delta;
		
		// During a jig the position follows the line end with no ceiling or terrain clamp.
		if (MidJig) {
			
		} else if (lurePosition.y > LureCeiling) {
			LureVelocity.y = 0;
			lurePosition.y = LureCeiling;
		} else {			
			// Don't let the lure go alllllll the way to the terrain
			int layer = LayerMask.GetMask("Underwater Terrain");
			Vector3 rayStart = lurePosition;
			rayStart.y = 0;
			RaycastHit hit;
			
			// The ray runs from the surface down to the new depth. A hit means terrain lies above
			// that point, so the lure is lifted onto it.
			if (Physics.Raycast(rayStart, Vector3.down, out hit, -lurePosition.y, layer)) {
				lurePosition.y = hit.point.y;
			}
		}
		
		Lure.transform.position = lurePosition;
		// Only horizontal movement shifts the population area centre.
		delta.y = 0;
		Lake.LakeCastArea.PopulationArea.Center += delta;
		
		Debug.DrawRay(Lure.transform.position, LureVelocity);
		
		// Update Findicator
		Vector3 boatPosition = Lake.Boat.transform.position;
		// Flattening to the boat's height makes the distance purely horizontal.
		lurePosition.y = boatPosition.y;
		
		Vector3 distanceV = lurePosition - Lake.Boat.transform.position;
		float distance = distanceV.magnitude;
		
		// The reel-in percent below is 0 at a distance of 4 or more and 0.5 at a distance of 2.
		Lake.Findicator.SetFishPosition(distance, Lake.LakeCastArea.MaxDistance, -Lure.transform.position.y);

		// Update fishing line
		Lake.FishingLine.ReelInPercent = 1 - Mathf.Clamp01(distance / 4);
		
		// Game over condition
		if (distance < 1) {
			Lake.SaveGame.Tutorials.Step(TutorialStep.ReeledIn, null);
			DoReset(GameFishingEndReason.ReeledIn);
		}
	}
	
	// If returns < 1, jiggly behaviour
	// If returns >= 1, awesomest jiggly behaviour!
	private float AddSwipeToSequence(float angle)
	{
		int requiredCount = Lure.ReferenceLure.Pattern.Length;
		
		if (requiredCount < 2) {
			// Let us give credit for single boosts
			return MinJigPower;
		}
		
		// Check for an old pattern
		if (lastJigTime < Time.time - 1) {
			RecentSwipes.Clear();
		}
		
		// Convert the angle to a direction
		LureSwipeDirection direction;
		
		// Four 80-degree sectors centre on 0, 90, 180 and 270. Angles in the 10-degree gaps, such
		// as 45, count as off-axis.
		if (Mathf.Abs(Mathf.DeltaAngle(angle, 0)) < 40) {
			direction = LureSwipeDirection.Up;
		} else if (Mathf.Abs(Mathf.DeltaAngle(angle, 90)) < 40) {
			direction = LureSwipeDirection.Right;
		} else if (Mathf.Abs(Mathf.DeltaAngle(angle, 180)) < 40) {
			direction = LureSwipeDirection.Down;
		} else if (Mathf.Abs(Mathf.DeltaAngle(angle, 270)) < 40) {
			direction = LureSwipeDirection.Left;
		} else {
			Lure.Powerful = false;
			RecentSwipes.Clear();
			return MinJigPower;
		}
		
		// Add the direction to the history
		RecentSwipes.Add(direction);
		
		// Limit the size of the list
		if (RecentSwipes.Count > requiredCount) {
			// Keeps only the newest requiredCount entries.
			RecentSwipes.RemoveRange(0, RecentSwipes.Count - requiredCount);
		}
		
		// Find out if we have a pattern match
		int matchCount = 0;
		
		// Each suffix starting at i is compared with the pattern's opening steps. Going downward,
		// the last assignment is the longest matching suffix. For example, with pattern Up,Up,Down
		// and history Down,Up,Up, the suffixes [Up] and [Up,Up] match but the full history does
		// not, giving 2.
		for (int i = RecentSwipes.Count - 1; i >= 0; i--) {
			if (MatchesSwipePattern(i)) {
				matchCount = RecentSwipes.Count - i;
			}
		}
		
		// If we're hitting new highs, update and jiggle!
		if (matchCount > KnownJiggingSteps) {
			KnownJiggingSteps = matchCount;
			Lake.SaveGame.GameData.Equipment.SetLureStepsDiscovered(Lure.OriginalLure.ID, KnownJiggingSteps);
			
			if (matchCount == requiredCount) {
				SoundManager.PlaySound(global::SoundEffect.LurePatternDiscovered);
			}
		}
		
		if (matchCount > 0) {
			int localCount = Mathf.Clamp(matchCount, 1, MaximumSwipePatternLength) - 1;

			// Shorter patterns start further along the sound sequence so their final step ends on
			// the same sound. For example, with requiredCount 4, step1 is CorrectJig1+2, and a
			// full match (localCount 3) plays CorrectJig1+5.
			SoundEffect step1 = SoundEffect.CorrectJig1 + (MaximumSwipePatternLength - requiredCount);
			SoundEffect step = step1 + localCount;

			SoundManager.PlaySound(step);
		}
		
		if (matchCount == requiredCount) {
			// We have a winner!
			if (direction == LureSwipeDirection.Up) {
				// An Up flick moves nothing in DoUpdate, so one that completes the pattern gets
				// its full-power jig here.
				Lure.Jigged(1);
			}
			
			RecentSwipes.Clear();
			Lure.Powerful = true;
			
			NotificationCenter.DefaultCenter.PostNotification(JigPatternFinishedNotification, this);
			
			return 1;
		}
		
		if (matchCount > 0) {
			// So close!
			Lure.Powerful = true;
			
			NotificationCenter.DefaultCenter.PostNotification(JigPatternStepCompletedNotification, this);
			
			// Partial matches scale between MinJigPower and 0.25. For example, with MinJigPower
			// 0.125 and 2 of 4 steps, the result is 0.1875.
			return Mathf.Lerp(MinJigPower, 0.25f, (float)matchCount / requiredCount);
		}
		
		// No match :(
		RecentSwipes.Clear();
		Lure.Powerful = false;
		return MinJigPower;
	}
	
	private bool MatchesSwipePattern(int startingIndex)
	{
		// Can't match anything if we're before the main index
		int swipeCount = RecentSwipes.Count - startingIndex;
		LureSwipeDirection[] pattern = Lure.ReferenceLure.Pattern;
		
		// A suffix longer than the pattern cannot match.
		if (swipeCount > pattern.Length) {
			return false;
		}
		
		for (int i = 0; i < swipeCount; i++) {
			if (Lure.ReferenceLure.Pattern[i] != RecentSwipes[i + startingIndex]) {
				return false;
			}
		}
		
		return true;
	}
	
	// Jigging motion needs to push the boat
	private void LateUpdate()
	{
		if (MidJig) {
			DoUpdate();
		}
	}
	
	private void Reset()
	{
		// Acts only while this phase is the active one.
		if (enabled) {
			DoReset(GameFishingEndReason.ResetDuringJig);
		}
	}
	
	private void DoReset(GameFishingEndReason reason)
	{
		// Clean up
		ReelingSounds.CurrentSpeed = -1;

		Lake.Game.Recast();
		
		Lake.Findicator.gameObject.SetActive(false);
		
		Lake.ResetToFirstPhase(reason, null);
	}
}
