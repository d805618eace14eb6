/*
 * Moves one fish every frame. Update first settles an attraction state from the bored timer, the
 * interest timer, the lure's GetAttraction result and the bounding-area test. It then picks a
 * start and target point: a random point in the area when the fish is outside it, the lure centre
 * when there is a lure, otherwise a far-off point. From there it either steers toward the target
 * or wanders, and moves forward by a speed-times-deltaTime step clamped to the remaining distance.
 * Speeds and durations are cached from the fish entry by ReadReferenceValues, so changing the
 * entry later doesn't change them until it is called again. Attraction changes and bites are
 * posted through the notification center, and the lure's StrikingFish is kept pointing at the
 * striking fish. Subclasses override facing, rotation and travel to move something other than this
 * transform.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// A basic fish swim behavior. Defines
/// </summary>
public class FishSwimBehavior : MonoBehaviour
{
	/// <summary>
	/// Notification sent when a fish changes its attraction state.
	/// </summary>
	public const string FishChangedAttractionStateNotification = "FishChangedAttractionStateNotification";

	/// <summary>
	/// Key into update dictionary with the updated attraction state.
	/// </summary>
	public const string FishChangedAttractionStateKey = "FishChangedAttractionStateKey";

	/// <summary>
	/// Notification sent when a fish bites a lure.
	/// </summary>
	public const string FishBitLureNotification = "FishBitLureNotification";

	/// <summary>
	/// The current swimming speed.
	/// </summary>
	private float fishSpeed;

	public SkinnedMeshRenderer Mouth;
	public FishDecorations Decorations;

	/// <summary>
	/// Idle wander cycle: while timer is below moveDuration the fish swims straight at idle speed.
	/// After that it turns by direction and rise degrees per second at stopped speed until waitTime
	/// passes pauseDuration, which zeroes timer and draws new values in ResetTurnValues.
	/// </summary>
	protected float moveDuration;
	protected float pauseDuration;
	protected float direction;
	protected float rise;
	private float timer;
	private float waitTime;

	/// <summary>
	/// If this is still null when Update runs, a default 5 by 2 by 5 area is added to this game
	/// object.
	/// </summary>
	public FishPopulationArea BoundingArea;

	private LureBehavior lure;

	/// <summary>
	/// <c>true</c> if this fish is currently biting.
	/// </summary>
	public bool IsBiting { get; private set; }

	/// <summary>
	/// How long this fish has been biting.
	/// </summary>
	private float biteTimeElapsed;

	/// <summary>
	/// How long this fish has been without interest from lures.
	/// </summary>
	private float boredTimeElapsed;

	/// <summary>
	/// How long this fish stays without interest from lures.
	/// </summary>
	private float boredDuration = 3f;

	/// <summary>
	/// How long this fish remains interested in the lure.
	/// </summary>
	private float interestTimeRemaining;

	/// <summary>
	/// How long this fish stays interested in the lure.
	/// </summary>
	private float interestDuration = 5f;

	/// <summary>
	/// Whether or not this fish is idling in the water.
	/// </summary>
	private bool idling = true;

	/// <summary>
	/// While interested, the fish wanders to attractionIdleTarget, a random point from the lure,
	/// and picks a new one every 4 seconds or when it arrives. Outside the area the same field
	/// holds the return point.
	/// </summary>
	private float attractionIdleTime = 4f;
	private float remainingAttractionIdleTime;
	private Vector3 attractionIdleTarget;

    [SerializeField]
    private FishEntry fishEntry;

    private Lure awardedLure;

    public FishEntry FishEntry
    {
        get
        {
            return fishEntry;
        }
    }
    
	private Fish ReferenceFish
	{
		get
		{
			return this.FishEntry.ReferenceFish;
		}
	}

    public Lure AwardedLure
    {
        get
        {
            return this.awardedLure;
        }
    }

    /// <summary>
    /// Invoked by name through SendMessage on freshly spawned fish that carry a lure, so renaming
    /// it silently breaks that call.
    /// </summary>
    public void SetAwardedLure(Lure value)
    {
        this.awardedLure = value;
        this.Decorations.DoGlow(this);
    }

	/// <summary>
	/// The current type of attraction this fish has to the lure.
	/// </summary>
	/// <value>The current type of attraction between the fish and the lure.</value>
	public LureBehavior.AttractionType CurrentAttraction { get; set; }

	/// <summary>
	/// Reuses an existing AudioSource, or adds a fully 3D looping one with linear falloff between 1
	/// and 5 units and no doppler.
	/// </summary>
	private AudioSource GetGameplayAudioSource()
	{
		AudioSource source = GetComponent<AudioSource>();
		if(source == null)
		{
			source = this.gameObject.AddComponent<AudioSource>();
			source.spatialBlend = 1.0f;
			source.minDistance = 1.0f;
			source.maxDistance = 5.0f;
			source.dopplerLevel = 0.0f;
			source.rolloffMode = AudioRolloffMode.Linear;
			source.loop = true;
			source.volume = 0.8f;
		}
		
		return source;
	}

	/// <summary>
	/// The only place the lure is assigned here; until it is called, Update keeps attraction at
	/// None and never aims at a lure.
	/// </summary>
	protected virtual void SetActiveLure(LureBehavior newLure)
	{
		this.lure = newLure;
	}

    private void SetBoundingArea(FishPopulationArea area)
    {
        this.BoundingArea = area;
    }

    private void Start()
	{
        // Fallback when nothing assigned an entry: the default fish at medium size with a random
        // size value.
        if (fishEntry == null || this.ReferenceFish == null)
        {
            fishEntry = new FishEntry(Fish.DefaultFish, new FishSize(FishSize.Level.Medium, UnityEngine.Random.value));
        }
        
        // Get reference values after we load the fish entry.
        ReadReferenceValues();

        RotateFacingDirection(0f, UnityEngine.Random.Range(0f, 360f), 0f);
        Animator animator = GetComponent<Animator>();
        // turnParamID stays 0 when the animator or its TurnAmount parameter is missing, and the
        // TurnAmount property then reads 0 and ignores writes.
        var turnParam = animator == null ? null : Array.Find(animator.parameters, (AnimatorControllerParameter p) => {return p.name == "TurnAmount";});
        if(turnParam != null)
        {
            turnParamID = turnParam.nameHash;
        }
        ResetTurnValues();
    }

    /// <summary>
    /// Each value is indexed by the entry, so speeds and timings follow the fish's size as well as
    /// its species.
    /// </summary>
    protected void ReadReferenceValues()
    {
        this.ReferenceAttackSpeed = this.ReferenceFish.AttackSpeed[fishEntry];
        this.ReferenceInterestSpeed = this.ReferenceFish.InterestedSpeed[fishEntry];
        this.ReferenceIdleSpeed = this.ReferenceFish.IdleSpeed[fishEntry];
        this.ReferenceStoppedSpeed = this.ReferenceFish.StoppedSpeed[fishEntry];
        this.ReferenceBasePerceptionRadius = this.ReferenceFish.BasePerceptionRadius[fishEntry];
        this.ReferenceTurnDamping = this.ReferenceFish.TurnDamping[fishEntry];
        this.ReferenceBiteDuration = this.ReferenceFish.BiteDuration[fishEntry];
        this.ReferenceWaitAtLureTime = this.ReferenceFish.WaitAtLureTime[fishEntry];
    }

    /// <summary>
    /// The turn amount animator parameter.
    /// </summary>
    private float TurnAmount
    {
        get
        {
            if (turnParamID != 0)
            {
                return GetComponent<Animator>().GetFloat(turnParamID);
            }

            return 0f;
        }
        set
        {
            if (turnParamID != 0)
            {
                GetComponent<Animator>().SetFloat(turnParamID, value);
            }
        }
    }
    
    private float ReferenceAttackSpeed;
    private float ReferenceInterestSpeed;
    private float ReferenceIdleSpeed;
    private float ReferenceStoppedSpeed;
    private float ReferenceBasePerceptionRadius;
    private float ReferenceTurnDamping;
    private float ReferenceBiteDuration;
    private float ReferenceWaitAtLureTime;
    private int turnParamID;
    private bool StrikeNextFrame;
    
    
    /// <summary>
    /// Called through SendMessage right after instantiation, before Start. Start then skips its
    /// fallback and caches values for this entry. The scale also comes from the entry.
    /// </summary>
    protected void SetFishEntry(FishEntry fish)
    {
        this.fishEntry = fish;
        this.transform.localScale = Vector3.one * this.ReferenceFish.ScaleFactor[this.FishEntry];
    }

	/// <summary>
	/// Whether or not this fish is visible onscreen.
	/// </summary>
	public bool IsOnScreen
	{
		get
		{
			return this.transform.IsInCameraFrustum(Camera.main);
		}
	}

	/// <summary>
	/// Whether this fish can see the lure or not.
	/// </summary>
	public bool CanSeeLure
	{
		get
		{
			return this.lure != null && this.lure.transform.IsInFrustum(this.transform);
		}
	}

	protected virtual Quaternion FacingDirection
    {
		get
		{
			return transform.rotation;
		}

		set
		{
			transform.rotation = value;
		}
    }

    /// <summary>
    /// Maps blend shape 0, weighted 0 to 100, onto 0 to 1; setting 0.25 writes a weight of 25.
    /// </summary>
    public float MouthBitePercent
    {
        get
        {
            return this.Mouth.GetBlendShapeWeight(0) / 100f;
        }

        set
        {
            this.Mouth.SetBlendShapeWeight(0, value * 100f);
        }
    }

	/// <summary>
	/// A squared distance to eat, used instead of a Mathf.Sqrt and then compare, which is slow on platforms
	/// without FPU
	/// </summary>
	public const float SquareDistanceToEat = 0.005f;

	protected virtual void Update()
    {
        if (this.BoundingArea == null)
        {
            this.BoundingArea = this.gameObject.AddComponent<FishPopulationArea>();
			this.BoundingArea.Size = new Vector3(5, 2, 5);
        }

        this.timer += Time.deltaTime;
        this.boredTimeElapsed += Time.deltaTime;
        this.interestTimeRemaining -= Time.deltaTime;

        FishPopulationArea.OutsideFishPopulationAreaImportance areaState = this.BoundingArea.IsPointInArea(this.transform.position);

		// Attraction is forced to None while bored (within 3 seconds of finishing a bite) or with
		// no lure. Leaving the area also forces None, except for a fish already striking, which
		// keeps chasing beyond the area.
		if (boredTimeElapsed < boredDuration || this.lure == null || (this.CurrentAttraction != LureBehavior.AttractionType.Strike && areaState != FishPopulationArea.OutsideFishPopulationAreaImportance.Inside))
        {
			ChangeAttractionState(LureBehavior.AttractionType.None);
        }
        else
        {
			LureBehavior.AttractionType toAttraction = lure.GetAttraction(this, ReferenceBasePerceptionRadius);

			// A None result is ignored until interest runs out. Example: Interest starts at t=0
			// with 5 seconds; a None at t=2 leaves Interest, and the state drops to None only at
			// t=5 or later.
			if(interestTimeRemaining <= 0 || toAttraction != LureBehavior.AttractionType.None)
			{
	            ChangeAttractionState(toAttraction);
			}
        }

		// TurnBackNow always sends the fish back; SoftReturn does so only when the fish is not
		// attracted.
		bool outsideFishPopulationArea = areaState == FishPopulationArea.OutsideFishPopulationAreaImportance.TurnBackNow
			|| (this.CurrentAttraction == LureBehavior.AttractionType.None && areaState == FishPopulationArea.OutsideFishPopulationAreaImportance.SoftReturn);

		Vector3 startPosition;
		Vector3 targetPosition;
		
		if (outsideFishPopulationArea && CurrentAttraction != LureBehavior.AttractionType.Strike)
		{	
			startPosition = transform.position;
			if(BoundingArea.IsPointInArea(attractionIdleTarget) != FishPopulationArea.OutsideFishPopulationAreaImportance.Inside)
			{
				// Up to 10 random points are tried, preferring one the main camera can see; after
				// 10 misses the last one is kept even if offscreen.
				const int MaximumTries = 10;
				for(int i = 0; i < MaximumTries; i++)
				{
					attractionIdleTarget = BoundingArea.RandomPositionInside;
					if(attractionIdleTarget.IsInCameraFrustum(Camera.main))
					{
						break;
					}
				}
			}
			targetPosition = attractionIdleTarget;
		}
        else if (this.lure != null)
        {
            // Measured from the mouth, so it is the mouth, not the pivot, that reaches the lure.
            startPosition = Mouth.transform.position;
            targetPosition = this.lure.CenterOfLure;
        }
        else
        {
            startPosition = transform.position;
            // A far-off placeholder: with no lure and inside the area, chasing is false, so the
            // fish wanders and the seek step never gets clamped by this distance.
            targetPosition = new Vector3(10000f, 10000f, 10000f);
        }
		
		var strikePosition = targetPosition;

		var chasing = outsideFishPopulationArea || CurrentAttraction != LureBehavior.AttractionType.None;

        if (CurrentAttraction != LureBehavior.AttractionType.Strike && this.Mouth != null) {
            // Time.time ping-pongs between 0 and 0.75, so the mouth keeps opening and closing
            // between 25 and 100 percent.
            this.MouthBitePercent = 0.25f + Mathf.PingPong (Time.time, 0.75f);
        }
        
        Vector3 forwardVector;
        Color debugColor;
        
		if (chasing)
		{
            idling = false;
            forwardVector = targetPosition - startPosition;

            // The bite starts once the fish is already biting, was snapped onto the lure last
            // frame, or has its mouth within the square root of 0.005, about 0.07 units, of the
            // lure.
            if (CurrentAttraction == LureBehavior.AttractionType.Strike
                && (this.IsBiting || this.StrikeNextFrame || forwardVector.sqrMagnitude <= FishSwimBehavior.SquareDistanceToEat))
			{
                this.StrikeNextFrame = false;
				this.TurnAmount = 0;
				
				debugColor = Color.green;
				this.Biting();
				// Biting posts a notification whose listener may disable this component; returning
				// here avoids touching the lure after that.
				if (!this.enabled) return;
                // Stays at 0 until a quarter of the bite duration has passed, then rises to 1.
                // Example: duration 2 and elapsed 1 gives (1 - 0.5) / 1.5, about 0.33.
                this.MouthBitePercent = Mathf.InverseLerp(this.ReferenceBiteDuration / 4f, this.ReferenceBiteDuration, this.biteTimeElapsed);

                this.transform.LookAt(this.lure.CenterOfLure);
			}
            else if (CurrentAttraction != LureBehavior.AttractionType.Strike)
			{
				biteTimeElapsed = 0;
				if (outsideFishPopulationArea)
				{
					debugColor = Color.red;
				}
				else
				{
					debugColor = Color.blue;
					remainingAttractionIdleTime -= Time.deltaTime;
					forwardVector = attractionIdleTarget - startPosition;
					// A new wander point is chosen when the timer runs out or the fish is
					// practically on the current one.
					if(remainingAttractionIdleTime <= 0 || forwardVector.sqrMagnitude <= 0.000001f)
					{
						remainingAttractionIdleTime = attractionIdleTime;
						attractionIdleTarget = lure.GetRandomPointBetweenStrikeAndAttraction(this);
						forwardVector = attractionIdleTarget - startPosition;
					}
                    
                    strikePosition = this.attractionIdleTarget;
                    // Closes the mouth at 15 units per second, overriding the ping-pong set above.
                    this.MouthBitePercent = Mathf.MoveTowards(this.MouthBitePercent, 0f, 15f * Time.deltaTime);
				}
				fishSpeed = ReferenceInterestSpeed;
            }
			else
			{
				debugColor = Color.yellow;
				// Zeroing this makes the fish pick a fresh wander point as soon as it falls back
				// from Strike to Interest.
				remainingAttractionIdleTime = 0;
				fishSpeed = ReferenceAttackSpeed;
			}

            if (CurrentAttraction == LureBehavior.AttractionType.Strike) {
                this.TurnAmount = 0;
                this.transform.LookAt (this.lure.CenterOfLure);
            } else if (forwardVector.sqrMagnitude > 0.000001f) {
                Quaternion forwardRotation = Quaternion.LookRotation (forwardVector);

                // Eases toward the angle to the target over 90 degrees, capped at 1, by at most 3
                // per second; 45 degrees off gives a target of 0.5.
                this.TurnAmount = Mathf.MoveTowards (this.TurnAmount, Mathf.InverseLerp (0f, 90f, Quaternion.Angle (forwardRotation, this.transform.rotation)), Time.deltaTime * 3);

                // Turn damping works as a turn rate in degrees per second.
                float rotateDelta = Time.deltaTime * this.ReferenceTurnDamping;
                this.FacingDirection = Quaternion.RotateTowards (this.FacingDirection, forwardRotation, rotateDelta);
            } else {
                this.TurnAmount = 0;
            }

            Debug.DrawLine(startPosition, strikePosition, debugColor);
        }
		else
		{
            idling = true;
            Debug.DrawRay (startPosition, this.FacingDirection * Vector3.forward * this.transform.localScale.x);
        }

        if (this.idling) {
            if (this.timer < this.moveDuration) {
                this.TurnAmount = Mathf.MoveTowards (this.TurnAmount, 0f, Time.deltaTime * 3);

                this.fishSpeed = ReferenceIdleSpeed;
                // Redrawn every moving frame, so the pause that follows uses the last draw, 0.125
                // to 0.75 seconds, rather than the range set in ResetTurnValues.
                this.pauseDuration = Random.Range (0.125f, 0.75f);
                this.waitTime = 0;
            } else {
                this.waitTime += Time.deltaTime;
                this.TurnAmount = Mathf.MoveTowards (this.TurnAmount, 1f, Time.deltaTime * 3);
                this.RotateFacingDirection (this.rise * Time.deltaTime, this.direction * Time.deltaTime, 0);
                this.fishSpeed = ReferenceStoppedSpeed;

                if (this.waitTime > this.pauseDuration) {
                    this.timer = 0;
                    this.ResetTurnValues ();
                }
            }
        }

        if (this.fishSpeed > 0) {
            /*
             * Framerate-independent 
             * seek
             */
            float distanceToTravel = this.fishSpeed * Time.deltaTime;
            float distanceToTravelSquared = distanceToTravel * distanceToTravel;
            float sqrDistanceToTarget = (strikePosition - startPosition).sqrMagnitude;

            // The step never overshoots the target. Example: speed 2 and deltaTime 0.02 give 0.04
            // (squared 0.0016). A target 0.03 away (squared 0.0009) cuts the step to 0.03.
            if (sqrDistanceToTarget <= distanceToTravelSquared) {
                if (CurrentAttraction == LureBehavior.AttractionType.Strike && this.biteTimeElapsed == 0) {
                    // Bring the fish and its mouth closer to the lure
                    // Once the Lure is within millimeters of the mouth, the fish will STrike next frame and remove the lure.
                    this.transform.position += (this.lure.CenterOfLure - this.Mouth.transform.position);
                    // On the first striking frame the fish is moved so its mouth sits on the lure.
                    // StrikeNextFrame then sends it into the bite branch next frame whatever the
                    // distance.
                    this.StrikeNextFrame = true;
                    return;
                }

                distanceToTravel = Mathf.Sqrt (sqrDistanceToTarget);
            }

            this.TravelForward (distanceToTravel);
        }
	}

    protected virtual void TravelForward(float distanceToTravel)
    {
        // Moves through the CharacterController so collisions apply; the component must be
        // present.
        this.GetComponent<CharacterController>().Move(transform.rotation * new Vector3(0, 0, distanceToTravel));
    }

    protected virtual void RotateFacingDirection(float xAngle, float yAngle, float zAngle)
    {
        transform.Rotate(xAngle, yAngle, zAngle);
    }

    protected virtual void ResetTurnValues()
    {
        moveDuration = Random.Range(1.25f, 4f);
        pauseDuration = Random.Range(0.05f, 0.25f);
        float bound = this.ReferenceTurnDamping;
        // Spins at most as fast as the turn damping in either direction; rise tilts up to 15
        // degrees per second.
        direction = Random.Range(-bound, bound);
        rise = Random.Range(-15f, 15f);
    }

    /// <summary>
    /// Called when this fish is biting a lure.
    /// </summary>
    private void Biting()
    {
        // The bite notification is posted once, on the first biting frame.
        if (!this.IsBiting)
        {
            this.IsBiting = true;
			this.biteTimeElapsed = 0;
			Rebar.Util.NotificationCenter.DefaultCenter.PostNotification(FishSwimBehavior.FishBitLureNotification, this);
        }

        this.fishSpeed = 0;
        
		biteTimeElapsed += Time.deltaTime;
		// After the bite plus the wait at the lure, the fish goes back to idling. Restarting the
		// bored timer forces attraction to None for the next 3 seconds.
		idling = biteTimeElapsed >= ReferenceBiteDuration + ReferenceWaitAtLureTime;
		if (idling)
		{
			boredTimeElapsed = 0;
			IsBiting = false;
		}
	}

	/// <summary>
	/// Called by unity when gizmos render, during edit mode.
	/// </summary>
    protected virtual void OnDrawGizmos()
    {
        if (this.FishEntry == null)
        {
            return;
        }

		Color c = Color.blue;
		if (CanSeeLure)
		{
			c.r = 1;
		}
		c.a = 0.35f;
		Gizmos.color = c;
        
        float visibilityPerception = 1;
        if (this.lure != null)
        {
            // A more visible line shrinks the drawn radius; line visibility 0.3 scales it by 0.7.
            visibilityPerception = this.lure.AttachedLine.ReferenceLine != null ? 1.0f - this.lure.AttachedLine.ReferenceLine.Visibility : 1.0f;
            Gizmos.DrawSphere (this.transform.position, this.ReferenceBasePerceptionRadius * this.lure.ReferenceLure.AttractionForFish(this.ReferenceFish) * visibilityPerception);
        }

		if(CurrentAttraction == LureBehavior.AttractionType.Interest)
		{
			Gizmos.color = Color.black;
			Gizmos.DrawWireSphere(this.transform.position, this.ReferenceBasePerceptionRadius * this.lure.ReferenceLure.AttractionForFish(this.ReferenceFish) * visibilityPerception);
		}
    }

	/// <summary>
	/// Changes the attraction state of this fish.
	/// </summary>
	private void ChangeAttractionState(LureBehavior.AttractionType type)
	{
		// Runs only when the state changes. A fish holding the lure's StrikingFish slot gives it
		// up first, and takes it again only when moving into Strike. Only None to Interest
		// restarts the 5 second interest timer and plays the sonar effect.
		if (this.CurrentAttraction != type)
		{
			if (this.lure.StrikingFish == this)
			{
				this.lure.StrikingFish = null;
			}
			
			if (type == LureBehavior.AttractionType.Interest && this.CurrentAttraction == LureBehavior.AttractionType.None)
			{
				this.Decorations.DoEchoTheDolphinSonar(this);
				this.interestTimeRemaining = interestDuration;
			}
			else if (type == LureBehavior.AttractionType.Strike)
			{
				this.lure.StrikingFish = this;
				this.Decorations.DoDartEffect(this);
			}
			
			this.CurrentAttraction = type;
			Rebar.Util.NotificationCenter.DefaultCenter.PostNotification(FishSwimBehavior.FishChangedAttractionStateNotification, this, new Dictionary<string, object>() { { FishSwimBehavior.FishChangedAttractionStateKey, this.CurrentAttraction}});
		}
	}
}
