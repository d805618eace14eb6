/*
 * Runs the screen shown after a catch. SetFish fills in the name, the measurement bar and the
 * share data, then builds one action chain: the bar animation, an optional new-record step, a
 * completion notification, the challenge fill and sound steps, and a last step that queues
 * follow-up messages. The chain is only stored, so StartAnimateMeasurement must be called after
 * SetFish to run it. Tournament games end the messages with PressedNext; solo games either
 * announce an ended challenge or reveal the solo buttons.
 */
using UnityEngine;
using Rebar;
using Rebar.Ui;
using Rebar.Util;
using UnityEngine.UI;
using System;

public class FishCaughtController: MonoBehaviour
{
	/// <summary>
	/// Posted with this controller as sender when the chain reaches AnimationComplete.
	/// </summary>
	public const string AnimationCompleteNotification = "FishCaughtAnimationComplete";
	
	public LakeController Lake;
	
	public Text FishNameText;
	public Text ChallengeTitle, ChallengeText;
	public Image ChallengeProgressBar;
	public Text TimerText;
	public Image TimerClock;
	public GameObject Timer;
	public MeasurementBar Measurement;
	public GameObject SoloPlayButtons;
	
	private const string WeightFormat = "{0:0.00}";
	private const string LengthFormat = "{0:0}";

	void OnEnable()
	{
		// The lake HUD is visible only while this screen is enabled.
		Lake.HUD.gameObject.SetActive(true);
		
		SoloPlayButtons.SetActive(false);
	}
	
	void OnDisable()
	{
		Lake.HUD.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// SetFish builds it and StartAnimateMeasurement runs it; it is null until SetFish has run.
	/// </summary>
	private DurationAction DoMeasurement;

	public void SetFish(FishEntry fish, Lure lureFound)
	{
		FishNameText.text = fish.ReferenceFish.Name;
		var lakeData = Lake.Game.SaveGame.GameData.Fish;
		FishEntry record = lakeData.GetRecordsForLake(Lake.Game.Lake, fish.ReferenceFish);
		
		Measurement.Initialize(fish, record);
		
		// Cancels a chain that may still be running from an earlier fish.
		this.GetActionRunner().RemoveAllActions();
		
		GetComponent<ShareController>().SetFish(Lake.Game, fish, FishNameText.text);
		
		// One curve with control points 0, 0.9, 0.95, 1: the bar climbs fast, then eases into the
		// full value.
		DurationAction result = Measurement.CreateBarAnimation(new float[][] {
				new float[] { 0f, 0.9f, 0.95f, 1f }
		});
		
		// A missing record, or a strictly larger size, counts as a new record; an equal size does
		// not.
		if(record == null || fish.Size.CompareTo(record.Size) > 0)
		{
			result += new RunnableAction(() => {
				Measurement.MakeCurrentNewRecord();
				GetComponent<Animator>().SetTrigger("ShowNewRecord");
			});
		}
		
		result += new RunnableAction(AnimationComplete);
		
		Action afterMessages = null;
		if(Lake.Game is TournamentGame)
		{
			ChallengeTitle.text = "Objective";
			ChallengeText.text = ((TournamentGame)Lake.Game).Tournament.Condition;
			ChallengeProgressBar.fillAmount = 0f;
			
			// The timer shows time left out of the tournament total, elapsed plus remaining.
			SetTimer(Lake.Game.TimeElapsed, Lake.Game.TimeElapsed + Lake.Game.TimeRemaining);
			
			afterMessages = PressedNext;
		}
		else
		{
			// SetupChallenge appends fill and sound steps to result through ref, and returns true
			// only when a challenge has just finished.
			if(SetupChallenge(ref result))
				afterMessages = DisplayEndedChallenge;
			else
			{
				afterMessages = new Action(() => {
					SoloPlayButtons.SetActive(true);
				});
			}
		}

		// Queued as the last chain step, so messages appear after the measurement and any
		// new-record step.
		result += new RunnableAction(() => {
			QueueMessageSequence(lureFound, fish.ReferenceFish.Name, afterMessages);
		}, 1f);
		
		DoMeasurement = result;
	}
	
	private void AnimationComplete()
	{
		NotificationCenter.DefaultCenter.PostNotification(AnimationCompleteNotification, this);
	}

	public void StartAnimateMeasurement()
	{
		this.AddAction(DoMeasurement);
	}
	
	private bool SetupChallenge(ref DurationAction action)
	{
		SoloGame game = (SoloGame)Lake.Game;
		
		ChallengeData challenge = game.FinishedChallenge;
		
		((Component)ChallengeText.transform.parent).gameObject.SetActive(true);
		
		SoundEffect? sound = null;
		
		float targetFill;
		if(challenge != null)
		{
			ChallengeTitle.text = challenge.Title;
			
			bool success = challenge.IsCompletedSuccessfully(game.SaveGame);
			
			ChallengeText.text = success ? "Challenge Complete" : "Challenge Failed";
			sound = success ? SoundEffect.ChallengeComplete : SoundEffect.ChallengeFailed;
			
			// Clamped to at least 1 to avoid dividing by zero; on success the bar fills from
			// (n-1)/n to 1, so 3 fish gives 0.67 to 1. On failure it starts and stays at 0.
			int fishCount = game.CurrentChallenge.Challenge.FishNumber;
			if(fishCount <= 0)
				fishCount = 1;
			float percent = success ? ((float)fishCount - 1) / fishCount : 0f;
			targetFill = success ? 1 : 0;
			ChallengeProgressBar.fillAmount = percent;
			
			SetTimer(challenge.ElapsedTime, challenge.Challenge.TimeAllowed);
		}
		else
		{
			ChallengeTitle.text = game.CurrentChallenge.Title;
			
			bool counts = game.LastFishCaughtCountsTowardChallenge;
			
			ChallengeText.text = counts ? game.CurrentChallenge.GetRemainingText(game.SaveGame) :
                                        game.CurrentChallenge.Challenge.GetGoalText(game.CurrentChallenge, game.SaveGame);
			
			SetTimer(game.CurrentChallenge.ElapsedTime, game.CurrentChallenge.Challenge.TimeAllowed);
			
			float currentValue = game.CurrentChallenge.Challenge.GetCurrentValue(game.CurrentChallenge, game.SaveGame);
			int total = game.CurrentChallenge.Challenge.FishNumber;
			
			// With a fish count the bar moves from the value before this catch to the value after:
			// current value 2 of 4, counted, goes from 0.25 to 0.5. Without one, the value is used
			// directly as a fraction.
			if(total > 0)
			{
				targetFill = currentValue / total;
				ChallengeProgressBar.fillAmount = (currentValue - (counts ? 1 : 0)) / total;
			}
			else
			{
				targetFill = Mathf.Clamp01(currentValue);
				ChallengeProgressBar.fillAmount = Mathf.Clamp01(currentValue);
			}
		}
		
		// The fill animation and the portion sound are added only when this fish counted; a
		// finished challenge's sound plays either way.
		if(game.LastFishCaughtCountsTowardChallenge)
		{
			if(!sound.HasValue)
				sound = SoundEffect.ChallengePortionComplete;
			
			action += new ImageFillAction(ChallengeProgressBar, 0.5f, targetFill).EaseOut();
		}
		
		if(sound != null)
			action += new PlaySoundEffectAction((SoundEffect)sound);
		
		return challenge != null;
	}
	
	private void SetTimer(float elapsed, float total)
	{
		if(total > 0f)
		{
			Timer.SetActive(true);

            // Clamps elapsed so the time left never goes below zero: total 300, elapsed 75 shows
            // 03:45 with the clock at 0.75.
            if(elapsed > total)
                elapsed = total;

			TimeSpan timeSpan = TimeSpan.FromSeconds(total - elapsed);
			TimerText.text = timeSpan.Minutes.ToString("00") + ":" + timeSpan.Seconds.ToString("00");
			TimerClock.fillAmount = (total - elapsed) / total;
		}
		else
		{
			// A total of zero or less means no time limit, so the timer is hidden.
			Timer.SetActive(false);	
		}
	}
	
	private void DisplayEndedChallenge()
	{
		SoloGame game = (SoloGame)Lake.Game;
			
		ChallengeData challenge = game.FinishedChallenge;

		// The challenge was read into a local first, so consuming it here doesn't affect the
		// message built below.
		game.ConsumeFinishedChallenge();
		
		string message;
		bool success = challenge.IsCompletedSuccessfully(game.SaveGame);
		if(success)
			message = "You completed the challenge {0}.";
		else
			message = "You failed the challenge {0}.";
		
		// The Rewards choice is offered only after a success, and only once the claim tutorial has
		// been seen; every other case gets a plain alert.
		bool seenRewardDialog = success && game.SaveGame.Tutorials.HasSeenTutorial(Tutorial.ClaimDialog);
		
		message = string.Format(message, challenge.Challenge);
		if(!seenRewardDialog)
		{
			MessageQueue.GameMessages.QueueAlert(message, string.Empty, null, "OK");
		}
		else
		{
			MessageQueue.GameMessages.QueueMessage(message,
			                                       string.Empty,
			                                       result => {
				// The Yes result belongs to the Rewards button and opens the claim dialog.
				if(result.Result == DialogResult.Yes)
					ClaimDialog.Show(Lake);}, "Rewards", "Continue", null);
		}
		
		// Shown as soon as the dialog is queued, not when it is dismissed.
		SoloPlayButtons.SetActive(true);
	}
	
	private void QueueMessageSequence(Lure lureFound, string fishName, Action runAfter)
	{
		if(lureFound != null)
        {
			MessageQueue.GameMessages.QueueMessage(new PrefabDialogMessage("LureWonDialog", go => {
					go.GetComponent<LureWonDialog>().Initialize(lureFound);
				}));
		}
		
		// This callback is attached to a message queued after the optional lure dialog, so the
		// great-catch alert and level-up check follow it.
		MessageQueue.GameMessages.QueueMessage(new InvisibleActionMessage(), result => {
			if(Lake.Game.LastFishWasGreatCatch)
			{
				MessageQueue.GameMessages.QueueAlert("This " + fishName + " made it onto the weekly leaderboard, and you gained some ~. Congrats!",
				                                     "Great Catch!", null, "Awesome");
			}
	
			LevelUpDialog.DisplayIfNecessary(Lake.SaveGame);
			
			if(runAfter != null)
            {
				// Wrapped in its own queued message so runAfter comes after anything queued just
				// above.
				MessageQueue.GameMessages.QueueMessage(new InvisibleActionMessage(), result2 => { runAfter(); });
			}
		});
	}

	/// <summary>
	/// Also used as the tournament's runAfter action.
	/// </summary>
	public void PressedNext()
	{
		// need to have this indirect for animation events.
		Lake.Input.SendMessage("PressedNext");
	}

	public void PressedLiveWell()
	{
		Lake.LiveWellButtonPressed();
	}
}
