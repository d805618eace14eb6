/*
 * Sends events and purchases to the Facebook SDK, and holds events in a static queue until the SDK
 * reports that it is initialized. EnsureSessionStarted runs on construction, on every resume and
 * before each log call. The first call that finds the SDK ready marks the session as started and
 * flushes the queue. Shutdown only clears the flag. The queue and the flag are static, so all
 * instances share them.
 */
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Analytics
{
	public class FacebookAnalytics : IAnalytics
	{
		static Queue<EventParameters> queuedEvents = new Queue<EventParameters>();
		private static bool sessionStarted;
		private static object lockObject = new object();

		public FacebookAnalytics()
		{
			Aragog.Instance.OnResume += EnsureSessionStarted;
			Aragog.Instance.OnShutdown += HandleOnApplicationQuitEvent;
			EnsureSessionStarted();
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
				if (Facebook.Unity.FB.IsInitialized)
				{
					sessionStarted = true;
					while (queuedEvents.Count > 0)
					{
						var parameters = queuedEvents.Dequeue();
						Facebook.Unity.FB.LogAppEvent(parameters.EventName, null, parameters.Parameters);
					}
				}
			}
		}

		public void LogEvent(EventParameters parameters)
		{
			// Events not flagged for Facebook are dropped, so they are never queued either.
			if ((parameters.Target & AnalyticsTarget.Facebook) == AnalyticsTarget.None)
			{
				return;
			}
			EnsureSessionStarted();
			var eventName = parameters.EventName;
			// Names longer than 40 characters are cut to their first 40; a null name passes
			// through unchanged.
			if (eventName != null && eventName.Length > 40)
			{
				eventName = eventName.Substring(0, 40);
			}
			if (sessionStarted)
			{
				// The SDK call is handed to the Unity main thread rather than made on the calling
				// thread.
				Rebar.Util.ThreadingUtil.Instance.RunOnUnityMainThread(() =>
				{
					Facebook.Unity.FB.LogAppEvent(eventName, null, parameters.Parameters);
				});
			}
			else
			{
				queuedEvents.Enqueue(parameters);
			}
		}

		public void LogTransaction(IAPPurchase purchase, IAPProduct product)
		{
			EnsureSessionStarted();
			// A purchase logged before the session starts is not queued, so it is lost.
			if (sessionStarted)
			{
				Rebar.Util.ThreadingUtil.Instance.RunOnUnityMainThread(() =>
				{
					var logPrice = (float)product.ParsedPrice;
					var logCurrency = product.CurrencyCode;
					var logParameters = new Dictionary<string, object>();
					logParameters.Add("sku", purchase.ProductID);

					Facebook.Unity.FB.LogPurchase(logPrice, logCurrency, logParameters);
				});
			}
		}

		public AnalyticsState GetState()
		{
			return sessionStarted ? AnalyticsState.Running : AnalyticsState.Stopped;
		}
	}
}
