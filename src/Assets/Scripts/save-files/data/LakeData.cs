/*
 * Serializable per-lake save data: each location's unlock status and, for hot spots, a discovery
 * date and an expiration date per location. Missing entries read as defaults, Locked for status
 * and DateTime.MinValue for dates, so only non-default state is stored.
 */
using System;
using System.Collections.Generic;

using Rebar.Saving;

[Serializable]
public class LakeData : ReflectionSerializable
{
	public enum LocationStatus
	{
		Locked,
		New,
		Available,
	}

	private Dictionary<string, LocationStatus> statuses = new Dictionary<string, LocationStatus>();

	private Dictionary<string, DateTime> hotSpotDiscoveryDates = new Dictionary<string, DateTime>();

	private Dictionary<string, DateTime> hotSpotExpirationDates = new Dictionary<string, DateTime>();

	public LocationStatus GetStatus(string id)
	{
		LocationStatus status;
		return this.statuses.TryGetValue(id, out status) ? status : LocationStatus.Locked;
	}

	/// <summary>
	/// Setting Locked removes the entry instead of storing it, and reads of a missing id return
	/// Locked again.
	/// </summary>
	public void SetStatus(string id, LocationStatus status)
	{
		if (status == LocationStatus.Locked)
			this.statuses.Remove(id);
		else
			this.statuses[id] = status;
	}

	/// <summary>
	/// Sets both dates to the discovery date, overwriting any expiration date set earlier.
	/// SetHotSpotExpirationDate must therefore come after this call for its date to remain.
	/// </summary>
	public void SetHotSpotDiscovery(string locationID, DateTime date)
	{
		this.hotSpotDiscoveryDates[locationID] = date;
		this.hotSpotExpirationDates[locationID] = date;
	}

	public void UnsetHotSpotDiscovery(string locationID)
	{
		// Removes both dates; an unknown id is left as is.
		this.hotSpotDiscoveryDates.Remove(locationID);
		this.hotSpotExpirationDates.Remove(locationID);
	}

	public DateTime GetHotSpotDiscoveryDate(string locationID)
	{
		DateTime date;
		return this.hotSpotDiscoveryDates.TryGetValue(locationID, out date) ? date : DateTime.MinValue;
	}

	public DateTime GetHotSpotExpirationDate(string locationID)
	{
		DateTime date;
		return this.hotSpotExpirationDates.TryGetValue(locationID, out date) ? date : DateTime.MinValue;
	}

	/// <summary>
	/// Sets only the expiration date, even when no discovery date exists. In that case
	/// GetHotSpotDiscoveryDate still returns DateTime.MinValue.
	/// </summary>
	public void SetHotSpotExpirationDate(string locationID, DateTime date)
	{
		this.hotSpotExpirationDates[locationID] = date;
	}
}
