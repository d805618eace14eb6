/*
 * Stores the saved progress of one challenge attempt. The challenge is kept only as its ID and is
 * looked up again through TackleBox.Instance.Challenges on every access. Caught fish are kept as
 * savable copies. Game time is added up by calling StartChallengeAttempt and then
 * ContinueOrEndChallengeAttempt with later times. LastGameTime is not saved, so after a load the
 * start call has to come first. Completion, failure and text queries pass this object to the
 * resolved Challenge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rebar.Saving;
using Rebar.Util;
using System.Linq;
using UnityEngine;

[System.Serializable]
[SerializationInclusionStrategy(InclusionStrategyLevel.All, InclusionStrategyLevel.All, IncludeProperties = InclusionStrategyLevel.None)]
[PlistInclusionStrategy(InclusionStrategyLevel.All, InclusionStrategyLevel.All, IncludeProperties = InclusionStrategyLevel.None)]
public class ChallengeData : ReflectionSerializable
{
	/// <summary>
	/// Only the ID is serialized. Setting a null challenge stores a null ID, which Validate then
	/// rejects.
	/// </summary>
	private string ChallengeID;
	private List<SavableFishEntry> FishCaught = new List<SavableFishEntry>();
	public DateTime StartDate;
	public DateTime UpdatedDate;

	/// <summary>
	/// Sum of game-time deltas across attempts; e.g. start at 10, then updates at 25 and 40, gives
	/// 15 + 15 = 30.
	/// </summary>
	public float ElapsedTime;
	[NonSerialized, DoNotSerialize, PlistIgnore]
	public float LastGameTime;

	public ChallengeData()
	{
	}

	public Challenge Challenge
	{
		get
		{
			return TackleBox.Instance.Challenges.Get(ChallengeID);
		}

		set
		{
			if (value == null)
				this.ChallengeID = null;
			else
				this.ChallengeID = value.ID;
		}
	}

	public IEnumerable<FishEntry> GetFishCaught()
	{
		return FishCaught.Select(e => (FishEntry)e);
	}

	public int CountFishCaught()
	{
		return FishCaught.Count;
	}

	public void StartChallengeAttempt(float gameTime)
	{
		LastGameTime = gameTime;
	}

	public void ContinueOrEndChallengeAttempt(float gameTime)
	{
		// A time lower than the previous one adds nothing and only resets the baseline, so elapsed
		// time never shrinks.
		if (gameTime < LastGameTime)
		{
			Debug.LogWarning("Decreased game time when updating game time. Did the challenge attempt not get started?");
			LastGameTime = gameTime;
		}
		else
		{
			ElapsedTime += gameTime - LastGameTime;
			LastGameTime = gameTime;
		}
	}

	/// <summary>
	/// Achievement challenges only report whether the fish counts and never store it. Other
	/// challenges store a copy, and the first stored fish also sets StartDate.
	/// </summary>
	public bool CaughtFish(FishEntry entry, EvaluatorVariables context)
	{
		if (!(Challenge is AchievementChallenge) && Challenge.DoesFishCount(entry, context))
		{
			FishCaught.Add(new SavableFishEntry(entry));
			UpdatedDate = DateTime.Now;

			if (FishCaught.Count == 1)
				StartDate = DateTime.Now;

			return true;
		}
		else if (Challenge is AchievementChallenge && Challenge.DoesFishCount(entry, context))
			return true;

		return false;
	}

	public bool IsCompletedSuccessfully(SaveGame saveGame)
	{
		return Challenge.IsChallengeCompletedSuccessfully(this, saveGame);
	}

	public bool IsFailed(SaveGame saveGame)
	{
		return Challenge.IsChallengeFailed(this, saveGame);
	}

	public string Title
	{
		get
		{
			if (Challenge is AchievementChallenge)
				return "Achievement";
			else
				return "Current Challenge";
		}
	}

	public string GetGoalText(SaveGame saveGame)
	{
		return Challenge.GetGoalText(this, saveGame);
	}

	public string GetRemainingText(SaveGame saveGame)
	{
		return Challenge.GetRemainingText(this, saveGame);
	}

	/// <summary>
	/// ElapsedTime is left out of the comparison.
	/// </summary>
	public override bool DiffersFrom(ReflectionSerializable otherSerializable)
	{
		ChallengeData other = (ChallengeData) otherSerializable;
		return ChallengeID != other.ChallengeID ||
			!FishCaught.SequenceEqual(other.FishCaught) ||
			StartDate != other.StartDate ||
			UpdatedDate != other.UpdatedDate;
	}

	public override bool HasNontrivialData()
	{
		return ChallengeID != null || FishCaught.Count > 0;
	}

	/// <summary>
	/// Replaces a null list left by loading before checking that a challenge ID is present.
	/// </summary>
	public override bool Validate()
	{
		if (FishCaught == null)
			FishCaught = new List<SavableFishEntry>();

		return !string.IsNullOrEmpty(ChallengeID);
	}

	public override string ToString()
	{
		string fishStr = string.Join(", ", GetFishCaught().Select(f => f.ToString()).ToArray());
		return string.Format("[ChallengeData: Challenge={0}, Fish={{{1}}}, StartDate={2}, UpdatedDate={3}]", Challenge, fishStr, StartDate, UpdatedDate);
	}
}
