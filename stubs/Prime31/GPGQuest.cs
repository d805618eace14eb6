// Stand-in for Prime31's Play Game Services quest types.
namespace Prime31 {
	public enum GPGQuestState {
		open,
		accepted,
		completed,
		claimed,
		COMPLETED = completed,
		CLAIMED = claimed
	}

	public enum GPGQuestMilestoneState {
		notStarted,
		notCompleted,
		completed,
		claimed
	}

	public class GPGQuestMilestone {
		public string eventId;
		public int currentCount;
		public int targetCount;
		public string rewardData;
		public GPGQuestMilestoneState stateEnum;
	}

	public class GPGQuest {
		public string questId;
		public string name;
		public string questDescription;
		public System.DateTime acceptedTimestamp;
		public GPGQuestState stateEnum;
		public GPGQuestMilestone currentMilestone = new GPGQuestMilestone();
	}
}
