/*
 * Drives one shop row: it shows a store item's price, enables its buy button, runs a purchase and
 * equips the bought gear. Price text and button state are refreshed together, either right away or
 * when a product-loaded notification arrives for the displayed product. Purchase blocks input on
 * the parent canvas and hands the item from GetItemToPurchase to the store. Its first result
 * callback calls PurchaseFinished and posts ShopItemPurchasedNotification. Subclasses change what
 * is bought and used by overriding GetItemToPurchase, GetItemsToUse and PurchaseFinished, while
 * UseInternal writes the chosen items into the running game and the saved preferences.
 */
using System.Collections.Generic;

using Rebar.Config;
using Rebar.Saving;
using Rebar.Ui;
using Rebar.Util;

using UnityEngine;
using UnityEngine.UI;

public partial class ShopDisplayItem : MonoBehaviour
{
    /// <summary>
    /// Posted with this component as the sender once a purchase completes, so other displays can
    /// observe one particular row.
    /// </summary>
    public const string ShopItemPurchasedNotification = "ShopItemPurchased";
    public const string PurchasedItemKey = "item";

    public Text Name;
    public Text Description;
    public RawImage Image;
    public GameObject Owned;
    public GameObject Permanent;
    public GameObject Quantity;
    public Text QuantityAmount;
    public GameObject Unowned;
    public Text Price;
    public Font IAPPriceFont;
    public Font CurrencyPriceFont;
    public Button BuyButton;
    
    protected SaveGame SaveGame;
    protected Game CurrentGame; //Exists if items in this spot can be used right away
    protected StoreItem DisplayedItem;
    protected string Source;

    private void ProductLoaded(Notification note)
    {
        // Passing null as the sender drops every product-loaded registration this object holds, so
        // the refresh below runs once.
        NotificationCenter.DefaultCenter.RemoveObserver(this, "InAppPurchaseProductLoaded", null);
        UpdateButtonText();
        UpdateButtonInteractable();
    }

    private void OtherItemPurchased(Notification note)
    {
        UpdateButtonText();
        UpdateButtonInteractable();
    }

    private void UpdateButtonText()
    {
        var priceStr = DisplayedItem.DisplayPrice;
        var orig = Price.fontSize;
        // A currency item takes the currency font; otherwise an IAP product for which
        // HasInvalidProduct() is true takes the IAP font; with neither, the font is left as it is.
        if (CurrencyPriceFont != null && DisplayedItem.VirtualCurrency.HasValue)
        {
            Price.font = CurrencyPriceFont;
        }
        else if (IAPPriceFont != null && DisplayedItem.Product != null && DisplayedItem.HasInvalidProduct())
        {
            Price.font = IAPPriceFont;
        }
        // The size read before the font swap is written back so that changing the font does not
        // change the text size.
        Price.fontSize = orig;
        if (priceStr != null)
        {
            Price.text = priceStr;
        }
        else
        {
            // With no price yet, show a placeholder and wait for the product-loaded notification
            // from this product, which reruns this method and the interactable check.
            Price.text = "Loading";
            var product = DisplayedItem.Product;
            if (product != null)
            {
                NotificationCenter.DefaultCenter.AddObserver(ProductLoaded,
                                                             "InAppPurchaseProductLoaded",
                                                             DisplayedItem.Product);
            }
        }
    }

    private void UpdateButtonInteractable()
    {
        var product = DisplayedItem.Product;
        // Buying needs the item unlocked in the save; an IAP product must also report Valid, while
        // items without a product only need the unlock.
        BuyButton.interactable = DisplayedItem.GetUnlocked(SaveGame)
            && (product == null || product.Validity == InAppPurchaseValidity.Valid);
    }

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    public virtual void Purchase()
    {
        var toPurchase = GetItemToPurchase();
        //Ignore any clicks while things resolve
        var disabledHandler = GetComponentInParent<GraphicRaycaster>();
        // Disabling the parent GraphicRaycaster makes the whole canvas ignore clicks; both result
        // callbacks turn it back on.
        disabledHandler.enabled = false;
        toPurchase.Purchase(SaveGame,
                            Source,
                            1)
            .HandlePurchaseResult(SaveGame,
            () => {
                disabledHandler.enabled = true;
                // Bundles play the award sound for their contents before the display is rebuilt
                // and the purchase notification goes out.
                if (toPurchase is StoreItemBundle)
                {
                    AwardSoundManager.PlaySoundForClaimingAward(((StoreItemBundle)toPurchase).Contents);
                }
                PurchaseFinished();
                NotificationCenter.DefaultCenter.PostNotification(ShopItemPurchasedNotification, this, new Dictionary<string, object>{{PurchasedItemKey, toPurchase}});
            },
            () => {disabledHandler.enabled = true;},
            null);
    }
    protected virtual void PurchaseFinished()
    {
        // Rebuilds the display from the same inputs so price, ownership and buttons reflect the
        // new save state.
        Initialize(SaveGame, CurrentGame, DisplayedItem, Source);
    }

    protected virtual StoreItem GetItemToPurchase()
    {
        return DisplayedItem;
    }
    
    protected virtual InventoryItem[] GetItemsToUse()
    {
        return new [] {GetItemToUse()};
    }

    public virtual InventoryItem GetItemToUse()
    {
        return TackleBox.Instance.Inventory.Get(DisplayedItem.PrimaryInventoryItem);
    }

    protected void UseInternal(bool navigateBack)
    {
        // Equipping only happens inside a running game; with no game the call does nothing.
        if (CurrentGame != null)
        {
            var items = GetItemsToUse();
            foreach (var item in items)
            {
                // Each item goes into the player's matching slot and its ID is stored as the last
                // selection. An item of any other type ends the method at once: earlier items stay
                // equipped, later ones are skipped and no back navigation happens.
                if (item is Lure)
                {
                    CurrentGame.Player.SelectedLure = item as Lure;
                    SaveGame.Prefs.Data.LastSelectedLure = item.ID;
                }
                else if (item is Rod)
                {
                    CurrentGame.Player.SelectedRod = item as Rod;
                    SaveGame.Prefs.Data.LastSelectedRod = item.ID;
                }
                else if (item is Reel)
                {
                    CurrentGame.Player.SelectedReel = item as Reel;
                    SaveGame.Prefs.Data.LastSelectedReel = item.ID;
                }
                else if (item is FishingLine)
                {
                    CurrentGame.Player.SelectedLine = item as FishingLine;
                    SaveGame.Prefs.Data.LastSelectedLine = item.ID;
                }
                else
                {
                    return;
                }
            }
            if (navigateBack)
            {
                // Closes the active overlay once everything is equipped.
                Overlay.ActiveOverlay.PressedBack();
            }
        }
    }

    public void Use()
    {
        UseInternal(true);
    }
}
