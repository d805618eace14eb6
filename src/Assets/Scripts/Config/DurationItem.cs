/*
 * A config item that expires a fixed span after its start date.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Config
{
	public class DurationItem : ExpirableItem
	{

		public TimeSpan Duration;

		public DurationItem(Dictionary<string, object> dict, int sortOrder)
		: base(dict, sortOrder)
		{
			// The value is in seconds and defaults to 86400, one day; 3600 makes a 12:00 start
			// expire at 13:00.
			int duration = dict.GetValueType<int>("duration", (int)TimeSpan.FromDays(1).TotalSeconds);
			Duration = TimeSpan.FromSeconds(duration);
		}

		public override DateTime CalculateExpirationDate(DateTime startDate)
		{
			return startDate + Duration;
		}
	}
}
