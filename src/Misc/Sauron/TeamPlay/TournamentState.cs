/*
 * Names the stages of a tournament, from not started through completing to completed.
 */
namespace Rebar.Sauron.TeamPlay
{
    public enum TournamentState
    {
        NotStarted,
        Active,
        Completing,
        Completed,
    }
}
