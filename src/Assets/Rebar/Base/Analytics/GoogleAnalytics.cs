/*
 * Wraps GoogleAnalyticsV4, opening a session on construction and on every resume, and closing it
 * on shutdown. The static flag and lock make starting and stopping idempotent across all
 * instances, so a second resume or a second instance opens no extra session.
 */
using Rebar.Util;

namespace Rebar.Analytics
{
	public class GoogleAnalytics : IAnalytics
	{
		private static bool sessionStarted;
		private static object lockObject = new object();

		public GoogleAnalytics()
		{
			EnsureSessionStarted();
			Aragog.Instance.OnResume += EnsureSessionStarted;
			Aragog.Instance.OnShutdown += HandleOnApplicationQuitEvent;
		}

		private void HandleOnApplicationQuitEvent()
		{
			lock (lockObject)
			{
				if (!sessionStarted)
				{
					return;
				}
				sessionStarted = false;
				GoogleAnalyticsV4.instance.StopSession();

			}
		}

		private void EnsureSessionStarted()
		{
			lock (lockObject)
			{
				if (sessionStarted)
				{
					return;
				}
				sessionStarted = true;
				GoogleAnalyticsV4.instance.StartSession();
			}
		}

		public void LogEvent(EventParameters parameters)
		{
			// Only events flagged for Google are sent, and their category, action, label and
			// amount map straight onto the plugin call.
			if ((parameters.Target & AnalyticsTarget.Google) == AnalyticsTarget.None)
			{
				return;
			}
			GoogleAnalyticsV4.instance.LogEvent(parameters.EventName, parameters.Action, parameters.Label, parameters.Amount);
		}

		public void LogTransaction(IAPPurchase purchase, IAPProduct product)
		{
			// Each purchase is logged first as one item with quantity 1, then as a transaction
			// under the same purchase ID.
			GoogleAnalyticsV4.instance.LogItem(purchase.PurchaseID, product.Title, purchase.ProductID, string.Empty, (double)product.ParsedPrice, 1, product.CurrencyCode);
			GoogleAnalyticsV4.instance.LogTransaction(purchase.PurchaseID, purchase.ProductID, (double)product.ParsedPrice, 0, 0, product.CurrencyCode);
		}

		public AnalyticsState GetState()
		{
			return sessionStarted ? AnalyticsState.Running : AnalyticsState.Stopped;
		}
	}
}
