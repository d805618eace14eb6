/*
 * Builds the root debug console menu: the constructor adds shared sections and a series of
 * buttons, each of which pushes a sub-screen onto the displayer passed with the click. Most
 * handlers just construct a screen, while the URL and reachability screens are assembled inline
 * with closures over local or singleton state. The final group depends on the scene controllers
 * present at runtime, so its visibility and its target are found by searching the loaded
 * SceneController objects rather than being stored anywhere.
 */
using Rebar;
using Rebar.Saving;
using Rebar.Util;
using Rebar.Util.DesignConsole;
using System;
using System.Linq;
using UnityEngine;

public class DesignConsoleAldedexScreen : DesignConsoleMainScreen
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public DesignConsoleAldedexScreen()
    {
        AddGraphics();
        AddLogging();
        AddFonts();
        AddFiles();
        AddRemoteContentCache();
        AddButton("Data Recovery", GotoDataRecoveryScreen);
        AddButton("Override Internet Reachability", GotoInternetReachabilityScreen);
        // User-login/email-auth/cloud/etc controls.
        AddCognito<MainData, SaveGame, GameData, MergedTransactionDataBase, AldedexPromoCodeRedeemer>( AldedexSaveManager.Instance );
        AddButton("Volume", GotoAudioScreen);
        AddButton("Time", GotoTimeScreen);
        AddButton("Game Services", GotoGameServicesScreen);
        AddButton("Game Play", GotoGamePlayScreen);
        AddButton("User Data", GotoUserDataScreen);
        AddButton("TackleBox", GotoTackleBoxScreen);
        AddButton("Everyplay", GotoEveryplayScreen);
        AddButton("Simulate URL", GotoURLScreen);
        // Scene-specific controls.
        // (This must always be the last control added!)
        var gotoCurrentSceneScreen = new DesignConsoleButtonControl( "Current Scene Controls", GotoCurrentSceneScreen );
        // The group receives the predicate itself rather than its result, and the button handler
        // repeats the same HasDesignScreen search, so both reflect whichever scene controllers
        // exist at the moment they run.
        AddGroup( CurrentSceneHasSettings, gotoCurrentSceneScreen );
    }

    void GotoAudioScreen( DesignConsoleButtonControl.ButtonClickParameters parameters )
    {
        parameters.Displayer.PushScreen( new DesignConsoleAudioScreen() );
    }

    void GotoTimeScreen( DesignConsoleButtonControl.ButtonClickParameters parameters )
    {
        parameters.Displayer.PushScreen( new DesignConsoleTimeScreen() );
    }

    void GotoGameServicesScreen( DesignConsoleButtonControl.ButtonClickParameters parameters )
    {
        parameters.Displayer.PushScreen(new DesignConsoleGameServicesScreen(AldedexSaveManager.Instance.CurrentSaveGame) );
    }
    
    void GotoGamePlayScreen( DesignConsoleButtonControl.ButtonClickParameters parameters )
    {
        parameters.Displayer.PushScreen( new DesignConsoleGamePlayScreen() );
    }

    void GotoUserDataScreen( DesignConsoleButtonControl.ButtonClickParameters parameters )
    {
        parameters.Displayer.PushScreen( new DesignConsoleUserDataScreen() );
    }

    void GotoTackleBoxScreen( DesignConsoleButtonControl.ButtonClickParameters parameters )
    {
        parameters.Displayer.PushScreen( new DesignConsoleTackleboxScreen() );
    }

    void GotoEveryplayScreen( DesignConsoleButtonControl.ButtonClickParameters parameters )
    {
        parameters.Displayer.PushScreen(new DesignConsoleEveryplayScreen());
    }

    void GotoCurrentSceneScreen( DesignConsoleButtonControl.ButtonClickParameters parameters )
    {
        // First picks the earliest match in FindObjectsOfType order and throws if no controller
        // has a design screen; the screen it creates can still be null, which is why the push
        // below is guarded.
        var sceneControllers = UnityEngine.Object.FindObjectsOfType<SceneController>();
        var designScreen =
            sceneControllers.First( controller => controller.HasDesignScreen )
            .CreateDesignConsoleScreen();
        if ( null != designScreen )
        {
            parameters.Displayer.PushScreen( designScreen );
        }
    }
    
    void GotoURLScreen( DesignConsoleButtonControl.ButtonClickParameters parameters )
    {
        var urlScreen = new DesignConsoleScreen("Simulate URL");
        var url = "csrapala://";
        // The text field writes into the captured local url, so the button below sends whatever
        // was last typed, starting from the prefilled scheme prefix.
        urlScreen.AddTextField( null, url, value => url = value);
        urlScreen.AddButton(
            "Simulate Opening URL",
            () =>
            {
                Aragog.Instance.SimulateHandleURL(url);
                // Closes the URL screen after the simulated open, returning to this menu.
                parameters.Displayer.PopScreen();
            });
        parameters.Displayer.PushScreen( urlScreen );
    }

    void GotoInternetReachabilityScreen( DesignConsoleButtonControl.ButtonClickParameters parameters )
    {
        var reachabilityScreen = new DesignConsoleScreen("Override Internet Reachability");
        // The grid starts from the current override; the second callback clears it by setting the
        // override back to null.
        reachabilityScreen.AddEnumSelectionGrid(
            "Internet Reachability",
            GameplayConfigurationConstants.Instance.OverrideReachability,
            value =>
            {
                GameplayConfigurationConstants.Instance.OverrideReachability = value;
            },
            () =>
            {
                GameplayConfigurationConstants.Instance.OverrideReachability = null;
            } );
        parameters.Displayer.PushScreen( reachabilityScreen );
    }

    void GotoDataRecoveryScreen( DesignConsoleButtonControl.ButtonClickParameters parameters )
    {
        parameters.Displayer.PushScreen( new DesignConsoleAldedexDataRecoveryScreen() );
    }

    /// <summary>
    /// Runs a full scene search on each call, so its cost grows with the number of SceneController
    /// objects.
    /// </summary>
    bool CurrentSceneHasSettings()
    {
        var sceneControllers = UnityEngine.Object.FindObjectsOfType<SceneController>();
        return sceneControllers.Any( controller => controller.HasDesignScreen );
    }
}
