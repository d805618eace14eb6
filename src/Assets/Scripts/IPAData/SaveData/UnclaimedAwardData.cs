/*
 * Records one completed challenge, achievement or tournament whose award has not been claimed,
 * keeping just a string ID, the award kind and the completion time so it can be saved. Each
 * constructor fixes the kind, and the Get methods resolve the ID back to a live object, with
 * tournament IDs stored as the decimal text of the numeric ID and parsed back with long.Parse.
 */
using System;
using Rebar;
using Rebar.Saving;

[Serializable]
public class UnclaimedAwardData : ReflectionSerializable
{
    public enum UnclaimedAwardType
    {
        Challenge,
        Achievement,
        Tournament
    }
    
    public string ID;
    public UnclaimedAwardType AwardType;
    public DateTime CompletedDate;
    
    private UnclaimedAwardData() {} // For plist
    
    public UnclaimedAwardData(Challenge challenge, DateTime date)
    {
        ID = challenge.ID;
        AwardType = UnclaimedAwardType.Challenge;
        CompletedDate = date;
    }
    
    public UnclaimedAwardData(EvaluatedAchievement achievement, DateTime date)
    {
        ID = achievement.ID;
        AwardType = UnclaimedAwardType.Achievement;
        CompletedDate = date;
    }
    
    public UnclaimedAwardData(AldedexTournament tournament, DateTime date)
    {
        ID = tournament.TournamentID.ToString();
        AwardType = UnclaimedAwardType.Tournament;
        CompletedDate = date;
    }
    
    public Challenge GetChallenge()
    {
        // Returns null when this record is of another kind.
        return AwardType == UnclaimedAwardType.Challenge ? TackleBox.Instance.Challenges.Get(ID) : null;
    }
    
    public AchievementMetadata GetAchievement()
    {
        return AchievementsManager.GetMetadata(ID);
    }
    
    public AldedexTournament GetTournament(SaveGame saveGame)
    {
        return (AldedexTournament)saveGame.TeamPlay.Session.TournamentFactory.GetCached(long.Parse(ID));
    }
    
    public override bool Validate()
    {
        // Rejects kinds outside the declared enum values; e.g. a stored 3 fails because the enum
        // has three members.
        return AwardType >= 0 && (int)AwardType < Enum.GetValues(typeof(UnclaimedAwardType)).Length;
    }
    
    public override string ToString()
    {
        return string.Format("[UnclaimedAwardData: ID={0}, Type={1}, Date={2}]", ID, AwardType, CompletedDate);
    }
}
