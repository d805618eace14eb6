/*
 * Sends a game either straight into the fishing scene or through a download screen that first
 * fetches the lake's content. StartGameAfterDownload checks whether the lake is ready. If it is
 * not, it gets a downloader and either shows an error or loads the download scene with the game
 * passed under GameKey. When that scene loads, LoadScene resets the progress UI, takes the game
 * back out and calls StartDownload. StartDownload subscribes to progress, success and failure
 * events, or acts at once if the download has already ended. Failure and Escape both unsubscribe,
 * cancel and return to the lake map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rebar.Util;

public class DownloadingSceneController : SceneController {
    // Public constants
    public const string LoadedNotification = "DownloadingSceneLoaded";
    /// <summary>
    /// LoadScene reads the game back with this key through the dictionary indexer, so a missing
    /// entry throws instead of yielding null.
    /// </summary>
    private const string GameKey = "game";

    // Public outlets
    public RawImage LakeLogo;
    public Image ProgressBar;
    public Text ProgressPercent;
    public Text TotalSize;
    public Text CurrentSize;

    // Private members
    private Game Game;
    /// <summary>
    /// Set by StartDownload and cleared after a failure, so EscapePressed only unsubscribes and
    /// cancels a downloader that is still live.
    /// </summary>
    private LakeDownloadManager.LakeDownloadDelegate Downloader;

    /// <summary>
    /// Returns false only when the allowance refuses the download. True means the game started, the
    /// download scene is loading, or an error dialog was queued.
    /// </summary>
    public static bool StartGameAfterDownload(Game game, LakeDownloadAllowance allowance) {
        if (LakeDownloadManager.IsLakeReady(game.Lake)) {
            StartGame(game);
            return true;
        }
        else {
            LakeDownloadManager.LakeDownloadDelegate downloader = LakeDownloadManager.EnsureLakeReady(game.Lake, allowance);
            if (downloader.Disallowed) {
                return false;
            }
            else if (!String.IsNullOrEmpty(downloader.Error)) {
                DisplayError(game, downloader);
            } else {
                // The game is registered before the level load, so the download scene's LoadScene
                // receives it under GameKey.
                SceneLoadHelper.RunOnLoad(LoadedNotification, game.SaveGame, new Dictionary<string, object>() {
                    {GameKey, game}
                });
                Application.LoadLevel("DownloadingScene");
            }
            return true;
        }
    }

    /// <summary>
    /// Retry calls back in with LoadDownloadAllowance.Always so the retry is not refused again.
    /// Cancel takes no action here.
    /// </summary>
    private static void DisplayError(Game game, LakeDownloadManager.LakeDownloadDelegate downloader) {
        const string ErrorMsg = "Check your internet connection and try again.";
        Debug.LogWarning(downloader.Error);
        MessageQueue.SystemMessages.QueueMessage("The lake could not be downloaded. " + ErrorMsg, "Error", (MessageQueue.MessageResult result) => {
            if (result.Result == DialogResult.Yes) {
                StartGameAfterDownload(game, LakeDownloadAllowance.Always);
            }
        }, "Retry", "Cancel");
    }

    // Private mothods
    private static void StartGame(Game game) {
        // The game scene's settings come from LakeController.Settings and are handed over on the
        // "GameSceneLoaded" notification.
        SceneLoadHelper.RunOnLoad("GameSceneLoaded", game.SaveGame, LakeController.Settings(game));
        Application.LoadLevel("FishingUI");
    }

    // Public methods
    public override void LoadScene(SaveGame saveGame, Dictionary<string, object> userInfo) {
        base.LoadScene(saveGame, userInfo);
        // Clears any values left from an earlier download before the first progress event arrives.
        TotalSize.text = string.Empty;
        CurrentSize.text = string.Empty;
        ProgressBar.fillAmount = 0f;
        // "P0" formats the fraction as a whole percentage, so 0 shows as zero percent in the
        // current culture's style.
        ProgressPercent.text = 0.ToString("P0");
        this.Game = (Game)userInfo[GameKey];
        LakeLogo.gameObject.SetActive(false);
        this.Game.Lake.LoadIcon(LakeLogo, true);
        StartDownload();
    }

    private void StartDownload() {
        Downloader = LakeDownloadManager.EnsureLakeReady(this.Game.Lake, LakeDownloadAllowance.Always);
        // A null downloader, or one that already holds a bundle, leaves nothing to download, so
        // the game starts directly.
        if (Downloader != null && Downloader.DownloadedBundle == null) {
            switch (Downloader.Status) {
                // Only pending or running downloads get handlers. Their outcome arrives later
                // through the events.
                case LakeDownloadStatus.NotStarted:
                case LakeDownloadStatus.Downloading:
                    Downloader.OnProgress += UpdateProgressBar;
                    Downloader.OnContentRetrieved += FinishDownloading;
                    Downloader.OnContentNotRetrieved += FailDownloading;
                    break;
                case LakeDownloadStatus.Success:
                    StartGame(Game);
                    break;
                // A download that has already failed shows the error and leaves at once, without
                // subscribing.
                case LakeDownloadStatus.Failed:
                    FailDownloading(Downloader);
                    break;
            }
        } else {
            StartGame(Game);
        }
    }

    void Start() {
        Overlay.ActiveOverlay.HUD.gameObject.SetActive(false);
    }

    void FailDownloading(object sender , Rebar.Util.GetContentSimpleDelegate.RetrievalEventArgs e)
    {
	    FailDownloading(e.Downloader);
    }

	/// <summary>
	/// Downloader is cleared before EscapePressed, so that method skips unsubscribing and
	/// cancelling and only navigates back to the lake map.
	/// </summary>
	void FailDownloading(Rebar.Util.GetContentSimpleDelegate downloader)
	{
		DisplayError(this.Game, Downloader);
        Downloader = null;
        EscapePressed();
	}

    void FinishDownloading(object sender , Rebar.Util.GetContentSimpleDelegate.RetrievalEventArgs e)
    {
        StartGame(Game);
    }

    /// <summary>
    /// The fraction drives the bar, the label and the current size. For example, 20,000,000 total
    /// bytes at 0.25 gives 5,000,000 bytes, truncated to long.
    /// </summary>
    void UpdateProgressBar(object sender , Rebar.Util.GetContentSimpleDelegate.RetrievalEventArgs e)
    {
        ProgressBar.fillAmount = e.Downloader.PercentComplete;
        ProgressPercent.text = e.Downloader.PercentComplete.ToString("P0");
        TotalSize.text = DataSizeUtil.FormatDataSize(e.Downloader.TotalSizeInBytes);
        CurrentSize.text = DataSizeUtil.FormatDataSize((long)(e.Downloader.TotalSizeInBytes * e.Downloader.PercentComplete));
    }

    /// <summary>
    /// All three handlers are detached before Cancel, so events raised from then on no longer reach
    /// this controller. The tournament is passed to the map only when the game is a TournamentGame.
    /// </summary>
    public override void EscapePressed() {
        if (Downloader != null) {
            Downloader.OnProgress -= UpdateProgressBar;
            Downloader.OnContentRetrieved -= FinishDownloading;
            Downloader.OnContentNotRetrieved -= FailDownloading;
            Downloader.Cancel();
        }
        GotoScene(this.Game.Lake.MapScene, "LakeMapSceneLoaded", LakeMapController.Settings(this.Game.Lake, referenceTime: this.Game.ReferenceTime,
            tournament: this.Game is TournamentGame ? ((TournamentGame)this.Game).Tournament : null));
    }

    protected override string NotificationName {
        get {
            return LoadedNotification;
        }
    }

    public override MusicSituation MusicSituation {
        get {
            return MusicSituation.Previous;
        }
    }
}
