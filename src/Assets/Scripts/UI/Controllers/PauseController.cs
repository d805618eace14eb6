/*
 * Fills the pause screen when it is enabled. The lure pattern shows unless the game was paused
 * mid-fight, and the panel shows the challenge or tournament objective; other game types hide that
 * panel. Resume unpauses through the paused phase, and Leave leaves the lake.
 */
using UnityEngine;
using Rebar;

public class PauseController : MonoBehaviour
{
	public LakeController Lake;

	public ChallengeDisplayer Challenge;

	public LurePatternDisplayer Pattern;

	void OnEnable()
	{
		if (Lake.Input.PreviousPhase is FightingPhase)
		{
			Pattern.gameObject.SetActive(false);
		}
		else
		{
			Pattern.gameObject.SetActive(true);
			Pattern.SetLure(Lake.SaveGame, Lake.Game.Player.SelectedLure);
		}

		if (Lake.Game is SoloGame)
		{
			var soloGame = (SoloGame)Lake.Game;

			Challenge.SetChallengeLocation(soloGame.Location, soloGame.CurrentChallenge, soloGame.SaveGame);

			// Opening the pause screen marks the solo challenge as seen, the same as the loadout
			// screen does.
			soloGame.ChallengeSeen = true;
		}
		else if (Lake.Game is TournamentGame)
		{
			var tournamentGame = (TournamentGame)Lake.Game;
			Challenge.SetActiveTournament(tournamentGame.Tournament);
		}
		else
		{
			Challenge.gameObject.SetActive(false);
		}
	}

	public void Resume()
	{
		Lake.Input.GetComponent<PausedPhase>().Unpause();
	}

	public void Leave()
	{
		Lake.Leave();
	}
}
