/*
 * Fills one toggle cell of an inventory grid for an item. A null item hides the item content.
 * Otherwise the cell shows the icon, the count and a lock badge. Quantity is shown for items that
 * are held or were ever owned. Toggle colors switch to the disabled color when none are held. The
 * lock appears when none are held and the store item is still locked.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar.Config;
using Rebar.Saving;

[RequireComponent(typeof(Toggle))]
public partial class InventorySelectionInstance : MonoBehaviour
{
    public Image ItemImage;
    public Text Count;

    public GameObject ItemData;
    public GameObject QuantityData;
    public GameObject Lock;
    public Text UnlockLevel;

    public InventoryItem DisplayedItem
    {
        get;
        private set;
    }

    public void SetItem(SaveGame saveGame, InventoryItem item, int count, bool everOwned)
    {
        if (item == null)
        {
            this.ItemData.SetActive(false);
            this.DisplayedItem = null;
        }
        else
        {
            this.ItemData.SetActive(true);
            if (count > 0 || everOwned)
            {
                QuantityData.SetActive(true);
            }
            else
            {
                QuantityData.SetActive(false);
            }

            var toggle = GetComponent<Toggle>();
            var colors = toggle.colors;
            Color c;
            // Normal, highlighted and pressed states all get the same color, so a zero-count cell
            // looks dimmed in every state.
            c = count > 0 ? Color.white : colors.disabledColor;
            colors.pressedColor = c;
            colors.highlightedColor = c;
            colors.normalColor = c;
            toggle.colors = colors;

            // Clearing the previous sprite first means a reused cell shows no stale icon while the
            // new one loads.
            ItemImage.overrideSprite = null;
            // For example, 42 shows "42", 1000 shows "999+", and an unlimited-use item shows the
            // infinity sign whatever its count.
            Count.text = item.UnlimitedUse ? "∞" : count <= 999 ? count.ToString() : "999+";
            DisplayedItem = item;
            if (DisplayedItem.Icon == null)
            {
                DisplayedItem.LoadIcon(delegate(Sprite s)
                {
                    ItemImage.overrideSprite = s;
                    FixLater(0f);
                });
            }
            else
            {
                ItemImage.overrideSprite = DisplayedItem.Icon;
                FixLater(0f);
                FixLater(0.1f);
            }

            var storeItem = item.GetStoreItem();
            if (count > 0 || storeItem.GetUnlocked(saveGame))
            {
                Lock.SetActive(false);
            }
            else
            {
                Lock.SetActive(true);
                int level = TackleBox.Instance.GetIntValue(storeItem.UnlockedVariable, null, 0);
                UnlockLevel.text = "LVL " + level;
            }
        }
    }
}
