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

	[Tooltip("Part of the attraction radius inside which a fish strikes")]
	[Range(0f, 1f)]
	public float StrikeRadiusPercent = 0.35f;

	[Tooltip("Jig power from which a fish in range strikes")]
	public float StrikeJigPower = 0.5f;

	[Tooltip("Jig power lost per second")]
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
		jigPower = Mathf.Max(0f, jigPower - JigPowerDecay * Time.deltaTime);
	}

	public void Jigged(float power)
	{
		jigPower = Mathf.Max(jigPower, power);
	}

	public void FishBitLure()
	{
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
		float radius = basePerceptionRadius * ReferenceLure.AttractionForFishAtLake(fish.FishEntry.ReferenceFish, CurrentGame.Lake, ReferenceLakeStatusTime) * (1f - lineVisibility);
		radius = CurrentGame.AdjustAttraction(radius, this, fish);
		attractionRadii[fish] = radius;
		return radius;
	}

	public AttractionType GetAttraction(FishSwimBehavior fish, float basePerceptionRadius)
	{
		if (CenterOfLure.y > 0f)
		{
			return AttractionType.None;
		}

		float radius = GetAttractionRadius(fish, basePerceptionRadius);
		if ((fish.transform.position - CenterOfLure).sqrMagnitude > radius * radius)
		{
			return AttractionType.None;
		}

		if (StrikingFish == fish || (StrikingFish == null && (Powerful || jigPower >= StrikeJigPower)))
		{
			return AttractionType.Strike;
		}
		return AttractionType.Interest;
	}

	public Vector3 GetRandomPointBetweenStrikeAndAttraction(FishSwimBehavior fish)
	{
		float radius;
		if (!attractionRadii.TryGetValue(fish, out radius))
		{
			return CenterOfLure;
		}
		float distance = UnityEngine.Random.Range(radius * StrikeRadiusPercent, radius);
		return CenterOfLure + UnityEngine.Random.onUnitSphere * distance;
	}
}
