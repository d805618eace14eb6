/*
 * Fills an objective panel from either a tournament condition or a lake location's active
 * challenge, showing the goal, a progress count, a fill bar and a skip button.
 * SetChallengeLocation stores the location and save game for the skip path: a rewarded video calls
 * SelectNewChallenge, which asks the save game for a replacement challenge at that location and
 * redraws through SetChallengeLocation.
 */
using UnityEngine;
using Rebar;
using SimpleJSON;
using UnityEngine.UI;
using Rebar.Sauron.TeamPlay;
using Rebar.Ui;

public class ChallengeDisplayer : MonoBehaviour
{
	public LakeController Controller;

    /// <summary>
    /// These are set only by SetChallengeLocation and read by SelectNewChallenge, so a skip needs
    /// that call to have run first.
    /// </summary>
    LakeLocation Location;
	SaveGame SaveGame;

	public Text ObjectiveTitle;
	public Text Objective;
	public Button SkipChallengeButton;

	public GameObject ProgressContainer;
	public Text ChallengeProgressAmount;
	public Image ChallengeProgressBar;

	public void SetActiveTournament(AldedexTournament tournament)
	{
		ObjectiveTitle.text = "Objective";
		Objective.text = tournament.Condition;
		SkipChallengeButton.gameObject.SetActive(false);
		ProgressContainer.SetActive(false);
	}

	public void SetChallengeLocation(LakeLocation location, ChallengeData challenge, SaveGame saveGame)
	{
		Location = location;
		SaveGame = saveGame;

		ProgressContainer.SetActive(true);

		ObjectiveTitle.text = challenge.Title;
        Objective.text = challenge.Challenge.GetGoalText(null, saveGame);

		var currentValue = challenge.Challenge.GetCurrentValue(challenge, saveGame);
		var fishNumber = challenge.Challenge.FishNumber;
		ChallengeProgressAmount.text = string.Format("{0:N0}/{1:N0}", currentValue, fishNumber);
		// A goal of zero fish would mean dividing by zero, so the bar is shown full instead.
		if (fishNumber > 0)
		{
				ChallengeProgressBar.fillAmount = currentValue / fishNumber;
		}
		else
		{
				ChallengeProgressBar.fillAmount = 1f;
		}

		SkipChallengeButton.gameObject.SetActive(challenge.Challenge.Skippable);
		// The button shows for any skippable challenge but can only be pressed once the location
		// is no longer locked.
		SkipChallengeButton.interactable = (saveGame.Lakes.GetLocationStatus(location) != LakeData.LocationStatus.Locked);
	}

	public void WatchSkipChallengeVideo()
	{
		new IncentivizedVideoLoader("skipChallenge", SelectNewChallenge);
	}

	void SelectNewChallenge()
	{
		SoundManager.PlaySound(SoundEffect.ChallengeSkipped);

		ChallengeData oldChallenge = SaveGame.Challenges.GetActiveChallenge(Location);
		if (oldChallenge != null) { AnalyticsEvents.ChallengeSkipped(oldChallenge.Challenge); }

        ChallengeData data = SaveGame.Challenges.SelectActiveChallenge(Location, true);
		if(Controller != null)
		{
			// Without a controller, the new challenge is shown but no attempt is started.
			data.StartChallengeAttempt(Controller.Game.TimeElapsed);
		}
		SetChallengeLocation(Location, data, SaveGame);
	}
}
