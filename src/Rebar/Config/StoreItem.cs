/*
 * Defines a purchasable item priced either by an in-app purchase product or by a virtual-currency
 * price expression, and runs its purchase flow. The constructor picks one mode: a non-empty
 * "iapID" must resolve to a product; otherwise "price" is required and parsed into a currency and
 * evaluator function, with unparseable text kept only as display text. Purchase checks hidden and
 * unlock state. It then either starts an asynchronous store purchase that awards goods and records
 * a transaction on success, or spends currency immediately. Subclasses supply AwardGoods.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rebar.Util;
using Rebar.Analytics;
using Rebar.Saving;
using System.Linq;

namespace Rebar.Config {

public abstract class StoreItem : Item {
	private EvaluatorFunc priceFunction = null;
	private string displayPrice = null;
	public readonly System.Nullable<CurrencyType> VirtualCurrency;
	public readonly InAppPurchase Product;
	public readonly string[] Tags;

	protected StoreItem(ConfigurationFile tacklebox, Dictionary<string, object> dict, int sortOrder) : base(dict, sortOrder) {
		Tags = dict.GetList<string>("tags", ',').Select(e => { return e.ToString(); }).ToArray();
		string iapID = dict.Get("iapID", (string)null);
		string price = dict.Get("price", (string)null);
		if (!string.IsNullOrEmpty(iapID)) {
			VirtualCurrency = null;
			priceFunction = null;
			Product = tacklebox.InAppPurchases.Get(iapID);
			if (Product == null) {
				throw new System.ArgumentException("Store item ID " + ID + " (" + Name + ") has an invalid IAP ID: " + iapID);
			}
			// An empty price string counts as no override, so DisplayPrice falls back to the
			// product's store price.
			if (string.Empty.Equals(price)) { price = null; }
			displayPrice = price;
		} else {
			if (string.IsNullOrEmpty(price)) {
				throw new System.ArgumentException("Store item ID " + ID + " (" + Name + ") has no price and no In App Purchase ID. All items must reference an IAP product, or have a price, even if it is ¢0");
			}
			CurrencyType currency;
			bool isConstantPrice;
			if (CurrencyConfiguration.ParseCurrency(price, out currency, out priceFunction, out isConstantPrice)) {
				VirtualCurrency = currency;
				// Only a constant price is formatted and cached here; otherwise displayPrice stays
				// null and DisplayPrice formats the evaluated price on each read.
				if (isConstantPrice) {
					displayPrice = DisplayPrice;
				}
			} else {
				VirtualCurrency = null;
				priceFunction = null;
				displayPrice = price;
			}
		}
		string chosenItem = dict.Get("expiringItem", (string)null);
		if (chosenItem != null) {
			ExpiringItem = tacklebox.Expirables.Get(chosenItem);
		}
	}

	/// <summary>
	/// Returns -1 when there is no price function, as for IAP items; the function is evaluated with
	/// a null variables context.
	/// </summary>
	public int Price {
		get {
			if (priceFunction == null) {
				return -1;
			}
			return (int)priceFunction(null);
		}
	}

	public string DisplayPrice {
		get {
			if (displayPrice == null && Product != null) {
				return Product.Price;
			} else if (displayPrice == null && VirtualCurrency.HasValue) {
				// Negative prices, such as the -1 sentinel, are clamped to 0 before formatting.
				return VirtualCurrency.Value.ToString(Mathf.Max(0, Price));
			}
			return displayPrice;
		}
	}

	public ExpirableItem ExpiringItem { get; protected set; }

	public bool HasTag(string tag) {
		foreach (string t in Tags) {
			if (t == tag) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Hidden or locked items return an invalid result without charging anything.
	/// </summary>
	public virtual PurchaseResult Purchase(ISaveGameBase game, string location, int quantity = 1) {
		if (GetHidden(game) || !GetUnlocked(game)) {
			return new PurchaseResultInvalid();
		}
		if (Product != null) {
			PurchaseResultDeferred ret = new PurchaseResultDeferred();
			// Goods are awarded and the transaction recorded only inside the success callback; the
			// returned deferred result is finished later with success, cancel or failure.
			var purchase = Product.Purchase((IAPCompletionEventArgs result) => {
				if (result.Success) {
					TransactionData transaction = new TransactionData(game, result.Purchase.PurchaseID, Util.GameTime.Now);
					transaction.Source = Product.ProductID;
					AwardGoods(game, quantity, transaction);
					game.TransactionsBase.AddTransaction(transaction);
					RebarAnalyticsEvents.StoreItemPurchased(this, quantity);
					ret.Finish(PurchaseResultDeferredState.Success, null);
					// Saving and consuming the purchase happen only when the purchasing game is
					// the active save.
					if (AbstractSaveManager.AbstractInstance.CurrentSaveGameBase == game) {
						AbstractSaveManager.AbstractInstance.SaveData(false, false, false);
						Product.ConsumePurchase();
					}
				} else if (result.Canceled) {
					ret.Finish(PurchaseResultDeferredState.Cancel, null);
				} else if (result.Error != null) {
					ret.Finish(PurchaseResultDeferredState.Failure, result.Error);
				}
			});
			if (purchase) {
				// Asynchronous
			} else {
				// Product.Purchase returned false, so no asynchronous callback is pending and the
				// deferred result is finished as canceled at once.
				ret.Finish(PurchaseResultDeferredState.Cancel, null);
			}
			return ret;
		} else {
			// Total cost scales with quantity: a price of 50 for 3 units spends 150.
			int price = Price * quantity;
			if (game.Currency.GetCurrency(VirtualCurrency.Value).Spend(price, location)) {
				RebarAnalyticsEvents.StoreItemPurchased(this, quantity);
				AwardGoods(game, quantity, null);
				if (AbstractSaveManager.AbstractInstance.CurrentSaveGameBase == game) {
					AbstractSaveManager.AbstractInstance.SaveData(false, false, false);
				}
				return new PurchaseResult();
			} else {
				// The error carries the shortfall; with a cost of 150 and a balance of 100 it
				// reports 50.
				return new PurchaseResultError(VirtualCurrency.Value, price - game.Currency.GetCurrency(VirtualCurrency.Value).Balance, location);
			}
		}
	}

	protected abstract void AwardGoods(ISaveGameBase game, int quantity, TransactionData transaction);

	/// <summary>
	/// Per-item configuration variable names, for example "StoreItem.sword.Unlocked" for ID
	/// "sword".
	/// </summary>
	public string UnlockedVariable { get { return string.Format("StoreItem.{0}.Unlocked", ID); } }
	public string HiddenVariable   { get { return string.Format("StoreItem.{0}.Hidden", ID); } }

	public bool HasInvalidProduct() {
		return Product != null && Product.Validity != InAppPurchaseValidity.Valid;
	}

	/// <summary>
	/// Returns null when no save game is given, so the lookup runs without save-game variables.
	/// </summary>
	private static EvaluatorVariables CreateSaveGameContext(ISaveGameBase saveGame) {
		if (saveGame != null) {
			var saveGameContext = new EvaluatorVariables();
			saveGame.AddToContext(saveGameContext);
			return saveGameContext;
		}
		return null;
	}

	public virtual bool GetUnlocked(ISaveGameBase saveGame = null) {
		return ConfigurationFile.Instance.GetBoolValue(UnlockedVariable, CreateSaveGameContext(saveGame), true);
	}

	public virtual bool GetHidden(ISaveGameBase saveGame = null) {
		return ConfigurationFile.Instance.GetBoolValue(HiddenVariable, CreateSaveGameContext(saveGame), false);
	}

	/// <summary>
	/// Items without a virtual currency, such as IAP items, always count as affordable.
	/// </summary>
	public bool IsAffordable(ISaveGameBase saveGame) {
		if (!VirtualCurrency.HasValue) {
			return true;
		} else {
			return saveGame.Currency.GetCurrency(VirtualCurrency.Value).Balance >= Price;
		}
	}

	/// <summary>
	/// Combines affordability with the same hidden and unlock checks that Purchase applies.
	/// </summary>
	public bool CanPurchase(ISaveGameBase saveGame) {
		return IsAffordable(saveGame) && !GetHidden(saveGame) && GetUnlocked(saveGame);
	}

	public virtual string PrimaryInventoryItem { get { return null; } }
}
}
