// Stands in for the store's billing service (Google Play in-app billing through Prime31's GoogleIAB plugin): it knows the products asked for, owns none, and answers every purchase unpaid.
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

		internal static void PurchaseFailed(string error, int response)
		{
			if (purchaseFailedEvent != null) purchaseFailedEvent(error, response);
		}
	}

	public static class GoogleIAB
	{
		public const int UserCanceledResponse = -1005;

		public static void init(string publicKey)
		{
		}

		public static void queryInventory(string[] skus)
		{
			var skuInfos = new List<GoogleSkuInfo>();
			foreach (var sku in skus)
			{
				// Reports every sku asked for, with its id as its title and no price, as if the
				// store knew it. The store reports only the products it holds, with their prices.
				skuInfos.Add(new GoogleSkuInfo { productId = sku, title = sku, description = string.Empty });
			}
			GoogleIABManager.QueryInventorySucceeded(new List<GooglePurchase>(), skuInfos);
		}

		public static void purchaseProduct(string sku, string developerPayload)
		{
			// Fails every purchase as canceled by the user (response -1005), whatever the sku, so
			// purchaseSucceededEvent is never raised.
			GoogleIABManager.PurchaseFailed("User canceled", UserCanceledResponse);
		}

		public static void consumeProduct(string sku)
		{
		}
	}
}
