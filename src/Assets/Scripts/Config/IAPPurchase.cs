/*
 * Immutable record of one purchase; IAP fills it from the Google purchase's product ID, order ID,
 * original JSON as Receipt, and developer payload.
 */
namespace Rebar
{
	public class IAPPurchase
	{
		public IAPPurchase(string productID, string purchaseID, string receipt, string payload)
		{
			ProductID = productID;
			PurchaseID = purchaseID;
			Receipt = receipt;
			Payload = payload;
		}

		public string ProductID { get; private set; }

		public string PurchaseID { get; private set; }

		public string Receipt { get; private set; }

		public string Payload { get; private set; }
	}
}
