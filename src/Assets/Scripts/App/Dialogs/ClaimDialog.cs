/*
 * Builds and runs the claim dialog, which has three sections: rewards, the daily catch and tiered
 * achievements, each with its own count badge. Show loads the prefab through a callback, calls
 * Initialize with the owning scene and parents the dialog, then optionally runs a caller action on
 * it. Initialize fills all three sections from the owner's SaveGame. Start runs later, in Unity's
 * lifecycle, and reads Owner, so Initialize must come first. Notification observers refresh the
 * matching badge when a row is claimed and destroy the dialog when save data reloads. The static
 * count helpers also feed TotalAwardableCount, so code outside the dialog can show a combined
 * badge.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using ICSharpCode.SharpZipLib.Zip;
using Prime31;

using UI = UnityEngine.UI;

/// <summary>
/// The dialog is a StaticDialog, so Yes and Dismiss come from the base class, and Start extends the
/// base Start.
/// </summary>
public class ClaimDialog : StaticDialog
{
    public GameObject DoublePayoutWatchVideoRow;
    /// <summary>
    /// FirstRow is the template for challenge, quest and challenge-award rows, and its parent is
    /// the container for every reward row, so AwardClaimed and InitializeRewards both use that
    /// parent.
    /// </summary>
    public ClaimDialogRow FirstRow;
    public ClaimDialogTournamentRow TournamentRow;
    public ClaimDialogPromoCodeRow PromoCodeRow;
    public GameObject DailyCatch;
    /// <summary>
    /// DailyCatchDialogRow components under this object, inactive ones included, are reused as the
    /// pool of daily catch rows.
    /// </summary>
    public GameObject DailyCatchWatchVideoRow;
    /// <summary>
    /// The template for tiered achievement rows. Its parent identifies achievement rows in
    /// AwardClaimed.
    /// </summary>
    public TieredAchievementRow AchievementRow;
    public UI.Text AwardCountLabel;
    public UI.Text DailyCatchCountLabel;
    public UI.Text AchievementCountLabel;
    public UI.Toggle AchievementsToggle;
    public UI.Text NoRewards;
    public GameObject NoDailyCatchNotification;
    public UI.Text NoDailyCatch;
    public UI.Text NoMoreDailyCatch;
    public UI.Text LogInForAchievementsLabel;
    public GameObject NativeAchievementsButton;

    /// <summary>
    /// Set in Initialize to false when the owner is a LakeController. When false, the reward badge
    /// counts only challenge awards, and no tournament rows are built.
    /// </summary>
    private bool ShowTournaments;

    private SceneController Owner;

    /// <summary>
    /// Returns a freshly instantiated row, so creating the row can be deferred until after sorting.
    /// </summary>
    private delegate GameObject RowInitializer();

    /// <summary>
    /// Pairs a deferred row builder with the date used to sort rows within their group before any
    /// GameObject is created.
    /// </summary>
    private class RowInfo
    {
        public RowInitializer Initializer;
        public DateTime Date;

        public RowInfo(RowInitializer init, DateTime date)
        {
            this.Initializer = init;
            this.Date = date;
        }
    }

	public static void Show(SceneController owner)
	{
        Show(owner, callback: null);
	}

    public static void ShowAchievements(SceneController owner)
    {
        // The callback runs after Initialize and parenting, so switching the toggle acts on a
        // fully built dialog.
        Show(owner, (dialog => dialog.AchievementsToggle.isOn = true));
    }

    private static void Show(SceneController owner, Action<ClaimDialog> callback)
    {
        // QuestsManager.RefreshQuests and the tutorial step below are issued after the load
        // request and not inside this callback, so they do not depend on the dialog instance
        // existing.
        PrefabLoader.Load("ClaimDialog", delegate(GameObject loadedObject)
        {
            GameObject dialog = (GameObject)UnityEngine.Object.Instantiate(loadedObject);
            // Owner must be set here, before Unity calls Start, because Start dereferences
            // Owner.SaveGame.
            dialog.GetComponent<ClaimDialog>().Initialize(owner);

            // Passing false keeps the prefab's local position and scale under the dialog root
            // instead of preserving world space.
            dialog.transform.SetParent(MessageQueue.DialogRoot.transform, false);

            if(callback != null)
                callback(dialog.GetComponent<ClaimDialog>());
        });
        QuestsManager.RefreshQuests();
        owner.SaveGame.Tutorials.Step(TutorialStep.ClaimDialogDisplayed);
    }

    protected override void Start()
    {
        base.Start();
        // Rows post "ClaimRowClaimed" with themselves as sender. The two reload notifications tear
        // the dialog down, and OnDestroy unregisters all three observers.
        NotificationCenter.DefaultCenter.AddObserver(AwardClaimed, "ClaimRowClaimed");
        NotificationCenter.DefaultCenter.AddObserver(DestroyMe, "SaveManagerDataWillReload");
        NotificationCenter.DefaultCenter.AddObserver(DestroyMe, "SaveManagerConflictSceneWillDisplay");

        LogInForAchievementsLabel.gameObject.SetActive(!GameServices.IsLoggedIn());
        LogInForAchievementsLabel.text = GameServices.GetGameServicesLoginPrompt("view achievements and claim rewards");

        // Escape can close the dialog only once the claim dialog tutorial has been seen.
        CanCloseWithEscape = Owner.SaveGame.Tutorials.HasSeenTutorial(Tutorial.ClaimDialog);
        NativeAchievementsButton.SetActive(GameServices.IsLoggedIn());
    }

    private void DestroyMe(Notification note)
    {
        Destroy(this.gameObject);
    }

    private void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    /// <summary>
    /// Finds which section was claimed from the sender row's place in the hierarchy. Reward rows
    /// share FirstRow's parent. Daily catch rows are grandchildren of DailyCatch. Achievement rows
    /// share AchievementRow's parent. A sender matching none of these only gets the level-up check.
    /// </summary>
    private void AwardClaimed(Rebar.Util.Notification note)
    {
        var row = (GenericClaimDialogRow)note.Sender;
        if (row.transform.parent == FirstRow.transform.parent)
        {
            InitializeRewardsCount();
        }
        else if (row.transform.parent.parent == DailyCatch.transform)
        {
            // After any daily catch claim, the NoDailyCatch text is shown and NoMoreDailyCatch is
            // hidden, and then the badge is recounted.
            NoDailyCatch.gameObject.SetActive(true);
            NoMoreDailyCatch.gameObject.SetActive(false);

            InitializeDailyCatchCount();
        }
        else if (row.transform.parent == AchievementRow.transform.parent)
        {
            InitializeAchievementsCount();
        }

        // The level-up dialog is only considered once the claim dialog tutorial has been seen.
        if (Owner.SaveGame.Tutorials.HasSeenTutorial(Tutorial.ClaimDialog))
        {
            LevelUpDialog.DisplayIfNecessary(Owner.SaveGame);
        }
    }

    /// <summary>
    /// Sums every claimable item shown in the rewards section. When includeTournaments is true, it
    /// counts all non-achievement unclaimed awards; when false, it counts only Challenge awards.
    /// For example, 2 challenges, 1 tournament, 1 completed quest milestone, no transactions, 1
    /// money-tree transaction and an unused bonus day give 6 with tournaments and 5 without.
    /// </summary>
    private static int AwardCount(SaveGame saveGame, bool includeTournaments)
    {
        int unclaimedCount = includeTournaments ?
            saveGame.GameData.UnclaimedAwards.Count(e => e.AwardType != UnclaimedAwardData.UnclaimedAwardType.Achievement) :
            saveGame.GameData.UnclaimedAwards.Count(e => e.AwardType == UnclaimedAwardData.UnclaimedAwardType.Challenge);

        int questCount = QuestsManager.AllQuests.Values.Count(quest => quest.currentMilestone.stateEnum == GPGQuestMilestoneState.completed);

        int transactionCount = saveGame.Transactions.GetUnclaimedTransactions().Count;

        int moneyTreeCount = saveGame.Transactions.CountTransactionsWithWithdrawableCurrency(GameTime.Now);

        // Counts as one item on a bonus day whose payouts have not yet been doubled, matching the
        // visibility of DoublePayoutWatchVideoRow.
        int doublePayoutCount = saveGame.Schedule.IsBonusDay() && !saveGame.Schedule.PayoutsDoubledToday() ? 1 : 0;

        return
            unclaimedCount +
            questCount +
            transactionCount +
            moneyTreeCount +
            doublePayoutCount;
    }

    /// <summary>
    /// When old fish are unlocked, every sellable fish counts. Otherwise yesterday's catch counts,
    /// plus 1 if older fish exist, which stands for the locked entry behind the video row. For
    /// example, 3 fish from yesterday plus some older fish give 4.
    /// </summary>
    private static int DailyCatchCount(SaveGame saveGame)
    {
        var count = saveGame.GameData.Fish.UnlockedOldFish ?
            saveGame.GameData.Fish.SellableFish().Count() :
            saveGame.GameData.Fish.YesterdaysCatch().Count() + (saveGame.GameData.Fish.HasOlderFish() ? 1 : 0);
        return count;
    }

    private static int AchievementCount(SaveGame saveGame)
    {
        return saveGame.GameData.UnclaimedAwards
                                    .Count(e => e.AwardType == UnclaimedAwardData.UnclaimedAwardType.Achievement);
    }

    /// <summary>
    /// Always includes tournaments, whatever the scene, and returns the badge text from
    /// AlertNumber, so zero yields an empty string.
    /// </summary>
    public static string TotalAwardableCount(SaveGame saveGame)
    {
        int totalAwardCount = AwardCount(saveGame, true) + DailyCatchCount(saveGame) + AchievementCount(saveGame);
        return AlertNumber(totalAwardCount);
    }

    /// <summary>
    /// A quest is shown when it is completed with its current milestone completed, or accepted with
    /// its current milestone at least started.
    /// </summary>
    private static bool ValidQuest(GPGQuest quest)
    {
        return (quest.stateEnum == GPGQuestState.completed &&
                quest.currentMilestone.stateEnum == GPGQuestMilestoneState.completed) ||
               (quest.stateEnum == GPGQuestState.accepted &&
                quest.currentMilestone.stateEnum != GPGQuestMilestoneState.notStarted);
    }

    public void Initialize(SceneController owner)
    {
        Owner = owner;
        // This must be set before InitializeRewards, which reads it both for the count and for
        // building tournament rows.
        ShowTournaments = !(Owner is LakeController);
        InitializeRewards();
        InitializeDailyCatch();
        InitializeAchievements();
    }

    /// <summary>
    /// Large, Monster and Legendary fish map to their own award; every other level, including any
    /// unlisted one, gets the Medium award.
    /// </summary>
    private AwardData AwardForFish(SavableFishEntry fish, SaveGame saveGame)
    {
        switch (fish.Level)
        {
            default:
                return AwardIDAdditions.GetAwardData(AwardID.DailyCatchMedium, saveGame);
            case FishSize.Level.Large:
                return AwardIDAdditions.GetAwardData(AwardID.DailyCatchLarge, saveGame);
            case FishSize.Level.Monster:
                return AwardIDAdditions.GetAwardData(AwardID.DailyCatchMonster, saveGame);
            case FishSize.Level.Legendary:
                return AwardIDAdditions.GetAwardData(AwardID.DailyCatchLegendary, saveGame);
        }
    }

    /// <summary>
    /// Badge text: zero or negative gives an empty string, 1 to 99 gives the number itself, and
    /// anything larger, such as 150, gives "99+".
    /// </summary>
    private static string AlertNumber(int value)
    {
        if (value <= 0)
            return string.Empty;
        if (value <= 99)
            return value.ToString();
        return "99+";
    }

    public void WatchDoublePayoutVideo()
    {
        WatchVideo("doublePayouts",
                   delegate
                   {
                       // The save change happens even if the dialog was destroyed while the video
                       // played. The check on this uses Unity's destroyed-object test, so the UI
                       // is only rebuilt on a live dialog.
                       this.Owner.SaveGame.Schedule.ActivateDoublePayouts();
                       if (this)
                           InitializeRewards();
                   });
    }

    public void WatchDailyCatchVideo()
    {
        WatchVideo("unlockDailyCatch",
                   delegate
                   {
                       // As with double payouts, the unlock is written to the save first, and the
                       // daily catch rows are rebuilt only if the dialog still exists.
                       this.Owner.SaveGame.GameData.Fish.UnlockedOldFish = true;
                       if (this)
                           InitializeDailyCatch();
                   });
    }

    private void WatchVideo(string adPointName, Action successCallback)
    {
        // The loader is created with only the ad point and the success callback, and no reference
        // to it is kept here.
        new IncentivizedVideoLoader(adPointName, successCallback);
    }

    private void InitializeDailyCatchCount()
    {
        int totalCount = DailyCatchCount(this.Owner.SaveGame);
        // The badge's parent object is hidden at zero, and the "no daily catch" notification is
        // shown only at zero.
        DailyCatchCountLabel.transform.parent.gameObject.SetActive(totalCount > 0);
        DailyCatchCountLabel.text = AlertNumber(totalCount);

        NoDailyCatchNotification.SetActive(totalCount == 0);
    }

    private void InitializeDailyCatch()
    {
        var saveGame = this.Owner.SaveGame;

        var fish = saveGame.GameData.Fish;

        InitializeDailyCatchCount();

        // The unlock-video row appears only while old fish are locked and older fish exist.
        DailyCatchWatchVideoRow.SetActive(!fish.UnlockedOldFish && fish.HasOlderFish());
    
        var sellableEntries = fish.UnlockedOldFish ?
            fish.SellableFish() :
            fish.YesterdaysCatch();

        string curFishEntryID = null;
        var curDate = DateTime.MinValue;
        var curRow = 0;
        int index = 0;

        // Existing rows, including inactive ones, form a pool. Extra rows are cloned from rows[0],
        // so the hierarchy must hold at least one DailyCatchDialogRow whenever there are entries.
        var rows = this.DailyCatch.GetComponentsInChildren<DailyCatchDialogRow>(true);

        foreach (var fishEntry in sellableEntries)
        {
            DailyCatchDialogRow row;
            
            if (index < rows.Length)
            {
                row = rows[index];
            }
            else
            {
                row = UnityEngine.Object.Instantiate(rows[0]);
                row.transform.SetParent(rows[0].transform.parent, false);
            }

            row.gameObject.SetActive(true);

            // curRow numbers consecutive entries with the same fish ID and catch day, starting at
            // 1. For example, entries A (Monday), A (Monday), B (Monday), A (Tuesday) get 1, 2, 1,
            // 1. Only adjacent entries are grouped, so the numbering depends on the enumeration
            // order.
            if (fishEntry.Fish.FishID != curFishEntryID || fishEntry.DateCaught.Date != curDate)
            {
                curRow = 1;
                curFishEntryID = fishEntry.Fish.FishID;
                curDate = fishEntry.DateCaught.Date;
            }

            var award = AwardForFish(fishEntry.Fish, saveGame);
            row.Setup(saveGame, fishEntry, curRow, award);
            curRow++;
            index++;
        }

        // Pool rows beyond the current entry count are hidden rather than destroyed, so they can
        // be reused on the next rebuild.
        for (; index < rows.Length; index++)
        {
            rows[index].gameObject.SetActive(false);
        }
    }

    private void InitializeRewardsCount()
    {
        var count = AwardCount(this.Owner.SaveGame, ShowTournaments);

        AwardCountLabel.transform.parent.gameObject.SetActive(count > 0);
        AwardCountLabel.text = AlertNumber(count);
    }

    /// <summary>
    /// Rebuilds the rewards list from scratch. Previously built rows are removed, the templates are
    /// hidden, deferred builders are collected into four groups, and then the rows are instantiated
    /// in group order.
    /// </summary>
    private void InitializeRewards()
    {
        SaveGame saveGame = this.Owner.SaveGame;
        InitializeRewardsCount();

        List<TransactionData> unclaimedTransactions = saveGame.Transactions.GetUnclaimedTransactions();
        List<TransactionData> transactionsWithWithdrawableCurrency = saveGame.Transactions.GetTransactionsWithWithdrawableCurrency(GameTime.Now);
        List<KeyValuePair<string, ChallengeData>> challenges = saveGame.GameData.Challenges.Where(kvp => saveGame.Challenges.IsInProgress(kvp.Value)).ToList();
        var unclaimedAwards = saveGame.GameData.UnclaimedAwards.Where(e => e.AwardType != UnclaimedAwardData.UnclaimedAwardType.Achievement && (ShowTournaments || e.AwardType != UnclaimedAwardData.UnclaimedAwardType.Tournament));
        List<GPGQuest> quests = QuestsManager.AllQuests.Values.Where(ValidQuest).ToList();

        //Destroy old rows
        var childCount = FirstRow.transform.parent.childCount;
        // The first four children of the reward container are kept; everything after them is
        // destroyed. Unity destroys objects at the end of the frame, so childCount is read once
        // before the loop.
        for (var i = 4; i < childCount; i++)
            Destroy(FirstRow.transform.parent.GetChild(i).gameObject);

        //Hide these puppies... we'll put them back if they have enabled them
        DoublePayoutWatchVideoRow.SetActive(saveGame.Schedule.IsBonusDay() && !saveGame.Schedule.PayoutsDoubledToday());
        FirstRow.gameObject.SetActive(false);
        TournamentRow.gameObject.SetActive(false);
        PromoCodeRow.gameObject.SetActive(false);

        var promoCodes = new List<RowInfo>();
        var aldedexChallenges = new List<RowInfo>();
        var tournaments = new List<RowInfo>();
        var gpgQuests = new List<RowInfo>();

        // Promo code rows, both unclaimed transactions and withdrawable-currency ones, are built
        // only after the claim dialog tutorial has been seen.
        if (saveGame.Tutorials.HasSeenTutorial(Tutorial.ClaimDialog))
        {
            foreach (TransactionData tx in unclaimedTransactions)
            {
                // Each builder closes over its own local copy, so the deferred call uses this
                // iteration's transaction.
                TransactionData thisTx = tx;
                promoCodes.Add(new RowInfo((() => { return (UnityEngine.Object.Instantiate(PromoCodeRow)).Setup(saveGame, thisTx, false); }), tx.TransactionDate));
            }

            foreach (TransactionData tx2 in transactionsWithWithdrawableCurrency)
            {
                var thisTx2 = tx2;
                // Withdrawable-currency rows carry today's date, so within the promo group they
                // sort after older unclaimed transactions.
                promoCodes.Add(new RowInfo((() => { return ((ClaimDialogPromoCodeRow)UnityEngine.Object.Instantiate(PromoCodeRow)).Setup(saveGame, thisTx2, true); }), GameTime.Now.Date));
            }
        }

       foreach(KeyValuePair<string, ChallengeData> challengeEntry in challenges)
       {
           // Challenges whose key has no lake location are skipped.
           var location = TackleBox.Instance.LakeLocations.Get(challengeEntry.Key);

           if(location!=null)
           {
               var challenge = challengeEntry.Value;
               aldedexChallenges.Add(new RowInfo((() => { return ((ClaimDialogRow)UnityEngine.Object.Instantiate(FirstRow)).Setup(saveGame, location, challenge); }), challenge.StartDate));
           }
       }

       if (ShowTournaments)
       {
           foreach(var t in saveGame.GameData.TeamPlay.Tournaments)
           {
               var thisTournament = t;
               tournaments.Add(new RowInfo((() => { return ((ClaimDialogTournamentRow)UnityEngine.Object.Instantiate(TournamentRow)).Setup(saveGame, thisTournament); }), new DateTime(thisTournament)));
           }
       }

       foreach (GPGQuest quest in quests)
       {
           var thisQuest = quest;
           gpgQuests.Add(new RowInfo((() => { return ((ClaimDialogRow)UnityEngine.Object.Instantiate(FirstRow)).Setup(saveGame, thisQuest); }), quest.acceptedTimestamp));
       }

       // The earlier filter has already removed achievements, and also tournaments when
       // ShowTournaments is false. Challenge awards join the challenge group with the FirstRow
       // template, and tournament awards join the tournament group with the TournamentRow
       // template.
       foreach(var award in unclaimedAwards)
       {
           ClaimDialogRow prefab = FirstRow;
           List<RowInfo> rowList;

           switch (award.AwardType)
           {
               case UnclaimedAwardData.UnclaimedAwardType.Challenge:
                   rowList = aldedexChallenges;
                   break;
               case UnclaimedAwardData.UnclaimedAwardType.Tournament:
                   prefab = TournamentRow;
                   rowList = tournaments;
                   break;
               default:
                   // Any other award type is logged and produces no row.
                   Debug.LogWarning("Unknown unclaimed award type: " + award.AwardType);
                   continue;
           }
           rowList.Add(new RowInfo(() => ((ClaimDialogRow) UnityEngine.Object.Instantiate(prefab)).Setup(saveGame, award), award.CompletedDate));
       }

       bool isAny=false;
       // The final order is promo codes, then challenges, tournaments and quests, each group
       // sorted by ascending date. Rows are appended after the four kept children.
       foreach(var row in promoCodes.OrderBy(r => r.Date).Concat(aldedexChallenges.OrderBy(r => r.Date)).Concat(tournaments.OrderBy(r => r.Date)).Concat(gpgQuests.OrderBy(r => r.Date)))
       {
            var thisRow = row.Initializer();
            thisRow.transform.SetParent(FirstRow.transform.parent, false);
            isAny = true;
       }

       // NoRewards is shown only when not a single row was built.
       NoRewards.gameObject.SetActive(!isAny);
    }

    private void InitializeAchievementsCount()
    {
        var count = AchievementCount(this.Owner.SaveGame);

        AchievementCountLabel.transform.parent.gameObject.SetActive(count > 0);
        AchievementCountLabel.text = AlertNumber(count);
    }

    private void InitializeAchievements()
    {
        InitializeAchievementsCount();

        // Achievements are listed in descending ClaimableIndex order. The first reuses the
        // AchievementRow template, and each later one is a clone placed under the same parent.
        if (GameServices.IsLoggedIn())
        {
            var saveGame = this.Owner.SaveGame;
            
            var achievements = saveGame.Achievements.GetTieredAchievements().
                                                     OrderByDescending(e => e.ClaimableIndex);

            var showFirst = true;

            foreach (var achievement in achievements)
            {
                TieredAchievementRow row;
                if (showFirst)
                {
                    row = AchievementRow;
                    showFirst = false;
                }
                else
                {
                    row = (TieredAchievementRow)GameObject.Instantiate(AchievementRow);
                    row.transform.SetParent(AchievementRow.transform.parent, false);
                }

                row.Setup(saveGame, achievement);
            }
        }
        else
        {
            // When not logged in, the template row is hidden, and LogInForAchievementsLabel, set
            // in Start, prompts for login instead.
            AchievementRow.gameObject.SetActive(false);
        }
    }

    public override void Yes()
    {
        base.Yes();
        // The dismissal tutorial step is recorded after the base Yes handling.
        this.Owner.SaveGame.Tutorials.Step(TutorialStep.ClaimDialogDismissed);
        
    }

    public void GoToTournament(ClaimDialogTournamentRow tournamentRow)
    {
        // The dialog closes through Yes, which also records the dismissal step, before the globe
        // map scene loads with this row's tournament.
        Yes();
        Owner.GotoScene("GlobeMap", "GlobeMapSceneLoaded", GlobeMapController.Settings(null, tournamentRow.Tournament, true));
    }

    public void ViewTournamentResults(ClaimDialogTournamentRow tournamentRow)
    {
        // The standings dialog is queued as a game message, and this dialog stays open behind it.
        IQueueableMessage dialog = TournamentStandingsDialog.CreateDialog(false, tournamentRow.Tournament, forGameOver: false);
        MessageQueue.GameMessages.QueueMessage(dialog);
    }

    public void RedeemCode()
    {
        // The redeem dialog opens directly only once the RedeemCode tutorial has been seen. Before
        // that, a prompt is queued first.
        if (this.Owner.SaveGame.Tutorials.HasSeenTutorial(Tutorial.RedeemCode))
        {
            DisplayRedeemCodeDialog();
        }
        else
        {
            MessageQueue.GameMessages.QueueMessage("Follow us on Facebook & Twitter to get codes as they become available!",
                                                   "",
                                                   result =>
                                                   {
                                                       // A Yes result closes this dialog and opens the
                                                       // social inbox. Escape does nothing. Any other
                                                       // result opens the redeem dialog.
                                                       if (result.Result == DialogResult.Yes)
                                                       {
                                                           Dismiss();
                                                           AldedexInbox.ShowSocial();
                                                       }
                                                       else if (result.Result != DialogResult.Escape)
                                                       {
                                                           DisplayRedeemCodeDialog();
                                                       }
                                                   },
                                                   "OK","Later", null);
        }
    }

    private void DisplayRedeemCodeDialog()
    {
        MessageQueue.GameMessages.QueueMessage(new PrefabDialogMessage("RedeemCodeDialog", 
                                               (go => go.GetComponent<RedeemCodeDialog>().Initialize(this.Owner))),
                                               result =>
                                               {
                                                    // After a Yes result from the redeem dialog, the
                                                    // rewards section is rebuilt from the save.
                                                    if (result.Result == DialogResult.Yes)
                                                        InitializeRewards();
                                               });
    }

    public void ShowNativeAchievements()
    {
        AchievementsManager.ShowAchievements();
    }
}
