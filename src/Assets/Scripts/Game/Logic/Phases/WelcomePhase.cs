using UnityEngine;

// When the game shows the welcome bar at the top of the screen.
public class WelcomePhase : InputPhase
{
	private bool Finished;
	
	private void Start()
	{
		Lake.Status.ShowWelcome();
		
		// Only do the automatic thing once the tutorial lake is finished
		if (Lake.SaveGame.Tutorials.TutorialLakeFinished()) {
			Invoke("FinishWelcome", 3);
		}
	}
	
	private void FinishWelcome()
	{
		if (Finished) {
			return;
		}
		
		Finished = true;
		
		Lake.Status.HideWelcome();
		
		Invoke("AfterWelcomeFinished", 0.5f);
	}
	
	private void AfterWelcomeFinished()
	{
		Lake.ResolveSecretHotspot(() => Lake.ResetToFirstPhase(GameFishingEndReason.None, null), null);
	}
	
	protected override bool Countdown
	{
		get
		{
			return false;
		}
	}
	
	protected override void OnBeginInput()
	{
		if (Finished) {
			return;
		}

		CancelInvoke();
		FinishWelcome();
	}
}
