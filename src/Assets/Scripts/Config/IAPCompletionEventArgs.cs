/*
 * Carries a purchase result: the four-string constructor marks success and wraps the purchase,
 * while the error constructor leaves Success false and Purchase null, dropping the error text when
 * the user cancelled.
 */
using System;

namespace Rebar
{
	public class IAPCompletionEventArgs : EventArgs
	{
		public IAPCompletionEventArgs(string productID, string purchaseID, string receipt, string payload)
		{
			Success = true;
			Purchase = new IAPPurchase(productID, purchaseID, receipt, payload);
		}

		public IAPCompletionEventArgs(string error, bool canceled)
		{
			Canceled = canceled;
			Error = canceled ? null : error;
		}

		public bool Success { get; private set; }

		public bool Canceled { get; private set; }

		public string Error { get; private set; }

		public bool NonFinal { get; private set; }

		public IAPPurchase Purchase { get; private set; }
	}
}
