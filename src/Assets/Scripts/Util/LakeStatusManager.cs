/*
 * Keeps lake and location unlock status and secret hotspot dates in SaveGame.GameData.Lakes.
 * UnlockLocations moves Locked entries to New and posts LakeUnlockedNotification, and
 * FinishedFishing later marks the fished location and lake Available. Owning the "unlockall" item
 * makes the status queries report Available and counts every hotspot as discovered. Hotspot state
 * is judged against the game's reference date.
 */
using Rebar;
using Rebar.Util;
using System;
using System.Collections.Generic;

public class LakeStatusManager {
	public static string LakeUnlockedNotification = "LakeUnlocked";
	public static string LakeKey = "lake";

	private SaveGame SaveGame;

	public LakeStatusManager(SaveGame saveGame) {
		this.SaveGame = saveGame;
	}


	/// <summary>
	/// Marks both the location and its parent lake Available, replacing any New status.
	/// </summary>
	public void FinishedFishing(Game game) {
		var lakeData = SaveGame.GameData.Lakes;
		lakeData.SetStatus(game.Location.ID, LakeData.LocationStatus.Available);
		lakeData.SetStatus(game.Lake.ID, LakeData.LocationStatus.Available);
	}

	/// <summary>
	/// Status is checked before it is changed, so a lake shared by several newly unlocked locations
	/// posts its notification once, and repeating the call with the same level posts nothing.
	/// </summary>
	public void UnlockLocations(int level) {
		var lakeData = SaveGame.GameData.Lakes;
		foreach(LakeLocation location in TackleBox.Instance.LakeLocations.GetAllUnlocked(level)) {
			if(lakeData.GetStatus(location.ID) == LakeData.LocationStatus.Locked) {
				lakeData.SetStatus(location.ID, LakeData.LocationStatus.New);
			}

			if(lakeData.GetStatus(location.Lake.ID) == LakeData.LocationStatus.Locked) {
				lakeData.SetStatus(location.Lake.ID, LakeData.LocationStatus.New);

				NotificationCenter.DefaultCenter.PostNotification
					(
						LakeUnlockedNotification,
						this, 
						new Dictionary<string, object> {
							{ LakeKey, location.Lake }
						}
					);
			}
		}
	}


	#region Queries
	
	
	/// <summary>
	/// Only the license expiry is checked here; "unlockall" has no effect.
	/// </summary>
	public bool HasLicenseForLake(Lake lake) {
		return !lake.License.IsExpired(this.SaveGame);
	}

	public LakeData.LocationStatus GetLakeStatus(Lake lake) {
		return SaveGame.Inventory.OwnAny("unlockall")
			? LakeData.LocationStatus.Available
				: SaveGame.GameData.Lakes.GetStatus(lake.ID);
	}
	
	public LakeData.LocationStatus GetLocationStatus(LakeLocation location) {
		return SaveGame.Inventory.OwnAny("unlockall")
			? LakeData.LocationStatus.Available
				: SaveGame.GameData.Lakes.GetStatus(location.ID);
	}
	

	#endregion

	#region Secret Hotspots

	/// <summary>
	/// Records the discovery under the game's reference date, skipped when it already counts as
	/// discovered.
	/// </summary>
	public void DiscoverSecretHotspot(Game game) {
		if(!HasDiscoveredSecretHotspot(game))
			SaveGame.GameData.Lakes.SetHotSpotDiscovery(game.Location.ID, game.ReferenceTime.Date);
	}
	
	/// <summary>
	/// Counts as discovered while the expiration date is on or after the reference date.
	/// </summary>
	public bool HasDiscoveredSecretHotspot(Game game) {
		return SaveGame.Inventory.OwnAny("unlockall")
			|| SaveGame.GameData.Lakes.GetHotSpotExpirationDate(game.Location.ID) >= game.ReferenceTime.Date;
	}
		
		
	/// <summary>
	/// True when an expiration date is stored and has lapsed, e.g. expiring yesterday gives true,
	/// expiring today gives false.
	/// </summary>
	public bool SecretHotspotNeedsResolution (Game game) {
		var expirationDate = SaveGame.GameData.Lakes.GetHotSpotExpirationDate(game.Location.ID);
		return expirationDate > DateTime.MinValue && expirationDate < game.ReferenceTime.Date;
	}
	
	/// <summary>
	/// A refresh moves the expiration to the reference date; otherwise the discovery is removed.
	/// </summary>
	public void ResolveSecretHotspot(Game game, bool refreshed) {
		if(refreshed) {
			SaveGame.GameData.Lakes.SetHotSpotExpirationDate(game.Location.ID, game.ReferenceTime.Date);
		} else {
			SaveGame.GameData.Lakes.UnsetHotSpotDiscovery(game.Location.ID);
		}
	}
	
	/// <summary>
	/// When the hotspot expires today the stored discovery date is returned, else the reference
	/// date.
	/// </summary>
	public DateTime GetDateForSecretHotspot(Game game) {
		if(SaveGame.GameData.Lakes.GetHotSpotExpirationDate(game.Location.ID) == game.ReferenceTime.Date)
			return SaveGame.GameData.Lakes.GetHotSpotDiscoveryDate(game.Location.ID);
		else
			return game.ReferenceTime.Date;
	}

	#endregion
}
