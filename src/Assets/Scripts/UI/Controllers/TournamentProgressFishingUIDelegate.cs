/*
 * Answers tournament progress events while fishing: it shows the HUD, returns to the map when the
 * tournament ends, resumes fishing through an input message and refreshes the timer after time is
 * added.
 */
using Rebar;

public class TournamentProgressFishingUIDelegate : TournamentProgressControllerDelegate
{
	public LakeController Lake;

	public override void ProgressControllerEnabled()
	{
		Lake.HUD.gameObject.SetActive(true);
	}

	public override void FinishedTournament()
	{
		Lake.ReturnToMap(true);
	}

	public override void KeepFishing()
	{
		Lake.Input.SendMessage("KeepFishing");
	}

	public override void TimeAdded()
	{
		Lake.Status.Timer.TimeAdded();
	}

	public override TournamentGame Game
	{
		get
		{
			return (TournamentGame)Lake.Game;
		}
	}
}
