/*
 * Each date key becomes an optional bound, a missing or badly formatted key meaning no bound, and
 * Evaluate checks the device's local date against both. With no bounds Evaluate is always true;
 * with equal bounds it is true only on that day.
 */
using System;
using System.Globalization;
using Rebar.Util;

namespace Rebar.Sauron
{
	/// <summary>
	/// The conditions a server message or house ad carries: shown only from its startDate and until its endDate (yyyy-MM-dd, inclusive).
	/// </summary>
	public class Conditional
	{
		private const string StartDateKey = "startDate";
		private const string EndDateKey = "endDate";
		private const string DateFormat = "yyyy-MM-dd";

		private DateTime? startDate;
		private DateTime? endDate;

		public Conditional(JSONObject obj)
		{
			startDate = ReadDate(obj, StartDateKey);
			endDate = ReadDate(obj, EndDateKey);
		}

		public bool Evaluate()
		{
			// Local time with the time of day dropped, so the check is by calendar day on the
			// device.
			DateTime today = DateTime.Now.Date;
			if (startDate != null && today < startDate.Value)
				return false;
			if (endDate != null && today > endDate.Value)
				return false;
			return true;
		}

		/// <summary>
		/// Keys are only added or overwritten; an unset bound leaves any existing key in obj.
		/// </summary>
		public JSONObject ToJSON(JSONObject obj)
		{
			if (obj == null)
				obj = new JSONObject();
			if (startDate != null)
				obj[StartDateKey] = startDate.Value.ToString(DateFormat, CultureInfo.InvariantCulture);
			if (endDate != null)
				obj[EndDateKey] = endDate.Value.ToString(DateFormat, CultureInfo.InvariantCulture);
			return obj;
		}

		private static DateTime? ReadDate(JSONObject obj, string key)
		{
			DateTime date;
			// The format is exact, so a month or day without its leading zero fails and gives no
			// bound.
			if (obj != null && obj.ContainsKey(key) && DateTime.TryParseExact(obj.GetString(key), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				return date;
			return null;
		}
	}
}
