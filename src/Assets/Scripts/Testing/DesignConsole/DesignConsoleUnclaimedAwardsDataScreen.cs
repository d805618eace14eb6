/*
 * Debug screen that lists unclaimed awards, clears them, and adds one award for each challenge
 * that is not an achievement challenge. Its controls are built once in the constructor, so after
 * each change it pops itself and pushes a new copy to show the updated list.
 */
using Rebar.Util.DesignConsole;

public class DesignConsoleUnclaimedAwardsDataScreen : DesignConsoleScreen
{
	public DesignConsoleUnclaimedAwardsDataScreen(SaveGame saveGame)
		: base("Unclaimed Awards")
	{
		AddText("<b>Current Unclaimed Awards</b>");
		AddButton("Clear Unclaimed Awards", delegate(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			saveGame.GameData.UnclaimedAwards.Clear();
			parameters.Displayer.PopScreen();
			parameters.Displayer.PushScreen(new DesignConsoleUnclaimedAwardsDataScreen(saveGame));
		}, null);
		// The list reflects the awards present when this screen was constructed.
		foreach (UnclaimedAwardData award in saveGame.GameData.UnclaimedAwards)
		{
			AddText(award.ToString());
		}
		AddText("<b>Complete Challenge</b>");
		foreach (Challenge challenge in TackleBox.Instance.Challenges)
		{
			AchievementChallenge achievementChallenge = challenge as AchievementChallenge;
			// Achievement challenges get no button.
			if (achievementChallenge != null)
			{
				continue;
			}
			// Local copy that each click delegate captures.
			Challenge c = challenge;
			// Fits the label into about 40 characters as name plus " (goal)": a 30-character name
			// leaves 10, so a 15-character goal is cut to 7 plus "...".
			int remainingLength = 40 - c.Name.Length;
			string text;
			if (remainingLength < 6)
			{
				text = c.Name.Substring(0, System.Math.Min(40, c.Name.Length));
			}
			else
			{
				string challengeText = c.GetGoalText(null, saveGame);
				if (challengeText.Length > remainingLength)
				{
					challengeText = challengeText.Substring(0, remainingLength - 3) + "...";
				}
				text = c.Name + " (" + challengeText + ")";
			}
			AddButton(text, delegate(DesignConsoleButtonControl.ButtonClickParameters parameters)
			{
				// The award is stamped with local time.
				saveGame.GameData.UnclaimedAwards.Add(new UnclaimedAwardData(c, System.DateTime.Now));
				parameters.Displayer.PopScreen();
				parameters.Displayer.PushScreen(new DesignConsoleUnclaimedAwardsDataScreen(saveGame));
			}, null);
		}
	}
}
