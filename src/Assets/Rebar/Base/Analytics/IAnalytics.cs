/*
 * Contract for one analytics backend: events, purchase transactions and its state.
 */
namespace Rebar.Analytics
{
	public interface IAnalytics
	{
		void LogEvent(EventParameters parameters);

		void LogTransaction(IAPPurchase purchase, IAPProduct product);

		AnalyticsState GetState();
	}
}
