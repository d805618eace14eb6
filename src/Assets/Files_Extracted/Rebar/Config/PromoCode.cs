/*
 * Describes a promo code read from configuration: an activity window, a category, and award
 * contents that are parsed only when first requested.
 */
using UnityEngine;
using System.Collections.Generic;
using Rebar.Saving;
using Rebar.Util;

namespace Rebar.Config {

public class PromoCode : Item {
	public readonly System.DateTime ActivationDate;
	public readonly System.DateTime ExpirationDate;
	public readonly string Category;

	private Dictionary<string, object> AwardDict = null;
	private AwardData ConstructedAward = null;

	public PromoCode(Dictionary<string, object> dict, int sortOrder) : base(dict, sortOrder) {
		AwardDict = dict.GetChildDictionary("contents");
		// A missing start means active from the earliest date; an unreadable one yields the latest
		// date, so the code never activates.
		ActivationDate = ParseDateTime(dict, "start", System.DateTime.MinValue, System.DateTime.MaxValue);
		// The end date mirrors this: missing never expires, unreadable counts as already expired.
		ExpirationDate = ParseDateTime(dict, "end", System.DateTime.MaxValue, System.DateTime.MinValue);
		Category = dict.Get("category", "local");
	}

	public AwardData Award {
		get {
			if (ConstructedAward == null) {
				ConstructedAward = AwardDataParser.Instance.ConstructFromDictionary(AwardDict);
				// The raw dictionary is dropped once parsed so the award is built only once.
				AwardDict = null;
			}
			return ConstructedAward;
		}
	}

	private System.DateTime ParseDateTime(Dictionary<string, object> dict, string key, System.DateTime valueIfNone, System.DateTime valueIfInvalid) {
		if (dict.ContainsKey(key)) {
			System.DateTime result;
			string value = dict.Get(key, string.Empty);
			if (System.DateTime.TryParse(value, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.RoundtripKind, out result)) {
				return result;
			} else {
				Debug.Log(value + " is not a valid date");
				return valueIfInvalid;
			}
		} else {
			return valueIfNone;
		}
	}
}
}
