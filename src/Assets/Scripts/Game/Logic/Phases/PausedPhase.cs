/*
 * Pause posts PausedNotification and switches here only when the game allows pausing. While
 * enabled, timeScale is forced to 0 each frame. Unpause posts ResumedNotification and returns to
 * the previous phase's type. Enabling hides the fish indicators and shows the pause controller,
 * and disabling restores time and the indicator.
 */
using UnityEngine;
using Rebar.Util;

// Allows a pause during the following states.
public class PausedPhase : GenericPhase
{
	public const string PausedNotification = "PausePhasePaused";
	public const string ResumedNotification = "PausePhaseResumed";
	
	public void TogglePaused()
	{
		// Whether this phase is enabled is the paused state.
		if (this.enabled) {
			Unpause();
		} else {
			Pause();
		}
	}
	
	public void Pause()
	{
		if (Lake.Game.CanPause) {
			NotificationCenter.DefaultCenter.PostNotification(PausedNotification, this);
		
			SwitchToPhase<PausedPhase>();
		}
	}
	
	public void Unpause()
	{
		NotificationCenter.DefaultCenter.PostNotification(ResumedNotification, this);
		
		GenericPhase phase = GetComponent<GamePhaseController>().PreviousPhase;
		
		if (phase != null) {
			SwitchToPhase(phase.GetType());
		} else {
			// What?
			this.enabled = false;
		}
	}
	
	protected override bool Countdown
	{
		get
		{
			return false;
		}
	}
	
	protected override void Update()
	{		
		// Skips base.Update, so elapsed time never advances here.
		Time.timeScale = 0;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		
		// Saves the running scale so ResumeTime in OnDisable can restore it.
		StopTime();
		
		Lake.Status.CurrentFishIndicator.SetActive(false);
		Lake.Findicator.gameObject.SetActive(false);
		Lake.PauseController.gameObject.SetActive(true);
		
		Lake.Status.SetResetButtonToNothing();
	}
	
	protected override void OnDisable()
	{
		base.OnDisable();

		ResumeTime();
		
		// Skips the restore if any of these objects is gone, as during teardown.
		if (Lake && Lake.Status && Lake.Status.CurrentFishIndicator && Lake.PauseController) {
			Lake.Status.CurrentFishIndicator.SetActive(Lake.Status.CurrentFish != null);
			Lake.PauseController.gameObject.SetActive(false);
		}
	}
}
