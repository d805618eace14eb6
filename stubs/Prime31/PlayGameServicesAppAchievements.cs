// Stand-in for the app's achievements as the Play console knows them: the achievements that the game's config defines.
namespace Prime31 {
	public static partial class PlayGameServices {
		static partial void AddAppAchievements() {
			var tackleBox = TackleBox.Instance;
			if (tackleBox == null || tackleBox.AllActions == null) {
				return;
			}
			foreach (var appAchievement in tackleBox.AllActions.GetUnorderedItems<EvaluatedAchievement>()) {
				if (!appAchievement.Enabled || achievements.ContainsKey(appAchievement.AchievementID)) {
					continue;
				}
				var achievement = Achievement(appAchievement.AchievementID);
				if (appAchievement.IncrementStep != null && appAchievement.TotalProgress != null) {
					achievement.numberOfSteps = appAchievement.MaxSteps;
				}
			}
		}
	}
}
