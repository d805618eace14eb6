/*
 * Lists quests, achievements and leaderboards from the tackle box action database and lets each be
 * driven by hand. The constructor builds the achievement and leaderboard buttons once, passing
 * each item as the button context that the private handlers cast back; OnGUI draws the quest
 * buttons afresh every frame. All edits go to the save game held in the field from construction.
 */
using System;
using System.Linq;
using Rebar;
using Rebar.Util.DesignConsole;

public class DesignConsoleGameServicesScreen : DesignConsoleScreen
{
    private SaveGame SaveGame;

    public DesignConsoleGameServicesScreen(SaveGame saveGame)
        : base("Game Services")
    {
        SaveGame = saveGame;

        AddButton("Refresh Quests", () => QuestsManager.RefreshQuests());
        AddButton("Show Native Leaderboards", LeaderboardsManager.ShowLeaderboards);
        AddButton("Show Native Achievements", AchievementsManager.ShowAchievements);

        AddText("<b>Achievements</b>");
        EvaluatedActionDatabase tackleBoxDatabase = TackleBox.Instance.AllActions;
        EvaluatedAchievement[] allAchievements = tackleBoxDatabase.GetItems<EvaluatedAchievement>();
        foreach (EvaluatedAchievement achievement in allAchievements)
        {
            AchievementMetadata achievementMetadata = AchievementsManager.GetMetadata(achievement.AchievementID);
            AddButton("Unlock " + achievement.AchievementID + " (" + achievementMetadata.Name + ")",
                UnlockAchievement, achievement);
            // The reset button is only added for achievements already unlocked when the screen is
            // built, so unlocking or resetting later does not change which buttons appear until a
            // new screen is created.
            if (SaveGame.GameData.Achievements[achievement.UniqueIndex])
            {
                AddButton("Reset " + achievement.AchievementID,
                    RelockAchievement, achievement);
            }
        }

        AddText("<b>Leaderboards</b>");
        // Groups leaderboards by type and orders the groups by that key; a header is written for
        // every type, even one where no board can submit scores.
        var leaderboardsByType = tackleBoxDatabase.OfType<EvaluatedLeaderboard>().GroupBy(e => e.Type).OrderBy(e => e.Key);
        foreach (var group in leaderboardsByType)
        {
            // header
            AddText(group.Key.ToString());

            foreach (var leaderboard in group)
            {
                if (leaderboard.CanSubmitScores)
                {
                    AddButton(leaderboard.Location + " " + leaderboard.Fish, ShowLeaderboardSubmit, leaderboard);
                }
            }
        }
    }
    

    private void UnlockAchievement(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        var achievement = (EvaluatedAchievement)parameters.Context;
        achievement.ForceUnlockAchievement(SaveGame);
    }

    private void RelockAchievement(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        var achievement = (EvaluatedAchievement)parameters.Context;
        SaveGame.GameData.Achievements[achievement.UniqueIndex] = false;
    }

    private void ShowLeaderboardSubmit(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        var leaderboard = (EvaluatedLeaderboard)parameters.Context;

        DesignConsoleScreen submitScreen = new DesignConsoleScreen(leaderboard.LeaderboardID);

        submitScreen.AddText(String.Format("Type: {0}, Location: {1}, Fish: {2}", leaderboard.Type, leaderboard.Location, leaderboard.Fish));

        int score = 0;
        // int.TryParse sets score to 0 when parsing fails, so typing "12a" leaves a score of 0
        // until the text parses again; the Submit closure reads score at click time.
        submitScreen.AddTextField("Score", () => score.ToString(), (newValue) => int.TryParse(newValue, out score));

        submitScreen.AddButton("Submit", (params2) => { LeaderboardsManager.SubmitScore(leaderboard.LeaderboardID, score); params2.Displayer.PopScreen(); });
        parameters.Displayer.PushScreen(submitScreen);
    }

    public override void OnGUI(DesignConsoleDisplayer displayer)
    {
        base.OnGUI(displayer);

        // debug quests
        foreach (var quest in QuestsManager.AllQuests)
        {
            // Labels are rebuilt each frame from the quest's name, state and milestone count; a
            // click adds one to the event of the current milestone.
            if (DesignConsoleButtonControl.DisplayOnce(quest.Value.name + " " + quest.Value.stateEnum + "(" + quest.Value.currentMilestone.currentCount + ")"))
            {
                SaveGame.Quests.IncrementEvent(quest.Value.currentMilestone.eventId, 1);
            }
        }
    }
}
