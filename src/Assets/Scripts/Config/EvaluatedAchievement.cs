/*
 * Defines a configured achievement whose action either reports step progress or unlocks it
 * outright. Its expression must evaluate non-zero while the player is logged in to game services.
 * The constructor takes the ID, tier, unique index and optional progress expressions from a config
 * dictionary. The ID prefers the Android key. ActivateAction uses UniqueIndex to skip achievements
 * already marked in the save's achievement array. The award is parsed only when first read.
 */
using Rebar;
using Rebar.Config;
using Rebar.Util;
using Rebar.Saving;
using System.Collections.Generic;

public class EvaluatedAchievement : EvaluatedAction {
	public readonly string AchievementID;
	public readonly EvaluatorExpression IncrementStep;
	public readonly EvaluatorExpression TotalProgress;
	public readonly int MaxSteps;
	public readonly string TierID;
	public readonly int TierIndex;
	public readonly int UniqueIndex;
	
    private Dictionary<string, object> AwardDict;
    private AwardData ConstructedAward;

	public EvaluatedAchievement(Dictionary<string,object> dict, int sortOrder) 
            : base(dict, dict.Get("index", sortOrder)) {
        AchievementID = dict.Get("achievementID-Android", string.Empty);
        if (string.IsNullOrEmpty(AchievementID)) {
            AchievementID = dict.Get("achievementID", string.Empty);
        }
        // Uses &= so a disable from the base expression check is kept; an empty ID or one starting
        // with '#' also disables.
        Enabled &= !string.IsNullOrEmpty(AchievementID) && AchievementID[0] != '#';
        // The default tier groups sort orders in threes; for example, sortOrder 7 gives tier "2".
        TierID = dict.Get("tierID", (sortOrder / 3).ToString());
        TierIndex = dict.GetValueType("tierIndex", sortOrder);
        UniqueIndex = dict.GetValueType("uniqueIndex", -1);
        // UniqueIndex indexes the save's achievement flags in ActivateAction, so a missing one
        // throws instead of defaulting.
        if (UniqueIndex < 0) {
            throw new System.Exception("Missing Unique Index");
        }

        string incExpression = dict.Get("increment", string.Empty);
        string totalExpression = dict.Get("total", string.Empty);
        MaxSteps = dict.Get("maxSteps", 0);
        // Progress mode needs all three values; otherwise both expressions are null and
        // ActivateAction unlocks directly.
        if (!string.IsNullOrEmpty(incExpression) && !string.IsNullOrEmpty(totalExpression) && MaxSteps > 0) {
            IncrementStep = ExpressionParser.ParseInfixToExpression(incExpression, true);
            TotalProgress = ExpressionParser.ParseInfixToExpression(totalExpression, true);
            if (IncrementStep == null || TotalProgress == null) {
                Enabled = false;
            } else if (IncrementStep.IsConstant && !NumberUtil.IsNonZero(IncrementStep.GetValue())) {
                UnityEngine.Debug.LogWarning("Achievement " + AchievementID + " has invalid increment: " + incExpression);
                Enabled = false;
            } else if (TotalProgress.IsConstant && !NumberUtil.IsNonZero(TotalProgress.GetValue())) {
                UnityEngine.Debug.LogWarning("Achievement " + AchievementID + " has invalid total: " + totalExpression);
                Enabled = false;
            }
        } else {
            IncrementStep = TotalProgress = null;
        }

        // Kept raw until Award is first read.
        AwardDict = dict.GetChildDictionary("award");
	}
    
    public AwardData Award {
        get {
            if (ConstructedAward == null) {
                ConstructedAward = AwardDataParser.Instance.ConstructFromDictionary(AwardDict);
                // The raw dictionary is dropped once parsed, so later reads return the cached
                // award.
                AwardDict = null;
            }
            return ConstructedAward;
        }
    }

    public override bool EvaluateAction(SaveGame game, EvaluatorVariables context) {
        // Short-circuits: when logged out, the expression is never evaluated and nothing is
        // unlocked.
        return GameServices.IsLoggedIn() && base.EvaluateAction(game, context);
    }

    /// <summary>
    /// The lookup order differs from the constructor: the generic key comes first, then Android,
    /// then iOS.
    /// </summary>
    protected override string GetDefaultID(Dictionary<string, object> dict) {
        if (dict.ContainsKey("achievementID")) {
            return dict.Get<string, string, object>("achievementID", null);
        } else if (dict.ContainsKey("achievementID-Android")) {
            return dict.Get<string, string, object>("achievementID-Android", null);
        } else if (dict.ContainsKey("achievementID-iOS")) {
            return dict.Get<string, string, object>("achievementID-iOS", null);
        }
        return null;
    }

    public void ForceUnlockAchievement(SaveGame saveGame) {
        // Skips the expression, Enabled and the already-unlocked check.
        saveGame.Achievements.UnlockAchievement(this);
    }

    protected override void ActivateAction(SaveGame saveGame, EvaluatorVariables context) {
        if (!saveGame.GameData.Achievements[UniqueIndex]) {
            if (IncrementStep != null && TotalProgress != null && MaxSteps > 0) {
                // The casts truncate toward zero, so 2.7 becomes 2.
                int incValue = (int)IncrementStep.GetValue(context);
                int totalValue = (int)TotalProgress.GetValue(context);
                saveGame.Achievements.SetOrIncrementAchievementProgress(this, incValue, totalValue, MaxSteps);
            } else {
                saveGame.Achievements.UnlockAchievement(this);
            }
        }
    }
}
