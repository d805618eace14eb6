/*
 * Holds the player's current tackle selection (lure, rod, reel and line) plus a fish-finder flag,
 * seeded from a save's stored preferences. Each saved choice is looked up in the shared inventory
 * database, and a default item from that database is used when the lookup yields null. With a null
 * save, every property stays at its default (null or false) until it is set.
 */
using Rebar.Config;
using Rebar.Util;

public class Player
{
    public Player(SaveGame saveGame)
    {
        if (saveGame != null)
        {
            TackleBox box = TackleBox.Instance;
            InventoryItemDatabase inventory = box.Inventory;
            PreferencesData prefs = saveGame.PreferencesData;

            // FinalLure and SelectedLure start as the same lure, but after construction they are
            // set independently.
            Lure finalLure = inventory.Get<Lure>(prefs.LastSelectedLure) ?? AldedexInventoryItems.GetDefaultLure(inventory);
            this.FinalLure = finalLure;
            this.SelectedLure = finalLure;
            this.SelectedRod = inventory.Get<Rod>(prefs.LastSelectedRod) ?? AldedexInventoryItems.GetDefaultRod(inventory);
            this.SelectedReel = inventory.Get<Reel>(prefs.LastSelectedReel) ?? AldedexInventoryItems.GetDefaultReel(inventory);
            this.SelectedLine = inventory.Get<FishingLine>(prefs.LastSelectedLine) ?? AldedexInventoryItems.GetDefaultLine(inventory);
            this.HasFishFinder = false;
        }
    }

    public Lure SelectedLure
    {
        get;
        set;
    }

    public Lure FinalLure
    {
        get;
        set;
    }

    public Rod SelectedRod
    {
        get;
        set;
    }

    public Reel SelectedReel
    {
        get;
        set;
    }

    public FishingLine SelectedLine
    {
        get;
        set;
    }

    public bool HasFishFinder
    {
        get;
        set;
    }
}
