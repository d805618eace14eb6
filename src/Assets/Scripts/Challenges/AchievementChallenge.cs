/*
 * Runs a challenge whose progress comes from an achievement's progress expression, evaluated
 * against the save game, rather than from caught fish. The achievement is looked up lazily by ID,
 * and ChallengeWeight uses its progress to decide whether the challenge may be offered.
 */
using Rebar;
using Rebar.Util;
using System.Collections.Generic;

public class AchievementChallenge : Challenge {
    private string AchievementID;
    private float MinimumProgress;
    private EvaluatedAchievement achievement;
    public AchievementChallenge(Dictionary<string, object> dict, int index) : base(dict, index) {
        AchievementID = dict.Get("achievementID", string.Empty);
        MinimumProgress = dict.Get("minimumProgress", 0.9f);
    }

    public EvaluatedAchievement Achievement {
        get {
            // Only a usable achievement is cached; a failed lookup leaves the field null, so each
            // later access looks it up again.
            if (achievement == null) {
                achievement = TackleBox.Instance.AllActions.Get<EvaluatedAchievement>(AchievementID);
                if (achievement == null || achievement.MaxSteps < 2 || achievement.TotalProgress == null) {
                    achievement = null;
                    return null;
                } else {
                    // FishNumber is set here as a side effect, so code that reads FishNumber must
                    // touch Achievement first.
                    FishNumber = achievement.MaxSteps;
                }
            }
            return achievement;
        }
    }

    public override bool DoesFishCount(FishEntry fish, EvaluatorVariables context) {
        return false;
    }

    public override bool IsChallengeCompletedSuccessfully(ChallengeData challengeData, SaveGame saveGame) {
        return Achievement == null || saveGame.Achievements.IsAchievementUnlocked(Achievement);
    }

    public override int ChallengeWeight(LakeLocation location, SaveGame saveGame) {
        // The checks short-circuit left to right, so Achievement is read before the division and
        // FishNumber is set by then. With MaxSteps 10 and the default 0.9, progress 8 gives 0.8
        // and a weight of -1000, while progress 9 passes and adds 1 to the base weight.
        if (Achievement == null || !GameServices.IsLoggedIn()
                || IsChallengeCompletedSuccessfully(null, saveGame)
                || GetCurrentValue(null, saveGame) / FishNumber < MinimumProgress) {
            return -1000;
        } else {
            return base.ChallengeWeight(location, saveGame) + 1;
        }
    }

    public override float GetCurrentValue(ChallengeData challengeData, SaveGame saveGame) {
        if (Achievement == null || saveGame == null) {
            return 0;
        }

        var variables = new EvaluatorVariables();
        saveGame.AddToContext(variables);
        return (float)Achievement.TotalProgress.GetValue(variables);
    }
}
