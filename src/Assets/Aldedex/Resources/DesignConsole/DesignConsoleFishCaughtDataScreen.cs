/*
 * Offers buttons and a toggle that edit the fish data of the save game passed in, acting directly
 * on that object when clicked.
 */
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Util.DesignConsole;

public class DesignConsoleFishCaughtDataScreen : DesignConsoleScreen
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public DesignConsoleFishCaughtDataScreen(SaveGame saveGame)
        : base("Lake List")
    {
        
        // Sets every recent catch to midnight of the local date one day back; .Date drops the
        // time, so a click at 15:30 gives 00:00 of the previous day.
        AddButton("Set Lake 'Yesterday'", () => saveGame.GameData.Fish.RecentCatches.ForEach(e => e.DateCaught = DateTime.Now.AddDays(-1).Date));
        AddButton("Set Lake 'Two Days Ago'", () => saveGame.GameData.Fish.RecentCatches.ForEach(e => e.DateCaught = DateTime.Now.AddDays(-2).Date));
        AddToggle("Old Fish Unlocked", saveGame.GameData.Fish.UnlockedOldFish, value => saveGame.GameData.Fish.UnlockedOldFish = value);
        AddButton("Clear List of Unique Fish Seen", () => saveGame.GameData.Fish.InterestingFish.Clear());
    }

    private GameplayConfigurationConstants Consts
    {
        get { return GameplayConfigurationConstants.Instance; }
    }
}
