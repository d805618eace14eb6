using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Config;
using Rebar.Saving;

public static class AldedexExpirableItems
{
	public const string OneWeekTipSheetID = "tipSheet";

	public const string SubscriptionTipSheetID = "tipSheet90";

	public static void Setup()
	{
		ItemDatabase<ExpirableItem>.AddItemFactory(delegate(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
		{
			if (type == "date")
			{
				return new ExpirationDateItem(dict, index);
			}
			return null;
		});
	}

	public static bool HasTipSheet(this ExpirablesManager self, DateTime referenceDate)
	{
		ExpirableItem expirableItem = TackleBox.Instance.Expirables.Get("tipSheet");
		if (expirableItem != null && self.GetExpirationDate(expirableItem) > referenceDate)
		{
			return true;
		}
		ExpirableItem expirableItem2 = TackleBox.Instance.Expirables.Get("tipSheet90");
		if (expirableItem2 != null && self.GetExpirationDate(expirableItem2) > referenceDate)
		{
			return true;
		}
		return false;
	}
}
