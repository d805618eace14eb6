// Stands in for the store's billing service (Google Play in-app billing through Prime31's GoogleIAB plugin): it knows the products asked for and answers every purchase unpaid, unless a test calls SetPaying(true).
using System;
using System.Collections.Generic;

namespace Prime31
{
	public class GoogleSkuInfo
	{
		public string productId;
		public string title;
		public string description;
		public string price;
		public string priceCurrencyCode;
	}

	public class GooglePurchase
	{
		public string productId;
		public string orderId;
		public string purchaseToken;
		public string originalJson;
		public string developerPayload;
	}

	public static class GoogleIABManager
	{
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;

		internal static void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus);
		}

		internal static void PurchaseSucceeded(GooglePurchase purchase)
		{
			if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase);
		}

		internal static void PurchaseFailed(string error, int response)
		{
			if (purchaseFailedEvent != null) purchaseFailedEvent(error, response);
		}

		internal static void ConsumePurchaseSucceeded(GooglePurchase purchase)
		{
			if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase);
		}
	}

	public static class GoogleIAB
	{
		public const int UserCanceledResponse = -1005;

		private static bool paying;
		private static int orderNumber;
		private static readonly Dictionary<string, GooglePurchase> owned = new Dictionary<string, GooglePurchase>();

		public static void SetPaying(bool pay)
		{
			paying = pay;
		}

		public static void init(string publicKey)
		{
		}

		public static void queryInventory(string[] skus)
		{
			var skuInfos = new List<GoogleSkuInfo>();
			foreach (var sku in skus)
			{
				skuInfos.Add(new GoogleSkuInfo { productId = sku, title = sku, description = string.Empty });
			}
			GoogleIABManager.QueryInventorySucceeded(new List<GooglePurchase>(owned.Values), skuInfos);
		}

		public static void purchaseProduct(string sku, string developerPayload)
		{
			if (!paying || owned.ContainsKey(sku))
			{
				GoogleIABManager.PurchaseFailed("User canceled", UserCanceledResponse);
				return;
			}
			orderNumber++;
			var purchase = new GooglePurchase { productId = sku, orderId = "stand-in." + orderNumber, purchaseToken = "token." + orderNumber, originalJson = "{}", developerPayload = developerPayload };
			owned[sku] = purchase;
			GoogleIABManager.PurchaseSucceeded(purchase);
		}

		public static void consumeProduct(string sku)
		{
			GooglePurchase purchase;
			if (owned.TryGetValue(sku, out purchase))
			{
				owned.Remove(sku);
				GoogleIABManager.ConsumePurchaseSucceeded(purchase);
			}
		}
	}
}
