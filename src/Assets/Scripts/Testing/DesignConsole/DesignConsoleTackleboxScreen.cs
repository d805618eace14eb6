/*
 * Design console screen for the TackleBox configuration. The base screen loads the file through
 * Loader and calls Reinitialize to rebuild the data, and this class adds one browse button for
 * each database. Fish get their own browser screen instead of the generic database browser.
 */
using UnityEngine;
using Rebar.Config;
using Rebar.Util.DesignConsole;

/// <summary>
/// A <see cref="DesignConsoleConfigurationFileScreen"/> that drills down all the sub-screens for each database in the
/// <see cref="TackleBox"/>. 
/// </summary>
public class DesignConsoleTackleboxScreen : DesignConsoleConfigurationFileScreen<TackleBox>
{
	public DesignConsoleTackleboxScreen()
		: base("Tacklebox")
	{
	}

	protected override void Reinitialize()
	{
		TackleBox.Reinitialize();
	}

	/// <summary>
	/// Gives the base screen the loader it uses for the TackleBox configuration file.
	/// </summary>
	protected override ConfigurationFileLoader<TackleBox> Loader { get { return TackleBox.TackleBoxLoader; } }

	protected override void AddBrowseDatabaseButtons()
	{
		// Each button browses one collection of the current TackleBox instance.
		AddBrowseDatabaseButton<Lake>("Browse Lakes", TackleBox.Instance.Lakes);
		AddBrowseDatabaseButton<LakeLocation>("Browse Lake Locations", TackleBox.Instance.LakeLocations);

		AddButton("Browse Fish", delegate (DesignConsoleButtonControl.ButtonClickParameters p)
		{
			// The fish list is read when the button is clicked, not when the screen is built.
			p.Displayer.PushScreen(new DesignConsoleFishBrowserScreen(TackleBox.Instance.Fish));
		}, null);

		AddBrowseDatabaseButton<InventoryItem>("Browse Inventory", TackleBox.Instance.Inventory);
		AddBrowseDatabaseButton<ExpirableItem>("Browse Expirables", TackleBox.Instance.Expirables);
		AddBrowseDatabaseButton<Challenge>("Browse Challenges", TackleBox.Instance.Challenges);
	}
}
