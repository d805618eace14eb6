/*
 * Names the ways a tournament can score, stored in one byte with values 1 to 4.
 */
namespace Rebar.Sauron.TeamPlay
{
    public enum TournamentScoringType : byte
    {
        TotalScore = 1,
        SessionBest = 2,
        DailyBest = 3,
        OverallBest = 4,
    }
}
