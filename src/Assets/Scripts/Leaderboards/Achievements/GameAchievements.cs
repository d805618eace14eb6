/*
 * Connects achievement definitions to the save game: it registers evaluator functions that keep
 * counters in the saved achievement data, marks achievements unlocked while queuing an unclaimed
 * award, and builds a cached list of tier groups. The static functions find their SaveGame through
 * the evaluator context, while instance methods use the one given at construction. The tier list
 * is built on first request and dropped when a ConfigFileLoaded notification arrives, so the next
 * request rebuilds it; ResignCurrentGame unsubscribes this object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar;
using Rebar.Util;
using UnityEngine;

public class GameAchievements
{
    private SaveGame SaveGame;
    private List<TieredAchievement> TieredAchievements;
    
    public GameAchievements(SaveGame saveGame)
    {
        SaveGame = saveGame;
    }
    
    public static void InitializeEvaluatorFunctions()
    {
        // Only the first name is checked, so repeated calls register the three functions once.
        if (!EvaluatorFunctions.HasFunction("@TrackValue"))
        {
            EvaluatorFunctions.AddFunction("@TrackValue", EvaluatorTrackValue);
            EvaluatorFunctions.AddFunction("@TrackDaily", EvaluatorTrackDaily);
            EvaluatorFunctions.AddFunction("@GetValue", EvaluatorGetValue);
        }
    }
    
    private static double EvaluatorTrackValue(EvaluatorVariables context, string id)
    {
        SaveGame saveGame = SaveGame.SaveGameFromContext(context);
        // This marker in the context limits counting to once per context: the first call adds 1 to
        // the stored value, later calls in the same context add 0 and just return the current
        // total.
        string magicVariable = "__tracked_" + id;
        bool used = context[magicVariable].IsNonZero();
        int increment = used ? 0 : 1;
        if (!used)
        {
            context.SetVariable(magicVariable, 1);
        }
        
        return saveGame.GameData.Achievements.IncrementTrackedData(id, increment);
    }
    
    private static double EvaluatorTrackDaily(EvaluatorVariables context, string id, double count)
    {
        SaveGame saveGame = SaveGame.SaveGameFromContext(context);
        DateTime now = GameTime.Now;
        AchievementsData achievements = saveGame.GameData.Achievements;
        // Runs before counting so any reset it performs applies to the value compared below.
        achievements.ResetOldTrackedDateAndData(id, now);
        // With count 3, only an evaluation that brings the tracked value to 3 or more records the
        // date; lower values return 0.
        if (EvaluatorTrackValue(context, id) >= count)
        {
            return achievements.IncrementTrackedDate(id, now);
        }
        
        return 0;
    }
    
    private static double EvaluatorGetValue(EvaluatorVariables context, string id)
    {
        SaveGame saveGame = SaveGame.SaveGameFromContext(context);
        return saveGame.GameData.Achievements.GetTrackedData(id);
    }
    
    public void UnlockAchievement(EvaluatedAchievement achievement)
    {
        // The unlocked check makes repeat calls harmless: no duplicate award is queued and the
        // platform unlock is not sent again.
        if (!SaveGame.GameData.Achievements[achievement.UniqueIndex])
        {
            SaveGame.GameData.Achievements[achievement.UniqueIndex] = true;
            SaveGame.GameData.UnclaimedAwards.Add(new UnclaimedAwardData(achievement, GameTime.Now));
            AchievementsManager.UnlockAchievementOnce(achievement.AchievementID);
        }
    }
    
    public void SetOrIncrementAchievementProgress(EvaluatedAchievement achievement, int toAdd, int total, int maxSteps)
    {
        if (!SaveGame.GameData.Achievements[achievement.UniqueIndex])
        {
            // Only completion, total reaching maxSteps, marks it unlocked and queues an award;
            // progress is still forwarded on the completing call, and nothing is sent once
            // unlocked.
            if (total >= maxSteps)
            {
                SaveGame.GameData.Achievements[achievement.UniqueIndex] = true;
                SaveGame.GameData.UnclaimedAwards.Add(new UnclaimedAwardData(achievement, GameTime.Now));
            }
            AchievementsManager.SetOrIncrementAchievementProgress(achievement.AchievementID, toAdd, total, maxSteps);
        }
    }
    
    public List<TieredAchievement> GetTieredAchievements()
    {
        if (TieredAchievements == null)
        {
            TieredAchievements = GenerateTieredAchievements();
            // Subscribing only when the list is built keeps one observer per build.
            NotificationCenter.DefaultCenter.AddObserver(
                ConfigurationFileLoaded, "ConfigFileLoaded");
        }
        return TieredAchievements;
    }
    
    public void ResignCurrentGame()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }
    
    private void ConfigurationFileLoaded(Rebar.Util.Notification note)
    {
        // Unsubscribing before clearing lets the next GetTieredAchievements call subscribe again
        // without a duplicate observer.
        NotificationCenter.DefaultCenter.RemoveObserver(this);
        TieredAchievements = null;
    }
    
    private List<TieredAchievement> GenerateTieredAchievements()
    {
        TackleBox tacklebox = TackleBox.Instance;
        IEnumerable<EvaluatedAchievement> allActions = tacklebox.AllActions.GetUnorderedItems<EvaluatedAchievement>();
        // Each distinct TierID becomes one TieredAchievement holding all of its actions.
        IEnumerable<IGrouping<string, EvaluatedAchievement>> groupedActions = allActions.GroupBy(e => e.TierID);
        List<TieredAchievement> achievements = new List<TieredAchievement>();
        foreach (IGrouping<string, EvaluatedAchievement> actionGroup in groupedActions)
        {
            TieredAchievement grouped = new TieredAchievement(SaveGame, actionGroup);
            achievements.Add(grouped);
        }
        return achievements;
    }
    
    public bool IsAchievementUnlocked(EvaluatedAchievement achievement)
    {
        return SaveGame.GameData.Achievements[achievement.UniqueIndex];
    }
}
