/*
 * Drives a lure picker made of a grid of lure cells, a detail panel for the selected lure with use
 * and buy buttons, and a dropdown of fish filters. Initialize loads every store lure, restores the
 * last fish filter (dropped when it is not at the current location), sorts the lures and fills
 * both the grid and the dropdown. A filter row calls back into ApplyFilter, which saves the choice
 * and rebuilds both lists. Toggling a grid cell updates the detail panel, while SettingUpLures
 * blocks toggle callbacks raised during a rebuild. Buying refreshes one cell or reorders the whole
 * grid, and Use hands the lure to the current game.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

using Rebar.Config;
using Rebar.Saving;

/// <summary>
/// One row in the filter dropdown; a null fish stands for the unfiltered "All Lures" entry.
/// </summary>
public class InventoryFilterRow : MonoBehaviour
{
    public InventorySelectionController Owner;
    public Text Title;
    public Image Icon;

    private Fish Filter;

    public void Initialize(Fish filter)
    {
        Filter = filter;

        if(filter == null)
        {
            Title.text = "[All Lures]";
            Icon.overrideSprite = null;
            return;
        }

        Title.text = filter.Name;
        // Rows are reused, so the previous sprite is cleared before the fish loads its own icon.
        Icon.overrideSprite = null;
        filter.LoadOverrideIcon(Icon);
    }

    public void ApplyFilter()
    {
        Owner.ApplyFilter(Filter);
    }
}

public class InventorySelectionController : MonoBehaviour
{
    public GridLayoutGroup Grid;
    public ScrollRect ScrollingArea;

    private Lure SelectedLure;
    public Image SelectedImage;
    public Text SelectedName;
    public Text SelectedDescription;

    public GameObject Dropdown;

    public Button UseButton;
    public Button BuyButton;
    public GameObject PurchaseInfo;
    public Text Cost;

    public LurePatternDisplayer PatternDisplay;

    private GameObject lastSelectedContainer;
    private Lure lastSelectedLure;

    private Lure[] AllLures;
    public InventoryFilterRow ActiveFilterRow;
    private Fish ActiveFilter;

    private SaveGame SaveGame;
    private Game CurrentGame;
    private string Source;

    public void Initialize(SaveGame saveGame, Game currentGame, Lure selectedLure, string source)
    {
        var lures = TackleBox.Instance.Store.GetItems("lure");
        var db = TackleBox.Instance.Inventory;
        // Store items whose primary inventory item does not resolve to a lure are dropped.
        AllLures = lures.Select(e => db.Get<Lure>(e.PrimaryInventoryItem)).Where(e => e != null).ToArray();

        SaveGame = saveGame;
        CurrentGame = currentGame;
        Source = source;

        SelectedLure = selectedLure;



        string filterId = saveGame.PreferencesData.LastSelectedFish;
        // The saved filter is checked only during a game; outside one, any saved fish is kept.
        if (currentGame != null && !currentGame.Location.GetFishInLocation().Contains(filterId))
        {
            filterId = string.Empty;
        }

        ActiveFilter = TackleBox.Instance.Fish.Get(filterId);

        BuyButton.interactable = false;
        UseButton.interactable = false;
        // Use is hidden outside a game, where there is no player to equip the lure.
        UseButton.gameObject.SetActive(CurrentGame != null);
        ReorderLures();
        SetupLures();
        SetupFilters();
    }

    private void ReorderLures()
    {
        System.Array.Sort(AllLures, CompareLures);
    }

    /// <summary>
    /// Owned lures sort first, and within the same ownership lower unlock levels come first, for
    /// example level 3 before level 7.
    /// </summary>
    private int CompareLures(Lure a, Lure b)
    {
        bool aOwn = SaveGame.Inventory.OwnAny(a.ID);
        bool bOwn = SaveGame.Inventory.OwnAny(b.ID);

        if(aOwn && !bOwn)
        {
            return -1;
        }

        if(bOwn && !aOwn)
        {
            return 1;
        }

        int aUnlockLevel = TackleBox.Instance.GetIntValue(a.GetStoreItem().UnlockedVariable, null, 0);
        int bUnlockLevel = TackleBox.Instance.GetIntValue(b.GetStoreItem().UnlockedVariable, null, 0);

        return aUnlockLevel.CompareTo(bUnlockLevel);
    }

    /// <summary>
    /// Set while SetupLures runs, so toggle events raised by changing isOn do not re-enter the
    /// selection logic.
    /// </summary>
    private bool SettingUpLures;

    private void SetupLures()
    {
        SettingUpLures = true;
        Lure[] sortedLures = AllLures.Where(InActiveFilter).ToArray();

        GameObject selectedContainer = null;
        SetCells(sortedLures.Length);
        var cells = Grid.GetComponentsInChildren<InventorySelectionInstance>(true);
        IEnumerator<InventorySelectionInstance> currentSpot = cells.AsEnumerable().GetEnumerator();

        // Switch-off is allowed while rebuilding so that no cell is on when the selection was
        // filtered out; selecting a lure turns it back off.
        Grid.GetComponent<ToggleGroup>().allowSwitchOff = true;
        foreach (Lure lure in sortedLures)
        {
            // Cells beyond the count from SetCells are inactive, so the loop skips them and each
            // lure lands in the next visible cell.
            do
            {
                currentSpot.MoveNext();
            }
            while (!currentSpot.Current.gameObject.activeInHierarchy);
            // The cell that receives the same lure object as SelectedLure becomes the one whose
            // selection is restored.
            var selected = lure == SelectedLure;
            SetLureAtSpot(currentSpot.Current, lure, selected);
            if (selected)
            {
                selectedContainer = currentSpot.Current.gameObject;
            }
        }

        // Remaining cells are blanked and made non-interactable.
        while (currentSpot.MoveNext())
        {
            SetLureAtSpot(currentSpot.Current, null, false);
        }

        if (selectedContainer != null)
        {
            NewLureSelectedInternal(selectedContainer);
        }
        else
        {
            SelectedImage.overrideSprite = null;
            SelectedName.text = string.Empty;
            SelectedDescription.text = string.Empty;
            Cost.text = string.Empty;
            UseButton.interactable = false;
            BuyButton.interactable = false;
            PatternDisplay.gameObject.SetActive(false);
        }

        // The grid scrolls back to the top after every rebuild.
        ScrollingArea.verticalNormalizedPosition = 1f;
        SettingUpLures = false;
    }

    private void SetupFilters()
    {
        FishDatabase db = TackleBox.Instance.Fish;

        IEnumerable<Fish> filterFish;
        if (CurrentGame != null)
        {
            // During a game, only fish found at the current location are offered; otherwise the
            // whole fish database is.
            filterFish = CurrentGame.Location.GetFishInLocation().Select(db.Get).ToList();
        }
        else
        {
            filterFish = db;
        }

        // The list is copied so that a null can be put first for the "All Lures" row.
        filterFish = new List<Fish>(filterFish);

        ((List<Fish>)filterFish).Insert(0, null);

        ActiveFilterRow.Initialize(ActiveFilter);

        var pool = Dropdown.GetComponentsInChildren<InventoryFilterRow>(true).ToArray();
        IEnumerator<InventoryFilterRow> currentSpot = pool.AsEnumerable().GetEnumerator();

        // The distinct uppercase characters of all fish names are requested from the row font up
        // front, so their glyphs are in the dynamic font texture.
        string allChars = new string(filterFish.Where(e => e != null).SelectMany(e => e.Name.ToUpper().ToCharArray()).Distinct().ToArray());
        pool[0].Title.font.RequestCharactersInTexture(allChars, pool[0].Title.fontSize);

        foreach (Fish filter in filterFish)
        {
            InventoryFilterRow row;
            // Pooled rows are reused in order, and the first row is cloned once the pool runs out;
            // rows left over are hidden after the loop.
            if (currentSpot.MoveNext())
            {
                row = currentSpot.Current;
                row.gameObject.SetActive(true);
            }
            else
            {
                row = Instantiate(pool[0]);
                row.transform.SetParent(pool[0].transform.parent, false);
            }
            row.Initialize(filter);
        }

        while (currentSpot.MoveNext())
        {
            currentSpot.Current.gameObject.SetActive(false);
        }
    }

    private bool InActiveFilter(Lure lure)
    {
        // A null filter passes every lure; otherwise the lure needs a positive attraction for that
        // fish.
        return ActiveFilter == null || lure.AttractionForFish(ActiveFilter) > 0;
    }

    private void SetLureAtSpot(InventorySelectionInstance spot, Lure lure, bool selected)
    {
        // Earned count plus transaction count; any value above zero tells the cell that the lure
        // was owned at some point, whatever the current count.
        int everOwned = lure != null ? SaveGame.GameData.Inventory.GetEarned(lure.ID) + SaveGame.Transactions.GetInventory(lure.ID) : 0;
        spot.SetItem(SaveGame, lure, lure != null ? SaveGame.Inventory[lure.ID] : 0, everOwned > 0);
        Toggle spotToggle = spot.GetComponent<Toggle>();
        Selectable.Transition transition = spotToggle.transition;
        Toggle.ToggleTransition toggleTransition = spotToggle.toggleTransition;
        // Transitions are turned off while isOn changes, so the change does not play a visual
        // transition, and both settings are restored afterward.
        spotToggle.transition = Selectable.Transition.None;
        spotToggle.isOn = selected;
        spotToggle.interactable = lure != null;
        spotToggle.transition = transition;
        spotToggle.toggleTransition = toggleTransition;
    }

    private void SetCells(int cellCount)
    {
        // Worked example: a height of 500.4 floors to 500, and with 120-high cells that gives 4.17
        // rows, which rounds up to 5; 480 gives exactly 4.0, which stays 4.
        float height = Mathf.Floor(((RectTransform)ScrollingArea.transform).rect.height);
        float rowCount = height / Grid.cellSize.y;
        int minRows;
        if (Mathf.Abs(rowCount - (int)rowCount) < 0.1f)
        {
            minRows = Mathf.FloorToInt(rowCount);
        }
        else
        {
            minRows = Mathf.CeilToInt(rowCount);
        }

        // An inactive first child adds one more row to the minimum.
        if (!Grid.transform.GetChild(0).gameObject.activeSelf)
        {
            minRows++;
        }

        int cols = Grid.constraintCount;

        // The count is rounded up to whole rows and is at least the minimum: 7 lures, 3 columns
        // and 5 rows give max(9, 15) = 15 cells.
        cellCount = Mathf.Max(Mathf.CeilToInt((float)cellCount / cols) * cols, minRows * cols);

        var cells = Grid.GetComponentsInChildren<InventorySelectionInstance>(true);

        int i = 0;
        for (; i < cellCount; i++)
        {
            InventorySelectionInstance cell;
            if (i < cells.Length)
            {
                cell = cells[i];
            }
            else
            {
                // Cells beyond those that already exist are cloned from the first one.
                cell = Instantiate(cells[0]);
                cell.transform.SetParent(Grid.transform, false);
            }
            cell.gameObject.SetActive(true);
        }
        for (; i < cells.Length; i++)
        {
            cells[i].gameObject.SetActive(false);
        }
    }

    public void NewLureSelected(GameObject container)
    {
        if (!SettingUpLures)
        {
            NewLureSelectedInternal(container);
        }
    }

    private bool NewLureSelectedInternal(GameObject container)
    {
        var toggle = container.GetComponent<Toggle>();
        // Only a toggle turning on updates the panel, and the return value says whether that
        // happened.
        if (toggle.isOn)
        {
            // Once a lure is chosen, the group can no longer be switched off, so a selection
            // always stays.
            toggle.group.allowSwitchOff = false;
            var item = container.GetComponentInChildren<InventorySelectionInstance>();
            var lure = SelectedLure = (Lure)item.DisplayedItem;
            lastSelectedLure = lure;
            lastSelectedContainer = container;
            SelectedName.text = lure.Name;
            SelectedDescription.text = lure.Description;
            if (lure != null)
            {
                lure.LoadOverrideIcon(SelectedImage);
                // Use needs a current game and at least one owned copy.
                UseButton.interactable = CurrentGame != null && SaveGame.Inventory.OwnAny(lure.ID);
                var storeItem = lure.GetStoreItem();
                BuyButton.interactable = storeItem.GetUnlocked(SaveGame);
                PatternDisplay.gameObject.SetActive(true);
                PatternDisplay.SetLure(SaveGame, lure);
                // Purchase info and price are shown only for store items that are bundles.
                if (storeItem as StoreItemBundle != null)
                {
                    PurchaseInfo.SetActive(true);
                    Cost.text = storeItem.DisplayPrice;
                }
                else
                {
                    PurchaseInfo.SetActive(false);
                }
            }
            else
            {
                SelectedImage.overrideSprite = null;
                UseButton.interactable = false;
                BuyButton.interactable = false;
                Cost.text = CurrencyType.Basic.ToString(0f, false);
                PatternDisplay.gameObject.SetActive(false);
            }

            return true;
        }
        return false;
    }

    public void BuyPresed()
    {
        var item = lastSelectedLure.GetStoreItem();

        if (item != null)
        {
            // Ownership is read before buying: a lure already owned only refreshes its own cell,
            // while a first purchase changes the sort order, so the grid is reordered and rebuilt.
            bool owned = SaveGame.Inventory.OwnAny(lastSelectedLure.ID);
            item.Purchase(SaveGame, Source, 1)
                .HandlePurchaseResult(SaveGame, delegate()
                {
                    if (owned)
                    {
                        SetLureAtSpot(lastSelectedContainer.GetComponent<InventorySelectionInstance>(), lastSelectedLure, true);
                        NewLureSelectedInternal(lastSelectedContainer);
                    }
                    else
                    {
                        ReorderLures();
                        SetupLures();
                    }
                }, null);
        }
    }

    public void ToggleDropdown()
    {
        Dropdown.SetActive(!Dropdown.activeSelf);
        SaveGame.Tutorials.Step(TutorialStep.OpenLureFilter);
    }

    public void ApplyFilter(Fish filter)
    {
        ActiveFilter = filter;
        // The ID is saved, or an empty string for "All Lures", so that the next Initialize
        // restores the filter.
        SaveGame.PreferencesData.LastSelectedFish = filter != null ? filter.ID : string.Empty;
        SetupLures();
        // Filters are rebuilt so that the header row shows the new filter.
        SetupFilters();
        Dropdown.SetActive(false);
        SaveGame.Tutorials.Step(TutorialStep.ChooseLureFilter);
    }

    public void Use()
    {
        // The choice is saved even outside a game; only during a game is the lure equipped and the
        // overlay closed.
        SaveGame.Prefs.Data.LastSelectedLure = lastSelectedLure.ID;
        if (CurrentGame != null)
        {
            CurrentGame.Player.SelectedLure = lastSelectedLure;
            Overlay.ActiveOverlay.PressedBack();
        }
    }
}
