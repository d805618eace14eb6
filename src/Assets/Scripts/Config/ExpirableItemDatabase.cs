/*
 * Builds expirable items from config entries. The base database gets the first try at each type,
 * and "duration" is handled here as the fallback.
 */
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Config
{
	public class ExpirableItemDatabase : ItemDatabase<ExpirableItem>
	{
		public ExpirableItemDatabase(List<object> list, ConfigurationFile config)
		: base(list, config)
		{
		}

		protected override ExpirableItem MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
		{
			ExpirableItem item = base.MakeItem(index, type, dict, config);
			if (item != null)
			{
				return item;
			}

			// Any other unrecognised type yields null.
			if (type == "duration")
			{
				return new DurationItem(dict, index);
			}

			return null;
		}
	}
}
