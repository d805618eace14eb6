using System.Collections.Generic;
using Rebar;
using Rebar.Config;
using Rebar.Util;
using UnityEngine;


public class ChallengeDatabase : ItemDatabase<Challenge>
{
	public const string TutorialChallengeID = "tutorialChallenge";


	public ChallengeDatabase(List<object> list, TackleBox config) :
	        base(list, config) {}


	protected override Challenge MakeItem(int index, string type,
	        Dictionary<string, object> dict, ConfigurationFile config)
	{
		if (type == "count") {
			return new TotalCountChallenge(dict, index);
		}
		if (type == "poundage") {
			return new TotalWeightChallenge(dict, index);
		}
		if (type == "length") {
			return new TotalLengthChallenge(dict, index);
		}
		if (type == "achievement") {
			return new AchievementChallenge(dict, index);
		}

		Debug.LogWarning("Challenge \"" + dict.Get("name", "<No Name>") +
				"\" (ID " + dict.Get("id", "<No ID>") +
				") has unknown type \"" + type + "\"; skipping");
		return null;
	}


	public List<Challenge> GetValidChallenges(LakeLocation location,
			SaveGame saveGame, Challenge ignore = null)
	{
		var bestWeight = 0;
		var level = saveGame.GameData.Player.Level;
		var result = new List<Challenge>();

		foreach (var c in this) {
			// Skip this one if it's the ignored one and we have other
			// results.
			if (c == ignore && result.Count > 0) {
				continue;
			}

			// Skip challenges that we don't meet the level requirements
			// for yet.
			if (level < c.MinLevel) {
				continue;
			}

			// Get the challenge's weight at this location.  If it's
			// less than our best, skip this challenge.
			var weight = c.ChallengeWeight(location, saveGame);
			if (weight < bestWeight) {
				continue;
			}

			// Otherwise, clear the old result set if it's weightier;
			// add this challenge to the result set.
			if (weight > bestWeight) {
				result.Clear();
				bestWeight = weight;
			}
			result.Add(c);
		}

		// Post-filter to make sure we've not returned too many or too
		// few challenges (try not to return the ignored challenge next
		// time if we have more than one in our result list, though;
		// prefer the ignored challenge if we otherwise have no results
		// at all).
		if (result.Count > 1) {
			result.Remove(ignore);
		}
		else if (result.Count == 0) {
			Debug.LogWarning(
				"Using default challenge because no challenges are valid for " +
				location
			);
			items[Challenge.DefaultChallenge.ID] = Challenge.DefaultChallenge;
			result.Add(Challenge.DefaultChallenge);
		}

		return result;
	}
}
