/*
 * Writes events and purchases to the Unity console instead of sending them anywhere, and always
 * reports Running, so callers behave as if analytics were live.
 */
using UnityEngine;

namespace Rebar.Analytics
{
	/// <summary>
	/// Analytics class that logs no events.
	/// </summary>
	public class NullAnalytics : IAnalytics
	{
		public void LogEvent(EventParameters parameters)
		{
			UnityEngine.Debug.Log("Null Analytics Event: " + parameters.EventName + " (" + parameters.Parameters + ")");
		}

		public void LogTransaction(IAPPurchase purchase, IAPProduct product)
		{
			UnityEngine.Debug.Log("Null Analytics IAP: {Product: " + product.ProductId + "; Purchase: " + purchase.PurchaseID + ")");
		}

		public AnalyticsState GetState()
		{
			return AnalyticsState.Running;
		}
	}
}
