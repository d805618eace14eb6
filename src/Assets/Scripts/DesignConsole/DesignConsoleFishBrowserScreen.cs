/*
 * Browses the Fish entries of a FishDatabase under the Tacklebox title; opening one pushes a
 * screen for that fish, named after it.
 */
using Rebar.Util.DesignConsole;

public class DesignConsoleFishBrowserScreen : DesignConsoleConfigurationFileBrowserScreen<Fish>
{
	public DesignConsoleFishBrowserScreen(FishDatabase db) : base(db, "Tacklebox")
	{
	}

	private GameplayConfigurationConstants Consts
	{
		get { return GameplayConfigurationConstants.Instance; }
	}

	protected override void OpenItem(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		Fish fish = (Fish)parameters.Context;
		parameters.Displayer.PushScreen(new DesignConsoleTackleBoxFishScreen(fish.Name, fish));
	}
}
