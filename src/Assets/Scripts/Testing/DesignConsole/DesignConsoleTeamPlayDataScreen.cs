using Rebar.Util.DesignConsole;

/// <summary>
/// Display and controls for team play data.
/// Mainly used to pay entry fees, enter tournaments and submit entries.
/// </summary>
public class DesignConsoleTeamPlayDataScreen : DesignConsoleScreen {

	private SaveGame SaveGame;

	public DesignConsoleTeamPlayDataScreen(SaveGame saveGame) : base("Team Play") {
		SaveGame = saveGame;

		foreach (var tournamentID in saveGame.GameData.TeamPlay.Tournaments) {
			var localTournamentID = tournamentID;
			AddButton(localTournamentID.ToString(), GotoTournamentInfoScreen, localTournamentID);
		}

		int tournamentNumber = 0;
		AddTextField("Tournament ID", "0", (string value) => {
			int.TryParse(value, out tournamentNumber);
		});
		AddButton("Join Tournament", (DesignConsoleButtonControl.ButtonClickParameters parameters) => {
			SaveGame.GameData.TeamPlay.PayEntryFee(tournamentNumber);
		});
	}

	// Controls for a single tournament.
	// Can pay entry fee, enter the tournament and submit an entry.
	private void GotoTournamentInfoScreen(DesignConsoleButtonControl.ButtonClickParameters parameters) {
		long tournamentID = (long)parameters.Context;

		DesignConsoleScreen screen = new DesignConsoleScreen("Tournament " + tournamentID);

		var teamPlayData = SaveGame.GameData.TeamPlay;

		screen.AddText("Number of entries: " + teamPlayData.GetNumberOfEntriesInTournament(tournamentID));

		screen.AddButton("Pay Entry Fee", delegate () {
			teamPlayData.PayEntryFee(tournamentID);
		});

		screen.AddGroup(delegate () {
			return teamPlayData.PaidForTournament(tournamentID);
		},
		new DesignConsoleButtonControl(
			"Enter Tournament",
			delegate () {
				teamPlayData.StartTournamentGame(tournamentID);
			}
		),
		new DesignConsoleButtonControl(
			"Submit Entry",
			delegate () {
				teamPlayData.ScoreSubmitted(tournamentID);
			}
		)
		);

		parameters.Displayer.PushScreen(screen);
	}
}
