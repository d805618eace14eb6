/*
 * Binds a shop display to one store item: it keeps the context, re-subscribes to purchase
 * notifications, fills text and icon, and sets the ownership indicators from the save's count of
 * the item's primary inventory item.
 */
using Rebar.Config;
using Rebar.Util;

public partial class ShopDisplayItem
{
    public virtual void Initialize(SaveGame saveGame, Game currentGame, StoreItem item, string source)
    {
        SaveGame = saveGame;
        CurrentGame = currentGame;
        DisplayedItem = item;
        Source = source;

        // Removing first keeps a re-initialised display from observing the notification twice.
        NotificationCenter.DefaultCenter.RemoveObserver(this);
        NotificationCenter.DefaultCenter.AddObserver(OtherItemPurchased, ShopItemPurchasedNotification);

        Name.text = item.Name;
        Description.text = item.Description;
        if (Image)
        {
            item.LoadIcon(Image);
        }

        var inventoryItem = TackleBox.Instance.Inventory.Get(item.PrimaryInventoryItem);
        int count = inventoryItem != null ? saveGame.Inventory[inventoryItem.ID] : 0;
        bool permanent = inventoryItem != null && inventoryItem.UnlimitedUse;
        // A permanent item shows Owned once bought; others show Unowned, so a consumable with
        // count 3 shows Unowned, Quantity and the text 3.
        if (Owned)
        {
            Owned.SetActive(permanent && count > 0);
        }
        if (Unowned)
        {
            Unowned.SetActive(!permanent || count <= 0);
        }
        if (Permanent)
        {
            Permanent.SetActive(permanent);
        }
        if (Quantity)
        {
            Quantity.SetActive(!permanent && count > 0);
        }
        if (QuantityAmount)
        {
            QuantityAmount.text = count.ToString();
        }

        UpdateButtonText();
        UpdateButtonInteractable();
    }
}
