/*
 * Forwards events and purchases to Unity Analytics. Events lacking the Unity flag are dropped
 * (UnityGoogle passes, Facebook alone does not); transactions are sent regardless of target, and
 * GetState always answers Running.
 */
namespace Rebar.Analytics
{
	public class UnityAnalyticsAdapter : IAnalytics
	{
		public void LogEvent(EventParameters parameters)
		{
			if ((parameters.Target & AnalyticsTarget.Unity) == AnalyticsTarget.None)
			{
				return;
			}
			UnityEngine.Analytics.Analytics.CustomEvent(parameters.EventName, parameters.Parameters);
		}

		public void LogTransaction(IAPPurchase purchase, IAPProduct product)
		{
			UnityEngine.Analytics.Analytics.Transaction(purchase.ProductID, product.ParsedPrice, product.CurrencyCode);
		}

		public AnalyticsState GetState()
		{
			return AnalyticsState.Running;
		}
	}
}
