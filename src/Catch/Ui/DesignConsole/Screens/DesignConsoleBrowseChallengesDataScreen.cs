/*
 * Shows the saved challenges dictionary with a reset button per entry. It also adds one button per
 * lake location, which opens a screen for choosing a new active challenge there.
 */
using System.Collections.Generic;
using Rebar.Util.DesignConsole;

public class DesignConsoleBrowseChallengesDataScreen : DesignConsoleScreen
{
	private Dictionary<string, ChallengeData> Challenges;
	private SaveGame SaveGame;

	public DesignConsoleBrowseChallengesDataScreen(SaveGame saveGame) : base("Active Challenges By Location")
	{
		this.SaveGame = saveGame;
		// Holds a reference to the save's own dictionary, so resets remove entries from the save
		// data itself.
		Challenges = saveGame.GameData.Challenges;

		foreach (var location in TackleBox.Instance.LakeLocations)
		{
		    AddButton(location.ID, ShowLocationChallenges, location);
		}
	}

	public override void OnGUI(DesignConsoleDisplayer displayer)
	{
		base.OnGUI(displayer);

		// The removal waits until the loop ends because changing a Dictionary while enumerating it
		// throws. Only one key is kept, so at most one entry is removed per call.
		string toReset = null;
        foreach (var challenge in Challenges)
        {
            DesignConsoleTextControl.DisplayOnce(challenge.Key, challenge.Value.ToString());
            if (DesignConsoleButtonControl.DisplayOnce("Reset"))
            {
                toReset = challenge.Key;
            }
        }

        if (toReset != null)
        {
            Challenges.Remove(toReset);
        }
	}

	private void ShowLocationChallenges(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		var location = parameters.Context as LakeLocation;
        var challengesScreen = new DesignConsoleScreen(location.ID);
        challengesScreen.AddText("<b>Choose New Challenge</b>", false);
        foreach (var challenge in TackleBox.Instance.Challenges.GetValidChallenges(location, SaveGame, null))
        {
            // Picking a challenge makes it active for this location and pops back to the previous
            // screen.
            challengesScreen.AddButton(challenge.ID, (DesignConsoleButtonControl.ButtonClickParameters challengeParameters) =>
                {
                    SaveGame.Challenges.SetActiveChallenge(location, challenge);
                    challengeParameters.Displayer.PopScreen(); 
                }, null);
            challengesScreen.AddText(challenge.GetGoalText(null, SaveGame), false);
        }
        parameters.Displayer.PushScreen(challengesScreen);
    }
}
