/*
 * Registers how config entries typed "date" become expiration-date items, and adds a check on the
 * expirables manager for whether either tip sheet is still unexpired at a given date.
 */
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

	/// <summary>
	/// The one-week sheet is checked before the subscription sheet, and a sheet missing from the
	/// expirables database is skipped; an expiry equal to referenceDate counts as expired.
	/// </summary>
	public static bool HasTipSheet(this ExpirablesManager self, DateTime referenceDate)
	{
		ExpirableItem oneWeekTipSheet = TackleBox.Instance.Expirables.Get(OneWeekTipSheetID);
		if (oneWeekTipSheet != null && self.GetExpirationDate(oneWeekTipSheet) > referenceDate)
		{
			return true;
		}
		ExpirableItem subscriptionTipSheet = TackleBox.Instance.Expirables.Get(SubscriptionTipSheetID);
		if (subscriptionTipSheet != null && self.GetExpirationDate(subscriptionTipSheet) > referenceDate)
		{
			return true;
		}
		return false;
	}
}
