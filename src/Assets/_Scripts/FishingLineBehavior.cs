/*
 * Tracks the end point of a fishing line and animates short jigs of it. A jig moves the end in a
 * straight line over JigDuration seconds, advanced by Update. While PercentMoving is below 1,
 * EndOfLine interpolates along the jig; otherwise it follows AttatchedTo, or this object when none
 * is set. Cast, Hooked and Caught reset state such as the jig, reeling and tension.
 */
using UnityEngine;

public class FishingLineBehavior : MonoBehaviour
{
	public Transform AttatchedTo;
	public Transform Rod;
	public Transform Boat;
	public Renderer Glow;

	[Tooltip("Distance the end of the line moves on a jig")]
	public float JigDistance = 0.5f;

	[Tooltip("Time a jig takes")]
	public float JigDuration = 0.2f;

	public FishingLine ReferenceLine { get; set; }

	public bool Reeling { get; set; }
	public float ReelInPercent { get; set; }
	public float TensionPercent { get; set; }
	public bool RodPulling { get; set; }
	public bool FishPulling { get; set; }

	private Vector3 jigStart;
	private Vector3 jigEnd;
	private float jigElapsed;

	public float PercentMoving { get; private set; }

	/// <summary>
	/// E.g. with a JigDuration of 0.2 and 0.1 s elapsed, PercentMoving is 0.5 and the end sits
	/// midway between jigStart and jigEnd. When the jig finishes, the end jumps to the attached
	/// transform, not to jigEnd.
	/// </summary>
	public Vector3 EndOfLine
	{
		get
		{
			if (PercentMoving < 1f)
			{
				return Vector3.Lerp(jigStart, jigEnd, PercentMoving);
			}
			return AttatchedTo ? AttatchedTo.position : transform.position;
		}
	}

	private void Awake()
	{
		PercentMoving = 1f;
	}

	/// <summary>
	/// Cancels any jig in progress and resets the reeling, tension and pulling state; castResult is
	/// not read.
	/// </summary>
	public void Cast(CastResult castResult)
	{
		PercentMoving = 1f;
		Reeling = false;
		ReelInPercent = 0f;
		TensionPercent = 0f;
		RodPulling = false;
		FishPulling = false;
	}

	public void HitWater()
	{
	}

	public void Jigged(Vector3 direction)
	{
		// Starts from the current end, so a jig during another jig continues from the interpolated
		// point. A zero direction has a zero normalized vector and so moves nothing.
		jigStart = EndOfLine;
		jigEnd = jigStart + direction.normalized * JigDistance;
		jigElapsed = 0f;
		PercentMoving = 0f;
	}

	public void Hooked()
	{
		PercentMoving = 1f;
	}

	public void Caught(Vector3 displayPosition)
	{
		TensionPercent = 0f;
		ReelInPercent = 1f;
	}

	private void Update()
	{
		if (PercentMoving < 1f)
		{
			jigElapsed += Time.deltaTime;
			// A JigDuration of zero or less ends the jig in its first frame instead of dividing by
			// zero.
			PercentMoving = JigDuration > 0f ? Mathf.Clamp01(jigElapsed / JigDuration) : 1f;
		}
	}
}
