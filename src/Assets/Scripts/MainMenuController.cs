/*
 * Main menu scene controller. Start wires up TeamPlay login, game-service and quest events,
 * notification observers, the sign-in button, an optional Facebook prompt, the award badge, the
 * inbox check and the ratings prompt. OnDestroy removes all of them. Award badge refreshes that
 * come from events are delayed through UpdateAwardCountLater. Buttons that need game services
 * prompt for login, with a callback that re-enters the same handler.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar;
using Rebar.Util;
using Rebar.Util.DesignConsole;
using Rebar.Sauron;

public class MainMenuController : SceneController {
    public const string LoadedNotification = "MainMenuSceneLoaded";

    // Public outlets
    public GameObject GooglePlayGameServicesButtons;
    public GameObject DefaultGameServicesButtons;

    public Button SignInSignOut;
    public Button AwardsButton;
    public Text AwardsCount;
    public Text TeamPlayLoginTitle;

    public GameObject Background3DContent;
    public Canvas Title;
    public GameObject InboxMessageNotificationIcon;

    // Launch behavior
    private static bool Launched = false;

	// Sceen Controller implementation
    protected override string NotificationName {
        get {
            return MainMenuController.LoadedNotification;
        }
    }

    void Start() {
        Overlay.ActiveOverlay.SetupForOverlayCamera(this.GetComponent<Canvas>(), Title);

		// TeamPlay login and tournament tracking run only for a nonzero player ID.
		if (SaveGame.GameData.TeamPlay.PlayerID != 0)
		{
			SaveGame.TeamPlay.Login(null);

            NotificationCenter.DefaultCenter.AddObserver(UpdateAwardCountLater, "TeamPlayTournamentEndedNotification");
			// Launched is static, so it survives scene reloads. It is false on the first Start and
			// set true near the end of Start, so the refresh happens only on later visits to the
			// menu.
			if (Launched)
			{
				// Don't do this the first time we load the scene.
				SaveGame.TeamPlay.Session.RefreshAllTournaments();
			}
		}

        // The Google Play group is switched on here. SetSignInSignOut below then decides whether
        // it stays visible.
        GooglePlayGameServicesButtons.gameObject.SetActive(true);
        DefaultGameServicesButtons.gameObject.SetActive(false);

        Rebar.GameServices.Authenticated             += OnAuthenticated;
        Rebar.GameServices.AuthenticationFailed      += OnAuthenticationFailed;
        Rebar.GameServices.UserSignedOut             += OnUserSignedOut;
        Rebar.QuestsManager.QuestsLoaded             += OnAllQuestsLoaded;
        Rebar.QuestsManager.QuestAccepted            += OnQuestsUpdated;
        Rebar.QuestsManager.QuestClaimed             += OnQuestsUpdated;
        Rebar.QuestsManager.QuestCompleted           += OnQuestsUpdated;
        // QuestClaimed has two handlers: the badge refresh above and the level-up check.
        Rebar.QuestsManager.QuestClaimed             += OnQuestClaimed;

        SetSignInSignOut(!Rebar.GameServices.IsLoggedIn());

        // The Facebook dialog appears only when the claim tutorial has been seen, there is no
        // sign-in error, and the player name is empty.
        if (SaveGame.Tutorials.HasSeenTutorial(Tutorial.ClaimDialog) && !AldedexSaveManager.Instance.CheckForSigninError() && string.IsNullOrEmpty(this.SaveGame.GameData.Player.PlayerName))
        {
            FacebookSigninDialogManager.DisplayFacebookDialog(SaveGame, FacebookSigninFlowType.OnStart, MessageQueue.GameMessages);
        }

        NotificationCenter.DefaultCenter.AddObserver(UpdateAwardCountLater, "ClaimRowClaimed");
        NotificationCenter.DefaultCenter.AddObserver(UpdateAwardCountLater, "PromoCodeRedeemed");

        NotificationCenter.DefaultCenter.AddObserver(MessagesLoaded, "InboxManagerMessagesReloaded");

		// The first badge count runs immediately. Later updates go through the delayed path.
		UpdateAwardCount();

        //Check for inbox mail
        Rebar.Sauron.InboxManager.Instance.CheckForMailNow();

        Launched = true;

        //Do we need to bring up a request to rate the app
        RatingsPromptManager.Instance.ShowRatingsPromptMessage(false);
    }

    /// <summary>
    /// Schedules UpdateAwardCount by name 0.125 seconds later. Each event schedules its own call,
    /// so a burst of quest events runs several refreshes.
    /// </summary>
    private void UpdateAwardCountLater(Rebar.Util.Notification note) {
        Invoke("UpdateAwardCount", 0.125f);
    }

    private void UpdateInboxNotification() {
        // Shown only when at least one message is unread.
        InboxMessageNotificationIcon.gameObject.SetActive(InboxManager.Instance.CountUnreadMessages() > 0);
    }

    private void MessagesLoaded(Notification note) {
        UpdateInboxNotification();
    }

    /// <summary>
    /// The game-service and quest events are static. Without removing these handlers, they would
    /// keep referencing this destroyed controller.
    /// </summary>
    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
        Rebar.GameServices.Authenticated             -= OnAuthenticated;
        Rebar.GameServices.AuthenticationFailed      -= OnAuthenticationFailed;
        Rebar.GameServices.UserSignedOut             -= OnUserSignedOut;
        Rebar.QuestsManager.QuestsLoaded             -= OnAllQuestsLoaded;
        Rebar.QuestsManager.QuestAccepted            -= OnQuestsUpdated;
        Rebar.QuestsManager.QuestClaimed             -= OnQuestsUpdated;
        Rebar.QuestsManager.QuestCompleted           -= OnQuestsUpdated;
        Rebar.QuestsManager.QuestClaimed             -= OnQuestClaimed;
    }

    private void OnAuthenticated(object sender, System.EventArgs e)
    {
        SetSignInSignOut(false);
    }

    private void OnAuthenticationFailed(object sender, System.EventArgs e)
    {
        SetSignInSignOut(true);
    }

    private void OnUserSignedOut(object sender, System.EventArgs e)
    {
        SetSignInSignOut(true);
    }
    
    private void OnAllQuestsLoaded(object sender, System.EventArgs e)
    {
        UpdateAwardCountLater(null);
    }

    private void OnQuestsUpdated(object sender, QuestEventArgs e)
    {
        UpdateAwardCountLater(null);
    }

    private void OnQuestClaimed(object sender, QuestEventArgs e)
    {
        LevelUpDialog.DisplayIfNecessary(SaveGame);
    }

    private void UpdateAwardCount() {
        // An empty string means nothing can be claimed. That hides the badge's parent and skips
        // the tutorial step.
        string count = ClaimDialog.TotalAwardableCount(SaveGame);
        bool moreThanZero = count.Length > 0;
        AwardsCount.transform.parent.gameObject.SetActive(moreThanZero);
        AwardsCount.text = count;
        if (moreThanZero) {
            SaveGame.Tutorials.Step(TutorialStep.RewardReadyToClaim);
        }
    }

    /// <summary>
    /// True shows the sign-in button and hides the Google Play buttons. False does the reverse.
    /// </summary>
    private void SetSignInSignOut(bool showSignIn)
    {
        GooglePlayGameServicesButtons.SetActive(!showSignIn);
        SignInSignOut.gameObject.SetActive(showSignIn);
    }

    public void PressedSignInSignOut()
    {
        // Logging out updates the buttons right away. After Authenticate, the buttons update
        // through the Authenticated and AuthenticationFailed handlers.
        if (GameServices.IsLoggedIn())
        {
            GameServices.LogOut();
            SetSignInSignOut(true);
        }
        else
        {
            GameServices.Authenticate();
        }
    }

    public void PressedPlay() {
        GotoScene("GlobeMap", "GlobeMapSceneLoaded", GlobeMapController.Settings());
    }

    public void PressedSettings() {
        // The dialog is created in the load callback, placed under the overlay without keeping
        // world position, then given the save.
        PrefabLoader.Load("SettingsDialog", delegate(GameObject loadedPrefab) {
			SettingsDialog dlg = ((GameObject)GameObject.Instantiate(loadedPrefab)).GetComponent<SettingsDialog>();
		    dlg.transform.SetParent(Overlay.ActiveOverlay.transform, false);
            dlg.Initialize(SaveGame);
        });
    }

	public void PressedQuests()
	{
		// Quests need both platform support and a login. The login callback calls this method
		// again, so both checks are repeated.
		if (Rebar.QuestsManager.IsSupported && Rebar.GameServices.IsLoggedIn())
		{
			Rebar.QuestsManager.ShowQuests();
		}
		else
		{
			Rebar.GameServices.PromptLogin("view and accept quests", delegate {
				PressedQuests();
			});
		}
	}

	public void PressedAchievements()
	{
		if (Rebar.GameServices.IsLoggedIn())
		{
			ClaimDialog.ShowAchievements(this);
		}
		else
		{
			Rebar.GameServices.PromptLogin("view and earn achievements", delegate {
				PressedAchievements();
			});
		}
	}

	public void PressedLeaderboards() {
		if (Rebar.GameServices.IsLoggedIn()) {
	        // Unlike settings, this dialog is parented to the message queue's dialog root.
	        PrefabLoader.Load("LeaderboardsDialog", delegate(GameObject loadedObject) {
				LeaderboardsDialog dlg = ((GameObject)GameObject.Instantiate(loadedObject)).GetComponent<LeaderboardsDialog>();
		        dlg.transform.SetParent(MessageQueue.DialogRoot.transform, false);
		        dlg.Initialize(SaveGame);
	        });
        } else {
			Rebar.GameServices.PromptLogin("view leaderboards and post high scores", delegate {
				PressedLeaderboards();
			});
        }
    }

    public void PressedInbox() {
        AldedexInbox.ShowDefault();
        // The unread badge is rechecked 0.125 seconds later rather than immediately.
        Invoke("UpdateInboxNotification", 0.125f);
    }

    public void PressedRewards() {
        ClaimDialog.Show(this);
        SaveGame.Tutorials.Step(TutorialStep.ClaimDialogDisplayed);
    }

    public void PressedShop() {
        Overlay.ActiveOverlay.DisplayShop("MainMenu");
    }

    public override void EscapePressed() {
        // Inserting at index 0 puts the quit confirmation ahead of any system messages already
        // queued.
        MessageQueue.SystemMessages.InsertMessage(0, new DialogMessage("Do you really want to leave?", "Leave Game?", "Yes", "No", null), (MessageQueue.MessageResult result) => {
            if (result.Result == DialogResult.Yes) {
                // Quit it!
                Application.Quit();
            }
        });
    }

    /// <summary>
    /// The 3D background, the title canvas and the menu itself are shown or hidden together.
    /// </summary>
    public override void SetSceneContentVisible(bool visible) {
        this.Background3DContent.gameObject.SetActive(visible);
        Title.gameObject.SetActive(visible);
        this.gameObject.SetActive(visible);
    }

    public override bool HasDesignScreen {
        get {
            return true;
        }
    }

    public override DesignConsoleScreen CreateDesignConsoleScreen() {
        DesignConsoleScreen screen = new DesignConsoleScreen();
        Animator anim = Camera.main.GetComponent<Animator>();
        // The slider ranges from 1 to 50, starts at the animator's current speed, and applies each
        // change live.
        screen.AddSlider("Camera Animation Speed Multipier", 1f, 50f, anim.speed, delegate(float value) {
            anim.speed = value;
        });
        return screen;
    }

    public override MusicSituation MusicSituation {
        get {
            return MusicSituation.MainMenu;
        }
    }
}
