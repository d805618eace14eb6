using System;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Config
{
	public class InAppPurchase : Item
	{
		public const string ProductLoadedNotification = "InAppPurchaseProductLoaded";

		public InAppPurchase(Dictionary<string, object> dict, int sortOrder)
		: base(dict, sortOrder)
		{
			ProductID = dict.Get<string, string, object>("productID", null);
			if (String.IsNullOrEmpty(ProductID))
			{
				ProductID = dict.Get<string, string, object>("productID-Android", null);
			}
			tackleboxPrice = dict.Get<string, string, object>("price", null);

			if (String.IsNullOrEmpty(ProductID))
			{
				throw new ArgumentException("IAP Product has no generic or platform Product ID");
			}
			Consumable = dict.Get<bool, string, object>("consumable", true);
		}

		private string tackleboxPrice;
		public string Price
		{
			get
			{
				if (String.IsNullOrEmpty(tackleboxPrice) && Product != null)
				{
					return Product.FormattedPrice;
				}
				return tackleboxPrice;
			}
		}

		public string ProductID { get; private set; }

		public bool Consumable { get; private set; }

		public InAppPurchaseValidity Validity
		{
			get
			{
				if (Product != null)
				{
					return InAppPurchaseValidity.Valid;
				}
				return InAppPurchaseValidity.Unvalidated;
			}
		}

		public IAPProduct Product { get; private set; }

		public IAPPurchase UnconsumedPurchase
		{
			get
			{
				if (Validity == InAppPurchaseValidity.Valid)
				{
					IAPPurchase purchase;
					IAP.UnconsumedPurchases.TryGetValue(ProductID, out purchase);
					return purchase;
				}
				return null;
			}
		}

		public void LoadProduct(IAPProduct p)
		{
			Product = p;
			if (p != null)
			{
				NotificationCenter.DefaultCenter.PostNotification(ProductLoadedNotification, this);
				Name = p.Title;
				Description = p.Description;
			}
		}

		private Action<IAPCompletionEventArgs> PurchasedCallback;

		public bool Purchase(Action<IAPCompletionEventArgs> onComplete)
		{
			if (PurchasedCallback == null)
			{
				PurchasedCallback = onComplete;
				if (Consumable)
				{
					var existingPurchase = UnconsumedPurchase;
					if (existingPurchase != null) {
						// We know this product has already been purchased and is unconsumed.
						// We can simulate it as if the purchase was just due to complete.
						// It's a little clunky to do this after a delay, but we want
						// to guarantee that the purchase is finished on a later frame than
						// when the purchase was requested.
						ThreadingUtil.Instance.RunLater(() => ProductPurchaseComplete(new IAPCompletionEventArgs(existingPurchase.ProductID, existingPurchase.PurchaseID, existingPurchase.Receipt, existingPurchase.Payload)), 0.1f);
					}
					else
					{
						IAP.purchaseConsumableProduct(ProductID);
					}
				}
				else
				{
					IAP.purchaseNonconsumableProduct(ProductID);
				}
				return true;
			}
			return false;
		}

		public void ProductPurchaseComplete(IAPCompletionEventArgs e) {
			if (ThreadingUtil.Instance.IsMainThread)
			{
				OnPurchaseComplete(e);
			}
			else
			{
				ThreadingUtil.Instance.RunOnUnityMainThread(() => OnPurchaseComplete(e));
			}
		}

		public void ConsumePurchase()
		{
            IAP.consumePurchase(UnconsumedPurchase);
		}

		private void OnPurchaseComplete(IAPCompletionEventArgs e)
		{
			if (PurchasedCallback != null)
			{
				if (!e.Success)
				{
					PurchasedCallback(e);
				}
				else if (Validity == InAppPurchaseValidity.Valid && ProductID.Equals(e.Purchase.ProductID))
				{
					try
					{
						PurchasedCallback(e);
					}
					catch (Exception ex)
					{
						// Purchase callback failed-- in some cases we want to consume the product anyway, so we continue
						Debug.LogError("Error completing purchase of " + Name + ". " + ex);
					}
				}
				PurchasedCallback = null;
			}
		}
	}
}
