using UnityEngine;

// Between catches, when there is nothing to do but click buttons.
public class TournamentProgressPhase : GenericPhase
{
	bool ShowingBecauseTimeRanOut = false;
	
	// True if we are exiting the tournament without winning
	public bool Forfeit = false;

	protected override void OnEnable()
	{
		base.OnEnable();
		
		Lake.HUD.gameObject.SetActive(true);
		Lake.TournamentProgress.gameObject.SetActive(true);
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		ResumeTime();

		if (Lake.HUD) {
			Lake.HUD.gameObject.SetActive(false);
		}

		if (Lake.TournamentProgress) {
			Lake.TournamentProgress.gameObject.SetActive(false);
		}
	}
	
	public void SetCaughtFish(FishEntry fish)
	{
		ShowingBecauseTimeRanOut = false;
		
		Lake.TournamentProgress.SetFishCaught(fish);
	}
	
	public void TimeRanOut()
	{		
		ShowingBecauseTimeRanOut = true;
		
		StopTime();
	}
	
	public void KeepFishing()
	{
		ResumeTime();

		if (ShowingBecauseTimeRanOut)
		{
			SwitchToPhase(GetComponent<GamePhaseController>().PreviousPhase.GetType()); // Pretend we were the jigging phase for a while
		}
		else
		{
			Lake.ResetToFirstPhase(GameFishingEndReason.None, null);
		}
	}

	protected override bool Countdown
	{
		get
		{
			return false;
		}
	}
	
	private void Reset()
	{
		// Handle back button being pressed
		if (enabled) {
			Lake.TournamentProgress.PressedBack();
		}
	}
}
