/*
 * Runs a hooked fish's side of the fight: each frame Update works out how tired the fish is and
 * turns it toward a new heading, and LateUpdate moves it against the reel's pull. The steps share
 * state through Exhaustion, RestTimeRemaining, the pullTime and riseTime countdowns and the two
 * heading vectors. A fight goes through rounds of fighting and resting, and it can also include
 * one panicky burst and a set of planned jumps. OnEnable reads Lure and ResetFishFight reads
 * LakeArea, so both must be assigned before the component is enabled. SetLakeArea reads Lure, so
 * the lure must be set first.
 */
using System;
using Cytera.LifePlatform;
using UnityEngine;
using Random = UnityEngine.Random;

public class FishFightBehavior : MonoBehaviour
{
    /// <summary>
    /// Vertical speed at the start of a jump; during the airborne phase it is lerped down to
    /// FallDownAfterJumpSpeed.
    /// </summary>
    private const float SwimUpToJumpSpeed = 4.5f;
    private const float FallDownAfterJumpSpeed = -3f;
    /// <summary>
    /// While returning to the water, the jump ends once the fish's world y drops below this value.
    /// </summary>
    private const float JumpFinishDepth = -3f;

    /// <summary>
    /// The amount of seconds allowed for an invalid position before forcing the line to snap.
    /// </summary>
    private const float MaxInvalidPositionTime = 2f;

    public SkinnedMeshRenderer Mouth;
    public Transform LureAttatch;

    public FishEntry FishEntry { get; private set; }

    private Fish ReferenceFish
    {
        get { return FishEntry.ReferenceFish; }
    }

    private LakeCastArea LakeArea;
    private FishPopulationArea FightArea;

    private LureBehavior Lure;
    public bool BigJump { get; set; }

    /// <summary>
    /// Seconds of effort counted against ReferenceExhaustionTime; the current round of fighting
    /// ends when it reaches that value.
    /// </summary>
    private float Exhaustion;
    /// <summary>
    /// A positive value means the fish is resting, and Fighting is true only when this is at or
    /// below zero.
    /// </summary>
    private float RestTimeRemaining;

    /// <summary>
    /// Flat unit heading picked by UpdateMovementAngle; SwimDirection and SwimAngle read it, and
    /// zero means no heading.
    /// </summary>
    private Vector3 tryingToSwimInDirection;
    /// <summary>
    /// Same x and z as the flat heading, with y holding the rise speed, so it is not a unit vector.
    /// </summary>
    private Vector3 tryingToSwimInDirection3D;

    /// <summary>
    /// Fish height relative to the boat, added to each LateUpdate from the rise speed.
    /// </summary>
    private float deltaElevation;

    /// <summary>
    /// Lake edge points relative to the boat; their cross products with the fish's offset tell
    /// which side of each edge the fish is on.
    /// </summary>
    private Vector3 leftEdge, rightEdge;

    /// <summary>
    /// Countdowns until a new flat heading (pullTime) or a new rise speed (riseTime) is rolled.
    /// </summary>
    private float pullTime;
    private float riseTime;

    #region Jumping
    public bool Jumping { get; private set; }
    public float JumpElapsedPercent
    {
        get
        {
            // For example, 0.5 s elapsed on a 1 s little jump gives 0.5; this can pass 1 on the
            // frame the jump overruns.
            return jumpElapsed / (BigJump ? GameplayConfigurationConstants.Instance.FishBigJumpDuration : GameplayConfigurationConstants.Instance.FishLittleJumpDuration);
        }
    }

    /// <summary>
    /// Squared horizontal distance from the lake centre below which the next jump starts; -1
    /// disables it, because a squared distance is never negative.
    /// </summary>
    public float SqrJumpStartDistance;
    /// <summary>
    /// Squared trigger distances, one per planned jump, walked in order through JumpIndex.
    /// </summary>
    private float[] SqrJumpDistances;
    private int JumpIndex;

    private float jumpElapsed;
    private bool returningToWaterAfterJump;
    #endregion

    #region Panicky
    /// <summary>
    /// Set to -1 after the first panic so the check cannot fire again during this fight.
    /// </summary>
    private float SqrPanickyDistance;
    private bool Panicky;
    /// <summary>
    /// ResetFishFight does not clear this, so the long rest after each panic grows with the square
    /// root of the count.
    /// </summary>
    private int PanickyCount;
    #endregion

    public bool DoneFighting { get; private set; }
    public bool TakingOff { get { return Darting || (Panicky && !DoneFighting); } }
    /// <summary>
    /// InvalidPositionTime only grows while UpdateMovementAngle finds the fish on the wrong side of
    /// both lake edges.
    /// </summary>
    public bool ForceLineSnap { get { return InvalidPositionTime > MaxInvalidPositionTime; } }

    private void SetFishEntry(FishEntry fish)
    {
        FishEntry = fish;
        LoadReferenceValues();
    }

    private void SetActiveLure(LureBehavior newLure)
    {
        Lure = newLure;
    }

    #region Rod
    public Vector3 ReelPull { get; set; }
    public float ReelForce { get; set; }
    public float ReelSpeed { get; set; }
    public float SpeedPercent { get; private set; }
    #endregion

    #region Fight
    /// <summary>
    /// Round number, starting at 1; when a rest ends, this goes up and WindMultiplier becomes
    /// 1/sqrt(CurrentWind), so round 4 fights at 0.5 strength.
    /// </summary>
    private int CurrentWind = 1;
    private float WindMultiplier = 1;
    private float SqrMinDistance;
    /// <summary>
    /// True after a reset until the fish is farther than SqrMinDistance from the lake centre; until
    /// then it is forced to win and swims nearly straight.
    /// </summary>
    private bool ReachingMinimumDistance;
    public float FightingForce { get; private set; }
    public float ExhaustionForce { get; set; }
    private bool Darting;
    private float InvalidPositionTime;
    public bool Fighting { get { return RestTimeRemaining <= 0f; } }
    #endregion

    #region Snapping Line
    public void LineSnapped()
    {
        // The guard makes the trail effect play once, and lineSnapped also keeps ForceFishWinning
        // true from then on.
        if (lineSnapped == false)
        {
            lineSnapped = true;
            GetComponent<FishSwimBehavior>().Decorations.DoSnappedLineTrail(this);
        }
    }

    private bool lineSnapped = false;
    #endregion

    #region Quick Time Event
    public void RespondToQuickTimeEvent(bool success)
    {
        if (success)
        {
            // CAREFUL: The rest time is reset in UpdateExhaustion() because, even on successful QTE,
            // the fish continues to swim away directly for some time.
            GetComponent<FishSwimBehavior>().Decorations.DoSadFaces(this);
            // With CurrentWind 2 this gives 1.75 + 0.5 = 2.25 s. Setting Exhaustion to its full
            // value sends UpdateExhaustion into its countdown branch.
            RestTimeRemaining = 1.75f + (float) CurrentWind/4f;
            Exhaustion = ReferenceExhaustionTime;
        }
        else
        {
            GetComponent<FishSwimBehavior>().Decorations.DoDartEffect(GetComponent<FishSwimBehavior>());
            // Darting makes ForceFishWinning true until Exhaustion climbs back to the reference,
            // which lasts about 2 s (or the full reference time if that is shorter).
            Exhaustion = Mathf.Max(0, ReferenceExhaustionTime - 2f);
            Darting = true;
        }
    }
    #endregion

    public float ReferenceRestTime;
    public float ReferenceExhaustionTime;
    public float ReferenceFightSpeed;
    public float ReferenceFightForce;

    private float fightMultiplier;

    /// <summary>
    /// Returns a percentage of how tired the fish is, from 0-1.<br/>
    /// Changes velocity relative to exhaustion.<br/>
    /// It will delay between fights if applicable.
    /// </summary>
    private float UpdateExhaustion()
    {
        // After a panic the fish takes one long rest, then ResetFishFight starts a whole new fight
        // and falls through to the normal logic below.
        if (DoneFighting)
        {
            RestTimeRemaining -= Time.deltaTime;
            if (RestTimeRemaining <= 0f)
            {
                ResetFishFight();
            }
            else
            {
                return 0f;
            }
        }

        if (ForceFishWinning)
        {
            // Only a dart that is not a jump advances exhaustion, so the dart can run out; any
            // other forced win keeps the fish fresh.
            if (Jumping || Darting == false)
            {
                Exhaustion = 0f;
            }
            else
            {
                Exhaustion += Time.deltaTime;
            }

            return 1f;
        }

        if (Exhaustion >= ReferenceExhaustionTime)
        {
            Darting = false;

            if (Panicky)
            {
                DoneFighting = true;
                // The integer Random.Range gives 10 to 14, so with PanickyCount 4 and a roll of 12
                // the rest is 24 s. WindMultiplier 0 brings FightingForce down to zero.
                RestTimeRemaining = Random.Range(10, 15) * Mathf.Sqrt(PanickyCount);
                WindMultiplier = 0;
            }
            else if (!DoneFighting)
            {
                if (RestTimeRemaining <= 0f)
                {
                    // On the first exhausted frame, a reference of 3 in round 2 gives a 4 s rest;
                    // the zeroed heading makes SwimDirection report zero.
                    RestTimeRemaining = ReferenceRestTime + CurrentWind - 1f;
                    tryingToSwimInDirection3D = tryingToSwimInDirection = Vector3.zero;
                }
                else
                {
                    RestTimeRemaining -= Time.deltaTime;
                    if (RestTimeRemaining <= 0f)
                    {
                        // reset the values
                        Exhaustion = 0f;
                        RestTimeRemaining = 0f;
                        pullTime = 0f;
                        riseTime = 0f;
                        CurrentWind++;
                        WindMultiplier = 1 / Mathf.Sqrt(CurrentWind);
                    }
                }
            }
        }
        else if (ExhaustionForce > 0f)
        {
            // Fish putting more effort into fighting when being too easy
            Exhaustion += (1 + ExhaustionForce) * Time.deltaTime;
        }
        else if (Exhaustion < ReferenceExhaustionTime / 2f)
        {
            // Fish still doing their thing; ignore for now
            Exhaustion += 1 * Time.deltaTime;
        }

        return 1f - (Exhaustion / ReferenceExhaustionTime);
    }

    public bool ForceFishWinning
    {
        // Any one of these makes the fish out-pull the reel at a fixed speed, whatever the forces
        // are.
        get { return ReachingMinimumDistance || Jumping || (Darting && Exhaustion < ReferenceExhaustionTime) || lineSnapped; }
    }

    public bool Resting { get { return RestTimeRemaining > 0f; } }

    public Vector3 SwimDirection
    {
        get
        {
            // The heading is bucketed by SwimAngle: for example, Vector3.forward gives 90, which
            // is reported as forward.
            if (tryingToSwimInDirection == Vector3.zero)
            {
                return Vector3.zero;
            }

            float angle = SwimAngle();
            if (angle > 180)
            {
                return Vector3.back;
            }
            if (angle < 70)
            {
                return Vector3.left;
            }
            if (angle < 110)
            {
                return Vector3.forward;
            }
            return Vector3.right;
        }
    }

    public float SwimAngle()
    {
        if (tryingToSwimInDirection == Vector3.zero)
        {
            return 0f;
        }
        
        // Vector3.Angle has no sign (0 to 180), so headings with negative z get 180 added;
        // (0,0,-1) becomes 270.
        float angle = Vector3.Angle(tryingToSwimInDirection, Vector3.left);
        if (tryingToSwimInDirection.z < 0)
        {
            angle += 180;
        }

        return angle;
    }

    public float RiseSpeed()
    {
        return tryingToSwimInDirection3D.y;
    }

    private void ResetFishFight()
    {
        CurrentWind = 1;
        WindMultiplier = 1;
        DoneFighting = false;
        Panicky = false;
        ReachingMinimumDistance = true;

        // The distance the fish must first swim out to, as a fraction of the lake's maximum
        // distance.
        float distanceToMove = LakeArea.MaxDistance * LakeArea.FightStartDistance;
        SqrMinDistance = distanceToMove * distanceToMove;
        
        // The value is drawn directly as a squared distance between 49 and 100, so it is not
        // uniform in radius.
        SqrPanickyDistance = Random.Range(Mathf.Pow(7, 2), Mathf.Pow(10, 2));

        SqrJumpDistances = null;
        JumpIndex = 0;
        SqrJumpStartDistance = -1f;
        if (ReferenceFish.JumpCount > 0)
        {
            BigJump = Random.value > 0.9f;
            int numJumps = Mathf.RoundToInt(Random.Range(0, ReferenceFish.JumpCount));
        
            if (numJumps > 0)
            {
                SqrJumpDistances = new float[numJumps];
                // Each jump gets a band below the previous one. For example, floor 40 with buffer
                // 12 over 2 jumps gives an offset of 14: the first jump falls in 26 to 40 and the
                // second in 12 to 26.
                float floorDistance = LakeArea.MaxDistance * LakeArea.MaxJumpDistance;
                float buffer = 12f;
                float maxDistance = floorDistance - buffer;
                float offsetDistance = maxDistance / numJumps;
                for (int i = 0; i < numJumps; i++)
                {
                    float high = floorDistance - offsetDistance * i;
                    if (i > 0 && high > SqrJumpDistances[i - 1] - 1)
                    {
                        high = SqrJumpDistances[i - 1] - 1;
                    }

                    float low = Mathf.Max(buffer, high - offsetDistance);

                    // end when this value is less than previous
                    if (low >= high)
                    {
                        // When the bands run out before the buffer, the array is trimmed to the
                        // jumps filled so far, which can leave it empty.
                        Array.Resize(ref SqrJumpDistances, i);
                        break;
                    }

                    float distance = Random.Range(low, high);
                    SqrJumpDistances[i] = distance * distance;
                }

                JumpIndex = 0;
                SqrJumpStartDistance = SqrJumpDistances.Length > 0 ? SqrJumpDistances[0] : -1f;
            }
        }

        if (FishEntry != null)
        {
            // This restores ReferenceExhaustionTime after a panic has replaced it.
            LoadReferenceValues();
        }

        GetComponent<FishThrashBehavior>().enabled = true;
    }

    /// <summary>
    /// Reads from the fish definition and stores the values locally.
    /// </summary>
    private void LoadReferenceValues()
    {
        // Indexed by the fish entry, so the values depend on the particular caught fish rather
        // than only its species.
        ReferenceRestTime           = ReferenceFish.RestTime[FishEntry];
        ReferenceExhaustionTime     = ReferenceFish.ExhaustionTime[FishEntry];
        ReferenceFightSpeed         = ReferenceFish.FightSpeed[FishEntry];
        ReferenceFightForce         = ReferenceFish.FightForce[FishEntry];
    }

    private void OnEnable()
    {
        transform.LookAt(Lure.transform);
        
        // Places the fish facing the lure, about 0.07 units behind it.
        transform.position = Lure.transform.position + transform.rotation * Vector3.back * Mathf.Sqrt(.005f);
        GetComponent<Animator>().speed = 1f;
        Mouth.SetBlendShapeWeight(0, 100);

        // This must run before ResetFishFight, because it sets the starting height that
        // UpdatePosition then keeps adding to.
        deltaElevation = transform.position.y - Lure.AttachedLine.Boat.position.y;
        ResetFishFight();
    }

    private void OnDisable()
    {
        GetComponent<Animator>().speed = 1f;
    }

    private void SetLakeArea(LakeCastArea lake)
    {
        LakeArea = lake;
        Vector3 boat = Lure.AttachedLine.Boat.position;

        leftEdge = LakeArea.GetMaxLeftEdge() - boat;
        rightEdge = LakeArea.GetMaxRightEdge() - boat;
    }

    private void SetBoundingArea(FishPopulationArea area)
    {
        FightArea = area;
    }

    private void ChangeRiseAngle(float min, float max)
    {
        // The vertical speed holds for 1 to 2 s before the next roll.
        riseTime = Random.Range(1f, 2f);
        tryingToSwimInDirection3D.y = Random.Range(min, max);
    }

    private void StartJump()
    {
        // Clears exhaustion and rest so the fish is fighting when it lands; JumpIndex moves on to
        // arm the next trigger distance, or -1 when none is left.
        jumpElapsed = 0f;
        riseTime = pullTime = 0f;
        Exhaustion = 0;
        RestTimeRemaining = 0;
        Jumping = true;
        returningToWaterAfterJump = false;

        JumpIndex += 1;
        if (SqrJumpDistances != null && JumpIndex < SqrJumpDistances.Length)
        {
            SqrJumpStartDistance = SqrJumpDistances[JumpIndex];
        }
        else
        {
            SqrJumpStartDistance = -1f;
        }
    }

    private Quaternion UpdateMovementAngle()
    {
        Quaternion targetRotation;
        
        // An exhausted fish turns toward the reel pull, with the vertical part cut to 20%; if
        // there is almost no pull, it keeps its current rotation.
        if (Exhaustion >= ReferenceExhaustionTime)
        {
            Vector3 flatReelPull = ReelPull;
            flatReelPull.y *= .2f;
            if (flatReelPull.sqrMagnitude < 0.0001) // approx 0.01
            {
                targetRotation = transform.rotation;
            }
            else
            {
                targetRotation = Quaternion.LookRotation(flatReelPull);
            }
            return targetRotation;
        }

        pullTime -= Time.deltaTime;
        riseTime -= Time.deltaTime;

        if (pullTime <= 0)
        {
            float angle;
            // Angles below feed Quaternion.Euler around y, where 0 points along +z and 90 along
            // +x; the integer Random.Range gives whole degrees and leaves out the maximum.
            Vector3 pos = transform.position - LakeArea.transform.position;

            //pick a random direction the fish will swim in
            if (Jumping)
            {
                // The fish turns away from the nearer edge. The infinite timers hold this heading
                // and rise for the whole jump until landing resets them.
                bool isLeft = Vector3.SqrMagnitude(pos - leftEdge) < Vector3.SqrMagnitude(pos - rightEdge);
                angle = isLeft ? Random.Range(45, 90) : Random.Range(-90, -45);
                tryingToSwimInDirection3D.y = SwimUpToJumpSpeed;
                riseTime = pullTime = float.PositiveInfinity;
            }
            else
            {
                pullTime = Random.Range(1f, 2f);
                if (ReachingMinimumDistance)
                {
                    angle = Random.Range(-5, 5);
                }
                else
                {
                    pos.y = 0;
                    float maxDistanceToAllow = LakeArea.MaxDistance * LakeArea.DangerZoneDistance;
                    // The sign of each cross product's y tells which side of that edge vector the
                    // fish is on.
                    Vector3 leftCross = Vector3.Cross(pos, leftEdge);
                    bool isLeft = leftCross.y > 0;
                    Vector3 rightCross = Vector3.Cross(pos, rightEdge);
                    bool isRight = rightCross.y < 0;

                    // When both tests hold, the position counts as invalid. Because pullTime is
                    // then forced to 0, this branch runs every frame and the time adds up to the
                    // snap limit.
                    if (isLeft && isRight != false)
                    {
                        InvalidPositionTime += Time.deltaTime;
                        // The warning fires just before ForceLineSnap turns true at 2 s.
                        if (InvalidPositionTime >= MaxInvalidPositionTime - 0.1f)
                        {
                            Debug.LogWarning("Invalid Fish Position. Fish Values: " +
                                "Exhaustion: " + Exhaustion + "; " +
                                "RestTimeRemaining: " + RestTimeRemaining + "; " +
                                "SqrPanickyDistance: " + SqrPanickyDistance + "; " +
                                "Panicky: " + Panicky + "; " +
                                "DoneFighting: " + DoneFighting + "; " +
                                "CurrentWind: " + CurrentWind + "; " +
                                "WindMultiplier:" + WindMultiplier + "; " +
                                "SqrMinDistance: " + SqrMinDistance + "; " +
                                "ReachingMinimumDistance: " + ReachingMinimumDistance + "; " +
                                "Darting: " + Darting + "; " +
                                "ReferenceRestTime: " + ReferenceRestTime + "; " +
                                "ReferenceExhaustionTime: " + ReferenceExhaustionTime + "; " +
                                "ReferenceFightSpeed: " + ReferenceFightSpeed + "; " +
                                "ReferenceFightForce: " + ReferenceFightForce + "; " +
                                "ReelPull: " + ReelPull + "; " +
                                "ReelForce: " + ReelForce + "; " +
                                "ReelSpeed: " + ReelSpeed + "; " +
                                "FightingForce: " + FightingForce + "; " +
                                "ExhaustionForce: " + ExhaustionForce);
                        }
                    }
                    else
                    {
                        InvalidPositionTime = 0f;
                    }

                    // Beyond the danger radius the fish turns roughly back toward the centre and
                    // re-checks after 0.1 s.
                    if (pos.sqrMagnitude > maxDistanceToAllow * maxDistanceToAllow)
                    {
                        if (isLeft)
                        {
                            angle = Random.Range(135, 180);
                        }
                        else if (isRight)
                        {
                            angle = Random.Range(180, 225);
                        }
                        else
                        {
                            angle = Random.Range(170, 190);
                        }
                        pullTime = 0.1f;
                    }
                    else if (isLeft)
                    {
                        angle = Random.Range(45, 90);
                    }
                    else if (isRight)
                    {
                        angle = Random.Range(-90, -45);
                    }
                    else
                    {
                        angle = Random.Range(-70, 70);
                    }

                    if (InvalidPositionTime > 0f)
                    {
                        pullTime = 0f;
                    }
                }
            }
            
            //find direction the fish will be swimming
            Vector3 swimDir = Quaternion.Euler(0, angle, 0) * Vector3.forward;
            
            //set target orientation
            tryingToSwimInDirection = swimDir;
            tryingToSwimInDirection3D.x = tryingToSwimInDirection.x;
            tryingToSwimInDirection3D.z = tryingToSwimInDirection.z;
        }

        if (Jumping)
        {
            // The mouth only uses light probes while it is above the water plane.
            Mouth.useLightProbes = (transform.position.y > 0f);
            if (returningToWaterAfterJump)
            {
                Vector3 position = transform.position;
                if (position.y < JumpFinishDepth)
                {
                    Jumping = false;
                    // The next jump's size is re-rolled here, and clearing the timers makes a new
                    // heading and rise be chosen on the next frame.
                    BigJump = Random.value > 0.9f;
                    riseTime = pullTime = 0;
                }
                else
                {
                    tryingToSwimInDirection3D.y = FallDownAfterJumpSpeed;
                    riseTime = 1;
                }
            }
            else if (transform.position.y > 0 || jumpElapsed > 0)
            {
                jumpElapsed += Time.deltaTime;
                tryingToSwimInDirection3D.y = Mathf.Lerp(SwimUpToJumpSpeed, FallDownAfterJumpSpeed, JumpElapsedPercent);
                if (jumpElapsed >= (BigJump ? GameplayConfigurationConstants.Instance.FishBigJumpDuration : GameplayConfigurationConstants.Instance.FishLittleJumpDuration))
                {
                    returningToWaterAfterJump = true;
                }
            }
        }

        if (riseTime <= 0)
        {
            ChangeRiseAngle(-1.5f, 1.5f);
        }

        Debug.DrawRay(transform.position, tryingToSwimInDirection3D * ReferenceFightSpeed);
        // Looking along the 3D vector pitches the fish with its rise speed.
        targetRotation = Quaternion.LookRotation(tryingToSwimInDirection3D);
        
        return targetRotation;
    }

    private void UpdateFightAnimationSpeed()
    {
        // Set animation speed
        if (Fighting)
        {
            // A fightMultiplier of 1.4 gives an animation speed of 2.1; during a forced win the
            // huge multiplier is capped at 3.
            GetComponent<Animator>().speed = Mathf.Min(3, fightMultiplier * 3/2f);
        }
        else
        {
            // Out of the fight, the animation speed eases back to 1 at 10 units per second.
            GetComponent<Animator>().speed = Mathf.MoveTowards(GetComponent<Animator>().speed, 1f, Time.deltaTime * 10f);
        }
    }

    /// <summary>
    /// State for SmoothDamp, so the horizontal drift changes over about 0.2 s instead of jumping.
    /// </summary>
    private Vector3 totalPullVelocity = Vector3.zero, totalPull = Vector3.zero;

    private void UpdatePosition()
    {
        FightingForce = fightMultiplier*WindMultiplier*ReferenceFightForce;

        float moveSpeed;
        Vector3 moveDirection;

        if (ForceFishWinning)
        {
            moveSpeed = 5f;
            SpeedPercent = 1f;
            moveDirection = (transform.rotation * Vector3.forward);
        }
        // Swimming Forwards
        else if (FightingForce > ReelForce)
        {
            // With fight force 3, reel force 1 and wind 1, SpeedPercent is 0.75 of
            // ReferenceFightSpeed along the fish's facing.
            SpeedPercent = WindMultiplier * (FightingForce / (FightingForce + ReelForce));
            moveSpeed = ReferenceFightSpeed * SpeedPercent;
            moveDirection = (transform.rotation * Vector3.forward);
        }
        // Being Pulled by the reel
        else if (FightingForce < ReelForce)
        {
            // With reel force 3 and fight force 1, the fish moves at 0.75 of ReelSpeed along the
            // reel pull.
            SpeedPercent = ReelForce / (FightingForce + ReelForce);
            moveSpeed = ReelSpeed * SpeedPercent;
            moveDirection = ReelPull.normalized;
        }
        // ReelForce == FightingForce
        else
        {
            moveSpeed = 0f;
            SpeedPercent = -1f; // just an arbitrary value indicating the equal force
            moveDirection = Vector3.zero;
        }

        // Movement here is horizontal only, because height comes from deltaElevation.
        moveDirection.y = 0f;
        totalPull = Vector3.SmoothDamp(totalPull, moveDirection*moveSpeed, ref totalPullVelocity, 0.2f);

        Vector3 boatLocation = Lure.AttachedLine.Boat.position;

        Vector3 lastOffsetFromBoat = transform.position - boatLocation;
        lastOffsetFromBoat.y = 0f;

        Vector3 fishLocation = transform.position - boatLocation + totalPull*Time.deltaTime;

        Vector3 fishOffsetFromLake = transform.position - LakeArea.transform.position + (totalPull * Time.deltaTime);
        fishOffsetFromLake.y = 0f;
        float sqrFishOffsetFromLake = fishOffsetFromLake.sqrMagnitude;

        // Hard min distance
        if (ReachingMinimumDistance)
        {
            // This branch only switches off the minimum-distance phase; jumps and panic are not
            // checked until it ends.
            ReachingMinimumDistance = sqrFishOffsetFromLake < SqrMinDistance;
        }
        // Check if the fish needs to stop and do a jump
        else if (sqrFishOffsetFromLake < SqrJumpStartDistance)
        {
            StartJump();
        }
        // Check if the fish is panicking yet
        else if (sqrFishOffsetFromLake < SqrPanickyDistance)
        {
            // A one-time panic: the huge timers lock the heading to +z with no rise, the panicky
            // exhaustion time replaces the reference, and WindMultiplier 2 doubles the force.
            Panicky = true;
            PanickyCount += 1;
            pullTime = 10000f; // a very high number larger than any total fight time
            riseTime = 10000f; // a very high number larger than any total fight time
            tryingToSwimInDirection3D = tryingToSwimInDirection = Vector3.forward;

            // Stop it from panicking again
            SqrPanickyDistance = -1f;

            // Update exhaustion values
            ReferenceExhaustionTime = ReferenceFish.PanickyExhaustionTime[FishEntry];
            Exhaustion = 0;
            RestTimeRemaining = 0;
            WindMultiplier = 2;
        }

        Vector3 surfacePosition;
        Vector3 normalized;

        // Beyond the lake's maximum radius, the fish is pushed back onto that circle and a new
        // heading is forced.
        if (sqrFishOffsetFromLake > LakeArea.MaxDistance*LakeArea.MaxDistance)
        {
            normalized = fishOffsetFromLake.normalized * LakeArea.MaxDistance;
            surfacePosition = normalized - fishOffsetFromLake;
            
            fishLocation += surfacePosition;
            pullTime = 0f;
        }

        // Set the revised y-position
        deltaElevation += tryingToSwimInDirection3D.y * Time.deltaTime;
        fishLocation.y = deltaElevation;


        surfacePosition = fishLocation + boatLocation;

        // Outside the vertical band for the fish's depth, the rise is steered toward the band's
        // centre height. Assigning to Vector2 keeps only x and y, and y is the world height that
        // gets compared.
        if (!Jumping && FightArea.IsPointInArea(surfacePosition, ReferenceFish.Depth) == FishPopulationArea.OutsideFishPopulationAreaImportance.TurnBackNow)
        {
            Vector2 center = FightArea.AbsoluteCenterAtDepth(ReferenceFish.Depth);
            if (center.y > surfacePosition.y && tryingToSwimInDirection3D.y < 0)
            {
                ChangeRiseAngle(0, 1.5f);
            }
            else if (center.y < surfacePosition.y && tryingToSwimInDirection3D.y > 0)
            {
                ChangeRiseAngle(-1.5f, 0);
            }
        }

        transform.position = surfacePosition;
    }


    private void Update()
    {
        // Exhaustion is updated first, so the heading choice and fightMultiplier see this frame's
        // state. Rotation is capped at 180 degrees per second.
        float exhaustTime = UpdateExhaustion();

        Quaternion targetRotation = UpdateMovementAngle();

        // Apply rotation
        Quaternion movementDir = Quaternion.RotateTowards(transform.rotation, targetRotation, 180 * Time.deltaTime);
        transform.rotation = movementDir;


        if (ForceFishWinning)
        {
            fightMultiplier = 1e30f;
        }
        else
        {
            // The multiplier goes from 1 when fresh to 1.5 at half exhaustion and just under 2
            // near the end, then drops to 0.1 once exhausted.
            fightMultiplier = exhaustTime > 0 ? 2f - exhaustTime : 0.1f;
        }

        UpdateFightAnimationSpeed();
    }

    /// <summary>
    /// This is set after Update() so the fish's swim animation updates at the correct time
    /// </summary>
    private void LateUpdate()
    {
        // Position is applied after every Update, so it uses this frame's rotation and multiplier.
        UpdatePosition();
    }
}
