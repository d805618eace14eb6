/*
 * Drives a horizontal distance indicator. Meters are mapped to anchored x positions across the
 * fish's parent width, and a line is sized in proportion. Distance and depth labels are written in
 * imperial or metric units. An animator switches between the fish and lure views, and the stored
 * fishShowing lets OnEnable restore the view and skip the transition.
 */
using UnityEngine;
using Rebar;
using UnityEngine.UI;
using Rebar.Ui;

public class FindicatorController: MonoBehaviour
{
	public Text Distance, Depth;
	
	public RectTransform Fish, Line, ReticlePosition;
	
	public Animator IndicatorSwapper;
	
	private float minDistance;
	
	void Awake()
	{
		// Set to minus the parent's width, so 0 m sits at -width and the maximum distance at 0.
		// With width 400 and a maximum of 20 m, 5 m gives 100 - 400 = -300.
		minDistance = - ((RectTransform)Fish.parent).rect.width;
	}
	
	private bool fishShowing;
	
	public void SetReticlePosition(float distanceInMeters, float maxDistanceInMeters)
	{
		SetLabels(distanceInMeters, 0f);
		
		float position = distanceInMeters * -minDistance / maxDistanceInMeters;
		ReticlePosition.anchoredPosition = new Vector2(position + minDistance, 0f);
	}
	
	public void SetFishPosition(float distanceInMeters, float maxDistanceInMeters, float depthInMeters)
	{
		SetLabels(distanceInMeters, depthInMeters);
		
		float position = distanceInMeters * -minDistance / maxDistanceInMeters;
		Fish.anchoredPosition = new Vector2(position + minDistance, 0f);
		
		float maxLineSize = ((RectTransform)Line.parent).rect.width;
		float size = distanceInMeters * maxLineSize / maxDistanceInMeters;
		Line.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
	}
	
	public void SetShowFishNotLure(bool showFishNotLure)
	{
		fishShowing = showFishNotLure;
		// The value is kept even while the animator is inactive; OnEnable applies it and fires
		// Skip.
		if(IndicatorSwapper.isActiveAndEnabled)
		{
			IndicatorSwapper.SetBool("FishShowing", showFishNotLure);
		}
	}
	
	void OnEnable()
	{
		IndicatorSwapper.SetBool("FishShowing", fishShowing);
		IndicatorSwapper.SetTrigger("Skip");
	}
	
	private void SetLabels(float distanceInMeters, float depthInMeters)
	{
		if(Units.Imperial)
		{
			// The cast truncates toward zero: 1.2 m gives 3.94, shown as 3 ft, and -0.2 m shows as
			// "0 ft".
			int distanceInFeet = (int)(distanceInMeters * 3.28084f);
			Distance.text = distanceInFeet + " ft";
			
			int depthInFeet = (int)(depthInMeters * 3.28084f);
			if(depthInFeet == 0)
				Depth.text = "0 ft";
			else if(depthInFeet > 0)
				Depth.text = depthInFeet + " ft ▼";
			else
				Depth.text = (-depthInFeet) + " ft ▲";
		}
		else
		{
			Distance.text = string.Format("{0:0.0}M", distanceInMeters);
			if(depthInMeters == 0f)
				Depth.text = "0M";
			else if(depthInMeters > 0f)
				Depth.text = string.Format("{0:0.0}M ▼", depthInMeters);
			else
				Depth.text = string.Format("{0:0.0}M ▲", -depthInMeters);
		}
	}
}
