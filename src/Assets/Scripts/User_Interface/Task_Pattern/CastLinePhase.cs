/*
 * Runs the casting step of a fishing round. On enable it hides the HUD, places a targeting reticle
 * at the current cast target, resets the fish indicator and clears fish left in the population
 * area. A touch that starts near the reticle drags it over the water, panning the camera near the
 * screen edges. Any other touch swings the rod back and draws a swipe trail. When such a touch
 * ends in a flick inside the allowed angle and length, GetCastResult builds a cast. The
 * fisherman's cast animation then calls back to launch the lure, spawn fish around the landing
 * point and switch to BeforeJiggingPhase. ChosenRod and LurePrefab are set only in
 * SelectedEquipment, so it must run before casting.
 */
using System;
using System.Collections.Generic;
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;

public class CastLinePhase: InputPhase
{
	/// <summary>
	/// Viewport rectangle tested against the touch's offset from the reticle, not against the
	/// absolute touch point; an offset inside it starts a reticle drag.
	/// </summary>
	public Rect ViewportReticleTouchArea;
	/// <summary>
	/// Total width in degrees of the accepted flick cone around angle 0; with 90, only flicks
	/// between -45 and 45 degrees pass GetCastResult.
	/// </summary>
	public float FlickAreaAngleSpread = 90f;
	/// <summary>
	/// Passed to CheckFlicked; the percent it reports is multiplied by the rod's MaxDistance to get
	/// the cast distance.
	/// </summary>
	public float FlickMinDistance = 0.1f;
	public float FlickMaxDistance = 0.75f;
	/// <summary>
	/// Seconds the swipe trail lingers once a cast is accepted.
	/// </summary>
	public float FingerTrailDurationOnCast = 0.75f;

	/// <summary>
	/// Viewport x distance from either edge where a reticle drag starts panning; kept under 0.5 so
	/// the left and right zones never overlap.
	/// </summary>
	[Range(0.01f, 0.49f)]
	public float EdgePanStart = 0.3f;

	/// <summary>
	/// Outermost margin where the pan reaches its full angle; between this and EdgePanStart the pan
	/// is interpolated.
	/// </summary>
	[Range(0, 0.1f)]
	public float EdgePanBuffer = 0.08f;
	
	/// <summary>
	/// Apex height for casts outside Normal and SmartZone hotspots, scaled between 85% and 115% by
	/// speed accuracy in CastLure.
	/// </summary>
	public float CastHeight = 10;
	
	/// <summary>
	/// Added to viewport y so the reticle sits above the finger rather than under it.
	/// </summary>
	[Range(0, 0.5f)]
	public float ReticleOffsetFromTouch = 0.05f;

	/// <summary>
	/// Touch position minus reticle position at touch start, so the reticle keeps the same offset
	/// from the finger throughout a drag.
	/// </summary>
	private Vector2 ReticleDragOffset;
	/// <summary>
	/// Unlike DraggingReticle, this is not cleared in OnEndInput, so releasing a reticle drag is
	/// never treated as a flick in Update.
	/// </summary>
	private bool WasDraggingReticle;

	/// <summary>
	/// Horizontal plane at y = 0 that camera rays are intersected with to find points on the water.
	/// </summary>
	private Plane WaterSurface = new Plane(Vector3.up, 0);
	/// <summary>
	/// Accumulated camera pan angle; StartPanAngle holds the pan when the finger entered an edge
	/// zone, with 0 meaning no zone is active.
	/// </summary>
	private float Pan;
	private float StartPanAngle;
	private Lure ChosenLure;
	private Rod ChosenRod;
	private GameObject LurePrefab;
	private FishPopulator Populator;
	private TrailRenderer Trail;

	/// <summary>
	/// Set per touch in OnBeginInput; false blocks the cast check in Update.
	/// </summary>
	private bool CanCast;

	public TargetingReticle TargetingReticle { get; private set; }
	public bool DraggingReticle { get; set; }

	public bool IsInputEnded()
	{
		return InputEnded;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		
		Lake.HUD.gameObject.SetActive(false);

		// OnDisable destroys the reticle, so this recreates it whenever the phase is enabled
		// again.
		if (!TargetingReticle)
		{
			TargetingReticle = GameObject.Instantiate(Lake.TargetingReticle).GetComponent<TargetingReticle>();
			TargetingReticle.Initialize(Lake, ReticleOffsetFromTouch);
		}

		TargetingReticle.transform.position = Lake.LakeCastArea.CastTarget;

        Lake.Findicator.SetShowFishNotLure(false);
        Lake.Findicator.gameObject.SetActive(true);
        Lake.Findicator.ReticlePosition.gameObject.SetActive(true);
        Lake.Findicator.Fish.gameObject.SetActive(false);
        Lake.Findicator.Line.gameObject.SetActive(false);
        // Height is zeroed so only the horizontal boat-to-target distance feeds the indicator.
        var boatDistance = Lake.Boat.transform.position - Lake.LakeCastArea.CastTarget;
        boatDistance.y = 0;
        Lake.Findicator.SetReticlePosition(boatDistance.magnitude, Lake.LakeCastArea.MaxDistance);
        
		Lake.Status.SetResetButtonToGear();
		Lake.Status.CurrentFish = null;

		Lake.WaterTransition.enabled = true;

        // Removes a lure left over from an earlier round before a new one can be cast.
        if (Lure)
        {
            Destroy(Lure.gameObject);
        }

		DepopulateLake();
		Populator = new FishPopulator(Lake.Game);

		((StaticCameraController)CameraController).Orbit = Lake.Fisherman.CameraPivot;

        Lake.SaveGame.Tutorials.Step(TutorialStep.StartCastPhase);
    }

	/// <summary>
	/// Removes only children carrying FishFightBehavior; other children of the population area
	/// stay.
	/// </summary>
	public void DepopulateLake()
	{
		foreach (Transform child in Lake.LakeCastArea.PopulationArea.transform)
		{
            if (child.GetComponent<FishFightBehavior>())
            {
                Destroy(child.gameObject);
            }
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Stops any Invoke calls still pending on this component.
		CancelInvoke();
		
		if (TargetingReticle)
		{
			Destroy(TargetingReticle.gameObject);
		}
	}

	public void SelectedEquipment()
	{
        ChosenLure = Lake.Game.Player.SelectedLure;
        ChosenRod = Lake.Game.Player.SelectedRod;

		// LurePrefab stays null until this callback runs, and CastLure instantiates it. The
		// preview copy is destroyed after 0.1 seconds.
		ChosenLure.LoadPrefab(delegate(GameObject loadedObject)
		{
			LurePrefab = loadedObject;
			var previewInstance = GameObject.Instantiate(LurePrefab) as GameObject;
			GameObject.Destroy(previewInstance, 0.1f);
		});

		ChosenRod.LoadPrefab(delegate(GameObject loadedObject)
		{
			Lake.Fisherman.Rod = GameObject.Instantiate(loadedObject).GetComponent<RodBehavior>();
			// Attaches the fishing line to the new rod's Nub, which CastLure also uses as the
			// launch point.
			Lake.FishingLine.Rod = Lake.Fisherman.Rod.Nub;
		});

		// Re-applies the current target with the new rod's MaxDistance.
		Lake.LakeCastArea.SetCastTarget(Lake.LakeCastArea.CastTarget, ChosenRod.MaxDistance);
	}

	/// <summary>
	/// Tests the current cast target against the active hotspot. The multiplier scales the hotspot
	/// radius, so 1.5 accepts targets up to 1.5 times as far out; the rod's own multiplier is
	/// passed as well.
	/// </summary>
	public bool ReticleInHotspot(float hotspotRadiusCheckMultiplier = 1)
	{
		int actualHotspot = Lake.LakeCastArea.ActiveHotspot;
		float hotspotRadius = Lake.LakeCastArea.GetHotSpotRadius(actualHotspot);
		Vector3 hotspotCenter = Lake.LakeCastArea.GetAreaCenter(actualHotspot);

		return LakeCastArea.InHotspot(Lake.LakeCastArea.CastTarget, hotspotCenter, hotspotRadius * hotspotRadiusCheckMultiplier, ChosenRod.HotspotRadiusMultiplier);
	}

	protected override void OnBeginInput()
	{
		if (MessageQueue.ActiveQueue != null) return;

		// Both points are in viewport units. Example: reticle at (0.5, 0.4) and touch at (0.52,
		// 0.35) give a start y of 0.40 after the 0.05 offset, so the drag offset is (0.02, 0); the
		// drag starts if the touch area contains it.
		Vector2 reticlePosition = Lake.Camera3D.WorldToViewportPoint(TargetingReticle.transform.position);
		Vector2 startPosition = Lake.Camera3D.ScreenToViewportPoint(Input.mousePosition);
		startPosition.y += ReticleOffsetFromTouch;
		ReticleDragOffset = startPosition - reticlePosition;
		DraggingReticle = ViewportReticleTouchArea.Contains(ReticleDragOffset);
		WasDraggingReticle = DraggingReticle;

		CanCast = true;
		// A flick touch cannot cast without a rod or while the tutorial forbids it; reticle drags
		// are still allowed.
		if (!DraggingReticle && (Lake.Fisherman.Rod == null || Lake.Tutorials.CanCast == false))
		{
			CanCast = false;
			return;
		}

		if (!DraggingReticle)
		{
			Lake.Fisherman.SwingBackToCast();

			// Created on first need and reused; a trail set to autodestruct after a cast is
			// recreated here.
			if (!Trail)
			{
				Trail = GameObject.Instantiate(Lake.SwipeTrailRenderer).GetComponent<TrailRenderer>();
			}

			Vector3 trailPosition = Lake.Camera2D.ScreenToWorldPoint(Input.mousePosition);
			// Zero z keeps the trail on the 2D camera's plane.
			trailPosition.z = 0;
			Trail.transform.position = trailPosition;
		}
	}

	protected override void OnEndInput()
	{
		if (!DraggingReticle)
		{
			// Flick touches started a swing-back in OnBeginInput; ChangeMind runs on every such
			// release.
			Lake.Fisherman.ChangeMind();
		}

		DraggingReticle = false;
	}

	protected override void Update()
	{
		// Skips base.Update as well, so no input is tracked while a message is shown.
		if (MessageQueue.ActiveQueue != null) return;

		base.Update();
		
		// Only flick touches count; WasDraggingReticle excludes a touch that began as a reticle
		// drag even after DraggingReticle is cleared.
		if (CanCast && !DraggingReticle && !WasDraggingReticle && InputEnded)
		{
			if (Trail)
			{
				Trail.autodestruct = true;
			}

			var castResult = GetCastResult();
			if (castResult != null)
			{
				// Disabling the phase stops further Update calls, so one flick yields one cast.
				enabled = false;
				Lake.WaterTransition.enabled = false;

				var anglePercent = Lake.LakeCastArea.GetAnglePercent(castResult.Location);
				if (Trail)
				{
					UpdateTrail(castResult);
					Trail.time = FingerTrailDurationOnCast;
				}

                // Skipped in tutorial games. Accuracy above 1 means too fast or too far right,
                // below 1 too slow or too far left. Example: speed 1.2 and angle 1 show only "Too
                // Fast"; if both are off, the two lines are joined.
                if (!(Lake.Game is TutorialGame) && (castResult.AngleAccuracy != 1 || castResult.SpeedAccuracy != 1))
                {
                    string speedError = castResult.SpeedAccuracy == 1 ? null : castResult.SpeedAccuracy > 1 ? "Too Fast" : "Too Slow";
                    string angleError = castResult.AngleAccuracy == 1 ? null : castResult.AngleAccuracy > 1 ? "Shanked Right" : "Shanked Left";
                    string text;
                    {
                        if (speedError != null && angleError != null)
                        {
                            text = speedError + "\n" + angleError;
                        }
                        else
                        {
                            text = speedError != null ? speedError : angleError;
                        }
                    }
                    ShowMessage(text, Vector3.zero, 0.75f, 0.75f);
                }

				// The lure is launched and the phase switched only when the cast animation calls
				// back.
				Lake.Fisherman.Cast(anglePercent, delegate
				{
					CastLure(castResult);
					SwitchToPhase<BeforeJiggingPhase>();
				});
			}
		}

		if (InputActive)
		{
			if (DraggingReticle)
			{
				UpdateReticle();
			}
			else if (Trail != null)
			{
				// UpdateTrail ignores a null result, so the trail only moves and recolours while
				// the current flick would be valid.
				UpdateTrail(GetCastResult());
			}
		}
	}

	private void UpdateReticle()
	{
		float distance;
		
		// Removing the drag offset and re-adding the vertical offset recovers where the reticle
		// should be in the viewport.
		Vector2 viewportPosition = (Vector2)CurrentPosition - ReticleDragOffset;
		viewportPosition.y += ReticleOffsetFromTouch;
		Ray cameraRay = Lake.Camera3D.ViewportPointToRay(viewportPosition);
		if (WaterSurface.Raycast(cameraRay, out distance))
		{
			bool move = true;
			var maxPanAngle = Lake.LakeCastArea.PanAngleSpread;
			if (CurrentPosition.x < EdgePanStart)
			{
				if (StartPanAngle == 0)
				{
					StartPanAngle = Pan;
				}

				// Example: EdgePanStart 0.3, EdgePanBuffer 0.08 and x = 0.19 give InverseLerp 0.5,
				// so the pan is halfway from StartPanAngle to -maxPanAngle. Min keeps the pan from
				// swinging back when the finger moves inward.
				Pan = Mathf.Min(Pan, Mathf.Lerp(-maxPanAngle, StartPanAngle, Mathf.InverseLerp(EdgePanBuffer, EdgePanStart, CurrentPosition.x)));
			}
			else if (CurrentPosition.x > 1 - EdgePanStart)
			{
				if (StartPanAngle == 0)
				{
					StartPanAngle = Pan;
				}

				Pan = Mathf.Max(Pan, Mathf.Lerp(StartPanAngle, maxPanAngle, Mathf.InverseLerp(1 - EdgePanStart, 1 - EdgePanBuffer, CurrentPosition.x)));
			}
			else
			{
				move = false;
				// Leaving the edge zones clears the marker so the next entry records a fresh
				// starting pan.
				StartPanAngle = 0;
			}

			((StaticCameraController)CameraController).Pan = Pan;
			if (move)
			{
				// The ray is cast again after the new pan goes to the camera controller; if this
				// second raycast misses, the target is not moved.
				cameraRay = Lake.Camera3D.ViewportPointToRay(viewportPosition);
			}

			if (!move || WaterSurface.Raycast(cameraRay, out distance))
			{
				Vector3 location = cameraRay.GetPoint(distance);
				// The reticle follows CastTarget, which may differ from the raw hit point because
				// SetCastTarget also takes the rod's MaxDistance.
				Lake.LakeCastArea.SetCastTarget(location, ChosenRod.MaxDistance);
				TargetingReticle.transform.position = Lake.LakeCastArea.CastTarget;
				var boatDistance = Lake.Boat.transform.position - Lake.LakeCastArea.CastTarget;
				boatDistance.y = 0;
				Lake.Findicator.SetReticlePosition(boatDistance.magnitude, Lake.LakeCastArea.MaxDistance);
			}
		}
	}

	private void UpdateTrail(CastResult currentResult)
	{
		if (currentResult != null)
		{
			Vector3 trailPosition = Lake.Camera2D.ScreenToWorldPoint(Input.mousePosition);
			trailPosition.z = 0;
			Trail.transform.position = trailPosition;

			Color trailColor;
			// Angle error takes precedence: an orange-red mix 80% of the way to red; otherwise
			// slow is yellow, fast is red and perfect is green.
			if (currentResult.AngleAccuracy != 1)
			{
				trailColor = Color.Lerp(Color.yellow, Color.red, 0.8f);
			}
			else if (currentResult.SpeedAccuracy < 1)
			{
				trailColor = Color.yellow;
			}
			else if (currentResult.SpeedAccuracy > 1)
			{
				trailColor = Color.red;
			}
			else
			{
				trailColor = Color.green;
			}

			Trail.material.SetColor("_TintColor", trailColor);
		}
	}

	protected override bool UseViewportCoordinates
	{
		// Input positions are in 0 to 1 viewport units, which is why EdgePanStart is compared
		// against CurrentPosition.x.
		get { return true; }
	}

	/// <summary>
	/// Returns null for a flick outside the length bounds or the angle cone. Example: spread 90 and
	/// angle 30 give anglePercentInBounds 0.667; flickPercent 0.5 with MaxDistance 40 gives
	/// distance 20.
	/// </summary>
	private CastResult GetCastResult()
	{
		float flickPercent;
		if (!CheckFlicked(FlickMinDistance, FlickMaxDistance, out flickPercent))
		{
			return null;
		}

		float flickAngle = GetCurrentAngle();
		// DeltaAngle handles wraparound, so the test rejects angles below -spread/2 or above
		// +spread/2.
		if (Mathf.DeltaAngle(-FlickAreaAngleSpread / 2, flickAngle) < 0 ||
			Mathf.DeltaAngle(FlickAreaAngleSpread / 2, flickAngle) > 0)
		{
			return null;
		}

		float distance = flickPercent * ChosenRod.MaxDistance;
		float anglePercentInBounds = flickAngle / (FlickAreaAngleSpread / 2);

		var result = Lake.LakeCastArea.GetCastResult(anglePercentInBounds, distance, 
			ChosenRod.TargetRadius, ChosenRod.AngleRange, ChosenRod.AccuracyModifier, ChosenRod.HotspotRadiusMultiplier);

		return result;
	}

	/// <summary>
	/// Flies the lure from the rod nub through a raised midpoint to the landing point, then sinks
	/// it to its buoyant depth. Around that it moves the fish population and starts fishing.
	/// </summary>
	private void CastLure(CastResult castResult)
	{
		var lure = GameObject.Instantiate(LurePrefab) as GameObject;
		
		var lineAttachPoint = Lake.Fisherman.Rod.Nub.position;
		var reticlePosition = castResult.Location;
		var lureCastCurve = (reticlePosition + lineAttachPoint) / 2;
		// Speed accuracy 1 gives 0.5, so a perfect cast peaks at exactly CastHeight; with
		// CastHeight 10, accuracy 2 or more peaks at 11.5.
		float speedPercent = (castResult.SpeedAccuracy / 2f);
		if (castResult.Hotspot == HotspotType.Normal || castResult.Hotspot == HotspotType.SmartZone)
		{
			// Normal and SmartZone hotspots use a fixed apex of 16.
			lureCastCurve.y = 16f;
		}
		else
		{
			lureCastCurve.y = Mathf.Lerp(CastHeight * 0.85f, CastHeight * 1.15f, speedPercent);
		}
		
		lure.transform.position = lineAttachPoint;
		lure.transform.LookAt(reticlePosition);
		
		// Without a hotspot the indicator shows CastTarget instead of the landing point.
		var findicatorPosition = castResult.Hotspot == HotspotType.None ? Lake.LakeCastArea.CastTarget : reticlePosition;
		var boatDistance = Lake.Boat.transform.position - findicatorPosition;
		boatDistance.y = 0;
		Lake.Findicator.SetReticlePosition(boatDistance.magnitude, Lake.LakeCastArea.MaxDistance);
		Lake.Findicator.SetFishPosition(0, Lake.LakeCastArea.MaxDistance, 0);

		var behavior = lure.GetComponent<LureBehavior>();
	    behavior.OriginalLure = ChosenLure;
		behavior.CurrentGame = Lake.Game;
        behavior.ReferenceLakeStatusTime = Lake.Game.ReferenceTime;
       
        Lake.Game.Player.FinalLure = ChosenLure;
       
        Lake.FishingLine.AttatchedTo = behavior.transform;
		if (Lake.WaterTransition.DepthOfField)
		{
			Lake.WaterTransition.DepthOfField.focalTransform = behavior.transform;
		}

		behavior.AttachedLine = Lake.FishingLine;
		behavior.CastResult = castResult;
		Lake.FishingLine.Cast(castResult);
		BroadcastMessage("LureCreated", behavior);

		var populationArea = Lake.LakeCastArea.PopulationArea;
		// Shifts the area's centre past the landing point, away from the boat, by half its depth
		// while keeping its own height. With Size.z 20 the centre moves 10 units beyond the lure,
		// so the area begins at the lure.
		Vector3 areaMid = reticlePosition + (reticlePosition - Lake.Boat.transform.position).normalized * (populationArea.Size.z / 2f);
		areaMid.y = populationArea.transform.position.y;
		populationArea.transform.position = areaMid;
		// When the top of the area lies below the lure's resting height, its Center is raised one
		// unit; otherwise it is reset to zero.
		if (areaMid.y + populationArea.Size.y / 2f < -ChosenLure.BuoyantDepth)
		{
			populationArea.Center = new Vector3(0, 1, 0);
		}
		else
		{
			populationArea.Center = Vector3.zero;
		}

		populationArea.SetCastResult(castResult);

		List<FishSpawnProperties> spawns = Populator.CreatePopulation(castResult);
		Populator.PopulateLake(populationArea, spawns);
		// DontRequireReceiver keeps spawned objects without these handlers from raising errors.
		populationArea.BroadcastMessage("SetActiveLure", behavior, SendMessageOptions.DontRequireReceiver);
		populationArea.BroadcastMessage("SetBoundingArea", populationArea, SendMessageOptions.DontRequireReceiver);
		populationArea.BroadcastMessage("SetLakeArea", Lake.LakeCastArea, SendMessageOptions.DontRequireReceiver);

		// Flight time scales from 0.75 to 1.75 s with the fraction of max distance; half of max
		// distance gives 1.25 s.
		float lureCastTime = Mathf.Lerp(0.75f, 1.75f, castResult.Distance / Lake.LakeCastArea.MaxDistance);
		DurationAction action = new MoveAction(lure.transform, lureCastTime, lineAttachPoint, lureCastCurve, reticlePosition);
		Vector3 waterPos = reticlePosition;
		waterPos.y = -ChosenLure.BuoyantDepth;
		// Appends a 0.25 s move that sinks the lure straight down to -BuoyantDepth.
		action += new MoveAction(lure.transform, .25f, reticlePosition, waterPos);
		lure.AddAction(action);

		Lake.Game.StartFishing(castResult);
	}

	private void Reset()
	{
		// Acts only while this phase is enabled, returning to equipment selection.
		if (enabled)
		{
			SwitchToPhase<ChooseEquipmentPhase>();
		}
	}
}
