// Stand-in for Prime31's Play Game Services plugin: a local player signs in when asked; the app's achievements, unlocked and incremented achievements, submitted scores, incremented events and the quests they advance are kept in memory; the quests view accepts open quests and claims completed ones.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prime31 {
	public enum GPGToastPlacement {
		Top,
		Bottom,
		Center
	}

	public enum GPGLeaderboardTimeScope {
		Today = 1,
		ThisWeek = 2,
		AllTime = 3
	}

	public class GPGPlayerInfo {
		public string playerId;
		public string name;
		public string avatarUri;
		public string avatarUrl;
	}

	public class GPGAchievementMetadata {
		public string achievementId;
		public string name;
		public string achievementDescription;
		public int state;
		public int numberOfSteps;
		public int completedSteps;
		public long xpValue;
	}

	public class GPGScore {
		public string leaderboardId;
		public string playerId;
		public string displayName;
		public string avatarUrl;
		public long value;
		public string scoreTag;
		public long rank;
		public string formattedRank;
	}

	public static class GPGManager {
		public static event Action<string> authenticationSucceededEvent;
		public static event Action<string> authenticationFailedEvent;
		public static event Action userSignedOutEvent;
		public static event Action<string> profileImageLoadedAtPathEvent;
		public static event Action<string, bool> unlockAchievementSucceededEvent;
		public static event Action<List<GPGScore>> loadScoresSucceededEvent;
		public static event Action<string, string> loadScoresFailedEvent;
		public static event Action<string, Dictionary<string, object>> submitScoreSucceededEvent;
		public static event Action<string, string> submitScoreFailedEvent;
		public static event Action<List<GPGQuest>> allQuestsLoadedEvent;
		public static event Action<GPGQuest> questAcceptedEvent;
		public static event Action<GPGQuest> questCompletedEvent;
		public static event Action<GPGQuest> questMilestoneClaimedEvent;

		internal static void OnAuthenticationSucceeded(string playerName) {
			if (authenticationSucceededEvent != null) {
				authenticationSucceededEvent(playerName);
			}
		}

		internal static void OnUnlockAchievementSucceeded(string achievementId, bool fromIncrement) {
			if (unlockAchievementSucceededEvent != null) {
				unlockAchievementSucceededEvent(achievementId, fromIncrement);
			}
		}

		internal static void OnLoadScoresSucceeded(List<GPGScore> scores) {
			if (loadScoresSucceededEvent != null) {
				loadScoresSucceededEvent(scores);
			}
		}

		internal static void OnLoadScoresFailed(string leaderboardId, string error) {
			if (loadScoresFailedEvent != null) {
				loadScoresFailedEvent(leaderboardId, error);
			}
		}

		internal static void OnSubmitScoreSucceeded(string leaderboardId, Dictionary<string, object> scoreReport) {
			if (submitScoreSucceededEvent != null) {
				submitScoreSucceededEvent(leaderboardId, scoreReport);
			}
		}

		internal static void OnSubmitScoreFailed(string leaderboardId, string error) {
			if (submitScoreFailedEvent != null) {
				submitScoreFailedEvent(leaderboardId, error);
			}
		}

		internal static void OnAllQuestsLoaded(List<GPGQuest> quests) {
			if (allQuestsLoadedEvent != null) {
				allQuestsLoadedEvent(quests);
			}
		}

		internal static void OnQuestChanged(GPGQuest quest) {
			var handler = quest.stateEnum == GPGQuestState.accepted ? questAcceptedEvent
				: quest.stateEnum == GPGQuestState.completed ? questCompletedEvent
				: questMilestoneClaimedEvent;
			if (handler != null) {
				handler(quest);
			}
		}
	}

	public static partial class PlayGameServices {
		private const int AchievementStateUnlocked = 0;
		private const int AchievementStateRevealed = 1;
		private const string LocalPlayerId = "g00000000000000000001";
		private const string LocalPlayerName = "Local Player";

		private class SubmittedScore {
			public long Value;
			public string Tag;
			public DateTime Time;
		}

		private static bool signedIn;
		private static readonly Dictionary<string, GPGAchievementMetadata> achievements = new Dictionary<string, GPGAchievementMetadata>();
		private static readonly Dictionary<string, List<SubmittedScore>> scores = new Dictionary<string, List<SubmittedScore>>();
		private static readonly Dictionary<string, int> events = new Dictionary<string, int>();
		private static readonly List<GPGQuest> quests = new List<GPGQuest>();

		static partial void AddAppAchievements();

		public static void AddQuest(GPGQuest quest) {
			quests.Add(quest);
		}

		/// <summary>
		/// Signs in at once, with no sign-in screen, and always reports success. The plugin signs
		/// in through Google's own flow, which can fail.
		/// </summary>
		public static void authenticate() {
			signedIn = true;
			GPGManager.OnAuthenticationSucceeded(LocalPlayerName);
		}

		public static bool isSignedIn() {
			return signedIn;
		}

		public static void signOut() {
			signedIn = false;
		}

		public static GPGPlayerInfo getLocalPlayerInfo() {
			if (!signedIn) {
				return new GPGPlayerInfo();
			}
			return new GPGPlayerInfo { playerId = LocalPlayerId, name = LocalPlayerName };
		}

		/// <summary>
		/// Loads no image and never raises profileImageLoadedAtPathEvent, unlike the plugin.
		/// </summary>
		public static void loadProfileImageForUri(string uri) {
		}

		public static List<GPGAchievementMetadata> getAllAchievementMetadata() {
			AddAppAchievements();
			return achievements.Values.ToList();
		}

		public static void unlockAchievement(string achievementId, bool showsCompletionNotification) {
			if (!signedIn) {
				return;
			}
			Achievement(achievementId).state = AchievementStateUnlocked;
			GPGManager.OnUnlockAchievementSucceeded(achievementId, false);
		}

		public static void incrementAchievement(string achievementId, int numSteps) {
			if (!signedIn) {
				return;
			}
			var achievement = Achievement(achievementId);
			achievement.completedSteps += numSteps;
			if (achievement.state != AchievementStateUnlocked && achievement.numberOfSteps > 0 && achievement.completedSteps >= achievement.numberOfSteps) {
				achievement.completedSteps = achievement.numberOfSteps;
				achievement.state = AchievementStateUnlocked;
				GPGManager.OnUnlockAchievementSucceeded(achievementId, true);
			}
		}

		/// <summary>
		/// Has no effect, since this stub shows no achievement toasts.
		/// </summary>
		public static void setAchievementToastSettings(GPGToastPlacement placement, int offset) {
		}

		/// <summary>
		/// Shows nothing here, where the plugin opens Google's achievements screen.
		/// </summary>
		public static void showAchievements() {
		}

		/// <summary>
		/// Shows nothing here, where the plugin opens Google's leaderboards screen.
		/// </summary>
		public static void showLeaderboards() {
		}

		public static void submitScore(string leaderboardId, long score, string scoreTag) {
			if (!signedIn) {
				GPGManager.OnSubmitScoreFailed(leaderboardId, "not signed in");
				return;
			}
			List<SubmittedScore> submitted;
			if (!scores.TryGetValue(leaderboardId, out submitted)) {
				submitted = scores[leaderboardId] = new List<SubmittedScore>();
			}
			submitted.Add(new SubmittedScore { Value = score, Tag = scoreTag, Time = DateTime.UtcNow });
			var report = new Dictionary<string, object> {
				{ "leaderboardId", leaderboardId },
				{ "playerId", LocalPlayerId },
				{ "score", score },
				{ "scoreTag", scoreTag }
			};
			GPGManager.OnSubmitScoreSucceeded(leaderboardId, report);
		}

		/// <summary>
		/// Ignores isSocial and personalWindow. Returns at most the local player's own best score
		/// in the time scope, always ranked first, whereas the service also returns other players'
		/// scores.
		/// </summary>
		public static void loadScoresForLeaderboard(string leaderboardId, GPGLeaderboardTimeScope timeScope, bool isSocial, bool personalWindow) {
			if (!signedIn) {
				GPGManager.OnLoadScoresFailed(leaderboardId, "not signed in");
				return;
			}
			var result = new List<GPGScore>();
			List<SubmittedScore> submitted;
			if (scores.TryGetValue(leaderboardId, out submitted)) {
				var now = DateTime.UtcNow;
				var best = submitted
					.Where(s => timeScope == GPGLeaderboardTimeScope.AllTime
						|| (timeScope == GPGLeaderboardTimeScope.ThisWeek && now - s.Time < TimeSpan.FromDays(7))
						|| (timeScope == GPGLeaderboardTimeScope.Today && s.Time.Date == now.Date))
					.OrderByDescending(s => s.Value)
					.FirstOrDefault();
				if (best != null) {
					result.Add(new GPGScore {
						leaderboardId = leaderboardId,
						playerId = LocalPlayerId,
						displayName = LocalPlayerName,
						value = best.Value,
						scoreTag = best.Tag,
						rank = 1,
						formattedRank = "1st"
					});
				}
			}
			GPGManager.OnLoadScoresSucceeded(result);
		}

		public static void incrementEvent(string eventId, int steps) {
			int count;
			events.TryGetValue(eventId, out count);
			events[eventId] = count + steps;
			if (!signedIn) {
				return;
			}
			foreach (var quest in quests.ToList()) {
				var milestone = quest.currentMilestone;
				if (quest.stateEnum != GPGQuestState.accepted || milestone.eventId != eventId || milestone.stateEnum == GPGQuestMilestoneState.completed || milestone.stateEnum == GPGQuestMilestoneState.claimed) {
					continue;
				}
				milestone.currentCount = Math.Min(milestone.currentCount + steps, milestone.targetCount);
				milestone.stateEnum = GPGQuestMilestoneState.notCompleted;
				if (milestone.currentCount >= milestone.targetCount) {
					milestone.stateEnum = GPGQuestMilestoneState.completed;
					quest.stateEnum = GPGQuestState.completed;
					GPGManager.OnQuestChanged(quest);
				}
			}
		}

		public static void loadAllQuests() {
			if (signedIn) {
				GPGManager.OnAllQuestsLoaded(quests.ToList());
			}
		}

		/// <summary>
		/// Opens no quests screen. Instead it accepts every open quest and claims every completed
		/// quest whose milestone is completed, all at once, as if the player had done so in
		/// Google's view.
		/// </summary>
		public static void showQuests() {
			if (!signedIn) {
				return;
			}
			foreach (var quest in quests.ToList()) {
				if (quest.stateEnum == GPGQuestState.open) {
					quest.stateEnum = GPGQuestState.accepted;
					quest.acceptedTimestamp = DateTime.UtcNow;
					GPGManager.OnQuestChanged(quest);
				} else if (quest.stateEnum == GPGQuestState.completed && quest.currentMilestone.stateEnum == GPGQuestMilestoneState.completed) {
					quest.currentMilestone.stateEnum = GPGQuestMilestoneState.claimed;
					quest.stateEnum = GPGQuestState.claimed;
					GPGManager.OnQuestChanged(quest);
				}
			}
		}

		private static GPGAchievementMetadata Achievement(string achievementId) {
			GPGAchievementMetadata achievement;
			if (!achievements.TryGetValue(achievementId, out achievement)) {
				achievement = achievements[achievementId] = new GPGAchievementMetadata { achievementId = achievementId, name = achievementId, state = AchievementStateRevealed };
			}
			return achievement;
		}
	}
}
