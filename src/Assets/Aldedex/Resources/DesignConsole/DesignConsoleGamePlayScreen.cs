/*
 * Groups gameplay debug options: two buttons that push camera and fishing sub-screens, and toggles
 * bound to flags on the shared gameplay constants, each seeded with the flag's value at
 * construction.
 */
using Rebar.Util.DesignConsole;
using UnityEngine;

public class DesignConsoleGamePlayScreen : DesignConsoleScreen
{
    public DesignConsoleGamePlayScreen() : base("Game Play")
    {
        AddButton("Camera Controls", GotoCameraScreen);
        AddButton("Fishing", GotoFishingScreen);
        AddToggle("Hide 3D UI Elements", GameplayConfigurationConstants.Instance.HideFishing3DUI, (value) => GameplayConfigurationConstants.Instance.HideFishing3DUI = value);
        AddToggle("Hide Fish Weight", GameplayConfigurationConstants.Instance.HideFishWeight, (value) => GameplayConfigurationConstants.Instance.HideFishWeight = value);
        AddToggle("Allow access to beta lakes", GameplayConfigurationConstants.Instance.ShowBetaLakesInNonBeta, (value) => GameplayConfigurationConstants.Instance.ShowBetaLakesInNonBeta = value);
        // The chained assignment stores the same value in the config flag and in the current
        // save's team play session, so the save manager's current save game must exist when this
        // toggle changes.
        AddToggle("Use Test Team Play Server", GameplayConfigurationConstants.Instance.UseTestTeamPlayServer, (value) => AldedexSaveManager.Instance.CurrentSaveGame.TeamPlay.Session.UseTestDatabase = GameplayConfigurationConstants.Instance.UseTestTeamPlayServer = value);
    }


	private LakeController LakeController
	{
		get { return GameObject.Find ( "Lake Controller" ).GetComponent<LakeController> (); }
	}

    void GotoCameraScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
		parameters.Displayer.PushScreen( new DesignConsoleCameraControlsScreen() );
	}

    void GotoFishingScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleGamePlayFishingScreen());
    }
}
