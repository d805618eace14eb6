/*
 * A debug console screen that lists the sections of a save game as buttons. Each button builds a
 * dedicated browsing screen from the SaveGame given here and pushes it onto the displayer carried
 * in that click's parameters. The last button instead builds an ad hoc screen showing all of the
 * game data serialized to formatted JSON.
 */
using Rebar;
using Rebar.Saving;
using Rebar.Util.DesignConsole;

public class DesignConsoleBrowseGameDataScreen : DesignConsoleScreen
{
	/// <summary>
	/// Passed unchanged to every sub-screen's constructor.
	/// </summary>
	private SaveGame SaveGame;

	public DesignConsoleBrowseGameDataScreen(SaveGame saveGame) : base("Game Data")
	{
		this.SaveGame = saveGame;
        
		// Each label is wired to a handler below, which receives the click parameters, and their
		// Displayer is the console to push onto.
		AddButton("Lakes Data", GotoLakeStatusScreen);
		AddButton("Player Data", GotoPlayerDataScreen);
        AddButton("Challenges Data", GotoChallengesDataScreen);
		AddButton("Currency Data", GotoCurrencyDataScreen);
		AddButton("Inventory Data", GotoInventoryDataScreen);
        AddButton("Expirables Data", GotoExpirablesDataScreen);
        AddButton("Caught Fish/Daily Catch Data", GotoCaughtFishDataScreen);
		AddButton("Unclaimed Awards Data", GotoUnclaimedAwardsScreen);
		AddButton("Team Play Data", GotoTeamPlayScreen);
		AddButton("Show JSON Data", ShowEncodedData);
	}

	private void GotoLakeStatusScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		parameters.Displayer.PushScreen(new DesignConsoleBrowseLakeDataScreen(SaveGame));
	}

	private void GotoPlayerDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		parameters.Displayer.PushScreen(new DesignConsoleBrowsePlayerDataScreen(SaveGame));
	}
    
    private void GotoChallengesDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleBrowseChallengesDataScreen(SaveGame));
    }
    
	private void GotoCurrencyDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		parameters.Displayer.PushScreen(new DesignConsoleBrowseCurrencyDataScreen(SaveGame));
	}

	private void GotoInventoryDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		parameters.Displayer.PushScreen(new DesignConsoleBrowseInventoryDataScreen(SaveGame));
	}
    
    private void GotoExpirablesDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleBrowseExpirablesDataScreen(SaveGame));
    }
    
    private void GotoCaughtFishDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
        parameters.Displayer.PushScreen(new DesignConsoleFishCaughtDataScreen(SaveGame));
    }

	private void GotoUnclaimedAwardsScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		parameters.Displayer.PushScreen(new DesignConsoleUnclaimedAwardsDataScreen(SaveGame));
	}

	private void GotoTeamPlayScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		parameters.Displayer.PushScreen(new DesignConsoleTeamPlayDataScreen(SaveGame));
	}

	private void ShowEncodedData(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		// A new screen is built on each click, so the text is never reused between views.
		var screen = new DesignConsoleScreen();
		// Serialized on every click, so it shows GameData as it is at that moment. Any tabs in the
		// pretty-printed text become four spaces each.
		screen.AddText(Prime31.JsonFormatter.prettyPrint(ReflectionSerializer.SerializeToJSON(SaveGame.GameData)).Replace("\t", "    "), true);
		parameters.Displayer.PushScreen(screen);
	}
}
