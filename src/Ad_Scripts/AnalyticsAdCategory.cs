/*
 * Ad kinds, sent by ad point events as their "category" parameter.
 */
namespace Rebar.Sauron {
	public enum AnalyticsAdCategory {
		Banner,
		Interstitial,
		Incentivized,
		Promotional,
	}
}
