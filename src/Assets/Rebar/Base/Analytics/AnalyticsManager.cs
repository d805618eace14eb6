using Rebar.Util;
using UnityEngine;

namespace Rebar.Analytics
{
	/// <summary>
	/// Centralizing class for access to analytics across the system.  
	///
	/// For most user interfaces with analytics, it will be easiest to use this class to get the instance and call the appropriate methods on the IAnalytics interface.
	/// For code that might try to be portable across different platforms, the calls should go through IAnalytics instead of this class to keep latency down.
	/// </summary>
	public class AnalyticsManager
	{
		public const string AnalyticsManagerInitializedNotification = "AnalyticsInitialized";

		private static IAnalytics Instance;
		private static FastStartAnalytics FastStartAnalytics;
		private static object AnalyticsLock = new object();
		public static IAnalytics AnalyticsInstance
		{
			get
			{
				lock (AnalyticsLock)
				{
					if (Instance == null)
					{
						// this is needed if something tries to log analytics during app construction
						FastStartAnalytics = new FastStartAnalytics();
						Instance = FastStartAnalytics;
					}
					return Instance; ;
				}
			}
			set
			{
				lock (AnalyticsLock)
				{

					if (Instance != null && !(Instance is FastStartAnalytics))
					{
						return;
					}
					Instance = value;
					if (FastStartAnalytics != null)
					{
						FastStartAnalytics.ResendQueuedEvent();
						FastStartAnalytics = null;
					}
					Rebar.Util.NotificationCenter.DefaultCenter.PostNotification(AnalyticsManagerInitializedNotification, typeof(AnalyticsManager));
				}
			}
		}

		public static void LogEvent(EventParameters parameters)
		{
			AnalyticsInstance.LogEvent(parameters);
		}

		public static void LogTransaction(IAPPurchase purchase, IAPProduct product)
		{
			AnalyticsInstance.LogTransaction(purchase, product);
		}

		public static AnalyticsState GetState()
		{
			if (Instance == null)
			{
				return AnalyticsState.Uninitialized;
			}
			return Instance.GetState();
		}
	}
}
