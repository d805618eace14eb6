/*
 * Builds named analytics events for ad network results, ad point displays and clicks, incentivized
 * ad starts and install referrers, and hands each to AnalyticsManager.LogEvent. Ad network and
 * referrer events target Unity and Google only; ad point events target all backends.
 */
using Rebar.Saving;
using Rebar.Sauron;

namespace Rebar.Analytics
{
	public static partial class RebarAnalyticsEvents
	{
		/// <summary>
		/// In a debug build this gives "Test", otherwise "Production".
		/// </summary>
		public static string ProductionOrTest()
		{
			return UnityEngine.Debug.isDebugBuild ? "Test" : "Production";
		}

		public static void AdRequested(string adType)
		{
			LogAdNetworkEvent("Ad Requested", adType, null);
		}

		public static void AdFilled(string adType)
		{
			LogAdNetworkEvent("Ad Filled", adType, null);
		}

		public static void AdNotFilled(string adType, string error)
		{
			LogAdNetworkEvent("Ad Not Filled", adType, error);
		}

		public static void AdRequestError(string adType, string error)
		{
			LogAdNetworkEvent("Ad Request Error", adType, error);
		}

		public static void AdRequestFailed(string adType, string error)
		{
			LogAdNetworkEvent("Ad Request Failed", adType, error);
		}

		public static void AdDisplayed(AdPoint adPoint, string adType, AnalyticsAdCategory category)
		{
			LogAdPointEvent("Ad Displayed", adPoint, adType, category);
		}

		public static void AdClicked(AdPoint adPoint, string adType, AnalyticsAdCategory category)
		{
			LogAdPointEvent("Ad Clicked", adPoint, adType, category);
		}

		public static void StartIncentivizedAd(CurrencyType currency, string adPointName)
		{
			// The ad point name and currency go both into the positional values and into named
			// parameters.
			var eventParameters = new EventParameters(AnalyticsTarget.UnityGoogle, "Incentivized Ad Started", adPointName, currency.ToString(), 1);
			eventParameters.Parameters.Add("adPoint", adPointName);
			eventParameters.Parameters.Add("currency", currency.ToString());
			AnalyticsManager.LogEvent(eventParameters);
		}

		public static void SetReferrer(string referrerString, string referrer)
		{
			// The final value is null here, where the other events pass 1.
			var eventParameters = new EventParameters(AnalyticsTarget.UnityGoogle, "Install Referrer", referrerString, referrer, null);
			AnalyticsManager.LogEvent(eventParameters);
		}

		/// <summary>
		/// A null error is replaced by the build kind: AdFilled("banner") sends "banner" and
		/// "Production" in a release build, while AdNotFilled("banner", "timeout") sends "timeout"
		/// instead.
		/// </summary>
		private static void LogAdNetworkEvent(string eventName, string adType, string error)
		{
			var eventParameters = new EventParameters(AnalyticsTarget.UnityGoogle, eventName, adType, error ?? ProductionOrTest(), 1);
			eventParameters.Parameters.Add("adType", adType);
			AnalyticsManager.LogEvent(eventParameters);
		}

		private static void LogAdPointEvent(string eventName, AdPoint adPoint, string adType, AnalyticsAdCategory category)
		{
			var eventParameters = new EventParameters(AnalyticsTarget.All, eventName, adPoint.AdPointName, adType, 1);
			eventParameters.Parameters.Add("adPoint", adPoint.AdPointName);
			eventParameters.Parameters.Add("adType", adType);
			eventParameters.Parameters.Add("category", category.ToString());
			AnalyticsManager.LogEvent(eventParameters);
		}
	}
}
