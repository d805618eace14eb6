using System;
using System.Collections.Generic;
using Rebar.Util;
using Rebar.Config;
using System.Linq;

namespace Rebar.Saving
{
	public class ExpirableData : ReflectionSerializable
	{
		Dictionary<string, DateTime> ExpirationDates = new Dictionary<string, DateTime>();

		public void SetExpirationDate(string id, DateTime expiration, ISaveGameBase game = null)
		{
			ExpirationDates[id] = PropertyList.NearestPListDateTime(expiration);  // Rounded to the nearest PList representable time of day
			// The configured expirable is notified only when both a game and a loaded
			// configuration exist; the date is stored regardless, even for ids with no configured
			// expirable.
			if (game != null && ConfigurationFile.Instance != null)
			{
				var expirable = ConfigurationFile.Instance.Expirables.Get(id);
				if (expirable != null)
					expirable.UpdateExpirationDate(game);
			}
		}

		public DateTime GetExpirationDate(string id)
		{
			DateTime expiration;
			if (ExpirationDates.TryGetValue(id, out expiration))
				return expiration;
			// MinValue means "no date". It is earlier than any Now, so an unknown id reads as
			// already expired.
			return DateTime.MinValue;  // == null
		}

		private static DateTime Now { get { return GameTime.Now.ToUniversalTime(); } }

		private void Clean()
		{
			// Remove any expired data.
			DateTime now = Now;
			// Keys are collected first because removing from a dictionary while enumerating it
			// throws. The list is created only if something has expired.
			List<string> keysToRemove = null;
			foreach (var entry in ExpirationDates)
			{
				// An entry expiring exactly at now is kept, matching the >= test in Cleaned.
				if (entry.Value < now)
				{
					if (keysToRemove == null)
						keysToRemove = new List<string>();
					keysToRemove.Add (entry.Key);
				}
			}
			if (keysToRemove != null)
			{
				keysToRemove.ForEach(key => ExpirationDates.Remove(key));
			}
		} // Clean

		/// <returns>dict, except for entries that are expired from now's point of view.</returns>
		private static Dictionary<string, DateTime> Cleaned(DateTime now, Dictionary<string, DateTime> dict)
		{
			var cleanedDict = new Dictionary<string, DateTime> ();
			foreach (var entry in dict)
			{
				if (entry.Value >= now)
				{
					cleanedDict.Add (entry.Key, entry.Value);
				}
			}
			return cleanedDict;
		}

		public override bool DiffersFrom(ReflectionSerializable otherSerializable)
		{
			ExpirableData other = (ExpirableData) otherSerializable;
			// Differs if our clean collection of dates doesn't have the same number of entries...
			var now = Now;
			// Both sides are filtered against the same now, so entries that expired on either side
			// are not counted as differences.
			Dictionary<string, DateTime> fromExpDates = Cleaned(now, ExpirationDates);
			Dictionary<string, DateTime> toExpDates = Cleaned(now, other.ExpirationDates);

			if (fromExpDates.Count != toExpDates.Count)
				return true;

			// Or if they have any differences in their expiration dates per string keys
			foreach (string key in fromExpDates.Keys)
			{
				if (!toExpDates.ContainsKey(key))
					return true;
				if (fromExpDates[key] != toExpDates[key])
					return true;
			}

			return false;
		}

		public override bool HasNontrivialData()
		{
			// There is always non-trivial data as long as any expirable hasn't expired yet.
			var cleaned = Cleaned(Now, ExpirationDates);
			return cleaned.Count > 0;
		}

		public override bool Validate()
		{
			// Validation prunes expired entries as a side effect and never fails.
			Clean ();
			return true;
		}

		public override string ToString()
		{
			return "[ExpirableData: {" + string.Join(", ", ExpirationDates.Select(e => e.Key + "=" + e.Value).ToArray()) + "}]";
		}
	}
}
