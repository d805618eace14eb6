/*
 * Groups the achievement actions that share one TierID, ordered by SortOrder, with their metadata
 * at matching array positions. Both properties scan that order against save data on every read:
 * InProgressIndex finds the first tier not yet unlocked and ClaimableIndex the first with an
 * unclaimed achievement award, each returning -1 when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using Rebar;
using Rebar.Util;

public class TieredAchievement
{
    private SaveGame SaveGame;
    
    public string TierID;
    
    public EvaluatedAchievement[] Actions;
    public AchievementMetadata[] Achievements;
    
    public TieredAchievement(SaveGame saveGame, IGrouping<string, EvaluatedAchievement> group)
    {
        SaveGame = saveGame;
        TierID = group.Key;
        Actions = group.OrderBy(e => e.SortOrder).ToArray();
        // Achievements[i] holds the metadata for Actions[i].
        Achievements = Actions.Select(e => AchievementsManager.GetMetadata(e.AchievementID)).ToArray();
    }
    
    public int InProgressIndex
    {
        get
        {
            for (int ix = 0; ix < Actions.Length; ++ix)
            {
                if (!SaveGame.GameData.Achievements[Actions[ix].UniqueIndex])
                {
                    return ix;
                }
            }
            return -1;
        }
    }
    
    public int ClaimableIndex
    {
        get
        {
            // Filtered once per read, so the loop below only compares IDs.
            List<UnclaimedAwardData> allChallengeRewards = SaveGame.GameData.UnclaimedAwards
                .Where(e => e.AwardType == UnclaimedAwardData.UnclaimedAwardType.Achievement)
                .ToList();
            
            for (int ix = 0; ix < Actions.Length; ++ix)
            {
                bool unclaimed = allChallengeRewards.Any(e => e.ID == Actions[ix].ID);
                if (unclaimed)
                {
                    return ix;
                }
            }
            return -1;
        }
    }
}
