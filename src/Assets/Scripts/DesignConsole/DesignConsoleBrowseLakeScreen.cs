/*
 * Builds an editor for one lake's save data. It shows a status grid for the lake itself, then a
 * status grid and a secret-hotspot toggle for each of its locations, and a field for tournament
 * points. Every control writes straight into the LakeData or PlayerData held by the given save.
 */
using Rebar.Util;
using Rebar.Util.DesignConsole;

public class DesignConsoleBrowseLakeScreen : DesignConsoleScreen
{
	public DesignConsoleBrowseLakeScreen(SaveGame saveGame, Lake lake) : base(lake.Name)
	{
		LakeData data = saveGame.GameData.Lakes;
		AddEnumSelectionGrid<LakeData.LocationStatus>("Current Status", data.GetStatus(lake.ID),
			(LakeData.LocationStatus newStatus) => data.SetStatus(lake.ID, newStatus), -1);

		AddText("<b>Location Status</b>", false);
		foreach (LakeLocation location in lake.GetLocations())
		{
			// Copies the loop variable so that each lambda captures its own location.
			LakeLocation thisLocation = location;
			AddEnumSelectionGrid<LakeData.LocationStatus>(thisLocation.Name, data.GetStatus(thisLocation.ID),
				(LakeData.LocationStatus newStatus) => data.SetStatus(thisLocation.ID, newStatus), -1);
			AddToggle("Discovered Secret Hotspot", data.GetHotSpotExpirationDate(thisLocation.ID) == GameTime.Now.Date, (bool value) =>
			{
				if (value)
				{
					data.SetHotSpotDiscovery(thisLocation.ID, GameTime.Now.Date);
				}
				else
				{
					data.UnsetHotSpotDiscovery(thisLocation.ID);
				}
			});
		}

		AddIntTextField("Tournament Points",
			() => saveGame.GameData.Player.GetLakeTournamentPoints(lake.ID),
			(int value) => saveGame.GameData.Player.LakeTournamentPoints[lake.ID] = (SecureValue)value,
			0, int.MaxValue);
	}
}
