using System;
using System.Collections.Generic;
using Prime31;

namespace Rebar
{
	/// <summary>
	/// Quests of the native game service (Google Play): the player's quests, their events and the rewards of completed milestones
	/// </summary>
	public static class QuestsManager
	{
		static QuestsManager()
		{
			AllQuests = new Dictionary<string, GPGQuest>();
			GPGManager.authenticationSucceededEvent += str => RefreshQuests();
			GPGManager.allQuestsLoadedEvent += OnQuestsLoaded;
			GPGManager.questAcceptedEvent += quest => OnQuestChanged(quest, QuestAccepted);
			GPGManager.questCompletedEvent += quest => OnQuestChanged(quest, QuestCompleted);
			GPGManager.questMilestoneClaimedEvent += quest => OnQuestChanged(quest, QuestClaimed);
		}

		public static event EventHandler<EventArgs> QuestsLoaded;

		public static event EventHandler<QuestEventArgs> QuestAccepted;

		public static event EventHandler<QuestEventArgs> QuestCompleted;

		public static event EventHandler<QuestEventArgs> QuestClaimed;

		/// <summary>
		/// The player's quests by quest ID, as last loaded or changed
		/// </summary>
		public static Dictionary<string, GPGQuest> AllQuests { get; private set; }

		public static bool IsSupported
		{
			get { return true; }
		}

		/// <summary>
		/// Launches the native quests view, where the player accepts quests and claims the rewards of completed ones
		/// </summary>
		public static void ShowQuests()
		{
			if (!GameServices.IsLoggedIn()) return;
			PlayGameServices.showQuests();
		}

		public static void RefreshQuests()
		{
			if (!GameServices.IsLoggedIn()) return;
			PlayGameServices.loadAllQuests();
		}

		public static void IncrementEvent(string eventId, int steps)
		{
			if (!GameServices.IsLoggedIn()) return;
			PlayGameServices.incrementEvent(eventId, steps);
		}

		private static void OnQuestsLoaded(List<GPGQuest> quests)
		{
			AllQuests.Clear();
			foreach (var quest in quests) AllQuests[quest.questId] = quest;
			if (QuestsLoaded != null) QuestsLoaded(typeof(QuestsManager), EventArgs.Empty);
		}

		private static void OnQuestChanged(GPGQuest quest, EventHandler<QuestEventArgs> handler)
		{
			AllQuests[quest.questId] = quest;
			if (handler != null) handler(typeof(QuestsManager), new QuestEventArgs(quest.name, quest.questDescription, quest.currentMilestone.rewardData));
		}
	}
}
