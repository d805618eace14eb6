/*
 * Shows the result screen for a caught fish and lets the player spin it by dragging. Enabling the
 * phase clears the current fish, hides the rod, shows the caught-fish display and ends fishing.
 * Disabling it undoes those changes. SetFish must run before Update does, because Update rotates
 * the object that SetFish stores. SetFish records the catch, awards any lure, updates the catch
 * record and aims the camera at the fish. PressedNext picks the next step by game type.
 */
using UnityEngine;

/// <summary>
/// Represents the phase in the game where the player has caught the fish,
/// and we display the results.
/// </summary>
public class FishCaughtPhase : InputPhase
{
    #region Fields

    private GameObject FishObj;
    public FishEntry LastCaughtFish;
    public bool LastFishAwardedLure;
	float RotateSpeed;

    #endregion

    #region Methods

    protected override void OnEnable()
    {
        base.OnEnable();
        this.Lake.Status.SetResetButtonToNothing();
        this.Lake.Status.CurrentFish = null;
        Lake.FishCaught.gameObject.SetActive(true);
        Lake.Fisherman.Rod.gameObject.SetActive(false);

        this.Lake.Game.EndFishing(GameFishingEndReason.FishCaught);
    }

	protected override void OnDisable()
	{
        base.OnDisable();

		// Unity objects destroyed during teardown compare as false, so the restore is skipped
		// unless all four still exist.
		if (Lake.FishCaught && Lake.Fisherman && Lake.Fisherman.Rod && Lake.WaterTransition)
		{
			Lake.FishCaught.gameObject.SetActive(false);
			Lake.Fisherman.Rod.gameObject.SetActive(true);
			Lake.WaterTransition.enabled = false;
		}
	}

    protected override bool Countdown { get { return false; } }

    public void SetFish(GameObject fish)
    {
        this.FishObj = fish;
        FishSwimBehavior behavior = fish.GetComponent<FishSwimBehavior>();

        if (behavior.AwardedLure != null)
        {
            this.Lake.Game.UpdateInventoryForLureFound(behavior.AwardedLure);
        }

        LastCaughtFish = behavior.FishEntry;
        // Kept as a flag so later readers of the result need no access to the fish's behavior
        // component.
        LastFishAwardedLure = behavior.AwardedLure != null;

        FishThrashBehavior thrash = fish.GetComponent<FishThrashBehavior>();
        thrash.enabled = true;

        Renderer fishRenderer = fish.GetComponentInChildren<Renderer>();

        this.Lake.Game.CaughtFish(this.LastCaughtFish);

        // The cast requires that this phase's camera controller is a FishCaughtCameraController.
        FishCaughtCameraController fishCam = (FishCaughtCameraController)this.CameraController;
        fishCam.Target = fishRenderer;
        fishCam.ResumeAnimation();

        Lake.FishCaught.SetFish(LastCaughtFish, behavior.AwardedLure);
		
        this.Lake.Game.UpdateRecord(LastCaughtFish);
    }

    public void PressedNext()
    {
        // EndFishing already ran in OnEnable, so a free game resets with no end reason.
        if (Lake.Game is TournamentGame)
        {
            SwitchToPhase<TournamentProgressPhase>().SetCaughtFish(LastCaughtFish);
        }
        else if (Lake.Game is TutorialGame)
        {
            Lake.EndTutorial();
        }
        else
        {
            Lake.ResetToFirstPhase(GameFishingEndReason.None, null);
        }
    }
    #endregion

    #region Fish Rotating

    protected override bool UseViewportCoordinates { get { return true; } }

    protected override void Update()
    {
        base.Update();

        if (InputActive)
        {
            // Viewport coordinates make this independent of screen size: a leftward drag of 0.1
            // screen width in a frame gives 0.1 × 300 = 30 degrees per frame, and drags beyond 1/6
            // of the width clamp to ±50.
            RotateSpeed = Mathf.Clamp(((PreviousPosition - CurrentPosition).x * 300) , -50, 50);             
        }
        else
        {
            // After release the spin slows by 100 degrees per second, so a full 50 takes half a
            // second to stop.
            RotateSpeed = Mathf.MoveTowards(RotateSpeed, 0, Time.deltaTime * 100);
        }

        // RotateSpeed is applied per frame around the fish's z axis.
        FishObj.transform.Rotate(0, 0, RotateSpeed);
    }

    #endregion
}
