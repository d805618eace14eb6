/*
 * Keeps one active challenge per lake location in the save's GameData.Challenges, keyed by
 * location ID. Reading an entry removes it when its challenge reports itself invalid for that
 * location. Selection picks uniformly at random from TackleBox's valid challenges and passes the
 * current challenge, or null, to that lookup. Finishing queues an unclaimed award and advances the
 * tutorial only for a successful non-achievement challenge.
 */
using UnityEngine;
using Rebar.Util;

public class ChallengeManager
{
	SaveGame SaveGame;

	public ChallengeManager(SaveGame saveGame)
	{
		this.SaveGame = saveGame;
	}

	public ChallengeData GetActiveChallenge(LakeLocation location)
	{
		var challenge = SaveGame.GameData.Challenges.Get(location.ID);
		if (challenge != null && challenge.Challenge.IsInvalid(location, SaveGame))
		{
			SaveGame.GameData.Challenges.Remove(location.ID);
			challenge = null;
		}
		return challenge;
	}

	public ChallengeData SelectActiveChallenge(LakeLocation location, bool ignoreActive = false)
	{
		var activeChallenge = GetActiveChallenge(location);

		if (!ignoreActive && activeChallenge != null)
			return activeChallenge;

		var validChallenges = TackleBox.Instance.Challenges.GetValidChallenges(location, SaveGame, activeChallenge != null ? activeChallenge.Challenge : null);

		// The integer Random.Range excludes its upper bound, so each index from 0 to Count - 1 is
		// equally likely.
		return SetActiveChallenge(location, validChallenges[Random.Range(0, validChallenges.Count)]);
	}

	public ChallengeData SetActiveChallenge(LakeLocation location, Challenge challenge)
	{
		var cd = new ChallengeData();
		cd.Challenge = challenge;

		SaveGame.GameData.Challenges[location.ID] = cd;

		return cd;
	}

	public bool IsInProgress(ChallengeData challenge)
	{
		// In progress means not an achievement, not failed, and a current value above zero.
		return !(challenge.Challenge is AchievementChallenge) && challenge.Challenge != null && !challenge.IsFailed(SaveGame) && challenge.Challenge.GetCurrentValue(challenge, SaveGame) > 0;
	}

	public bool FinishChallenge(ChallengeData challenge)
	{
		var completed = challenge.IsCompletedSuccessfully(SaveGame);

		if (completed || challenge.IsFailed(SaveGame))
		{
			if (!(challenge.Challenge is AchievementChallenge) && completed)
			{
				SaveGame.GameData.UnclaimedAwards.Add(new UnclaimedAwardData(challenge.Challenge, System.DateTime.Now));
				SaveGame.Tutorials.Step(TutorialStep.ChallengeCompleted);
			}

			// True means the attempt is over, whether it was won or lost; false leaves it running.
			return true;
		}

		return false;
	}
}
