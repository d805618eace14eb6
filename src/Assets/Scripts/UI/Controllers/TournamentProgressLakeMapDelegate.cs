/*
 * Answers tournament progress events on the lake map. Finishing ends the outing, records the end
 * for tutorials and analytics, then loads the globe map. Keep fishing only hides the progress
 * panel.
 */
using Rebar;

public class TournamentProgressLakeMapDelegate : TournamentProgressControllerDelegate
{
	public LakeMapController LakeMap;

	public override void ProgressControllerEnabled()
	{
	}

	public override void FinishedTournament()
	{
		Game.EndOuting();

		LakeMap.SaveGame.Tutorials.EndGame(Game);

		AnalyticsEvents.EndGame(Game);

		LakeMap.GotoScene("GlobeMap", "GlobeMapSceneLoaded", GlobeMapController.Settings(Game.Lake, Game.Tournament));
	}

	public override void KeepFishing()
	{
		LakeMap.TournamentProgress.gameObject.SetActive(false);
	}

	public override TournamentGame Game
	{
		get
		{
			return LakeMap.InProgressTournamentGame;
		}
	}

	public override void TimeAdded()
	{
	}
}
