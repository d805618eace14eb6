/*
 * Registers a store item factory that builds offer-wall or bundle items from the type string.
 */
using System.Collections.Generic;
using Rebar.Config;

public static class AldedexStoreItems
{
	public static void Setup()
	{
		ItemDatabase<StoreItem>.AddItemFactory(delegate(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
		{
			if (type == "offerwall")
			{
				return new StoreItemOfferWall(config, dict, index);
			}
			if (type == "bundle")
			{
				return new AldedexStoreItemBundle(config, dict, index);
			}
			// Any other type string, including one that differs only in case, yields null.
			return null;
		});
	}
}
