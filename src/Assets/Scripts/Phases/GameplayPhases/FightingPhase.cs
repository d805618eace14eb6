/*
 * Runs the fight with a hooked fish. It turns the player's drag on the ring into a reel force and
 * a sideways turn, and it turns the fish's swim direction into a pull direction. `Update` reads
 * the input, moves the line's tension and HP, and hands the resulting pull to the fish.
 * `LateUpdate` then compares this frame's pull with the last one to jig the bait and start dart
 * quick-time events, changes the tension, and moves the lure onto the fish. The fight ends in one
 * of four ways: the line snaps, the fish escapes after a bad hook, the fish reaches the net, or
 * the player confirms cutting the line.
 */
using Rebar.Util;
using UnityEngine;

/// <summary>
/// Represents the phase in the game where there is a fish is hooked and 
/// the user is fighting the fish.
/// </summary>
public class FightingPhase : InputPhase
{
	#region Constants

	public const string LineSnappedNotification = "LineSnappedNotification";

    /// <summary>
    /// Pull directions come from `GetFishPull`. `FishPullAway` is negative, so the `FishPull &gt;=
    /// FishPullLeft` test in `UpdateDartQTE` leaves it out and only sideways pulls start a
    /// quick-time event.
    /// </summary>
    private const int FishPullNone = 0;
    private const int FishPullLeft = 1;
    private const int FishPullRight = 2;
    private const int FishPullAway = -1;

	#endregion

	#region Fields

	public Reel ReferenceReel;

	public float RadialDeadZone = 2.0f;
	public float MaxRadialDistance = 6.5f;
	public float MaxPullDeltaDegrees = 0.1f;
	public float PullAngleSpread = 30.0f;

	public float BadHookTime = 20;
	
	/// <summary>
	/// The drag offset from `StartPosition`, clamped and with the dead zone applied in
	/// `UpdateInput`. It is zeroed whenever input is inactive.
	/// </summary>
	protected Vector3 DeltaPos;

	private float HPDecreaseMultiplier = 1f;
	private float TensionIncreaseMultiplier = 1f;
	private float TensionDecreaseMultiplier = 1f;
	
	private float reelForce;
	private float angleSpeed;
	
	/// <summary>
	/// The two horizontal limits the lure can be swung toward. They are set once per fight in
	/// `StartFight`, half of `PullAngleSpread` either side of the boat-to-lure direction.
	/// </summary>
	private Vector3 minAngle;
	private Vector3 maxAngle;
	private float lineTension;
	private float hpLeft;
	/// <summary>
	/// Positive infinity on a good hook, so the countdown in `UpdateLine` never reaches zero.
	/// </summary>
	private float timeLeftForBadCatch;

	public GameObject JumpSplashParticle;
	/// <summary>
	/// 0 before a jump's first splash, 1 after it, and 2 after the landing splash. It goes back to
	/// 0 once the fish is no longer jumping.
	/// </summary>
	private int nextSplashParticleIdx = 0;

    private float reelingPercent;
    private float reelingPercentVelocity;

    private int FishPull;
    /// <summary>
    /// The value of `FishPull` from the previous `LateUpdate`. A difference from it marks a change
    /// of direction, which jigs the bait and can start a quick-time event.
    /// </summary>
    private int LastFrameFishPull;

    private bool QTEActive = false;
    private float QTERemaining = 0;

    /// <summary>
    /// Despite its name, this is measured from the hooked fish's position. `UpdateLurePosition`
    /// adds it back to make the population area follow the fish.
    /// </summary>
    Vector3 PopulationCenterOffsetFromLure;

	#endregion

    #region Methods

    protected override bool InputActive
    {
        get { return Lake.Ring.Input.Touching; }
    }

    protected override bool InputBegan
    {
        // A touch only counts as beginning when the ring also reports it is being touched.
        get { return InputActive && base.InputBegan; }
    }

    /// <summary>
    /// Publicly accessible if the input is active.
    /// </summary>
    /// <returns>True if the input is active, false otherwise.</returns>
	public bool IsInputActive()
	{
		return InputActive;
	}

    public FishFightBehavior HookedFish
    {
        get;
        private set;
    }

	void SelectedEquipment()
	{
		// Choose the selected reel.
		ReferenceReel = Lake.Game.Player.SelectedReel;
		Lake.FishingLine.ReferenceLine = Lake.Game.Player.SelectedLine;
	}
	
	#endregion

	#region State Management

	/// <summary>
	/// Starts the fight against the hooked fish.
	/// </summary>
	/// <param name="fishSwim">Fish swimming behavior.</param>
	/// <param name="goodHook">If process is a good hook.</param>
	public void StartFight(FishSwimBehavior fishSwim, bool goodHook)
	{
		// Create angle bounds.
		Vector3 direction = (Lure.transform.position - Lake.Boat.transform.position);
		// Rotating the direction by plus and minus half the spread around Y gives the two swing
		// limits. With a spread of 30 they sit 15 degrees either side.
		minAngle = Quaternion.Euler(0, PullAngleSpread / 2, 0) * direction;
		maxAngle = Quaternion.Euler(0, -PullAngleSpread / 2, 0) * direction;

		hpLeft = Lake.FishingLine.ReferenceLine.HP;

		Lure.Hidden = true;

		reelForce = 0;
		angleSpeed = 0;

        QTEActive = false;

		// A bad hook starts a `BadHookTime` countdown and half of the line's maximum tension, so
		// it needs careful handling from the first frame.
		timeLeftForBadCatch = (goodHook) ? float.PositiveInfinity : BadHookTime;

		lineTension = (goodHook) ? 0 : Lake.FishingLine.ReferenceLine.MaxTension / 2;
		
		// Move the population center down to where the caught fish is
		Vector3 populationCenter = Lake.LakeCastArea.PopulationArea.Center;
		// The population center is flattened to y 0 before the offset is taken.
		// `UpdateLurePosition` later keeps that y.
		populationCenter.y = 0;
		Lake.LakeCastArea.PopulationArea.Center = populationCenter;
		
		SetHookedFish(fishSwim);
		PopulationCenterOffsetFromLure = populationCenter - HookedFish.transform.position;

		Lake.Game.FishHooked();

	}

	/// <summary>
	/// Makes `fishSwim` the fought fish, either at the start of a fight or when another fish bites
	/// mid-fight. Any previous fish has its quick-time event cancelled and is destroyed, and
	/// `FinalLure` is set from the current lure. The new fish loses its collider, its swim behavior
	/// is switched to fight behavior, and the lure, line and camera are pointed at it. The HP and
	/// tension multipliers are recomputed from the selected line and reel for this fish.
	/// </summary>
	private void SetHookedFish(FishSwimBehavior fishSwim)
	{
        if (HookedFish != null)
        {
            QTEReset();

            Destroy(HookedFish.gameObject);
            Lake.Game.Player.FinalLure = Lure.ReferenceLure;
        }

        fishSwim.MouthBitePercent = 1.0f;

        Destroy(fishSwim.gameObject.GetComponent<Collider>());

        Lake.Status.CurrentFish = fishSwim;

        HookedFish = fishSwim.GetComponent<FishFightBehavior>();

        fishSwim.enabled = false;
        HookedFish.enabled = true;
		
		Lure.HookedFish = HookedFish;
		Lake.FishingLine.AttatchedTo = HookedFish.LureAttatch;

		FishFightCameraController fishCam = (FishFightCameraController)this.CameraController;
		fishCam.Target = HookedFish;

		FishingLine.LineWeightMultiplierInfo mults = this.Lake.FishingLine.ReferenceLine.GetMultipliersForFish(HookedFish.FishEntry);
		
		HPDecreaseMultiplier = mults.HPDecreaseMultiplier;

        // The reel's tension rates are combined with the line's per-fish multipliers.
        // `UpdateTension` uses the first when tension rises, and both `Update` and `UpdateTension`
        // use the second when it falls.
        TensionIncreaseMultiplier = ReferenceReel.LineTensionIncrease * mults.LineTensionIncreateMultiplier;
        TensionDecreaseMultiplier = ReferenceReel.LineTensionDecrease * mults.LineTensionDecreaseMultiplier;
	}


	protected override void OnEnable()
	{
		base.OnEnable();

		Lake.Ring.gameObject.SetActive(true);
		Lake.Ring.UpdatePosition(Vector2.zero, MaxRadialDistance);

        Lake.Ring.UpdateTension(0);

		Lake.Findicator.gameObject.SetActive(true);

        Lake.Status.SetResetButtonToNothing();
        Lake.Status.CutLineVisible = Lake.Game.CanFail;

        // Lets a second fish that bites the lure during the fight take over as the hooked fish,
        // through `FishBitMidFight`.
        Rebar.Util.NotificationCenter.DefaultCenter.AddObserver(FishBitMidFight, "FishBitLureNotification", null, false);
	}

	void FishBitMidFight(Notification note)
	{
		// A mid-fight bite is ignored while the current fish is in a jump.
		if(HookedFish.Jumping)
		{
			return;
		}

		FishSwimBehavior bitFish = (FishSwimBehavior)note.Sender;
		SoundManager.PlaySound(SoundEffect.SecondaryFishStrike);

		SetHookedFish(bitFish);
	}
	
	protected override void OnDisable()
	{
		base.OnDisable();
		
		// A quick-time event still running when the phase ends is resolved now. It fails unless
		// the ring reports a result.
		if (QTEActive)
		{
			QTECheck(true);
		}
		
		Lake.Ring.gameObject.SetActive(false);

		Lake.Status.CutLineVisible = false; // Hide Line Cut Button
		
		Lake.FishingLine.TensionPercent = 0;
		Lake.FishingLine.ReelInPercent = 0;

		// A jump may have hidden these UI objects when the camera was above water, so they are
		// shown again on the way out.
		if (!Lake.Status.gameObject.activeSelf)
		{
			Lake.Status.gameObject.SetActive(true);
			Lake.Findicator.gameObject.SetActive(true);
			Lake.Tutorials.gameObject.SetActive(true);
		}

		ReelingSounds.CurrentSpeed = -1;
		ReelingSounds.FishTakingOff = false;

		Rebar.Util.NotificationCenter.DefaultCenter.RemoveObserver(this, "FishBitLureNotification", null);
	}
	
	protected override void OnEndInput()
	{
		base.OnEndInput();

		// Releasing the touch resolves any running quick-time event. It fails unless the ring
		// reports a result.
		if (QTEActive)
		{
			QTECheck(true);
		}
		
		Lake.Ring.UpdatePosition(Vector2.zero, MaxRadialDistance);
	}

	#endregion

	#region Frame Update Methods

	protected override void Update()
	{
		base.Update();

		if (QTEActive)
		{
			QTERemaining -= Time.deltaTime;
			// When the timer runs out, the check is forced to end, so an unanswered quick-time
			// event becomes a failure.
			QTECheck(QTERemaining <= 0);
		}

		if(InputActive)
		{
			if(!QTEActive)
			{
				UpdateInput();
			
				// Calculate force based on y distance from start, between [1,2] * force.
				float forcePercent = 1 + Mathf.InverseLerp(0, MaxRadialDistance, DeltaPos.y);	
				// `DeltaPos.y` maps to a factor between 1 and 2; negative values clamp to 1. With
				// a `MaxRadialDistance` of 6.5, a y of 3.25 gives 1.5 times the reel's `Force`.
				reelForce = forcePercent * ReferenceReel.Force;
				
				// Calculate angle speed based on x distance from start
				angleSpeed = DeltaPos.x * 1.5f * MaxPullDeltaDegrees * Mathf.Deg2Rad * Time.deltaTime;
			}
		}
		else
		{
			DeltaPos = Vector3.zero;

			// With no touch, tension and turn speed ease toward zero, and reeling stops at once.
			lineTension = Mathf.MoveTowards(lineTension, 0, TensionDecreaseMultiplier * Time.deltaTime);
			reelForce = 0;
			angleSpeed = Mathf.MoveTowards(angleSpeed, 0, MaxPullDeltaDegrees * Mathf.Deg2Rad * Time.deltaTime);
		}

		if(HookedFish.Jumping)
		{
			
			Vector3 camPos = Lake.Camera3D.transform.position;
			// The UI is shown only while the camera is below the water surface, so it is hidden
			// while the camera follows the fish above it.
			bool inWater = camPos.y < 0;

			Lake.Status.gameObject.SetActive(inWater);
			Lake.Ring.gameObject.SetActive(inWater);
			Lake.Findicator.gameObject.SetActive(inWater);
			Lake.Tutorials.gameObject.SetActive(inWater);

			if (nextSplashParticleIdx < 2)
			{
				float percent = HookedFish.JumpElapsedPercent;
				Bounds mouthBounds = HookedFish.Mouth.bounds;

				//Trigger start effect
				if ((percent < 0.5f && mouthBounds.max.y > 0 && nextSplashParticleIdx == 0) ||
				    (percent > 0.5f && mouthBounds.min.y < 0 && nextSplashParticleIdx == 1))
				{
					// The first splash, when the mouth breaks the surface in the first half of the
					// jump, starts slow motion at the big or little jump scale. The second splash,
					// when the mouth goes back under in the second half, returns the time scale to
					// 1.
					GetComponentInChildren<TimeScaleController>().SetSlowMotion((nextSplashParticleIdx == 0) 
					                                                                ? (HookedFish.BigJump 
					   																? GameplayConfigurationConstants.Instance.FishBigJumpTimeScale
					   																: GameplayConfigurationConstants.Instance.FishLittleJumpTimeScale) 
					                                                                : 1.0f, 0.1f);
					nextSplashParticleIdx++;
		            GameObject go = (GameObject)Instantiate(JumpSplashParticle);
					go.transform.parent = HookedFish.transform.parent;
					go.transform.position = new Vector3(HookedFish.transform.position.x, 0, HookedFish.transform.position.z);
                    Lake.Splasher.MoveAndSplash(go.transform.position, HookedFish.BigJump ? 100 : 25);

					if (nextSplashParticleIdx == 1)
					{
						// After the first splash, input is ended so that any running quick-time
						// event is resolved and the ring is re-centered during the jump.
						OnEndInput();
					}
				}
			}
		}
		else
		{
			nextSplashParticleIdx = 0;
		}

        UpdateSound();
        UpdateLine();

        // this may have been set to false!
        if (!enabled) return;

        UpdateForces();
        UpdateReelDisplay();
    }

    /// <summary>
    /// The high-tension sound plays above 90 percent of the line's maximum tension. The reel sound
    /// follows the fish's speed and whether it is taking off.
    /// </summary>
    private void UpdateSound()
    {
        float linePercent = lineTension / this.Lake.FishingLine.ReferenceLine.MaxTension;
        FishingSounds.SetHighTension(linePercent > 0.9f);

        ReelingSounds.CurrentSpeed = HookedFish.SpeedPercent;
        ReelingSounds.FishTakingOff = HookedFish.TakingOff;
    }

    private void UpdateReelDisplay()
    {
        float reelingPower = 0;

        // Display values: while the fish fights, a touch gives 0.25 to 0.5 and no touch gives -1.
        // While it does not fight, a touch gives 0.5 to 1 and no touch gives 0. For example, with
        // a max of 6.5 and a y of 2, the fighting value is 1.625 / 3.25 = 0.5, because 2 is
        // clamped to the Max/4 limit of 1.625.
        if (HookedFish.Fighting)
        {
            if (InputActive)
            {
                // find the current delta.y
                Vector3 delta = (StartPosition - CurrentPosition);
                reelingPower = Mathf.Clamp(delta.y, MaxRadialDistance / 8f, MaxRadialDistance / 4f) / (MaxRadialDistance / 2);
            }
            else
            {
                reelingPower = -1;
            }
        }
        else if (InputActive)
        {
            // find the current delta.y
            Vector3 delta = (StartPosition - CurrentPosition);
            reelingPower = Mathf.Clamp(delta.y, MaxRadialDistance / 4f, MaxRadialDistance / 2) / (MaxRadialDistance / 2);
        }
               
        // The shown percentage eases toward the target over about 0.2 seconds instead of jumping.
        reelingPercent = Mathf.SmoothDamp(reelingPercent, reelingPower, ref reelingPercentVelocity, 0.2f);
        Lake.Ring.SetReelingPercentage(reelingPercent);

        if (InputActive)
        {
            Vector3 delta = Lake.Tutorials.SetFightingPosition(StartPosition - CurrentPosition);
            Lake.Ring.UpdatePosition(delta, MaxRadialDistance / 2);
        }
        else
        {
            Lake.Ring.UpdatePosition(Vector2.zero, MaxRadialDistance);
        }

        Lake.Ring.UpdateTension(Lake.FishingLine.TensionPercent);
    }
	

	/// <summary>
	/// Publishes tension to the line and handles the two losing endings. Tension at or above the
	/// maximum drains HP; the line snaps when HP reaches zero, but only if the game can fail. When
	/// the bad-hook timer runs out, the fish is released. Either ending can disable this phase,
	/// which is why `Update` checks `enabled` afterward.
	/// </summary>
	void UpdateLine()
	{
        Lake.FishingLine.RodPulling = InputActive;
        Lake.FishingLine.FishPulling = HookedFish.Fighting;

        float tensionPercent = lineTension / this.Lake.FishingLine.ReferenceLine.MaxTension;

        Lake.FishingLine.TensionPercent = tensionPercent;

        if (lineTension >= this.Lake.FishingLine.ReferenceLine.MaxTension)
        {
			Lake.SaveGame.Prefs.Vibrate();
			// For example, at exactly maximum tension (percent 1) with a multiplier of 1, HP
			// drains by 1 per second. A `ForceLineSnap` makes the tension infinite, which empties
			// HP at once.
			hpLeft -= tensionPercent * HPDecreaseMultiplier * Time.deltaTime;

            if (hpLeft <= 0 && Lake.Game.CanFail)
            {
                Rebar.Util.NotificationCenter.DefaultCenter.PostNotification(LineSnappedNotification, this);

                // Tension and HP are restored before switching, so the line starts fresh for the
                // next fight.
                lineTension = 0;
                hpLeft = this.Lake.FishingLine.ReferenceLine.HP;

                LineSnappedPhase phase = SwitchToPhase<LineSnappedPhase>();
                phase.SetFish(HookedFish);
                return;
            }
		}

		
		timeLeftForBadCatch -= Time.deltaTime;
		
		if (timeLeftForBadCatch <= 0)
		{
			// Fish has been pulling too long, return to swimming and drop the bait
			HookedFish.enabled = false;
            HookedFish.GetComponent<FishThrashBehavior>().enabled = false;
            HookedFish.GetComponent<FishSwimBehavior>().enabled = true;
			Lure.Hidden = false;
            Lure.HookedFish = null;

            ((FishFightCameraController)this.CameraController).Target = null;
            // Fish has been pulling too long, take off with it
            this.Lake.FishEscaped(HookedFish.FishEntry);
		}
	}

	/// <summary>
	/// `DeltaPos` is `StartPosition` minus `CurrentPosition`, so y is positive when the touch is
	/// below where it started. Each axis is clamped to plus or minus `MaxRadialDistance`, and then
	/// zeroed on its own if it is inside `RadialDeadZone`. For example, with a dead zone of 2, an x
	/// of 1.5 becomes 0 while a y of 3 stays.
	/// </summary>
	void UpdateInput()
	{
		DeltaPos = StartPosition - CurrentPosition;

		// Clamp DeltaPos.x between [-maxRadialDistance,maxRadialDistance]
		DeltaPos.x = Mathf.Clamp(DeltaPos.x, -MaxRadialDistance, MaxRadialDistance);
		
		// Clamp DeltaPos.y between [-maxRadialDistance,maxRadialDistance]
		DeltaPos.y = Mathf.Clamp(DeltaPos.y, -MaxRadialDistance, MaxRadialDistance);

		// Apply dead zone
		if (Mathf.Abs(DeltaPos.x) < RadialDeadZone)
        {
            DeltaPos.x = 0;
        }

        if (Mathf.Abs(DeltaPos.y) < RadialDeadZone)
        {
            DeltaPos.y = 0;
        }
	}
	
	/// <summary>
	/// Works out where the reel alone would move the lure this frame. First it turns the lure's
	/// horizontal offset from the boat toward a swing limit by `angleSpeed` radians, keeping its
	/// length because the magnitude delta is 0. Then it moves that point toward the boat by force ×
	/// speed × `deltaTime`. The difference from the lure's position, along with force and speed, is
	/// handed to the fish.
	/// </summary>
	void UpdateForces()
	{
		// Find boat position at the same height as the lure
		Vector3 boatPlaneIntersect = Lake.Boat.transform.position;
		boatPlaneIntersect.y = 0;

		// Calculate position (Rotate first, then push this new position out by the line tension.
		Vector3 newPos = Vector3.RotateTowards(Lure.transform.position - boatPlaneIntersect, (angleSpeed < 0.0f) ? minAngle : maxAngle, Mathf.Max(Mathf.Abs(angleSpeed), 0), 0);
		newPos += boatPlaneIntersect;
		newPos = Vector3.MoveTowards(newPos, boatPlaneIntersect, reelForce * ReferenceReel.Speed * Time.deltaTime);

		// Calculate delta pos this pull would be
		var pull = newPos - Lure.transform.position;
		HookedFish.ReelPull = pull;
		HookedFish.ReelForce = reelForce;
		HookedFish.ReelSpeed = ReferenceReel.Speed;
	}
	
	#endregion

	void LateUpdate()
	{
		// The order matters: the pull is computed first, then bait, quick-time event, tension and
		// lure position use it, and only at the end is it stored as last frame's pull.
		FishPull = GetFishPull(HookedFish.SwimDirection);
		UpdateBait();

		if (Lake.Tutorials.CanDart)
		{
			UpdateDartQTE();
		}
		UpdateTension();
		UpdateLurePosition();
		
		LastFrameFishPull = FishPull;
	}

    private void UpdateBait()
    {
        Lure.UpdateAttractionRadius();

        if (FishPull != LastFrameFishPull)
        {
            // Each change of the fish's pull direction jigs the lure.
            Lure.Jigged(0.25f);
        }
    }

    private void UpdateDartQTE()
    {
        // A quick-time event starts only when the fish has just switched to a left or right pull
        // and none is already running.
        if (!QTEActive && FishPull != LastFrameFishPull
            && FishPull >= FishPullLeft)
        {
            QTEStart();
        }
    }

    private void QTEStart()
    {
        if (!QTEActive)
        {
            QTEActive = true;
            QTERemaining = GameplayConfigurationConstants.Instance.DefaultQTEDuration;

            // The ring is told whether the dart is to the left.
            Lake.Ring.ActivateQTE(FishPull == FishPullLeft);
        }
    }

    private void QTEEnd(bool success)
    {
        if (!success && !Lake.Game.CanFail && Time.timeScale == 0.0f)
        {
            // CanFail is false (aka there might be a tutorial help going on)
            // And we're in slow motion (probably displaying that help at this time)
            return;
        }
        if (QTEActive)
        {
            Lake.Ring.DeactivateQTE(success);
            QTEActive = false;
            QTERemaining = 0;

            HookedFish.RespondToQuickTimeEvent(success);

            // A failed quick-time event sets tension straight to the line's maximum, so the next
            // `UpdateLine` starts draining HP.
            if (!success)
            {
                lineTension = Lake.FishingLine.ReferenceLine.MaxTension;
            }

            SoundManager.PlaySound(success ? SoundEffect.QTESuccess : SoundEffect.QTEFailure);
        }
        
    }

    /// <summary>
    /// Cancels a running quick-time event as a failure on the ring only. The fish is not told and
    /// no sound plays. This is used when the hooked fish is replaced.
    /// </summary>
    private void QTEReset()
    {
        if (QTEActive)
        {
            Lake.Ring.DeactivateQTE(false);
            QTEActive = false;
            QTERemaining = 0;
        }
    }

    private void QTECheck(bool forceEnd)
    {
        bool success;

        // If the ring reports a result, it decides success. Otherwise the event ends as a failure
        // only when `forceEnd` is set.
        if (Lake.Ring.CheckQTERing(out success))
        {
            QTEEnd(success);
        }
        else if (forceEnd)
        {
            QTEEnd(false);
        }
    }

    void UpdateLurePosition()
    {
		Vector3 fishPosition = HookedFish.LureAttatch.position;
		Vector3 distance = fishPosition - Lake.Boat.transform.position; // don't adjust y
		distance.y = 0;
		
		// A horizontal distance under 0.3 lands the fish. A fish that is done fighting lands once
		// the squared distance is under 0.83, which is about 0.91 units.
		if (distance.sqrMagnitude < 0.3f * 0.3f || 
            (HookedFish.DoneFighting && distance.sqrMagnitude < 0.83f))
		{
			// The fish made it to the net, stop fighting and go to net animation.
			HookedFish.enabled = false;
			Lake.FishingLine.Caught(Lake.Fisherman.DisplayFishPosition.position);
			NetPhase phase = SwitchToPhase<NetPhase>();
			phase.SetFish(HookedFish.gameObject);

			Lake.Findicator.gameObject.SetActive(false);
		}
		else
		{
			float newDistance = distance.magnitude;
			Lure.transform.position = fishPosition;
            Lake.Findicator.SetFishPosition(newDistance, Lake.LakeCastArea.MaxDistance, -fishPosition.y);
            
            // Reel-in goes from 0 at 4 or more units to 1 at the boat. At 2 units it is 1 - 0.5 =
            // 0.5.
            Lake.FishingLine.ReelInPercent = 1f - Mathf.Clamp01(newDistance / 4f);

            float oldCenterY = this.Lake.LakeCastArea.PopulationArea.Center.y;
            // The population area follows the fish using the offset stored in `StartFight`, while
            // its y stays where it was.
            Vector3 newPos = PopulationCenterOffsetFromLure + HookedFish.transform.position;
            newPos.y = oldCenterY;
		    Lake.LakeCastArea.PopulationArea.Center = newPos; // don't adjust y
        }
	}

    void UpdateTension()
    {
        // A forced snap sets infinite tension and zero HP, so the next `UpdateLine` ends the fight
        // as a snapped line when the game can fail.
        if (HookedFish.ForceLineSnap)
        {
            lineTension = float.PositiveInfinity;
            hpLeft = 0;

            return;
        }

        float exhaustionForce;
        if (HookedFish.Fighting && FishPull != FishPullNone)
        {
            float fishForce = HookedFish.FightingForce;
            
            float diffForce = Mathf.Abs(fishForce - reelForce);
            float sumForce = fishForce + reelForce;
            
            // (sum − difference) / 20 equals the smaller of the two forces divided by 10. For
            // example, a fish at 30 and a reel at 10 give (40 − 20) / 20 = 1. Without reeling,
            // `reelForce` is 0, so this is 0.
            float tensionForce = (sumForce - diffForce) / 20;
            exhaustionForce = tensionForce;
            
            int lurePull = GetLurePull();

            exhaustionForce *= GetExhaustionMultiplier(lurePull);
            tensionForce *= GetTensionMultiplier(lurePull);
            
            // Modify line tension for fight
            if (Lake.Game.CanFail)
            {
                // A positive force is scaled by the increase rate and a negative one by the
                // decrease rate. Only the sign of the multiplier from `GetTensionMultiplier`
                // decides which.
                lineTension += tensionForce * ((tensionForce > 0) ? TensionIncreaseMultiplier : TensionDecreaseMultiplier) * Time.deltaTime;
            }
        }
        else
        {
            exhaustionForce = 0;

            lineTension = Mathf.MoveTowards(lineTension, 0, TensionDecreaseMultiplier * Time.deltaTime);
        }

        HookedFish.ExhaustionForce = exhaustionForce;
    }

    /// <summary>
    /// Horizontal swim direction wins: negative x is a left pull and positive x is a right pull.
    /// With x at zero, a positive z is an away pull and anything else is no pull.
    /// </summary>
    private int GetFishPull(Vector3 fishSwimDir)
    {
        if (fishSwimDir.x < 0)
        {
            return FishPullLeft;
        }
        else if (fishSwimDir.x > 0)
        {
            return FishPullRight;
        }

        return (fishSwimDir.z > 0) ? FishPullAway : FishPullNone;
    }

    /// <summary>
    /// Turns the current drag into a code from 0 to 5, with the names as declared. Positive x gives
    /// 2 when y is at least 0 and 1 otherwise. Negative x gives 4 when y is at least 0 and 5
    /// otherwise. An x of zero gives 3 when y is at least 0, so a touch held inside both dead zones
    /// counts as 3. It returns 0 only with no touch or with an x of zero and a negative y.
    /// </summary>
    private int GetLurePull()
    {
        const int lurePullNone = 0;
        const int lurePullLeft = 1;
        const int lurePullRight = 2;
        const int lurePullUp = 3;
        const int lurePullUpLeft = 4;
        const int lurePullUpRight = 5;

        if (!InputActive)
        {
            return lurePullNone;
        }
        if(DeltaPos.x > 0)
        {
            if(DeltaPos.y >= 0)
            {
                return lurePullRight;
            }
            
            return lurePullLeft;
        }
        
        if(DeltaPos.x < 0)
        {
            if(DeltaPos.y >= 0)
            {
                return lurePullUpLeft;
            }
            
            return lurePullUpRight;
        }

        if (DeltaPos.y >= 0)
        {
            return lurePullUp;
        }
        
        return lurePullNone;
    }

    /// <summary>
    /// Exhaustion uses the tension multiplier, plus 1 in the cases where that multiplier ranges
    /// from 1 to 2: codes 4 and 5 against a left pull, and codes 1 and 2 against a right pull. Drag
    /// at the dead-zone edge there gives 1 + 1 = 2.
    /// </summary>
    private float GetExhaustionMultiplier(int lurePull)
    {
        switch(FishPull)
        {
            case FishPullLeft:
                switch(lurePull)
                {
                        case 4:
                        case 5:
                            return GetTensionMultiplier(lurePull) + 1.0f;
                }
                break;
            case FishPullRight:
                switch(lurePull)
                {
                        case 1:
                        case 2:
                            return GetTensionMultiplier(lurePull) + 1.0f;
                }
                break;
        }
            
        return GetTensionMultiplier(lurePull);
    }

    /// <summary>
    /// Looks up how much the current drag against the fish's pull raises or lowers tension.
    /// Negative results loosen the line. The lerped cases scale with horizontal drag from
    /// `RadialDeadZone` to `MaxRadialDistance`. With values of 2 and 6.5, an |x| of 4.25 is
    /// halfway, giving 1.5 on the 1-to-2 ramps and -0.125 on the 0-to-(-0.25) ramps. Any
    /// combination not listed returns 1.
    /// </summary>
    private float GetTensionMultiplier(int lurePull)
    {
        switch(FishPull)
        {
            case FishPullNone:
                // loosening
                if(lurePull == 0)
                {
                    return -2.0f;
                }

                return -1.0f;
            case FishPullLeft:
            {
                switch(lurePull)
                {
                    case 0:
                        return 0.0f;
                    case 1:
                        return Mathf.Lerp(0.0f, -0.25f, Mathf.InverseLerp(RadialDeadZone, MaxRadialDistance, Mathf.Abs(DeltaPos.x)));
                    case 2:
                        return 0.0f;
                    case 3:
                        return 0.33f;
                    case 4:
                    case 5:
                        return Mathf.Lerp(1.0f, 2.0f, Mathf.InverseLerp(RadialDeadZone, MaxRadialDistance, Mathf.Abs(DeltaPos.x)));
                }
            }
            break;

            case FishPullRight:
            {
                switch(lurePull)
                {
                    case 0:
                        return 0.0f;

                    // pulling left / right - major tension
                    case 1:
                    case 2:
                        return Mathf.Lerp(1.0f, 2.0f, Mathf.InverseLerp(RadialDeadZone, MaxRadialDistance, Mathf.Abs(DeltaPos.x)));

                    // toward - some tension
                    case 3:
                        return 0.33f;

                    case 4:
                        return 0.0f;
                    case 5:
                        return Mathf.Lerp(0.0f, -0.25f, Mathf.InverseLerp(RadialDeadZone, MaxRadialDistance, Mathf.Abs(DeltaPos.x)));
                }
            }
            break;

            case FishPullAway:
            {
                switch (lurePull)
                {
                    case 0:
                        return -0.125f;

                    case 1:
                        return 1.0f;
                    case 2:
                        return 1.5f;

                    case 3:
                        return 2.0f;

                    case 4:
                        return 1.5f;
                    case 5:
                        return 1.0f;

                }
            }
            break;
        }

        return 1.0f;
    }

    #region Reset

    /// <summary>
    /// Works only while the phase is enabled. Time is stopped while a cut-line dialog is shown,
    /// with the longer wording until the cut-line tutorial has been seen. Time resumes on any
    /// answer; only Yes marks the tutorial seen, hides the indicator and cuts the line.
    /// </summary>
    void Reset()
    {
        if (enabled)
        {
            StopTime();

            Dialog.DialogDismissedCallback callback = delegate(Dialog dialog, DialogResult result)
            {
                ResumeTime();
                if (result == DialogResult.Yes)
                {
                    Lake.SaveGame.Tutorials.SetHasSeenTutorial(Tutorial.CutLine, true);
                    Lake.Findicator.gameObject.SetActive(false);
                    this.Lake.CutLine();
                    SoundManager.PlaySound(SoundEffect.PlayerCutLine);
                }
            };
            if(Lake.SaveGame.Tutorials.HasSeenTutorial(Tutorial.CutLine) == false)
            {
                Dialog.ShowAlert(MessageQueue.DialogRoot, "Are you sure you want to cut the line and lose your lure?", "Cut Line", "Yes", "No", null, callback, 0f);
            }
            else
            {
                Dialog.ShowAlert(MessageQueue.DialogRoot, "Cut Line?", null, "Yes", "No", null, callback, 0f);
            }
        }

    }

    #endregion

    public override MusicSituation MusicSituation
    {
        get {
            // Legendary size is checked first, so a legendary fish with an awarded lure still gets
            // the legendary music.
            if (this.HookedFish.FishEntry.Size.FishLevel == FishSize.Level.Legendary)
            {
		        return global::MusicSituation.LegendaryFish;
            }
            else if (this.HookedFish.GetComponent<FishSwimBehavior>().AwardedLure != null)
            {
                return global::MusicSituation.LuckyFish;
            }
            else
            {
                return global::MusicSituation.NormalFish;
            }
        }
    }
}
