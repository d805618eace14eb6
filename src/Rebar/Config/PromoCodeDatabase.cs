/*
 * Builds promo codes, lowercasing IDs and falling back to a plain PromoCode when no registered
 * factory makes one.
 */
using System.Collections.Generic;

namespace Rebar.Config {
public class PromoCodeDatabase : ItemDatabase<PromoCode> {
	public PromoCodeDatabase(List<object> list, ConfigurationFile config) : base(list, config) {}

	protected override PromoCode MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config) {
		// All promo code IDs are case insensitive.
		if (dict.ContainsKey("id")) {
			// Lookups through Get are not lowercased, so callers must pass lowercase codes.
			dict["id"] = dict["id"].ToString().ToLower();
		}
		var code = base.MakeItem(index, type, dict, config);
		if (code != null) return code;
		return new PromoCode(dict, index);
	}
}
}
