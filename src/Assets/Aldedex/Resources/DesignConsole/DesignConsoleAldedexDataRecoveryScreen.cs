using System;
using System.Collections.Generic;

using Rebar;
using Rebar.Saving;
using Rebar.Util.DesignConsole;

public class DesignConsoleAldedexDataRecoveryScreen
    : DesignConsoleDataRecoveryScreen<MainData, SaveGame, GameData, MergedTransactionDataBase, AldedexPromoCodeRedeemer>
{
    private const String SupportTournamentPointsID = "support";

    /// <summary>
    /// Default constructor
    /// </summary>
    public DesignConsoleAldedexDataRecoveryScreen()
    {
    }

    #region Overrides

    protected override void AddRecoveryControls(List<DesignConsoleControl> controls)
    {
        AddDefaultCurrencyControls(controls);

        //--- Inventory ---//

        controls.Add(new DesignConsoleTextControl("Inventory"));
        controls.Add(new DesignConsoleButtonControl("Adjust Inventory", GotoInventory));

        //--- Player ---//

        controls.Add(new DesignConsoleTextControl("Player"));

        controls.Add(CreateIntTextField("Level",
            () => LoadedGame.GameData.Player.Level,
            level =>
            {
                LoadedGame.GameData.Player.LastLevelUpDisplayed = level;
                LoadedGame.GameData.Player.LastLevelUpAwarded = level;
                LoadedGame.GameData.Player.Raputation = RaputationCalculator.TotalRaputationForLevel(level);
            },
            int.MinValue, int.MaxValue));
        
        controls.Add(CreateIntTextField("Tournament Points",
            () => LoadedGame.GameData.Player.GetLakeTournamentPoints(),
            points =>
            {
                const String supportTournamentPointsID = SupportTournamentPointsID;

                // The way this currently works it will not fix any corruption in the support
                // points value, because it just takes the difference between them.
                // If the corruption is greater than the desired value, the desired value
                // will not be set because of the max value being int.MaxValue.

                LoadedGame.GameData.Player.LakeTournamentPoints.Remove( supportTournamentPointsID );

                var existingPoints = LoadedGame.GameData.Player.GetLakeTournamentPoints();
                var pointDifference = points - existingPoints;
                if ( 0 != pointDifference )
                {
                    LoadedGame.GameData.Player.LakeTournamentPoints[ supportTournamentPointsID ] = pointDifference;
                }
            },
            0, int.MaxValue));
    }

    protected override string GetRecoveryURLScheme()
    {
        return "csrapala://recovery?";
    }

    protected override SaveGame CreateSaveGame( MainData mainData )
    {
        return new SaveGame( mainData );
    }

    /// <summary>
    /// Creates a screen to browse the loaded <see cref="SaveGame"/>.
    /// </summary>
    /// <param name="saveGame">We need to be given this, because we can't know when it becomes valid.</param>
    protected override void GotoBrowseAllDataScreen( DesignConsoleButtonControl.ButtonClickParameters parameters, SaveGame saveGame )
    {
        parameters.Displayer.PushScreen( new DesignConsoleBrowseDataScreen( saveGame ) );
    }

    #endregion

    void GotoInventory(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen( new DesignConsoleBrowseInventoryDataScreen( LoadedGame ) );
    }
}
