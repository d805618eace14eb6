/*
 * Lists every TackleBox lake as a button in SortOrder order; clicking one pushes that lake's
 * editor, built with the same save game.
 */
using System.Linq;
using Rebar.Util.DesignConsole;

public class DesignConsoleBrowseLakeDataScreen : DesignConsoleScreen
{
	private SaveGame SaveGame;

	public DesignConsoleBrowseLakeDataScreen(SaveGame saveGame) : base("Lakes")
	{
		this.SaveGame = saveGame;
		foreach (Lake lake in TackleBox.Instance.Lakes.OrderBy(e => e.SortOrder))
		{
			AddButton(lake.Name, GotoLake, lake);
		}
	}

	private void GotoLake(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		// The lake arrives as the button's context object, set when its button was added.
		Lake lake = parameters.Context as Lake;
		parameters.Displayer.PushScreen(new DesignConsoleBrowseLakeScreen(this.SaveGame, lake));
	}
}
