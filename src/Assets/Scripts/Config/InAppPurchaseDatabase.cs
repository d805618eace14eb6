/*
 * Holds the configured in-app purchases, keeps their store product data current and routes
 * purchase results to them. Construction subscribes to the IAP product-list and purchase events
 * and to resume, then requests product data; Unload removes those handlers. Results marked
 * NonFinal are queued and only delivered when the next product list arrives, before that list is
 * applied. Every item receives every completion and decides for itself whether the completion
 * matches.
 */
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Config
{
	public class InAppPurchaseDatabase : ItemDatabase<InAppPurchase>
	{
		public InAppPurchaseDatabase(List<object> list, ConfigurationFile config)
		: base(list, config)
		{
			IAP.ProductListReceived += HandleProductListReceived;
			IAP.PurchaseCompleted += HandlePurchaseCompleted;
			Aragog.Instance.OnResume += RefreshProducts;
			RefreshProducts();
		}

		/// <summary>
		/// Runs once before the type is first used, initializing IAP with the PublicKey from the
		/// static InAppPurchases config.
		/// </summary>
		static InAppPurchaseDatabase()
		{
			var iapConfig = StaticConfigurationFile.StaticConfig.GetChildDictionary("InAppPurchases");
			string publicKey = iapConfig.Get<string, string, object>("PublicKey", null);
			IAP.init(publicKey);
		}

		public override void Unload()
		{
			IAP.ProductListReceived -= HandleProductListReceived;
			IAP.PurchaseCompleted -= HandlePurchaseCompleted;
			Aragog.Instance.OnResume -= RefreshProducts;
		}

		/// <summary>
		/// Requests store data for every configured product ID, and runs again on each resume.
		/// </summary>
		public void RefreshProducts()
		{
			List<string> pids = new List<string>();
			foreach (InAppPurchase iap in this)
			{
				pids.Add(iap.ProductID);
			}
			string[] pidArr = pids.ToArray();
			IAP.requestProductData(pidArr, pidArr);
		}

		private void HandleProductListReceived(object sender, IAPProductListReceivedEventArgs e)
		{
			// Queued completions are flushed even when the list request failed.
			if (CompletionsToSendAfterProductListRefreshed != null)
			{
				foreach (var completion in CompletionsToSendAfterProductListRefreshed)
				{
					HandlePurchaseCompletedInternal(completion);
				}
				CompletionsToSendAfterProductListRefreshed = null;
			}

			if (!e.Success)
			{
				Debug.LogError("Unable to retrieve in-app-purchase product list. " + e.Error);
				return;
			}

			// IDs the store did not return stay in this set and get LoadProduct(null), which
			// leaves those purchases Unvalidated.
			var setOfIDs = new HashSet<string>(productIDMap.Keys);
			foreach (IAPProduct p in e.Products)
			{
				if (productIDMap.ContainsKey(p.ProductId))
				{
					setOfIDs.Remove(p.ProductId);
					productIDMap[p.ProductId].LoadProduct(p);
				}
			}
			foreach (var id in setOfIDs)
			{
				productIDMap[id].LoadProduct(null);
			}
		}

		private List<IAPCompletionEventArgs> CompletionsToSendAfterProductListRefreshed;

		private void HandlePurchaseCompleted(object sender, IAPCompletionEventArgs e)
		{
			if (e.NonFinal)
			{
				if (CompletionsToSendAfterProductListRefreshed == null)
				{
					CompletionsToSendAfterProductListRefreshed = new List<IAPCompletionEventArgs>();
				}
				CompletionsToSendAfterProductListRefreshed.Add(e);
			}
			else
			{
				HandlePurchaseCompletedInternal(e);
			}
		}

		private void HandlePurchaseCompletedInternal(IAPCompletionEventArgs e)
		{
			foreach (InAppPurchase p in this)
			{
				p.ProductPurchaseComplete(e);
			}
		}

		protected override InAppPurchase MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
		{
			if (productIDMap == null)
			{
				productIDMap = new Dictionary<string, InAppPurchase>();
			}

			var iap = new InAppPurchase(dict, index);
			if (productIDMap.ContainsKey(iap.ProductID))
			{
				Debug.LogError("Multiple in-app purchases have the same product ID " + iap.ProductID);
			}
			// A duplicate product ID replaces the earlier entry, so only the last one with that ID
			// receives product data.
			productIDMap[iap.ProductID] = iap;
			return iap;
		}

		private Dictionary<string, InAppPurchase> productIDMap = new Dictionary<string, InAppPurchase>();
	}
}
