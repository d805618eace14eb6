/*
 * Drives the ring shown while reeling a fish in. UpdatePosition turns a drag offset into a clamped
 * target below a start point and stretches, fades and turns the Stretchy image to match, while
 * UpdateTension recolours it. LateUpdate spins the ovals, scrubs the reel animator by a phase that
 * grows with the reel speed, and eases the movable ring toward the target. ActivateQTE sends a
 * shadow ring to one side and records a target rect plus its mirror image; CheckQTERing tests the
 * ring against both, and DeactivateQTE stops the move and plays the result.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar;
using Rebar.Ui;
using UnityEngine.EventSystems;

public class FightingRing: MonoBehaviour
{
    public float RotateSpeed=180f, HandleSpeed=5f;
    public float MaxStretch = 2f;
	public GameObject MoveablePartOfRing;
	
	/// <summary>
	/// Zero doubles as "not captured yet": the first UpdatePosition call stores the ring's world
	/// position here, and until then LateUpdate neither moves the ring nor scrubs the animator.
	/// </summary>
	private Vector2 startPosition = Vector2.zero;
	private Vector2 ourVelocity = Vector2.zero;
	private Vector2 targetPosition = Vector2.zero;
	public RawImage Ovals, Stretchy;
	
	public FightingRingButton Input;

    /// <summary>
    /// Phase units added per second in LateUpdate; SetReelingPercentage sets it.
    /// </summary>
    private float currentReelSpeed = 0f;
    public RectTransform QTELeftArea;
    public RectTransform QTERightArea;
    private Rect QTEAreaRect;
    private Rect QTEInvalidAreaRect;
    public bool QTEShadowRingInPlace { get; private set; }
    public Animator QTEShadowRing;
    public GameObject RingContainer;
    public bool LastQTESuccess { get; private set; }

    public Animator ReelingAnimator;
    private int animNameHash;
    
    public Gradient TensionColors;

	// Use this for initialization
	void Start ()
	{
        // Keeps the current state's hash so LateUpdate can Play it at a chosen normalized time;
        // speed 0 means only that manual scrubbing advances the animation.
        animNameHash = ReelingAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash;
        ReelingAnimator.speed = 0f;
	}

    public void SetReelingPercentage(float percentage)
    {
        // The phase accumulates this value every frame, so one NaN would make it NaN for good.
        if (float.IsNaN(percentage))
            percentage = 0;

        currentReelSpeed = percentage;
    }

    void OnEnable()
    {
        QTEShadowRing.SetBool("Active", false);
    }

    public void ActivateQTE(bool left)
    {
        // Only the RunnableAction queued below, after the 0.25 s move, sets this true, so
        // CheckQTERing can't report success before the shadow ring arrives.
        QTEShadowRingInPlace = false;
        QTEShadowRing.SetBool("Active", true);
        QTEShadowRing.transform.localPosition = MoveablePartOfRing.transform.localPosition;

        RectTransform side;
        if(left)
            side = QTELeftArea;
        else
            side = QTERightArea;

        // Moves the chosen side area to the ring's current height, so the target sits level with
        // the ring.
        Vector2 anchor = side.anchoredPosition;
        anchor.y = ((RectTransform)MoveablePartOfRing.transform).anchoredPosition.y;
        side.anchoredPosition = anchor;
        Vector3 localPosition = side.localPosition;

        // Clears any earlier move so a repeat activation doesn't run two chains.
        QTEShadowRing.GetActionRunner().RemoveAllActions();
        QTEShadowRing.AddAction(new MoveAction(QTEShadowRing.transform, 0.25f, localPosition) +
                                new RunnableAction(() => QTEShadowRingInPlace = true));

        QTEAreaRect = side.rect;
        QTEAreaRect.center = localPosition;

        // Mirrors the target across x = 0, so a center of (120, 40) becomes (-120, 40); reaching
        // the opposite side ends the QTE as a failure.
        QTEInvalidAreaRect = QTEAreaRect;
        Vector2 center = QTEInvalidAreaRect.center;
        center.x = -center.x;
        QTEInvalidAreaRect.center = center;
    }

    public void DeactivateQTE(bool success)
    {
        // Stops a pending move so its callback can't set QTEShadowRingInPlace after deactivation.
        QTEShadowRing.GetActionRunner().RemoveAllActions();
        QTEShadowRingInPlace = false;
        if(QTEShadowRing.isActiveAndEnabled)
        {
            if(success)
                QTEShadowRing.SetTrigger("Success");
            else
                QTEShadowRing.SetTrigger("Fail");
            QTEShadowRing.SetBool("Active", false);
        }
    }

    /// <summary>
    /// Returns true once the QTE is decided: success when the shadow ring is in place and the ring
    /// is inside the target rect, or failure when it is inside the mirrored rect; false means keep
    /// waiting.
    /// </summary>
    public bool CheckQTERing(out bool success)
    {
        Vector3 ourPosition = MoveablePartOfRing.transform.localPosition;
        success =  QTEShadowRingInPlace && QTEAreaRect.Contains(ourPosition);
        bool invalid = QTEInvalidAreaRect.Contains(ourPosition);

        LastQTESuccess = success;

        return success || invalid;
    }

	public void UpdatePosition(Vector2 differenceFromStart, float clampAmount)
    {
		if(startPosition == Vector2.zero)
        {
			startPosition = MoveablePartOfRing.transform.position;
		}

		float stretchAmount = 0f;
		
		targetPosition = startPosition;
		if(differenceFromStart != Vector2.zero)
        {
			// Use different clamp values for up/down and left/right
			differenceFromStart.y = Mathf.Max(0f, differenceFromStart.y); // directly up only
			if(differenceFromStart.x > clampAmount)
				differenceFromStart.x = clampAmount;
			else if(differenceFromStart.x < -clampAmount)
				differenceFromStart.x = -clampAmount;
			if(differenceFromStart.y > clampAmount)
				differenceFromStart.y = clampAmount;
			float distanceFromStart = differenceFromStart.magnitude;

			targetPosition = startPosition - differenceFromStart;
			// With clampAmount 100, an offset of (60, 80) gives distance 100 and stretch 1; (30,
			// 0) gives 0.3. Clamping each axis separately lets the distance reach about 141, so
			// Clamp01 caps it.
			stretchAmount = Mathf.Clamp01(distanceFromStart/ clampAmount);		
			
			// point the stretchy at the ring center
			float angle = Vector2.Angle(Vector2.up, (Vector2)Stretchy.transform.position - targetPosition);
			// Vector2.Angle is unsigned (0 to 180), so the sign is taken from which side of x = 0
			// the target lies.
			if(targetPosition.x < 0f)
				angle = -angle;

			Stretchy.transform.rotation = Quaternion.Euler(0f, 0f, angle);
		}

		// Alpha rises over the first quarter of the stretch (0.1 gives 0.4) and then stays opaque.
		if(stretchAmount <= 0.25f)
			Stretchy.color = new Color(Stretchy.color.r, Stretchy.color.g, Stretchy.color.b, stretchAmount * 4f);
		else
			Stretchy.color = new Color(Stretchy.color.r, Stretchy.color.g, Stretchy.color.b, 1f);

		// The height scales from 1 up to MaxStretch; with MaxStretch 2 and stretch 0.5 it is 1.5.
		Stretchy.transform.localScale = new Vector3(1f, 1f + (MaxStretch - 1f) * stretchAmount, 1f);
	}

    public void UpdateTension(float tensionPercent)
    {
        Color c = TensionColors.Evaluate(tensionPercent);
        // Keeps the alpha that UpdatePosition set, so only the colour follows the tension.
        Stretchy.color = new Color(c.r, c.g, c.b, Stretchy.color.a);
    }

    float animationPhase = 0f;
	void LateUpdate()
    {
        animationPhase += currentReelSpeed * Time.deltaTime;

        Ovals.transform.rotation = Quaternion.Euler(0f, 0f, -RotateSpeed * animationPhase);

        if(startPosition != Vector2.zero)
        {
            // Uses unscaled time, so the ring still follows when the time scale is 0; it returns
            // to rest slowly (0.2) and follows a drag quickly (0.05).
            MoveablePartOfRing.transform.position = 
                Vector2.SmoothDamp(MoveablePartOfRing.transform.position, targetPosition, ref ourVelocity,
                                   targetPosition == startPosition ? 0.2f : 0.05f, float.PositiveInfinity, Time.unscaledDeltaTime);
        
            // With HandleSpeed 5 and a phase of 2.1, the fraction 0.1 gives a normalized time of 1
            // - 0.5 = 0.5.
            ReelingAnimator.Play(animNameHash, 0, 1 - Mathf.Repeat(animationPhase, 1f) * HandleSpeed);
        }
    }

    private float startGripPos = 0f;
}
