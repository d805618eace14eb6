/*
 * Fills a shop page with display items cloned from a prefab. If the prefab carries a rod or reel
 * display, one display receives every bundle whose primary inventory item is a rod or a reel.
 * Otherwise each store item gets its own display, and the requested item is moved to the front.
 */
using System.Collections.Generic;
using System.Linq;

using Rebar.Config;
using UnityEngine;

public class ShopPage : MonoBehaviour
{
    public ShopDisplayItem ItemPrefab;
    public Transform ItemParent;

    private List<ShopDisplayItem> DisplayedItems = new List<ShopDisplayItem>();

    public void Initialize(SaveGame saveGame, Game currentGame, StoreItem[] items, StoreItem itemToDisplay, string source)
    {
        // Earlier displays are destroyed and forgotten first, so calling Initialize again rebuilds
        // the page instead of appending to it.
        foreach (var displayed in DisplayedItems)
        {
            Destroy(displayed.gameObject);
        }
        DisplayedItems.Clear();

        if (ItemPrefab.GetComponent<ShopDisplayItemRod>() != null || ItemPrefab.GetComponent<ShopDisplayItemReel>() != null)
        {
            var display = Add();
            var rod = display.GetComponent<ShopDisplayItemRod>();
            if (rod != null)
            {
                rod.Initialize(saveGame, currentGame, Bundles<Rod>(items), source);
            }
            var reel = display.GetComponent<ShopDisplayItemReel>();
            if (reel != null)
            {
                reel.Initialize(saveGame, currentGame, Bundles<Reel>(items), source);
            }
            // The rod and reel view ignores itemToDisplay and every item that is not a bundle.
            return;
        }

        foreach (var item in items)
        {
            var display = Add();
            display.Initialize(saveGame, currentGame, item, source);
            if (item == itemToDisplay)
            {
                display.transform.SetAsFirstSibling();
            }
        }
    }

    private ShopDisplayItem Add()
    {
        var display = Instantiate(ItemPrefab);
        // Passing false keeps the prefab's local layout under ItemParent rather than its world
        // position; activating covers a prefab stored inactive.
        display.transform.SetParent(ItemParent, false);
        display.gameObject.SetActive(true);
        DisplayedItems.Add(display);
        return display;
    }

    private static StoreItemBundle[] Bundles<T>(StoreItem[] items) where T : InventoryItem
    {
        return items.OfType<StoreItemBundle>().Where(b => TackleBox.Instance.Inventory.Get(b.PrimaryInventoryItem) is T).ToArray();
    }
}
