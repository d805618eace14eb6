/*
 * Checks whether the player can neither afford nor own lures, lines or a lake license, counts each
 * time help is given for each reason, and plays an incentivized video that ends in the
 * PoorHouseWorkFinished event. PutThePoorToWork bumps the counters through IncrementHandoutCount.
 * Those counters are published as evaluator variables, which GivingHandouts reads against
 * configured rules. The event fires when the video completes, or for any other video result when
 * the fallback StaticAd dialog closes.
 */
using Rebar;
using Rebar.Config;
using Rebar.Sauron;
using Rebar.Util;
using System;
using System.Linq;
using UnityEngine;

public static class PoorHouse
{
    /// <summary>
    /// Holds the counters under names such as PoorHouse.Count.License and PoorHouse.Count.All, so
    /// configured expressions can depend on how often help was given.
    /// </summary>
    private static EvaluatorVariables PoorHouseVariables = new EvaluatorVariables();
    public enum WorkReason
    {
        License,
        Equipment,
    }

    /// <summary>
    /// Has one slot per WorkReason, indexed by the enum's integer value, so there are two slots
    /// here.
    /// </summary>
    private static int[] LostCount = new int[Enum.GetValues(typeof(WorkReason)).Length];

    public static event Action PoorHouseWorkFinished;

    public static bool HasNoAccessToLures(SaveGame saveGame)
    {
        return HasNoAccessToInventoryType<Lure>(saveGame, "lure_originalfloater");
    }

    public static bool HasNoAccessToLines(SaveGame saveGame)
    {
        return HasNoAccessToInventoryType<FishingLine>(saveGame, "line_promix4");
    }

    /// <summary>
    /// Returns false as soon as the default item is affordable. Otherwise it returns true only when
    /// the player owns no catalog item of type T.
    /// </summary>
    private static bool HasNoAccessToInventoryType<T>(SaveGame saveGame, string defaultID) where T : InventoryItem
    {
        InventoryItem defaultItem = TackleBox.Instance.Inventory.Get(defaultID);
        if (defaultItem.GetStoreItem().IsAffordable(saveGame))
        {
            return false;
        }
        bool hasAny = TackleBox.Instance.Inventory.GetItems<T>().Any(item => saveGame.Inventory.OwnAny(item.ID));
        return !hasAny;
    }

    public static bool HasNoAccessToLicenses(SaveGame saveGame)
    {
        // An active license on any lake means access, whatever the player can afford.
        bool activeLicense = TackleBox.Instance.Lakes.Any(lake => lake.License.IsActive(saveGame));
        if (activeLicense)
        {
            return false;
        }
        bool hasAffordable = TackleBox.Instance.Lakes.Any(lake => lake.License.GetStoreItem().IsAffordable(saveGame));
        return !hasAffordable;
    }

    private static void OnPoorHouseAdFinished()
    {
        if (PoorHouseWorkFinished != null)
        {
            PoorHouseWorkFinished();
        }
    }

    private static void OnPoorHouseAdFailed()
    {
        ShowStaticAd();
    }

    static void ShowStaticAd()
    {
        // The dialog's result is ignored, so listeners get PoorHouseWorkFinished whenever the
        // dialog closes.
        MessageQueue.SystemMessages.QueueMessage(new PrefabDialogMessage("StaticAd"), result => { if (PoorHouseWorkFinished != null) { PoorHouseWorkFinished(); } });
    }

    static Action<IncentivizedAdResult> AldedexCallback;
    public static void PutThePoorToWork(WorkReason reason, SaveGame saveGame)
    {
        IncrementHandoutCount(reason);
        string placement = "poorhouse";
        // The callback is built once and cached in the static field. Every result other than
        // Completed falls back to the static dialog.
        if (AldedexCallback == null)
        {
            AldedexCallback = result =>
            {
                if (result == IncentivizedAdResult.Completed)
                {
                    OnPoorHouseAdFinished();
                }
                else if (result == IncentivizedAdResult.ContentUnavailable)
                {
                    OnPoorHouseAdFailed();
                }
                else
                {
                    OnPoorHouseAdFailed();
                }
            };
        }
        new IncentivizedVideoLoader(placement, AldedexCallback);
    }

    public static void IncrementHandoutCount(WorkReason reason)
    {
        ++LostCount[(int)reason];
        PoorHouseVariables.SetVariable("PoorHouse.Count." + reason, LostCount[(int)reason]);
        PoorHouseVariables.SetVariable("PoorHouse.Count.All", LostCount.Sum());
    }

    public static bool GivingHandouts(WorkReason reason)
    {
        // A reason-specific key overrides the shared PoorHouse.ShowAd.All key. The configured
        // boolean is evaluated with the counters and then negated.
        string id = "PoorHouse.ShowAd." + reason;
        if (!TackleBox.Instance.DefinesValue(id))
        {
            id = "PoorHouse.ShowAd.All";
        }
        return !TackleBox.Instance.GetBoolValue(id, PoorHouseVariables, true);
    }
}
