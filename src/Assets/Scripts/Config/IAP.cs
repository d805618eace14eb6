/*
 * Wraps the Google Play billing plugin behind a static API. init hooks the plugin's events,
 * requestProductData and the two purchase methods forward to GoogleIAB, and the plugin's callbacks
 * return through the private handlers. Those handlers keep unconsumedPurchases, keyed by product
 * ID, and turn plugin results into ProductListReceived and PurchaseCompleted events, always raised
 * with a null sender. Without init, no handler is attached, so neither event fires and nothing is
 * recorded.
 */
using System;
using System.Collections.Generic;
using Prime31;

namespace Rebar
{
	public static class IAP
	{
		private static readonly Dictionary<string, IAPPurchase> unconsumedPurchases = new Dictionary<string, IAPPurchase>();
		/// <summary>
		/// Product IDs bought through purchaseConsumableProduct; only these are recorded in
		/// unconsumedPurchases when a purchase succeeds.
		/// </summary>
		private static readonly HashSet<string> consumableProducts = new HashSet<string>();
		private static bool initialized;

		public static event EventHandler<IAPProductListReceivedEventArgs> ProductListReceived;

		public static event EventHandler<IAPCompletionEventArgs> PurchaseCompleted;

		public static Dictionary<string, IAPPurchase> UnconsumedPurchases
		{
			// Returns the same dictionary instance the handlers update, so callers see later
			// changes.
			get { return unconsumedPurchases; }
		}

		public static void init(string publicKey)
		{
			// The guard makes repeated calls attach each handler only once, while GoogleIAB.init
			// still runs on every call.
			if (!initialized)
			{
				initialized = true;
				GoogleIABManager.queryInventorySucceededEvent += QueryInventorySucceeded;
				GoogleIABManager.purchaseSucceededEvent += PurchaseSucceeded;
				GoogleIABManager.purchaseFailedEvent += PurchaseFailed;
				GoogleIABManager.consumePurchaseSucceededEvent += ConsumePurchaseSucceeded;
			}
			GoogleIAB.init(publicKey);
		}

		public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus)
		{
			// Only androidSkus reach the query; its result arrives through
			// QueryInventorySucceeded.
			GoogleIAB.queryInventory(androidSkus);
		}

		public static void purchaseConsumableProduct(string productId)
		{
			consumableProducts.Add(productId);
			GoogleIAB.purchaseProduct(productId, string.Empty);
		}

		public static void purchaseNonconsumableProduct(string productId)
		{
			// Removing the ID stops a product earlier bought as consumable from being recorded as
			// unconsumed after this purchase.
			consumableProducts.Remove(productId);
			GoogleIAB.purchaseProduct(productId, string.Empty);
		}

		public static void consumePurchase(IAPPurchase purchase)
		{
			if (purchase != null)
			{
				// Only the product ID is sent; the local entry stays until
				// ConsumePurchaseSucceeded reports back.
				GoogleIAB.consumeProduct(purchase.ProductID);
			}
		}

		private static IAPPurchase ToPurchase(GooglePurchase purchase)
		{
			return new IAPPurchase(purchase.productId, purchase.orderId, purchase.originalJson, purchase.developerPayload);
		}

		private static void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			// Every owned purchase in the inventory is recorded, consumable or not; a later entry
			// with the same product ID replaces an earlier one.
			foreach (var purchase in purchases)
			{
				unconsumedPurchases[purchase.productId] = ToPurchase(purchase);
			}
			var products = new List<IAPProduct>();
			foreach (var sku in skus)
			{
				products.Add(new IAPProduct(sku.productId, sku.title, sku.description, sku.price, sku.priceCurrencyCode));
			}
			if (ProductListReceived != null)
			{
				ProductListReceived(null, new IAPProductListReceivedEventArgs(products));
			}
		}

		private static void PurchaseSucceeded(GooglePurchase googlePurchase)
		{
			var purchase = ToPurchase(googlePurchase);
			// Non-consumable purchases still raise PurchaseCompleted but are not added to the
			// dictionary.
			if (consumableProducts.Contains(purchase.ProductID))
			{
				unconsumedPurchases[purchase.ProductID] = purchase;
			}
			if (PurchaseCompleted != null)
			{
				PurchaseCompleted(null, new IAPCompletionEventArgs(purchase.ProductID, purchase.PurchaseID, purchase.Receipt, purchase.Payload));
			}
		}

		private static void PurchaseFailed(string error, int response)
		{
			if (PurchaseCompleted != null)
			{
				// A user cancel gives Canceled true and a null Error; any other response keeps the
				// error text.
				PurchaseCompleted(null, new IAPCompletionEventArgs(error, response == GoogleIAB.UserCanceledResponse));
			}
		}

		private static void ConsumePurchaseSucceeded(GooglePurchase purchase)
		{
			unconsumedPurchases.Remove(purchase.productId);
		}
	}
}
