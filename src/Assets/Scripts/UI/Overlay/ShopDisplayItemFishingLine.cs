/*
 * Shows a fishing line as a refillable stock. A durability bar compares how much the player holds
 * with the bundle's full amount, and the buy button refills until full. The row counts as locked
 * only when the player holds none and the item is not unlocked; in that case the unlock level is
 * shown instead.
 */
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;

using UnityEngine;
using UnityEngine.UI;

public class ShopDisplayItemFishingLine : ShopDisplayItem
{
    public Image DurabilityBar;
    public Button UseButton;
    
    public GameObject Unlocked;
    public GameObject Locked;
    public Text UnlockLevel;
    
    public override void Initialize(SaveGame saveGame, Game currentGame, StoreItem storeItem, string source)
    {
        base.Initialize(saveGame, currentGame, storeItem, source);
        DisplayedItem = storeItem;
        Name.text = storeItem.Description;
        var item = (StoreItemBundle)storeItem;
        // Assumes the store item is a bundle whose first entry is an inventory award naming the
        // line.
        var line = TackleBox.Instance.Inventory.Get<FishingLine>(((AwardEntryInventory)item.Contents[0]).ItemID);
        Description.text = line.Description;
        
        var count = saveGame.Inventory[storeItem.PrimaryInventoryItem];
        // A line in use in the current game counts as one more held.
        if (currentGame != null && currentGame.ActiveLines.Contains(storeItem.PrimaryInventoryItem))
        {
            count ++;
        }
        if (count > 0 || storeItem.GetUnlocked(saveGame))
        {
            Locked.SetActive(false);
            Unlocked.SetActive(true);
            
            var maxCount = (int)item.Contents[0].Amount;
            if (maxCount > 0)
            {
                // E.g. 3 held against a bundle amount of 10 gives a fill of 0.3, and buying stays
                // enabled until 10 are held.
                DurabilityBar.fillAmount = ((float) count) / ((float) maxCount);
            }
            else
            {
                DurabilityBar.fillAmount = 0;
            }

            if (count > 0)
            {
                // Prefixes the price text already shown.
                Price.text = "REFILL " + Price.text;
                
            }
            BuyButton.interactable = count < maxCount;
            UseButton.interactable = count > 0;
            UseButton.gameObject.SetActive(currentGame != null);
        }
        else
        {
            Locked.SetActive(true);
            Unlocked.SetActive(false);
            
            var unlockLevel = TackleBox.Instance.GetIntValue(storeItem.UnlockedVariable, null);
            UnlockLevel.text = "LVL " + unlockLevel;
        }
    }
}
