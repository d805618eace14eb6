/*
 * Rod row of the upgradable shop; using it equips the current rod together with the sibling
 * ShopDisplayItemReel's reel.
 */
using Rebar.Config;

using UnityEngine.UI;

public class ShopDisplayItemRod : ShopDisplayItemUpgradable<Rod>
{
    protected override InventoryItem[] GetItemsToUse()
    {
        return new [] {GetItemToUse(), GetComponent<ShopDisplayItemReel>().GetItemToUse()};
    }
    
    protected override Rod GetCurrentlyUsedItem()
    {
        return CurrentGame.Player.SelectedRod;
    }
}
