/*
 * Phase that tracks a cast lure until the water transition reports the camera centre below water,
 * then moves on to JiggingPhase. OnEnable sets the reset button to recast and shows the
 * findicator. It also schedules the water transition to be enabled 0.5 s later. Update feeds the
 * lure's distance from the boat to the findicator.
 */
using Rebar.Ui;

public class BeforeJiggingPhase : GenericPhase
{
	protected override void OnEnable()
	{
		base.OnEnable();

		Lake.Status.SetResetButtonToRecast();

        Lake.Findicator.SetShowFishNotLure(false);
        Lake.Findicator.gameObject.SetActive(true);
        Lake.Findicator.ReticlePosition.gameObject.SetActive(true);
        Lake.Findicator.Fish.gameObject.SetActive(true);
        Lake.Findicator.Line.gameObject.SetActive(true);

        // The phase switch in Update needs WaterTransition.enabled, so it cannot happen during
        // this first half-second.
        Invoke("EnableWaterTransition", 0.5f);
	}

	protected override void OnDisable()
	{
		base.OnDisable();

        if (Lake.Findicator.ReticlePosition)
        {
            Lake.Findicator.ReticlePosition.gameObject.SetActive(false);
        }
	}

    private void EnableWaterTransition()
    {
        Lake.WaterTransition.enabled = true;
    }

	protected override void Update()
	{
		// Without a lure, base.Update is skipped as well.
		if (!Lure) return;

		base.Update();

        var lureDistance = Lure.transform.position - Lake.Boat.transform.position;
        // Dropping y gives the horizontal distance: an offset of (3, −1, 4) gives 5.
        lureDistance.y = 0;
        Lake.Findicator.SetFishPosition(lureDistance.magnitude, Lake.LakeCastArea.MaxDistance, 0);

        if (Lake.WaterTransition.enabled && !Lake.WaterTransition.CenterAboveWater)
		{
			Lure.AttachedLine.HitWater();
			SwitchToPhase<JiggingPhase>();
		}

		if (Lure.transform.position.y <= 0)
		{
			Lure.ActivateWake();
		}
	}

	private void Reset()
	{
		if (enabled)
		{
			// This cancels a pending EnableWaterTransition if the reset comes within 0.5 s of
			// enabling.
			CancelInvoke();
			Lake.Game.Recast();
			Lake.Findicator.gameObject.SetActive(false);
			Lake.ResetToFirstPhase(GameFishingEndReason.ResetAfterCast);
		}
	}
}
