/*
 * A row for one fish in the daily catch. Sell removes the fish from the save game, and only when
 * that succeeds applies the award with source "dailyCatch", plays its sound, saves and notifies,
 * then hides the row.
 */
using UnityEngine;
using Rebar.Saving;

using UI = UnityEngine.UI;

public class DailyCatchDialogRow : GenericClaimDialogRow
{
    public UI.Text FishName;
    public UI.Text Reward;
    public UI.Button SellButton;

    private FishCaughtData.FishCaughtEntry Entry;
    private AwardData Award;

    public void Setup(SaveGame saveGame, FishCaughtData.FishCaughtEntry entry, int index, AwardData award)
    {
        Setup(saveGame);
        Entry = entry;
        Award = award;
        var fish = TackleBox.Instance.Fish.Get(entry.Fish.FishID);
        // A fish not in the tackle box shows its raw fish ID, followed by " #" and the index.
        FishName.text = (fish != null ? fish.Name : entry.Fish.FishID) + " #" + index;
        Reward.text = award != null ? award.GetList(" ") : string.Empty;
        // Without an award the sell button is disabled, though Sell itself does not check for one.
        SellButton.interactable = award != null;
    }

    public void Sell()
    {
        // A failed removal changes nothing; clearing Entry afterwards makes a second call return
        // early.
        if (Entry == null || !SaveGame.GameData.Fish.RemoveFishForDailyCatchSale(Entry))
        {
            return;
        }
        Entry = null;
        SellButton.interactable = false;
        if (Award != null)
        {
            Award.ApplyAwards(SaveGame, "dailyCatch");
            AwardSoundManager.PlaySoundForClaimingAward(Award);
        }
        Claimed(SaveGame);
        gameObject.SetActive(false);
    }
}
