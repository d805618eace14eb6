/*
 * Debug console screen for user data. Its buttons push a browse screen for the current save game,
 * push a Tapjoy data screen, or erase all PlayerPrefs.
 */
using Rebar.Util.DesignConsole;
using UnityEngine;

public class DesignConsoleUserDataScreen : DesignConsoleScreen
{
	public DesignConsoleUserDataScreen()
		: base("User Data")
	{
		AddButton("Browse Data", GotoBrowseDataScreen);
		AddButton("Tapjoy Data", GotoTapjoyDataScreen);
		AddButton("Clear Preferences", ClearPreferences);
	}

	private void GotoBrowseDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		// The current save game is read at click time.
		parameters.Displayer.PushScreen(new DesignConsoleBrowseDataScreen(AldedexSaveManager.Instance.CurrentSaveGame));
	}

	private void GotoTapjoyDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		parameters.Displayer.PushScreen(new DesignConsoleTapjoyDataScreen());
	}

	private void ClearPreferences(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		// Removes every key, including the save slot key that GameplayConfigurationConstants
		// reads, then pops this screen.
		PlayerPrefs.DeleteAll();
		parameters.Displayer.PopScreen();
	}
}
