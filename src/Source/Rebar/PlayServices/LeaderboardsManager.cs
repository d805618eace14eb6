using System;
using System.Collections.Generic;
using System.Linq;
using Prime31;
using UnityEngine;

namespace Rebar
{
	public static class LeaderboardsManager
	{
		private static Dictionary<string, Action<List<LeaderboardScore>>> LoadLeaderboardCallbacks;

		private static Dictionary<string, Action<bool>> SubmitScoreCallbacks;

		static LeaderboardsManager()
		{
			GPGManager.loadScoresFailedEvent += ScoresNotLoaded;
			GPGManager.loadScoresSucceededEvent += ScoresLoaded;
			GPGManager.submitScoreSucceededEvent += ScoreSubmitted;
			GPGManager.submitScoreFailedEvent += ScoreNotSubmitted;
		}

		private static void ScoresLoaded(List<GPGScore> scores)
		{
			if (scores.Count > 0)
			{
				var leaderboardID = scores[0].leaderboardId;
				if (LoadLeaderboardCallbacks.ContainsKey(leaderboardID))
				{
					var scoreList = new List<LeaderboardScore>();
					foreach (var score in scores) scoreList.Add(new LeaderboardScore(score));
					var callback = LoadLeaderboardCallbacks[leaderboardID];
					LoadLeaderboardCallbacks.Remove(leaderboardID);
					callback(scoreList);

					CheckEmptyLoads();
				}
			}
			else
			{
				EmptyLeaderboardsLoaded++;
				CheckEmptyLoads();
			}
		}

		private static void CheckEmptyLoads()
		{
			if (EmptyLeaderboardsLoaded > 0 && LoadLeaderboardCallbacks.Count == EmptyLeaderboardsLoaded)
			{
				//All remaining requested leaderboards are reporting no available scores (minimum timeframe)
				var emptyList = new List<LeaderboardScore>();
				var loadCallbacks = LoadLeaderboardCallbacks.Values.ToList();
				LoadLeaderboardCallbacks.Clear();
				EmptyLeaderboardsLoaded = 0;
				foreach ( var callback in loadCallbacks )
				{
					callback(emptyList);
				}
			}
		}

		private static void ScoresNotLoaded(string leaderboardID, string error)
		{
			if (LoadLeaderboardCallbacks.ContainsKey(leaderboardID))
			{
				var callback = LoadLeaderboardCallbacks[leaderboardID];
				LoadLeaderboardCallbacks.Remove(leaderboardID);
				callback(new List<LeaderboardScore>());
			}
		}
		private static void ScoreSubmitted(string leaderboardID, Dictionary<string, object> scoreReport)
		{
			ScoreSubmissionCallback(leaderboardID, true);
		}

		private static void ScoreNotSubmitted(string leaderboardID, string error)
		{
			ScoreSubmissionCallback(leaderboardID, false);
		}

		private static void ScoreSubmissionCallback(string leaderboardID, bool result)
		{
			if (result && CachedScores != null) CachedScores.Remove(leaderboardID);

			if (SubmitScoreCallbacks != null && SubmitScoreCallbacks.ContainsKey(leaderboardID))
			{
				var callback = SubmitScoreCallbacks[leaderboardID];
				SubmitScoreCallbacks.Remove(leaderboardID);
				callback(result);
			}
		}

		/// <summary>
		/// Submits a score to a leaderboard. If the score is not greater than the user's current score for this leaderboard, it will not change.
		/// If the user is not logged in, this method does nothing.
		/// </summary>
		/// <param name="leaderboardID">Leaderboard ID.</param>
		/// <param name="score">New score value.</param>
		/// <param name="scoreTag">Score tag.</param>
		/// <param name="finishedCallback">Callback after the submission completes.</param>
		public static void SubmitScore(string leaderboardID, long score, string scoreTag = "", Action<bool> finishedCallback = null)
		{
			if (!GameServices.IsLoggedIn()) return;
			if (SubmitScoreCallbacks == null) SubmitScoreCallbacks = new Dictionary<string, Action<bool>>();
			if (finishedCallback != null) SubmitScoreCallbacks[leaderboardID] = finishedCallback;
			PlayGameServices.submitScore(leaderboardID, score, scoreTag);
		}
		
		/// <summary>
		/// Launches the native leaderboard view
		/// </summary>
		public static void ShowLeaderboards()
		{
			if (!GameServices.IsLoggedIn()) return;
			PlayGameServices.showLeaderboards();
		}

		/// <summary>
		/// The top 25 most recent scores for the leaderboard provided
		/// </summary>
		public static void LoadScores(string ID, LeaderboardScope scope, bool social, TimeSpan cachedLife, Action<List<LeaderboardScore>> callback)
		{
			var requestedCount = 25; //Hard-coded by Google

			//See if cached scores are available (or better)
			if (CachedScores == null) CachedScores = new Dictionary<string, CachedLeaderboard>();
			CachedLeaderboard cache;
			if (CachedScores.TryGetValue(ID, out cache)) //Fast path: we have previously requested leaderboard scores, and we have a cache for it
			{
				var cachedScores = cache.GetLeaderboardScores(scope, social, cachedLife, requestedCount);
				if (cachedScores != null)
				{
					callback(cachedScores);
					return;
				}
			}

			//No caches -- let's request ourselves a score!
			LoadScores(ID, scope, social, loadedScores =>
			{
				if (loadedScores != null && loadedScores.Count > 0) //Don't cache empty set because we may retry soon without caching to see if scores can be loaded
				{
					if (cache == null) cache = CachedScores[ID] = new CachedLeaderboard(); //Create missing cache for a fresh leaderboard
					cache.CacheLeaderboardScores(scope, social, loadedScores, requestedCount); //Cache it
				}

				callback(loadedScores); //Call our callback either way
			});
		}

		private class CachedLeaderboard
		{
			private Dictionary<LeaderboardScope, CachedScopedLeaderboard> AllScores = new Dictionary<LeaderboardScope, CachedScopedLeaderboard>();
			private Dictionary<LeaderboardScope, CachedScopedLeaderboard> SocialScores = new Dictionary<LeaderboardScope, CachedScopedLeaderboard>();

			public List<LeaderboardScore> GetLeaderboardScores(LeaderboardScope scope, bool social, TimeSpan cachedLife, int requestedCount)
			{
				var targetCache = social ? SocialScores : AllScores;
				CachedScopedLeaderboard result;
				if (targetCache.TryGetValue(scope, out result))
				{
					var isFresh = DateTime.Now < result.Fetched + cachedLife;
					var requestedTooMuch = result.RequestedCount > result.Scores.Count;
					var requestedEnough = result.RequestedCount >= requestedCount;
					if (isFresh && (requestedTooMuch || requestedEnough))
					{
						return result.Scores;
					}

					targetCache.Remove(scope);
				}
				return null;
			}

			public void CacheLeaderboardScores(LeaderboardScope scope, bool social, List<LeaderboardScore> scores, int requestedCount)
			{
				var targetCache = social ? SocialScores : AllScores;
				targetCache[scope] = new CachedScopedLeaderboard(scores, scope, requestedCount);
			}

			private class CachedScopedLeaderboard
			{
				public readonly DateTime Fetched;
				public readonly List<LeaderboardScore> Scores;
				public readonly LeaderboardScope Scope;
				public readonly int RequestedCount;

				public CachedScopedLeaderboard(List<LeaderboardScore> scores, LeaderboardScope scope, int requestedCount)
				{
					Fetched = DateTime.Now;
					Scores = scores;
					Scope = scope;
					RequestedCount = requestedCount;
				}
			}
		}

		private static Dictionary<string, CachedLeaderboard> CachedScores; 

		private static Action<List<LeaderboardScore>> RerunLoadScoresRequest(string leaderboardID, LeaderboardScope scope, bool social, Action<List<LeaderboardScore>> callback)
		{
			return ignoredResult => LoadScores(leaderboardID, scope, social, callback);
		}

		public static void LoadScores(string ID, LeaderboardScope scope, bool social, Action<List<LeaderboardScore>> callback)
		{
			if (LoadLeaderboardCallbacks == null) LoadLeaderboardCallbacks = new Dictionary<string, Action<List<LeaderboardScore>>>();
			if (LoadLeaderboardCallbacks.ContainsKey(ID))
			{
				LoadLeaderboardCallbacks[ID] += RerunLoadScoresRequest(ID, scope, social, callback);
			}
			else
			{
				LoadLeaderboardCallbacks[ID] = callback;
				var gpgScope = (GPGLeaderboardTimeScope) ((int)scope + 1);
				PlayGameServices.loadScoresForLeaderboard(ID, gpgScope, social, false);
			}
		}

		private static int EmptyLeaderboardsLoaded;
	}

	/// <summary>
	/// Score entry for a leaderboard.
	/// </summary>
	public class LeaderboardScore: IDisposable
	{
		/// <summary>
		/// The score value.
		/// </summary>
		public readonly long Value;

		/// <summary>
		/// The display name of the player, or Anonymous.
		/// </summary>
		public readonly string DisplayName;

		/// <summary>
		/// The UI-friendly representation of the user's rank on the leaderboard (e.g. "54th" rather than "54").
		/// </summary>
		public readonly string DisplayRank;

		/// <summary>
		/// The score's rank on the leaderboard.
		/// </summary>
		public readonly double Rank;

		/// <summary>
		/// The player ID used to uniquely identify the score's owner.
		/// </summary>
		public readonly string PlayerID;

		private readonly string AvatarID;
		private Action<Texture2D> LoadAvatarCallback;
		private Texture2D LoadedAvatar;

		/// <summary>
		/// The optional score tag value provided when scores were submitted.
		/// </summary>
		public readonly string ScoreTag;

		/// <summary>
		/// Construct a score entry from a native score
		/// </summary>
		public LeaderboardScore(GPGScore score)
		{
			AvatarID = score.avatarUrl;
			DisplayName = score.displayName;
			DisplayRank = score.formattedRank;
			ScoreTag = score.scoreTag;
			Rank = score.rank;
			Value = score.value;
			PlayerID = score.playerId;
		}

		/// <summary>
		/// The optional score context specified when the score was posted.
		/// </summary>
		public string GetScoreContext()
		{
			return ScoreTag;
		}

		public void GetAvatar(Action<Texture2D> callback)
		{
			if (LoadedAvatar != null)
			{
				callback(LoadedAvatar); //Have avatar reference
			}
			else if (LoadAvatarCallback == null)
			{
				LoadAvatarCallback = callback; //No existing callers for avatar
				GameServices.LoadAvatar(AvatarID, FinishLoadAvatar);
			}
			else
			{
				LoadAvatarCallback += callback; //Currently loading! Wait to call as well
			}
		}

		private void FinishLoadAvatar(Texture2D avatar)
		{
			LoadedAvatar = avatar;
			LoadAvatarCallback(LoadedAvatar);
			LoadAvatarCallback = null;
		}

		public void Dispose()
		{
			LoadedAvatar = null;
		}
	}
}
