/*
 * Stands in for the real analytics until AnalyticsManager sets one, recording each call as a
 * dictionary tagged with its type. When the setter installs the real instance, it calls
 * ResendQueuedEvent. That replays the backlog in order through AnalyticsManager, so the replay
 * reaches the new instance. After that, calls that still reach this object are forwarded at once
 * instead of stored.
 */
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Analytics
{
	/// <summary>
	/// Analytics class that holds events until the real analytics instance is set, then resubmits them.
	/// </summary>
	public class FastStartAnalytics : IAnalytics
	{
		private const string eventType = "FastStartTypeEvent";
		private const string transactionType = "FastStartTypeTransaction";
		private List<Dictionary<string, object>> eventsToResubmit;
		private bool replaced;
		private object lockObject = new object();

		internal FastStartAnalytics()
		{
			eventsToResubmit = new List<Dictionary<string, object>>();
		}

		/// <summary>
		/// The lock stops a call from being added to the list while the list is being replayed and
		/// cleared.
		/// </summary>
		private void Submit(Dictionary<string, object> dict)
		{
			lock (lockObject)
			{
				if (replaced)
				{
					Resubmit(dict);
				}
				else
				{
					eventsToResubmit.Add(dict);
				}
			}
		}

		private void Resubmit(Dictionary<string, object> dict)
		{
			// An entry whose type tag matches neither constant is skipped without any error.
			var type = dict.Get<string, string, object>("type", string.Empty);
			if (eventType.Equals(type))
			{
				AnalyticsManager.LogEvent(dict.Get<EventParameters, string, object>("parameters", null));
			}
			else if (transactionType.Equals(type))
			{
				AnalyticsManager.LogTransaction(
					dict.Get<IAPPurchase, string, object>("purchase", null),
					dict.Get<IAPProduct, string, object>("product", null)
				);
			}
		}

		internal void ResendQueuedEvent()
		{
			lock (lockObject)
			{
				// Set before replaying so that any later Submit call forwards the event rather
				// than queuing it.
				replaced = true;
				foreach (var dict in eventsToResubmit)
				{
					Resubmit(dict);
				}
				eventsToResubmit.Clear();
			}
		}

		public void LogEvent(EventParameters parameters)
		{
			var dict = new Dictionary<string, object>();
			dict.Add("type", eventType);
			dict.Add("parameters", parameters);
			Submit(dict);
		}

		public void LogTransaction(IAPPurchase purchase, IAPProduct product)
		{
			var dict = new Dictionary<string, object>();
			dict.Add("type", transactionType);
			dict.Add("purchase", purchase);
			dict.Add("product", product);
			Submit(dict);
		}

		public AnalyticsState GetState()
		{
			return AnalyticsState.Running;
		}
	}
}
