/*
 * Logs currency and store events. Each method builds an EventParameters, adds named string or
 * number parameters, and passes it to AnalyticsManager.LogEvent. Currency events target
 * UnityGoogle, and store purchases target All. The event name combines the currency's enum name
 * with a fixed suffix, so Premium gives "Premium Currency Gained".
 */
using Rebar.Config;
using Rebar.Saving;

namespace Rebar.Analytics {
	public static partial class RebarAnalyticsEvents {
		public static void CurrencyGained(CurrencyType currency, string source, Currency.CurrencySourceType sourceType, int amount) {
			var eventParameters = new EventParameters(AnalyticsTarget.UnityGoogle, currency + " Currency Gained", source, sourceType.ToString(), amount);
			eventParameters.Parameters.Add("currency", currency.ToString());
			eventParameters.Parameters.Add("source", source);
			eventParameters.Parameters.Add("sourceType", sourceType.ToString());
			AnalyticsManager.LogEvent(eventParameters);
		}

		public static void CurrencySpent(CurrencyType currency, string source, int amount) {
			// Unlike CurrencyGained, the third positional value is ProductionOrTest() rather than
			// a source type, and no sourceType parameter is added.
			var eventParameters = new EventParameters(AnalyticsTarget.UnityGoogle, currency + " Currency Spent", source, ProductionOrTest(), amount);
			eventParameters.Parameters.Add("currency", currency.ToString());
			eventParameters.Parameters.Add("source", source);
			AnalyticsManager.LogEvent(eventParameters);
		}

		public static void CurrencyFromAds(CurrencyType currency, int amount) {
			// Ad rewards reuse the gained event name, so a Basic reward logs as "Basic Currency
			// Gained", with the source fixed to Offers and the source type fixed to
			// EarnedFromTapjoy.
			var eventParameters = new EventParameters(AnalyticsTarget.UnityGoogle, currency + " Currency Gained", "Offers", Currency.CurrencySourceType.EarnedFromTapjoy.ToString(), amount);
			eventParameters.Parameters.Add("currency", currency.ToString());
			eventParameters.Parameters.Add("sourceType", Currency.CurrencySourceType.EarnedFromTapjoy.ToString());
			AnalyticsManager.LogEvent(eventParameters);
		}

		public static void StoreItemPurchased(StoreItem item, int quantity) {
			// An item with a Product logs its ProductID in this slot. Otherwise the string form of
			// VirtualCurrency is logged.
			var price = item.Product != null ? item.Product.ProductID : item.VirtualCurrency.ToString();
			var eventParameters = new EventParameters(AnalyticsTarget.All, "Store Item Purchased", item.ID, price, quantity);
			eventParameters.Parameters.Add("item", item.NumericID);
			eventParameters.Parameters.Add("quantity", quantity);
			AnalyticsManager.LogEvent(eventParameters);
		}
	}
}
