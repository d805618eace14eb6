/*
 * Makes the team-play factory create AldedexTournament objects for each tournament ID.
 */
using Rebar.Sauron.TeamPlay;

public class AldedexTournamentFactory : TournamentFactory {
    public AldedexTournamentFactory(TeamPlaySession session) : base(session) { }

    protected override Tournament CreateNew(long objectID)
    {
        return new AldedexTournament(Session, objectID);
    }
}
