/*
 * Passes each event and transaction to every enabled adapter. The adapters are built once in the
 * constructor, in the order Unity, Google, Facebook. One lock covers construction, logging and
 * state reads.
 */
using System.Collections.Generic;

namespace Rebar.Analytics
{
	public class CompoundAnalytics : IAnalytics
	{
		private List<IAnalytics> analytices;
		private object lockObject = new object();

		public CompoundAnalytics(bool enableGoogleAnalytics, bool enableFacebookAnalytics, bool enableUnityAnalytics)
		{
			lock (lockObject)
			{
				analytices = new List<IAnalytics>();

				if (enableUnityAnalytics)
				{
					analytices.Add(new UnityAnalyticsAdapter());
				}

				if (enableGoogleAnalytics)
				{
					analytices.Add(new GoogleAnalytics());
				}

				if (enableFacebookAnalytics)
				{
					analytices.Add(new FacebookAnalytics());
				}

				// If nothing were enabled, GetState would have no first element to read, so an
				// empty list is rejected here.
				if (analytices.Count == 0)
				{
					throw new System.ArgumentException("When using CompoundAnalytics, at least one type of anlaytics MUST have information to initialize it (and you really should give two or consider using a different Analytics class)");
				}
			}
		}

		public void LogEvent(EventParameters parameters)
		{
			lock (lockObject)
			{
				foreach (var analytic in analytices)
				{
					analytic.LogEvent(parameters);
				}
			}
		}

		public void LogTransaction(IAPPurchase purchase, IAPProduct product)
		{
			lock (lockObject)
			{
				foreach (var analytic in analytices)
				{
					analytic.LogTransaction(purchase, product);
				}
			}
		}

		public AnalyticsState GetState()
		{
			lock (lockObject)
			{
				// Reports only the first adapter's state, which is Unity's whenever Unity is
				// enabled.
				return analytices[0].GetState();
			}
		}
	}
}
