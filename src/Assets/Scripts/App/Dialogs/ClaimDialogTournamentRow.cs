/*
 * A claim row for tournaments, looked up either by ID from the session's cached tournaments or
 * from an award. Unlike the base row, it shows the claim button only when award contents are found
 * and claims with the tournament passed along.
 */
using UnityEngine;
using Rebar.Saving;

public class ClaimDialogTournamentRow : ClaimDialogRow
{
    public AldedexTournament Tournament { get; private set; }

    public GameObject Setup(SaveGame saveGame, long tournamentID)
    {
        Setup(saveGame);
        Award = null;
        // A cache miss leaves Tournament null, blank texts and the row hidden.
        Tournament = (AldedexTournament)saveGame.TeamPlay.Session.TournamentFactory.GetCached(tournamentID);
        Title.text = Tournament != null ? Tournament.Title : string.Empty;
        Description.text = Tournament != null ? Tournament.Condition : string.Empty;
        Reward.text = string.Empty;
        ClaimButton.gameObject.SetActive(false);
        gameObject.SetActive(Tournament != null);
        return gameObject;
    }

    public override GameObject Setup(SaveGame saveGame, UnclaimedAwardData award)
    {
        Setup(saveGame);
        Award = award;
        Tournament = award.GetTournament(saveGame);
        Title.text = Tournament != null ? Tournament.Title : string.Empty;
        Description.text = Tournament != null ? Tournament.Condition : string.Empty;
        var contents = saveGame.UnclaimedAwards.GetAward(award, Tournament);
        Reward.text = contents != null ? contents.GetList(" ") : string.Empty;
        // With no contents found there is nothing to claim, so the button stays hidden.
        ClaimButton.gameObject.SetActive(contents != null);
        gameObject.SetActive(true);
        return gameObject;
    }

    protected override AwardData ClaimAward()
    {
        return SaveGame.UnclaimedAwards.Claim(Award, Tournament);
    }
}
