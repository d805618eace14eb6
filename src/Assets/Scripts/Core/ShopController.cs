/*
 * Runs the shop overlay scene, in which one of a home page and the lure, rod, line, funds and
 * other pages is shown at a time. Callers build the userInfo dictionary with Settings, LoadScene
 * reads it back, and Start opens the page for any requested item. Every page switch goes through
 * SwitchToPage, which keeps DisplayedPages as a visit history so that EscapePressed can step back
 * through it and close the overlay once the history is empty. ItemToDisplayOnStart carries the
 * item to highlight into the page being opened, and each shop page clears it once it has used it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rebar;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

public class ShopController : OverlaySceneController
{
    public const string LoadedNotification = "ShopSceneLoaded";
    
    private const string CurrentGameKey = "game";
    private const string SourceKey = "source";
    private const string DisplayedItemKey = "item";
    
    public GameObject Home;
    public InventorySelectionController Lures;
    public ShopPage Rods;
    public ShopPage Line;
    public ShopPage Funds;
    public ShopPage Other;

    public Text OtherTitle;
    public RawImage OtherIcon;
    public Sprite OtherIconSprite;

    public GameObject FreeGift;

    /// <summary>
    /// Visit history used as a stack; the active page is on top. Returning to a page already in the
    /// history drops every entry above it, so no page is listed twice.
    /// </summary>
    private List<GameObject> DisplayedPages;
    private GameObject ActivePage;

    private Game CurrentGame;
    private StoreItem ItemToDisplayOnStart;
    private string Source = "Shop";
    
    protected override string NotificationName
    {
        get
        {
            return LoadedNotification;
        }
    }
    
    /// <summary>
    /// Builds the userInfo dictionary that LoadScene reads; all three keys are always present, even
    /// when their values are null.
    /// </summary>
    public static Dictionary<string, object> Settings(Game game = null, string source = "Shop", StoreItem displayedItem = null)
    {
        var ret = new Dictionary<string,object>();
        ret.Add(CurrentGameKey, game);
        ret.Add(SourceKey, source);
        ret.Add(DisplayedItemKey, displayedItem);
        return ret;
    }
    
    public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
    {
        base.LoadScene(game, userInfo);
        // Each read passes the field's current value as the default for Get.
        CurrentGame = userInfo.Get<Game,string,object>(CurrentGameKey, CurrentGame);
        Source = userInfo.Get<string,string,object>(SourceKey, Source);
        ItemToDisplayOnStart = userInfo.Get<StoreItem,string,object>(DisplayedItemKey, ItemToDisplayOnStart);
    }

    private void Start()
    {
        Overlay.ActiveOverlay.SetupForOverlayCamera(GetComponentsInChildren<Canvas>());

        // Only the home page starts visible, matching the ActivePage assignment below.
        Home.SetActive(true);
        Lures.gameObject.SetActive(false);
        Rods.gameObject.SetActive(false);
        Line.gameObject.SetActive(false);
        Funds.gameObject.SetActive(false);
        Other.gameObject.SetActive(false);
        
        DisplayedPages = new List<GameObject>();
        ActivePage = Home;

        SaveGame.Tutorials.Step(TutorialStep.ShopDisplayed, ItemToDisplayOnStart);
        if (ItemToDisplayOnStart != null)
        {
            ShowItem(ItemToDisplayOnStart);
            ItemToDisplayOnStart = null;
        }
        
        // If ShowItem switched pages, only that page is in the history; Home is pushed only when
        // no switch happened. Because of this, opening the shop straight to an item makes Escape
        // close the overlay instead of returning Home.
        if (DisplayedPages.Count == 0)
        {
            DisplayedPages.Push(ActivePage);
        }
    }

    /// <summary>
    /// Tags are checked in a fixed order, so an item tagged both currency and lure opens the funds
    /// page. An item with none of these tags opens no page but stays in ItemToDisplayOnStart.
    /// </summary>
    public void ShowItem(StoreItem toDisplay)
    {
        ItemToDisplayOnStart = toDisplay;
        if (ItemToDisplayOnStart != null)
        {
            if (ItemToDisplayOnStart.HasTag("currency"))
            {
                ShowFunds();
            }
            else if (ItemToDisplayOnStart.HasTag("lure"))
            {
                ShowLures();
            }
            else if (ItemToDisplayOnStart.HasTag("rod") || ItemToDisplayOnStart.HasTag("reel"))
            {
                ShowRods();
            }
            else if (ItemToDisplayOnStart.HasTag("line"))
            {
                ShowLines();
            }
            else if (ItemToDisplayOnStart.HasTag("other"))
            {
                ShowOther();
            }
        }
    }

    public void ShowLures()
    {
        if (SwitchToPage(Lures.gameObject))
        {
            // The requested item's primary inventory item is looked up as a Lure and passed as the
            // preselection; ItemToDisplayOnStart is not cleared on this path.
            Lures.Initialize(SaveGame, CurrentGame, ItemToDisplayOnStart != null ? TackleBox.Instance.Inventory.Get<Lure>(ItemToDisplayOnStart.PrimaryInventoryItem) : null, Source);
            SaveGame.Tutorials.Step(TutorialStep.LuresDisplayed);
        }
    }
    
    public void ShowRods()
    {
        // The tutorial step is recorded even when the rod page was already active and no switch
        // happened.
        SwitchToShopPage(Rods, TackleBox.Instance.Store.GetItems("rod"));
        SaveGame.Tutorials.Step(TutorialStep.RodsDisplayed);
    }

    public void ShowLines()
    {
        SwitchToShopPage(Line, TackleBox.Instance.Store.GetItems("line"));
        SaveGame.Tutorials.Step(TutorialStep.LinesDisplayed);
    }

    public void ShowFunds()
    {
        var store = TackleBox.Instance.Store;
        // Premium items are listed before basic items.
        SwitchToShopPage(Funds, store.GetItems("premium").Concat(store.GetItems("basic")).ToArray());
        SaveGame.Tutorials.Step(TutorialStep.FundsDisplayed);
    }

    public void ShowOther()
    {
    }

    bool SwitchToShopPage(ShopPage page, StoreItem[] items)
    {
        if (SwitchToPage(page.gameObject))
        {
            // Items hidden for this save are removed before the page receives the list.
            items = items.Where(e => !e.GetHidden(SaveGame)).ToArray();
            page.Initialize(SaveGame, CurrentGame, items, ItemToDisplayOnStart, Source);
            ItemToDisplayOnStart = null;
            return true;
        }
        return false;
    }

    bool SwitchToPage(GameObject page)
    {
        // Returns false when the page is already active, so callers skip initializing it again.
        if (ActivePage == page)
        {
            return false;
        }
        ActivePage.SetActive(false);
        ActivePage = page;
        ActivePage.SetActive(true);
        // Example: history [Home, Rods, Line] and a switch back to Rods gives existing 1, which
        // removes 3 - 1 - 1 = 1 entry and leaves [Home, Rods].
        var existing = DisplayedPages.IndexOf(page.gameObject);
        if (existing >= 0)
        {
            DisplayedPages.RemoveRange(existing + 1, DisplayedPages.Count - existing - 1);
        }
        else
        {
            DisplayedPages.Push(page.gameObject);
        }
        return true;
    }

    public override bool OverlayShouldClearContext
    {
        get
        {
            return true;
        }
    }

    public override void EscapePressed()
    {
        // Escape is ignored while a tutorial is active.
        if (SaveGame.Tutorials.ActiveTutorial)
        {
            return;
        }
        // Removes the current page and shows the one below it: [Home, Rods] becomes [Home] and
        // Home is shown. When the history is empty, the base class handles Escape.
        DisplayedPages.Pop();
        if (DisplayedPages.Count > 0)
        {
            SwitchToPage(DisplayedPages.Peek());
        }
        else
        {
            base.EscapePressed();
        }
    }
    
    public override MusicSituation MusicSituation
    {
        get
        {
            return MusicSituation.Previous;
        }
    }
}
