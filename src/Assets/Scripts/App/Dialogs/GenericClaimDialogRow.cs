/*
 * Base for claim rows: holds the save game given to Setup. Claimed saves only when that save is
 * the save manager's current one, and always posts ClaimRowClaimed with the row as sender.
 */
using UnityEngine;
using Rebar.Saving;
using Rebar.Util;

public class GenericClaimDialogRow : MonoBehaviour
{
    public const string ClaimedNotification = "ClaimRowClaimed";

    protected SaveGame SaveGame;

    protected void Setup(SaveGame saveGame)
    {
        this.SaveGame = saveGame;
    }

    protected void Claimed(SaveGame saveGame)
    {
        if (AbstractSaveManager.AbstractInstance != null && AbstractSaveManager.AbstractInstance.CurrentSaveGameBase == saveGame)
        {
            AbstractSaveManager.AbstractInstance.SaveData(false, false, false);
        }
        NotificationCenter.DefaultCenter.PostNotification(ClaimedNotification, this);
    }
}
