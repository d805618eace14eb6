/*
 * Displays a series of store bundles as levels of one upgradable item, tracks which ones are owned
 * and offers the next unowned one for sale. The array form of Initialize sorts the series and
 * picks the current item. It then calls the single-item Initialize, which this class overrides to
 * fill in the level, description, owned state and progress bar. Purchases always take the first
 * unowned bundle, and PurchaseFinished moves it into ownership and shows the next one.
 */
using System;
using System.Collections.Generic;

using Rebar.Config;
using Rebar.Saving;
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

public abstract class ShopDisplayItemUpgradable<T> : ShopDisplayItem where T: InventoryItem, IUpgradableInventoryItem
{
    public Button UseButton;

    public Button UpgradeButton;
    public Text LevelBanner;
    public Text CurrentItemDescription;
    public Image ProgressBar;
    
    private List<StoreItemBundle> UnpurchasedItems = new List<StoreItemBundle>();
    private T CurrentItem;
    protected StoreItemBundle[] AllItems;
    protected bool OwnAny;

    public virtual void Initialize(SaveGame saveGame, Game currentGame, StoreItemBundle[] items, string source)
    {
        AllItems = items;
        UnpurchasedItems.Clear();
        // Series order matters: the last owned bundle becomes the current item, and unowned ones
        // keep their array order. E.g. with [A, B, C] and A and B owned, B is current and C is
        // offered; with none owned, A is both current and offered.
        var newestItem = items[0];
        for (int i = 0; i < items.Length; i++)
        {
            if (saveGame.Inventory.OwnAny(items[i].PrimaryInventoryItem))
            {
                newestItem = items[i];
            }
            else
            {
                UnpurchasedItems.Add(items[i]);
            }
        }
        OwnAny = UnpurchasedItems.Count < items.Length;
        CurrentItem = TackleBox.Instance.Inventory.Get<T>(newestItem.PrimaryInventoryItem);
        Initialize(saveGame, currentGame, UnpurchasedItems.Count > 0 ? UnpurchasedItems[0] : newestItem, source);
        if (UseButton)
        {
            UseButton.gameObject.SetActive(currentGame != null);
            UseButton.interactable = OwnAny;
        }
        UpdateBarFill(false);
    }

    void UpdateBarFill(bool animate)
    {
        if (AllItems.Length == 0)
        {
            ProgressBar.fillAmount = 0;
        }
        else
        {
            var count = AllItems.Length - UnpurchasedItems.Count;
            // E.g. 2 of 3 owned gives a fill of about 0.667.
            var progress = ((float) count) / ((float) AllItems.Length);
            if (animate)
            {
                // Clears running bar actions so that an older fill does not compete with the new
                // one.
                ProgressBar.GetActionRunner().RemoveAllActions();
                ProgressBar.AddAction(new ImageFillAction(ProgressBar, 0.25f, progress));
            }
            else
            {
                ProgressBar.fillAmount = progress;
            }
        }
    }

    public override InventoryItem GetItemToUse()
    {
        return CurrentItem;
	}
	
	public override void Initialize(SaveGame saveGame, Game currentGame, StoreItem item, string source) {
		base.Initialize (saveGame, currentGame, item, source);
        // Reads CurrentItem, so it must be set before this overload runs, as both callers in this
        // class do.
        LevelBanner.text = CurrentItem.Level;
		if (CurrentItemDescription) {
			CurrentItemDescription.text = CurrentItem.Description;
		}
		Unowned.SetActive(!OwnAny);
		Owned.SetActive(OwnAny);
        var hasUpgrade = UnpurchasedItems.Count > 0;
        UpgradeButton.gameObject.SetActive(hasUpgrade);
        Description.gameObject.SetActive(hasUpgrade);
        UpdateBarFill(true);
	}

    public override void Purchase()
    {
        // Once the whole series is owned, a buy click does nothing.
        if (UnpurchasedItems.Count > 0)
        {
            base.Purchase();
            // When the player is currently using an item from this series, this display's items
            // are equipped again without leaving the shop.
            if (CurrentGame != null && Array.IndexOf(AllItems, GetCurrentlyUsedItem().GetStoreItem()) >= 0)
            {
                UseInternal(false);
            }
        }
    }
    
    protected override void PurchaseFinished()
    {
        // The bundle just bought is the first unowned one, since GetItemToPurchase returns it.
        // After the last purchase, the completed item stays on display.
        var toRemove = UnpurchasedItems.Dequeue();
        OwnAny = true;
        CurrentItem = TackleBox.Instance.Inventory.Get<T>(toRemove.PrimaryInventoryItem);
        Initialize(SaveGame, CurrentGame, UnpurchasedItems.Count > 0 ? UnpurchasedItems[0] : toRemove, Source);
        if (UseButton)
        {
            UseButton.interactable = CurrentGame != null;
        }
    }

    protected override StoreItem GetItemToPurchase()
    {
        return UnpurchasedItems[0];
    }

    protected abstract T GetCurrentlyUsedItem();
}
