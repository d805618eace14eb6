/*
 * Lays out a stacked bar of four size-level bands, each as tall as that level's share of the total
 * weight range. It places the record marker and works out where the current catch sits.
 * CreateBarAnimation returns a bezier action that moves the edge marker and the weight and length
 * texts from zero up to the catch. Initialize must run before the animation does.
 */
using UnityEngine;
using Rebar.Ui;
using UnityEngine.UI;

public class MeasurementBar: MonoBehaviour
{
	public RectTransform Edge;
	
	public Text CurrentWeightText;
	
	public Text CurrentLengthText;
	
	public Text RecordWeightText;
	
	public RectTransform RecordBar;
	
	private float Weight;
	private float Length;
	/// <summary>
	/// Fraction of the bar height where the current catch sits; Initialize sets it and each
	/// animation frame reads it.
	/// </summary>
	private float WeightPercent;
	private float RecordWeight;
	
	public RectTransform[] Sizes;
	
	private float TargetPosition;
	
	private Vector2 DefaultAnchor;
	
	void Awake()
	{
		// Stored so that each Initialize resets the marker to its starting anchor.
		DefaultAnchor = Edge.anchorMin;
	}
	
	public void Initialize(FishEntry currentCatch, FishEntry recordCatch)
	{
		Fish fish = currentCatch.ReferenceFish;
		
		Weight = fish.Weight[currentCatch];
		Length = fish.Length[currentCatch];
		
		RecordWeight = recordCatch != null ? fish.Weight[recordCatch] : 0f;
		
		float[] heights = new float[4];
		float totalWeight = 0f;
		for(int i = 0; i < 4; i++)
		{
			FishSize.Level level = (FishSize.Level)i;
			FishSize min = new FishSize(level, 0f);
			FishSize max = new FishSize(level, 1f);
			
			float minWeight = fish.Weight[min];
			float maxWeight = fish.Weight[max];
			
			// Keeps running totals: weight ranges 1, 2, 3, 4 become 1, 3, 6, 10, so with total 10
			// the band tops are 0.1, 0.3, 0.6 and 1.0.
			heights[i] = maxWeight - minWeight;
			totalWeight += heights[i];
			
			if(i > 0)
				heights[i] += heights[i - 1];
		}

		for(int i = 0; i < 4; i++)
		{
			heights[i] /= totalWeight;
			float min = i <= 0 ? 0f : heights[i - 1];
			float max = heights[i];
			
			Vector2 anchors = Sizes[i].anchorMin;
			anchors.y = min;
			Sizes[i].anchorMin = anchors;
			
			anchors = Sizes[i].anchorMax;
			anchors.y = max;
			Sizes[i].anchorMax = anchors;
			
			if(i == (int)currentCatch.Size.FishLevel)
			{
				// Places the catch inside its band by FishScale: level 1 at scale 0.5 gives the
				// midpoint of 0.1 and 0.3, which is 0.2.
				WeightPercent = Mathf.Lerp(min, max, currentCatch.Size.FishScale);
			}
			
			if(recordCatch != null && i == (int)recordCatch.Size.FishLevel)
			{
				float position = Mathf.Lerp(min, max, recordCatch.Size.FishScale);

				RecordBar.anchorMax = RecordBar.anchorMin = new Vector2(DefaultAnchor.x, position);
			}
		}

		CurrentWeightText.text = Units.GetWeightString(0f);
		CurrentLengthText.text = Units.GetLengthString(0f);
		RecordWeightText.text = Units.GetWeightString(RecordWeight);
		
		Edge.anchorMax = Edge.anchorMin = DefaultAnchor;
		// The record marker shows only when the record is at least as heavy as this catch, so it
		// is hidden for a new record and when no record exists.
		RecordBar.gameObject.SetActive(RecordWeight >= Weight);
	}
	
	private void UpdateBarForBezierAction(float[] points)
	{
		Vector2 anchors = Edge.anchorMin;
		// points[0] is the curve value from 0 to 1; at 0.5 the marker sits at half of
		// WeightPercent and the texts show half the weight and length.
		anchors.y = points[0] * WeightPercent;
		Edge.anchorMin = Edge.anchorMax = anchors;

		CurrentWeightText.text = Units.GetWeightString(points[0] * Weight);
		CurrentLengthText.text = Units.GetLengthString(points[0] * Length);
	}
	
	public void MakeCurrentNewRecord()
	{
		RecordWeightText.text = Units.GetWeightString(Weight);
		
		SoundManager.PlaySound(SoundEffect.FishCaughtRecord);
	}
	
	public DurationAction CreateBarAnimation(float[][] bezierCurve)
	{
		return new RunnableBezierAction(1f, UpdateBarForBezierAction, bezierCurve);
	}
}
