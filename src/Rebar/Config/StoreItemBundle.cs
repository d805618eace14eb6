/*
 * Defines a store item that grants a bundle of award contents, optionally asking the player to
 * confirm before buying and showing a notice afterwards. When either message is set, Purchase
 * returns a deferred result finished from dialog callbacks.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Rebar.Saving;
using Rebar.Util;

namespace Rebar.Config {

public class StoreItemBundle : StoreItem {
	public readonly AwardData Contents;
	public readonly string QuantityDescription;
	public readonly string ConfirmationMessage;
	public readonly string NotificationMessage;

	public StoreItemBundle(ConfigurationFile config, Dictionary<string, object> dict, int sortOrder) : base(config, dict, sortOrder) {
		Dictionary<string, object> contentsDict = dict.Get("contents", (Dictionary<string, object>)null);
		ConfirmationMessage = dict.Get("confirmationMessage", (string)null);
		NotificationMessage = dict.Get("notificationMessage", (string)null);
		QuantityDescription = dict.Get("quantityDescription", (string)null);
		AwardData contents = AwardDataParser.Instance.ConstructFromDictionary(contentsDict);
		if (contents == null) {
			Debug.LogError("Store item bundle " + ID + " has no contents");
			// Contents is set to an empty award so it is never null for the methods below.
			contents = new AwardData();
		}
		Contents = contents;
	}

	public override PurchaseResult Purchase(ISaveGameBase game, string source, int quantity) {
		if (string.IsNullOrEmpty(ConfirmationMessage) && string.IsNullOrEmpty(NotificationMessage)) {
			// With neither message set, purchase runs synchronously as in the base item.
			return base.Purchase(game, source, quantity);
		}

		// We have alert / confirmation messages.  Doing these asynchronously.
		PurchaseResultDeferred deferred = new PurchaseResultDeferred();

		System.Action doPurchase = delegate() {
			// The first callback queues the notification alert and reports success only after it
			// is dismissed; the second reports cancellation.
			base.Purchase(game, source, quantity).HandlePurchaseResult(game, delegate() {
				MessageQueue.GameMessages.QueueAlert(NotificationMessage, string.Empty, delegate(MessageQueue.MessageResult result) {
					deferred.Finish(PurchaseResultDeferredState.Success, null);
				}, "OK");
			}, delegate() {
				deferred.Finish(PurchaseResultDeferredState.Cancel, null);
			});
		};

		if (string.IsNullOrEmpty(ConfirmationMessage)) {
			doPurchase();
		} else {
			// The price is substituted for {0} in the confirmation text.
			string message = string.Format(ConfirmationMessage, DisplayPrice);
			MessageQueue.GameMessages.QueueMessage(message, string.Empty, delegate(MessageQueue.MessageResult result) {
				if (result.Result == DialogResult.Yes) {
					doPurchase();
				} else {
					deferred.Finish(PurchaseResultDeferredState.Cancel, null);
				}
			}, "Yes", "No");
		}
		return deferred;
	}

	public override bool GetUnlocked(ISaveGameBase saveGame = null) {
		// Without a save game only the base check applies; with one the contents must also be
		// valid for it.
		return (saveGame == null || Contents.IsValid(saveGame)) && base.GetUnlocked(saveGame);
	}

	protected override void AwardGoods(ISaveGameBase game, int quantity, TransactionData transaction) {
		if (transaction != null) {
			// With a transaction the contents are attached to it rather than applied here.
			transaction.Contents = Contents;
		} else {
			for (int i = 0; i < quantity; i++) {
				// Quantity 3 applies the whole bundle three times, with the bundle ID as source.
				Contents.ApplyAwards(game, ID);
			}
		}
	}

	public bool IncludesItem(InventoryItem inventoryItem) {
		return Contents.GetInventory(inventoryItem.ID) != null;
	}
	
	public bool IncludesExpirable(ExpirableItem expirableItem) {
		return Contents.GetExpirable(expirableItem.ID) != null;
	}

	public override string PrimaryInventoryItem {
		get {
			var item = Contents.GetInventory().FirstOrDefault();
			if (item == null) return null;
			return item.ItemID;
		}
	}
}
}
