/*
 * Top-level data browser: four buttons each push a screen for one part of the save, either a
 * dedicated screen class or a text screen built on the spot.
 */
using Rebar;
using Rebar.Saving;
using Rebar.Util.DesignConsole;

public class DesignConsoleBrowseDataScreen : DesignConsoleScreen
{
	private SaveGame SaveGame;

	public DesignConsoleBrowseDataScreen(SaveGame saveGame) : base("Browse Data")
	{
		this.SaveGame = saveGame;
        
		// Each handler gets the displayer through its click parameters and pushes the next screen
		// onto it.
		AddButton("Game Data", GotoGameDataScreen);
		AddButton("Preferences Data", GotoPreferencesDataScreen);
		AddButton("Identities Data", GotoIdentitiesDataScreen);
		AddButton("Merged Transaction Data", GotoMergedTransactionDataScreen);
	}

	private void GotoGameDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		parameters.Displayer.PushScreen(new DesignConsoleBrowseGameDataScreen(SaveGame));
	}

	private void GotoPreferencesDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		parameters.Displayer.PushScreen(new DesignConsoleBrowsePreferencesDataScreen(SaveGame));
	}

	private void GotoIdentitiesDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		var screen = new DesignConsoleScreen("Identities Data");
		// Without an identity, the screen shows a single placeholder line instead of the three
		// fields.
		if (SaveGame.Identity != null)
		{
			screen.AddText("Provider: " + SaveGame.Identity.Provider, false);
			screen.AddText("Name: " + SaveGame.Identity.IdentityName, false);
			screen.AddText("ID: " + SaveGame.Identity.ID, false);
		}
		else
		{
			screen.AddText("No Identity", false);
		}

		parameters.Displayer.PushScreen(screen);
	}

	private void GotoMergedTransactionDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		var screen = new DesignConsoleScreen("Merged Transaction Data");
		// The text is the string built when the button was clicked, so it does not change after
		// clearing until the screen is opened again.
		screen.AddText(SaveGame.Transactions.ToString(), false);
		screen.AddButton("Clear Transactions", () =>
		{
			SaveGame.Transactions.ClearTransactions(SaveGame);
		});
		parameters.Displayer.PushScreen(screen);
	}
}
