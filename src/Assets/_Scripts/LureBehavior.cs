/*
 * Lure component that decides how strongly nearby fish are drawn to it. GetAttraction builds an
 * attraction radius for each fish from a base constant, the fish's perception radius, the lure's
 * attraction for that fish at the current lake and time, and the line's visibility, then lets the
 * game adjust the result. That area is split into an inner strike zone and an outer interest zone.
 * Jigging raises jigPower, which widens the strike zone toward the full radius and decays each
 * frame unless Powerful is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LureBehavior : MonoBehaviour
{
	public enum AttractionType
	{
		None,
		Interest,
		Strike
	}

	[Tooltip("Jig power lost per second once the lure stops glowing")]
	public float JigPowerDecay = 0.5f;

	public Transform Center;
	public GameObject Wake;

	public Lure OriginalLure;
	public Game CurrentGame;
	public DateTime ReferenceLakeStatusTime;
	public FishingLineBehavior AttachedLine;
	public CastResult CastResult;

	public FishSwimBehavior StrikingFish { get; set; }
	public FishFightBehavior HookedFish { get; set; }
	public bool Powerful { get; set; }

	private float jigPower;
	/// <summary>
	/// Filled by GetAttractionRadius and never cleared here, so each fish keeps the last radius
	/// computed for it.
	/// </summary>
	private Dictionary<FishSwimBehavior, float> attractionRadii = new Dictionary<FishSwimBehavior, float>();
	private bool hidden;

	public Lure ReferenceLure
	{
		get { return OriginalLure; }
	}

	public Vector3 CenterOfLure
	{
		get { return Center ? Center.position : transform.position; }
	}

	public bool Hidden
	{
		get { return hidden; }
		// Toggles every child renderer, including inactive ones. While the lure is hidden, Update
		// also stops decaying jigPower.
		set
		{
			hidden = value;
			foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
			{
				r.enabled = !value;
			}
		}
	}

	private void Update()
	{
		if (!Hidden)
		{
			UpdateAttractionRadius();
		}
	}

	public void UpdateAttractionRadius()
	{
		if (!Powerful)
		{
			// E.g. a decay of 0.5 per second takes jigPower from 1 to 0 in two seconds, and the
			// value is clamped at 0.
			jigPower = Mathf.Max(0f, jigPower - JigPowerDecay * Time.deltaTime);
		}
	}

	public void Jigged(float power)
	{
		// Keeps the stronger of the current and the new power, so a weak jig never lowers it.
		jigPower = Mathf.Max(jigPower, power);
	}

	public void FishBitLure()
	{
		// Clears the jig boost and Powerful, so the strike zone goes back to its base size.
		jigPower = 0f;
		Powerful = false;
	}

	public void ActivateWake()
	{
		if (Wake)
		{
			Wake.SetActive(true);
		}
	}

	private float GetAttractionRadius(FishSwimBehavior fish, float basePerceptionRadius)
	{
		float lineVisibility = (AttachedLine != null && AttachedLine.ReferenceLine != null) ? AttachedLine.ReferenceLine.Visibility : 0f;
		// The radius is (base radius + perception) × attraction × (1 − line visibility), with
		// visibility counted as 0 when there is no line or no line data. E.g. base 2, perception
		// 3, attraction 1.2 and visibility 0.25 give 5 × 1.2 × 0.75 = 4.5 before the game's
		// adjustment.
		float radius = (GameplayConfigurationConstants.Instance.LureBaseAttractionRadius + basePerceptionRadius) * ReferenceLure.AttractionForFishAtLake(fish.FishEntry.ReferenceFish, CurrentGame.Lake, ReferenceLakeStatusTime) * (1f - lineVisibility);
		radius = CurrentGame.AdjustAttraction(radius, this, fish);
		attractionRadii[fish] = radius;
		return radius;
	}

	private float GetStrikeRadius(float attractionRadius)
	{
		// A jigPower of 0 gives the smaller of LureStrikeRadius and the attraction radius, and 1
		// gives the full attraction radius. E.g. strike radius 1, attraction radius 4 and jigPower
		// 0.5 give 2.5.
		return Mathf.Lerp(Mathf.Min(GameplayConfigurationConstants.Instance.LureStrikeRadius, attractionRadius), attractionRadius, jigPower);
	}

	public AttractionType GetAttraction(FishSwimBehavior fish, float basePerceptionRadius)
	{
		// A lure whose center is above y = 0 attracts nothing, and this early return caches no
		// radius.
		if (CenterOfLure.y > 0f)
		{
			return AttractionType.None;
		}

		float radius = GetAttractionRadius(fish, basePerceptionRadius);
		// Squared distances are compared, so no square root is needed.
		float sqrDistance = (fish.transform.position - CenterOfLure).sqrMagnitude;
		if (sqrDistance > radius * radius)
		{
			return AttractionType.None;
		}

		float strikeRadius = GetStrikeRadius(radius);
		// The fish already marked as StrikingFish stays in Strike anywhere inside the attraction
		// radius. Any other fish strikes only inside the strike radius, and only while no other
		// enabled fish is striking.
		bool otherFishStriking = StrikingFish != null && StrikingFish != fish && StrikingFish.enabled;
		if (StrikingFish == fish || (!otherFishStriking && sqrDistance <= strikeRadius * strikeRadius))
		{
			return AttractionType.Strike;
		}
		return AttractionType.Interest;
	}

	public Vector3 GetRandomPointBetweenStrikeAndAttraction(FishSwimBehavior fish)
	{
		float radius;
		// Falls back to the lure's center when GetAttraction has not yet cached a radius for this
		// fish.
		if (!attractionRadii.TryGetValue(fish, out radius))
		{
			return CenterOfLure;
		}
		// The inner bound uses the current jigPower, which may differ from its value when the
		// radius was cached. The point lies at that random distance in a random direction.
		float distance = UnityEngine.Random.Range(GetStrikeRadius(radius), radius);
		return CenterOfLure + UnityEngine.Random.onUnitSphere * distance;
	}
}
