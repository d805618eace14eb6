/*
 * Reel row of the upgradable shop. While no reel is owned, it waits for the rod on the same
 * GameObject to be bought and then rebuilds itself.
 */
using Rebar.Config;
using Rebar.Util;

public class ShopDisplayItemReel : ShopDisplayItemUpgradable<Reel>
{
    public override void Initialize(SaveGame saveGame, Game currentGame, StoreItemBundle[] items, string source)
    {
        base.Initialize(saveGame, currentGame, items, source);
        if (!OwnAny)
        {
            // Clears every registration this object holds, then listens only for the sibling rod's
            // purchase notification.
            NotificationCenter.DefaultCenter.RemoveObserver(this);
            var rod = GetComponent<ShopDisplayItemRod>();
            if (rod)
            {
                NotificationCenter.DefaultCenter.AddObserver(RodPurchased,
                                                             ShopItemPurchasedNotification,
                                                             rod);
            }
        }
    }

    void RodPurchased(Notification note)
    {
        // Stops listening so that the rebuild below starts clean; it subscribes again if there is
        // still no reel.
        NotificationCenter.DefaultCenter.RemoveObserver(this);
        Initialize(SaveGame, CurrentGame, AllItems, Source);
    }

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    protected override Reel GetCurrentlyUsedItem()
    {
        return CurrentGame.Player.SelectedReel;
    }
}
