/*
 * Controls which parts of a bottom bar are active (a scrolling ticker, a back button, a shop
 * button and their borders) and lets callers save and restore that layout. Awake copies the
 * inspector flags into static fields, so the layout of the most recently awakened bar is what
 * NewScene reapplies through Setup before telling the Ticker to reload its messages. PushState
 * snapshots the current flags, and PopState hands the snapshot that Pop returns back to Setup. The
 * ticker does not scroll until InitializeOverlay has built its label lists.
 */
using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;

public class BottomBar : MonoBehaviour
{
    public bool HasTicker = true;
    public bool HasBack = true;
    public bool HasShop = true;

    public Overlay Owner;
    public GameObject Ticker;
    public GameObject BackButton;
    public GameObject BackButtonBorder;
    public GameObject ShopButton;
    public GameObject ShopButtonBorder;

    private List<BottomBarState> PushedStates;

    /// <summary>
    /// Shared by every BottomBar, so the last instance to run Awake decides what NewScene restores.
    /// </summary>
    private static bool ShouldHaveTicker = true;
    private static bool ShouldHaveBack = true;
    private static bool ShouldHaveShop = true;

    void Awake()
    {
        ShouldHaveTicker = HasTicker;
        ShouldHaveBack = HasBack;
        ShouldHaveShop = HasShop;
    }
    // Invoked to set the ticker messages to load all their messages again.
    //   Should be called when we load a new scene
    public void NewScene() {
        Setup(ShouldHaveTicker, ShouldHaveBack, ShouldHaveShop);
        Ticker.GetComponent<Ticker>().NewScene();
    }

    public void InitializeOverlay()
    {
        Ticker.GetComponent<Ticker>().InitializeTicker();
    }
	
    /// <summary>
    /// The flags are written back to the public fields so that a later PushState captures what is
    /// actually shown.
    /// </summary>
    private void Setup(bool showTicker, bool showBack, bool showShop)
    {
        HasTicker = showTicker;
        HasBack = showBack;
        HasShop = showShop;

        int childCount = transform.childCount;
        // With all three flags false, every child is deactivated and the bar's own GameObject is
        // left as it was.
        bool showChildren = showTicker || showBack || showShop;

        for (int i = 0; i < childCount; ++i)
        {
            transform.GetChild(i).gameObject.SetActive(showChildren);
        }
        
        if (showChildren)
        {
            if (showTicker)
            {
                // With the ticker shown, each border follows its button, e.g. showBack true and
                // showShop false shows the back button and its border and hides the shop pair.
                if (showBack || showShop)
                {
                    // ticker + (back || shop)
                    gameObject.SetActive(true);
                    Ticker.gameObject.SetActive(true);
                    BackButton.gameObject.SetActive(showBack);
                    BackButtonBorder.gameObject.SetActive(showBack);
                    ShopButton.gameObject.SetActive(showShop);
                    ShopButtonBorder.gameObject.SetActive(showShop);
                }
                else
                {
                    gameObject.SetActive(true);
                    Ticker.gameObject.SetActive(true);
                    BackButton.gameObject.SetActive(false);
                    BackButtonBorder.gameObject.SetActive(false);
                    ShopButton.gameObject.SetActive(false);
                    ShopButtonBorder.gameObject.SetActive(false);
                }
            }
            else
            {
                // Without the ticker, both borders stay hidden even for buttons that are shown.
                if (showBack || showShop)
                {
                    gameObject.SetActive(true);
                    Ticker.gameObject.SetActive(false);
                    BackButton.gameObject.SetActive(showBack);
                    BackButtonBorder.gameObject.SetActive(false);
                    ShopButton.gameObject.SetActive(showShop);
                    ShopButtonBorder.gameObject.SetActive(false);
                }
            }
        }
	}

    /// <summary>
    /// The list is created lazily and dropped again by PopState once it is empty.
    /// </summary>
    public void PushState()
    {
        if (PushedStates == null)
        {
            PushedStates = new List<BottomBarState>();
        }
        PushedStates.Push(new BottomBarState(this));
    }

    public void PopState()
    {
        // Popping with nothing pushed does nothing.
        if (PushedStates == null || PushedStates.Count == 0)
        {
            return;
        }
        PushedStates.Pop().Restore(this);
        if (PushedStates.Count == 0)
        {
            PushedStates = null;
        }
    }

    /// <summary>
    /// Holds only the three flags. Restore reapplies them through Setup, which also rewrites the
    /// bar's public flags.
    /// </summary>
    private struct BottomBarState
    {
        public BottomBarState(BottomBar bar)
        {
            Ticker = bar.HasTicker;
            Back = bar.HasBack;
            Shop = bar.HasShop;
        }

        public void Restore(BottomBar bar)
        {
            bar.Setup(Ticker, Back, Shop);
        }

        bool Ticker, Back, Shop;
    }
}
