/*
 * Drives the game's start and main-menu flows frame by frame through the test engine: splash,
 * sign-in offer, tutorials, relaunches, notifications, message queues, settings, dialogs, audio,
 * shop, rewards, inbox and leaderboards. Every test begins with a new process state in its own
 * temp folder. LevelLoaded builds each level the game loads as its scene file would and records
 * the names in order. A relaunch is NewProcess on the same data path followed by a splash reload.
 * Waits go through Engine.StepUntil with a frame limit, and Dispose ends the run once any mail
 * check has finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using Xunit;

// The start as host/ joins it: GameSplashScene's objects, the frame loop, the server stand-in and a fresh data folder.
[Collection("Engine")]
public class StartTests : IDisposable
{
	/// <summary>
	/// Controller placed in the FishingUI level; it keeps the save and settings it is loaded with
	/// in static fields, which NewProcess clears so that null means the level hasn't loaded yet.
	/// </summary>
	class FishingUIProbe : SceneController
	{
		public static Dictionary<string, object> Settings;
		public static SaveGame Save;

		public override MusicSituation MusicSituation { get { return MusicSituation.Fishing; } }
		/// <summary>
		/// Matches the name that RunOnLoad registers under in the hand-off test.
		/// </summary>
		protected override string NotificationName { get { return "GameSceneLoaded"; } }

		public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
		{
			base.LoadScene(game, userInfo);
			Save = game;
			Settings = userInfo;
		}
	}

	/// <summary>
	/// Names of loaded levels in load order; cleared by NewProcess and ReloadTo.
	/// </summary>
	readonly List<string> levels = new List<string>();
	/// <summary>
	/// The mixer of the splash scene's InitializeSounds, read by the music volume test.
	/// </summary>
	UnityEngine.Audio.AudioMixer mixer;

	public StartTests()
	{
		NewProcess(Path.Combine(Path.GetTempPath(), "aldedex-start-" + Guid.NewGuid().ToString("N")));
		GameStart.NewPlayer();
		// Application.LevelLoaded is a static event, so Dispose has to unsubscribe, or this
		// instance would keep building scenes during later tests.
		Application.LevelLoaded += LevelLoaded;
	}

	void NewProcess(string dataPath)
	{
		GameStart.NewProcess(dataPath);
		// A relaunch needs this private static flag back at false; it is set through reflection.
		typeof(AldedexLocalNotifications).GetField("LaunchNotificationHandled", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		FishingUIProbe.Settings = null;
		levels.Clear();
	}

	void LevelLoaded(string name, bool additive)
	{
		levels.Add(name);
		if (name == GameSplashScene.Name) {
			mixer = GameSplashScene.Build().InitializationScript.GetComponent<InitializeSounds>().Mixer;
		}
		else if (name == "MainMenu") {
			StartScenes.MainMenu();
		}
		else if (name == "ShopHome") {
			StartScenes.ShopHome();
		}
		else if (name == "FishingUI") {
			new GameObject("FishingUI").AddComponent<FishingUIProbe>();
		}
	}

	static bool CheckingForMail
	{
		// Reads the inbox manager's private checkingForMail field through reflection.
		get { return (bool)typeof(Rebar.Sauron.InboxManager).GetField("checkingForMail", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Rebar.Sauron.InboxManager.Instance); }
	}

	public void Dispose()
	{
		// Waits up to 3000 frames for a mail check in flight before unsubscribing and ending the
		// run.
		Engine.StepUntil(() => !CheckingForMail, 3000);
		Application.LevelLoaded -= LevelLoaded;
		GameStart.End();
	}

	static Dialog ShownMessage(string message, string what)
	{
		// Matches message boxes by the start of their text, for messages whose endings vary.
		return GameStart.ShownDialog(d => d.MessageBox != null && d.Message.StartsWith(message), what);
	}

	static SaveGame Save
	{
		get { return AldedexSaveManager.Instance.CurrentSaveGame; }
	}

	void StartAndWaitForTheSignInOffer()
	{
		Application.LoadLevel(GameSplashScene.Name);
		// Leaves the TutorialOrLogin dialog open; tests using this then work behind it.
		GameStart.ShownDialog("TutorialOrLogin");
	}

	void ReloadTo(string level)
	{
		levels.Clear();
		Application.LoadLevel(GameSplashScene.Name);
		// Clearing first means only levels loaded by this reload count; the failure message lists
		// what did load.
		Assert.True(Engine.StepUntil(() => levels.Contains(level), 3000), level + " not loaded: " + string.Join(", ", levels));
	}

	[Fact]
	public void AFreshStartOffersSignInBeforeTheTutorialAndNoGoesToTheTutorialLake()
	{
		Application.LoadLevel(GameSplashScene.Name);
		// No turns down sign-in and goes to the tutorial.
		GameStart.ShownDialog("TutorialOrLogin").No();

		Assert.True(Engine.StepUntil(() => FishingUIProbe.Settings != null, 3000));
		Assert.Contains("FishingUI", levels);
		// The FishingUI controller's settings hold a TutorialGame, and the save handed to it is
		// the manager's current one.
		Assert.Contains(FishingUIProbe.Settings.Values, value => value is TutorialGame);
		Assert.Same(Save, FishingUIProbe.Save);
	}

	[Fact]
	public void ASecondStartReadsTheSaveAndOnceTheTutorialIsDoneGoesToMainMenu()
	{
		StartAndWaitForTheSignInOffer();
		Save.Tutorials.SetHasSeenTutorial(Tutorial.Fishing);
		Save.GameData.Player.PlayerName = "Second Start";
		AldedexSaveManager.Instance.SaveData(false);

		// Same data path, so the relaunch reads back the save just written.
		NewProcess(Engine.DataPath);
		ReloadTo("MainMenu");
		Assert.Equal("Second Start", Save.GameData.Player.PlayerName);
		// LastSaveData is a private field of the save's base class, read through reflection to
		// check the device name in the last save's metadata.
		object lastSaved = Save.GetType().BaseType.GetField("LastSaveData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Save);
		Assert.Equal(SystemInfo.deviceName, ((MainData)lastSaved).Metadata.SavingDeviceName);
	}

	[Fact]
	public void ALastLakeWithAnActiveLicenceResumesAtItsMap()
	{
		StartAndWaitForTheSignInOffer();
		Lake lake = TackleBox.Instance.Lakes.Get("lakeMinnetonka");
		Save.Tutorials.SetHasSeenTutorial(Tutorial.Fishing);
		// Nothing is saved and no NewProcess runs before the reload, so the resume uses the save
		// still in memory.
		Save.Expirables.PurchaseInGame(lake.License);
		Save.PreferencesData.LastLocationType = PreferencesData.SceneType.LakeMap;
		Save.PreferencesData.LastLocation = lake.ID;

		ReloadTo(lake.MapScene);
		// Resuming at the map clears the stored last location type.
		Assert.Equal(PreferencesData.SceneType.None, Save.PreferencesData.LastLocationType);
	}

	[Fact]
	public void RunOnLoadHandsTheNextControllerItsSaveAndSettings()
	{
		StartAndWaitForTheSignInOffer();
		Dictionary<string, object> settings = new Dictionary<string, object> { { "lake", "lakeTahoe" } };

		// Registers the save and settings under "GameSceneLoaded", FishingUIProbe's name;
		// Assert.Same below proves that the same dictionary instance reaches it.
		SceneLoadHelper.RunOnLoad("GameSceneLoaded", Save, settings);
		Application.LoadLevel("FishingUI");

		Assert.True(Engine.StepUntil(() => FishingUIProbe.Settings != null, 300));
		Assert.Same(settings, FishingUIProbe.Settings);
		Assert.Same(Save, FishingUIProbe.Save);
	}

	[Fact]
	public void MessagesShowOneAtATimeByPriorityAndTheGameQueueIsClearedOnADataReload()
	{
		StartAndWaitForTheSignInOffer();
		List<MessageQueue.MessageResult> results = new List<MessageQueue.MessageResult>();
		// The game message is queued before the system alert; the alert is shown first, and the
		// game message isn't shown next to it.
		MessageQueue.GameMessages.QueueMessage("Keep fishing?", "Game", results.Add);
		MessageQueue.SystemMessages.QueueAlert("The server is down.", "System", results.Add);

		Dialog system = GameStart.ShownDialog(d => d.Message == "The server is down.", "the system alert");
		Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Dialog>(), d => d.Message == "Keep fishing?");
		system.Yes();
		// So far results holds only the alert's result; the game message is still waiting.
		Assert.Equal(DialogResult.Yes, results.Single().Result);

		Save.GameData.Player.PlayerName = "Signing Out";
		AldedexSaveManager.Instance.SaveData(false);
		// Signing out clears the game queue and reports the waiting message to its callback as
		// Destroyed.
		AldedexSaveManager.Instance.SignOutAndResetGame();
		Assert.Equal(DialogResult.Destroyed, results.Last().Result);
		Assert.Equal("Keep fishing?", ((DialogMessage)results.Last().Message).Message);
		Assert.False(MessageQueue.GameMessages.HasQueuedMessages);
	}

	[Fact]
	public void TheTickerDrawsTheHintsForTheLevelAndALinkedHintRunsItsAction()
	{
		StartAndWaitForTheSignInOffer();
		// Reputation exactly at the level 2 total; the two hints below are the ones given for that
		// level at this lake.
		Save.GameData.Player.Raputation = RaputationCalculator.TotalRaputationForLevel(2);
		HintTickerMessageSource hints = new HintTickerMessageSource(TackleBox.Instance.Lakes.Get("lakeMinnetonka"));
		Assert.Equal("Buy a license to fish a new lake.", hints.NextMessage(Save).Text);
		ITickerMessage linked = hints.NextMessage(Save);
		Assert.Equal("New lures are in the shop.", linked.Text);

		List<string> actions = new List<string>();
		// Records each app action as "type:info".
		EventHandler<Rebar.Sauron.AdvertisingEvents.AdvertisingAppEventArgs> handler = (sender, e) => actions.Add(e.ActionType + ":" + e.ActionInfo);
		Rebar.Sauron.AdvertisingEvents.Instance.AppAction += handler;
		try {
			linked.OnClicked();
		}
		finally {
			// Removed in finally, since AdvertisingEvents.Instance outlives the test.
			Rebar.Sauron.AdvertisingEvents.Instance.AppAction -= handler;
		}
		Assert.Equal(new[] { "ViewShop:bundle_lure_spoon" }, actions);
		// The linked hint raises an in-app action and opens no URL.
		Assert.Empty(Engine.OpenedUrls);
	}

	[Fact]
	public void ATutorialStepIsShownOnceAndItsSeenBitIsSaved()
	{
		StartAndWaitForTheSignInOffer();
		Save.Tutorials.Step(TutorialStep.LiveWellViewed);
		GameStart.ShownDialog(d => d.Message == "See your top fish.", "the live well tip").Yes();
		// Taking the same step again shows no new tip, which is checked ten frames later among
		// dialogs that aren't dismissed.
		Save.Tutorials.Step(TutorialStep.LiveWellViewed);
		Engine.Step(10);
		Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Dialog>(), d => !d.Dismissed && d.Message == "See your top fish.");
		AldedexSaveManager.Instance.SaveData(false);

		// After the save and a relaunch, the tip's seen bit is still set.
		NewProcess(Engine.DataPath);
		StartAndWaitForTheSignInOffer();
		Assert.True(Save.Tutorials.HasSeenTutorial(Tutorial.LiveWell));
	}

	static LocalNotification Scheduled(string id)
	{
		// Null when no scheduled notification has the ID; SingleOrDefault throws if two share it.
		return LocalNotificationManager.ScheduledLocalNotifications.SingleOrDefault(note => note.GetID() == id);
	}

	long SignInAndRegisterForTeamPlay()
	{
		Application.LoadLevel(GameSplashScene.Name);
		GameStart.ShownDialog("TutorialOrLogin").Yes();
		// Yes on the offer signs in; waits until the save has both an identity and a player name.
		Assert.True(Engine.StepUntil(() => Save.Identity.ID != null && Save.GameData.Player.PlayerName != null, 3000));
		bool loggedIn = false;
		Rebar.Sauron.TeamPlay.Error failed = null;
		// loggedIn is set on success and failure alike, so the wait ends either way and the next
		// check reports any error.
		Save.TeamPlay.Login(error => { failed = error; loggedIn = true; });
		Assert.True(Engine.StepUntil(() => loggedIn, 3000));
		Assert.Null(failed);
		Rebar.Sauron.TeamPlay.LocalPlayer registered = null;
		Save.TeamPlay.UpdateProfileIfNecessary((response, player) => registered = player);
		Assert.True(Engine.StepUntil(() => registered != null, 3000));
		// Keeps the registered TeamPlay player ID in the save.
		Save.GameData.TeamPlay.PlayerID = registered.PlayerID;
		// Whole days since 1970 UTC plus 100000: on day 20000.6 the cast truncates to 20000,
		// giving 120000.
		return 100000 + (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalDays;
	}

	void Join(long tournamentID)
	{
		AldedexTournament tournament = null;
		// Fetches the tournament with no time requirement, joins it, then records it in the save;
		// each server step waits up to 3000 frames.
		Save.TeamPlay.Session.TournamentFactory.Get(tournamentID, Rebar.Sauron.TeamPlay.TeamPlaySession.NoTimeRequirement, null, (response, found) => tournament = (AldedexTournament)found);
		Assert.True(Engine.StepUntil(() => tournament != null, 3000));
		Rebar.Sauron.TeamPlay.Response<Rebar.Sauron.TeamPlay.Tournament> joined = null;
		tournament.Join(null, (response, entered) => joined = response);
		Assert.True(Engine.StepUntil(() => joined != null, 3000));
		Save.TeamPlay.JoinTournament(tournament);
	}

	[Fact]
	public void OnPauseTheDailyCatchTipSheetAndTournamentEndAreScheduled()
	{
		long tournamentID = SignInAndRegisterForTeamPlay();
		// A recent catch, a tip sheet, level 10 and a joined tournament set up the three
		// notifications checked after the pause.
		Save.GameData.Fish.RecentCatches.Add(new FishCaughtData.FishCaughtEntry { DateCaught = GameTime.Now });
		Save.Expirables.PurchaseInGame(TackleBox.Instance.Expirables.Get("tipSheet90"));
		Save.GameData.Player.Raputation = RaputationCalculator.TotalRaputationForLevel(10);
		Join(tournamentID);

		Engine.Pause(true);

		// The daily claim fires at 18:57 on the next calendar day of game time; a pause on the 5th
		// at noon fires on the 6th at 18:57.
		Assert.Equal(GameTime.Now.Date.AddDays(1) + new TimeSpan(18, 57, 0), Scheduled("claim").FireDate);
		Assert.Equal(DayOfWeek.Thursday, Scheduled("tipSheet").FireDate.DayOfWeek);
		Assert.NotNull(Scheduled("tournament" + tournamentID));
	}

	[Fact]
	public void ALaunchFromATournamentStartNotificationGoesToThatTournament()
	{
		long tournamentID = SignInAndRegisterForTeamPlay();
		Save.Tutorials.SetHasSeenTutorial(Tutorial.Fishing);
		Save.GameData.Player.Raputation = RaputationCalculator.TotalRaputationForLevel(10);
		AldedexSaveManager.Instance.SaveData(false);

		NewProcess(Engine.DataPath);
		// Delivers a launch notification before the splash loads, carrying the tournament in both
		// its ID and its tournamentID.
		Engine.ReceiveLocalNotification(new UnityEngine.iOS.LocalNotification { userInfo = new Dictionary<string, object> { { "ID", "startTournament" + tournamentID }, { "tournamentID", tournamentID } } });
		ReloadTo("GlobeMap");
		// The start goes to GlobeMap without passing through MainMenu.
		Assert.DoesNotContain("MainMenu", levels);
	}

	MainMenuController GoToMainMenu(Action setup = null)
	{
		StartAndWaitForTheSignInOffer();
		Save.Tutorials.SetHasSeenTutorial(Tutorial.Fishing);
		// setup runs before the save, so its changes are written out and read back by the
		// relaunch.
		if (setup != null) {
			setup();
		}
		AldedexSaveManager.Instance.SaveData(false);
		NewProcess(Engine.DataPath);
		ReloadTo("MainMenu");
		MainMenuController menu = null;
		// Up to 100 frames for the menu to appear and up to 3000 for its mail check, then one more
		// frame.
		Assert.True(Engine.StepUntil(() => (menu = UnityEngine.Object.FindObjectOfType<MainMenuController>()) != null, 100));
		Assert.True(Engine.StepUntil(() => !CheckingForMail, 3000), "the main menu's mail check did not finish");
		Engine.Step();
		return menu;
	}

	static T Shown<T>() where T : Component
	{
		T shown = null;
		// Up to 300 frames for a T to exist, then two more frames before it is returned.
		Assert.True(Engine.StepUntil(() => (shown = UnityEngine.Object.FindObjectOfType<T>()) != null, 300), typeof(T).Name + " was not shown");
		Engine.Step(2);
		return shown;
	}

	static void Click(Component view, string path)
	{
		// The path is relative to the view's transform; a missing path or Button makes this throw.
		view.transform.Find(path).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
	}

	[Fact]
	public void SettingsKeepVolumesUnitsAndVibrationInThePreferences()
	{
		GoToMainMenu().PressedSettings();
		SettingsDialog settings = Shown<SettingsDialog>();
		bool imperial = !Save.PreferencesData.ImperialUnits;
		bool vibration = !Save.PreferencesData.VibrationEnabled;

		settings.MusicVolume.value = -20f;
		// The sound slider's minimum is saved as -80.
		settings.SoundVolume.value = settings.SoundVolume.minValue;
		settings.MetricImperialUnits.isOn = imperial;
		settings.Vibration.isOn = vibration;
		Click(settings, "Box/Close");

		Assert.Equal(-20f, Save.PreferencesData.MusicVolume);
		Assert.Equal(-80f, Save.PreferencesData.SoundVolume);
		Assert.Equal(imperial, Save.PreferencesData.ImperialUnits);
		Assert.Equal(vibration, Save.PreferencesData.VibrationEnabled);
		// The vibration toggle also reaches TouchSense's haptics flag.
		Assert.Equal(vibration, TouchSense.instance.hapticsEnabled);
	}

	[Fact]
	public void ARenameFromTheHUDsPlayerCardCostsWhatTheConfigSaysAndASwearWordIsRefused()
	{
		GoToMainMenu();
		Save.GameData.Player.PlayerName = "Angler";
		Save.GameData.Player.Character = PlayerData.PlayerCharacterType.HumanMale;
		Save.GameData.Player.SkinColor = PlayerData.PlayerSkinColor.Fairest;
		Currency premium = Save.Currency.GetCurrency(CurrencyType.Premium);
		// 10 premium coins are enough to pay for the rename.
		premium.AwardInGame(10, "test");
		int balance = premium.Balance;
		Overlay.ActiveOverlay.HUD.DisplayPlayerCard();
		Click(GameStart.ShownDialog("PlayerCard"), "Box/Edit");
		CharacterAppearanceDialog dialog = Shown<CharacterAppearanceDialog>();

		Click(dialog, "Box/EditName");
		Dialog price = ShownMessage("Do you want to change your name for ", "the rename price");
		// The rename price shown is 5 premium.
		Assert.Equal("Do you want to change your name for " + CurrencyType.Premium.ToString(5) + "?", price.Message);
		price.Yes();
		Engine.Step(2);
		Assert.True(dialog.PlayerName.interactable);
		dialog.PlayerName.text = "Big Shit";
		dialog.PlayerName.onEndEdit.Invoke(dialog.PlayerName.text);
		// A swear word is refused: the field goes back to the old name and an alert asks to try
		// again.
		Assert.Equal("Angler", dialog.PlayerName.text);
		ShownMessage("Please try again", "the refusal").Yes();

		dialog.PlayerName.text = "Big Bass";
		dialog.PlayerName.onEndEdit.Invoke(dialog.PlayerName.text);
		// Index 1 of each toggle group means female and White; the groups are exclusive, so index
		// 0 turns off.
		dialog.Characters[1].isOn = true;
		dialog.SkinColors[1].isOn = true;
		Click(dialog, "Box/OK");
		Assert.Equal("Big Bass", Save.GameData.Player.PlayerName);
		Assert.Equal(PlayerData.PlayerCharacterType.HumanFemale, Save.GameData.Player.Character);
		Assert.Equal(PlayerData.PlayerSkinColor.White, Save.GameData.Player.SkinColor);
		Assert.False(dialog.Characters[0].isOn);
		// The rename costs 5, the HUD shows the new name, and a reopened player card shows it too.
		Assert.Equal(balance - 5, premium.Balance);
		Assert.Equal("Big Bass", Overlay.ActiveOverlay.HUD.PlayerName.text);
		GameStart.ShownDialog(d => d is PlayerCardDialog card && card.Name.text == "Big Bass", "the renamed player card");
	}

	[Fact]
	public void TheLevelUpDialogShowsWhatEachLevelNotYetShownUnlocks()
	{
		GoToMainMenu();
		// Last shown level 1 and reputation for level 3, so levels 2 and 3 haven't been shown; the
		// dialog is labelled level 3.
		Save.GameData.Player.LastLevelUpDisplayed = 1;
		Save.GameData.Player.Raputation = RaputationCalculator.TotalRaputationForLevel(3);
		LevelUpDialog.DisplayIfNecessary(Save);
		LevelUpDialog shown = Shown<LevelUpDialog>();

		Assert.Equal("Level 3", shown.Level.text);
		// Skips the container's first Text and sorts the rest, so the check doesn't depend on
		// order.
		Assert.Equal(new[] { "Silver Spoon", "Spinning Rod II" }, shown.UnlockedShopContainer.GetComponentsInChildren<UnityEngine.UI.Text>().Skip(1).Select(t => t.text).OrderBy(t => t));
		Click(shown, "Box/OK");
		// Once level 3 has been displayed, another call queues nothing.
		LevelUpDialog.DisplayIfNecessary(Save);
		Assert.False(MessageQueue.GameMessages.HasQueuedMessages);
	}

	[Fact]
	public void TheMainMenuPlaysItsThemeOnTheMusicGroupAndItsVolumeReachesTheMixer()
	{
		MainMenuController menu = GoToMainMenu();
		// Exactly one playing source has the menu theme.
		AudioSource music = UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(source => source.isPlaying && source.clip != null && source.clip.name == "MUS_Menu_Theme");
		Assert.Equal("Music", music.outputAudioMixerGroup.name);
		Assert.True(music.loop);

		menu.PressedSettings();
		Shown<SettingsDialog>().MusicVolume.value = -20f;
		float volume;
		// The slider value reaches the mixer's MusicVolume parameter.
		Assert.True(mixer.GetFloat("MusicVolume", out volume));
		Assert.Equal(-20f, volume);
	}

	[Fact]
	public void TheShopOpensOverTheMainMenuAndBackReturnsToIt()
	{
		MainMenuController menu = GoToMainMenu();
		menu.PressedShop();
		ShopController shop = Shown<ShopController>();
		// The shop loads as ShopHome, hides the menu, takes over the overlay and shows its tip.
		Assert.Contains("ShopHome", levels);
		Assert.False(menu.gameObject.activeSelf);
		Assert.Same(shop, Overlay.ActiveOverlay.Owner);
		ShownMessage("The shop is where", "the shop tip").Yes();

		Overlay.ActiveOverlay.PressedBack();
		Engine.Step(2);
		Assert.True(menu.gameObject.activeSelf);
		Assert.Same(menu, Overlay.ActiveOverlay.Owner);
		// Unity's == reports a destroyed object as null, so this checks that Back destroyed the
		// shop.
		Assert.True(shop == null);
	}

	[Fact]
	public void MainMenu_AFirstRewardShowsTheClaimTutorial_WhichClaimingAndClosingTheRewardsEnds()
	{
		// An unclaimed challenge award is added before the save, so the relaunched menu finds a
		// first reward.
		MainMenuController menu = GoToMainMenu(() => Save.GameData.UnclaimedAwards.Add(new UnclaimedAwardData(TackleBox.Instance.Challenges.Get("catchThree"), GameTime.Now)));
		Assert.NotNull(GameObject.Find("tutorial_claimdialog"));
		// While the claim tutorial is up, the drag threshold is 10000 and the free gift isn't
		// available; afterwards the threshold is back at 10 and the gift is available.
		Assert.Equal(10000, UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold);
		Assert.False(Save.Schedule.FreeGiftAvailable());

		menu.PressedRewards();
		ClaimDialog rewards = Shown<ClaimDialog>();
		// Claims through the only active row.
		rewards.FirstRow.transform.parent.GetComponentsInChildren<ClaimDialogRow>().Single(row => row.isActiveAndEnabled).ClaimButton.onClick.Invoke();
		Click(rewards, "Box/Close");
		Assert.NotNull(GameObject.Find("tutorial_claimdialog"));
		// The tutorial's seen bit is set within 10 frames of closing, and its object is gone one
		// frame later.
		Assert.True(Engine.StepUntil(() => Save.Tutorials.HasSeenTutorial(Tutorial.ClaimDialog), 10));
		Engine.Step();
		Assert.Null(GameObject.Find("tutorial_claimdialog"));
		Assert.Equal(10, UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold);
		Assert.True(Save.Schedule.FreeGiftAvailable());
		Assert.Empty(Save.GameData.UnclaimedAwards);
	}

	[Fact]
	public void MainMenu_TheRewardsDoublePayoutVideoDoublesAClaimedChallengesCoinsIntoTheSave()
	{
		MainMenuController menu = GoToMainMenu();
		Save.Tutorials.SetHasSeenTutorial(Tutorial.ClaimDialog);
		// The double payout offer is tested with seven consecutive days, level 2 and one unclaimed
		// challenge.
		Save.GameData.Schedule.ConsecutiveDays = 7;
		Save.GameData.Player.Raputation = RaputationCalculator.TotalRaputationForLevel(2);
		Save.GameData.UnclaimedAwards.Add(new UnclaimedAwardData(TackleBox.Instance.Challenges.Get("catchThree"), GameTime.Now));
		int coins = Save.Currency.Basic.Balance;
		menu.PressedRewards();
		ClaimDialog rewards = Shown<ClaimDialog>();

		Click(rewards, "Box/Rewards/List/DoublePayout/Watch");
		// The video's reward marks today's payouts doubled; the challenge then pays 30 coins.
		Assert.True(Engine.StepUntil(() => Save.Schedule.PayoutsDoubledToday(), 300));
		Engine.Step();
		rewards.FirstRow.transform.parent.GetComponentsInChildren<ClaimDialogRow>().Single(row => row.isActiveAndEnabled).ClaimButton.onClick.Invoke();
		Assert.Equal(coins + 30, Save.Currency.Basic.Balance);
		Assert.Empty(Save.GameData.UnclaimedAwards);
		rewards.AchievementsToggle.isOn = true;
		// Turning on the achievements tab leaves only the achievements panel active.
		Assert.Equal(new[] { false, false, true }, new[] { "Rewards", "DailyCatch", "Achievements" }.Select(panel => rewards.transform.Find("Box/" + panel).gameObject.activeSelf));
	}

	[Fact]
	public void MainMenu_TheRewardsDailyCatchVideoUnlocksAnOlderCatchToSellIntoTheSave()
	{
		MainMenuController menu = GoToMainMenu();
		Save.Tutorials.SetHasSeenTutorial(Tutorial.ClaimDialog);
		// A catch three days old isn't listed until the video unlocks older catches.
		Save.GameData.Fish.RecentCatches.Add(new FishCaughtData.FishCaughtEntry { Fish = new SavableFishEntry { FishID = "bass", Level = FishSize.Level.Medium }, DateCaught = GameTime.Now.AddDays(-3) });
		int coins = Save.Currency.Basic.Balance;
		menu.PressedRewards();
		ClaimDialog rewards = Shown<ClaimDialog>();
		rewards.transform.Find("Box/Tabs/DailyCatch").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
		Assert.Null(rewards.DailyCatch.GetComponentInChildren<DailyCatchDialogRow>());

		Click(rewards, "Box/DailyCatch/WatchVideo/Watch");
		Assert.True(Engine.StepUntil(() => Save.GameData.Fish.UnlockedOldFish, 300));
		Assert.Equal("Largemouth Bass #1", rewards.DailyCatch.GetComponentInChildren<DailyCatchDialogRow>().FishName.text);
		Click(rewards, "Box/DailyCatch/List/Row/Sell");
		// Selling it pays 5 coins and removes it from the recent catches.
		Assert.Equal(coins + 5, Save.Currency.Basic.Balance);
		Assert.Empty(Save.GameData.Fish.RecentCatches);
		Click(rewards, "Box/Close");
		Assert.True(Engine.StepUntil(() => rewards == null, 100));
	}

	[Fact]
	public void MainMenu_TheInboxShowsTheServersMessagesAndDeletesOne()
	{
		MainMenuController menu = GoToMainMenu();
		menu.PressedInbox();
		Rebar.Sauron.InboxDisplayer inbox = Shown<Rebar.Sauron.InboxDisplayer>();
		// The server's welcome message has a Shop button whose action opens the shop's funds page.
		Rebar.Sauron.InboxMessageDisplayer welcome = inbox.MessageContainer.GetComponentsInChildren<Rebar.Sauron.InboxMessageDisplayer>().Single(m => m.TitleBox.text == "Welcome to Aldedex");
		Assert.Equal("Shop", welcome.Button.text);
		Click(welcome, "Action");
		Assert.Equal("Sack of Coins", Shown<ShopController>().Funds.ItemParent.GetChild(0).GetComponent<ShopDisplayItem>().Name.text);
		menu.PressedInbox();
		inbox = Shown<Rebar.Sauron.InboxDisplayer>();
		welcome = inbox.MessageContainer.GetComponentsInChildren<Rebar.Sauron.InboxMessageDisplayer>().Single(m => m.TitleBox.text == "Welcome to Aldedex");

		Click(welcome, "Delete");
		// After the delete, a new mail check confirms the message is gone from both the displayer
		// and the manager.
		Rebar.Sauron.InboxManager.Instance.CheckForMailNow();
		Assert.True(Engine.StepUntil(() => !CheckingForMail, 3000));
		Engine.Step(2);
		Assert.DoesNotContain(inbox.MessageContainer.GetComponentsInChildren<Rebar.Sauron.InboxMessageDisplayer>(), m => m.TitleBox.text == "Welcome to Aldedex");
		Assert.DoesNotContain(Rebar.Sauron.InboxManager.Instance.GetAvailableMessages(), m => m.Title == "Welcome to Aldedex");
	}

	[Fact]
	public void MainMenu_TheLeaderboardsShowTheTopAnglers()
	{
		MainMenuController menu = GoToMainMenu();
		Rebar.GameServices.Authenticate();
		Rebar.LeaderboardsManager.SubmitScore("topAngler", 1);
		List<Rebar.LeaderboardScore> scores = null;
		// Scores load before the catch below, so scores[0] is the top angler score from before it.
		Rebar.LeaderboardsManager.LoadScores("topAngler", Rebar.LeaderboardScope.Overall, false, loaded => scores = loaded);
		Lake lake = TackleBox.Instance.Lakes.Get("lakeTutorial");
		// A large bass caught in a solo game feeds the most fish and largest bass boards.
		new SoloGame(Save, lake, lake.GetLocations().First(), GameTime.Now).CaughtFish(new FishEntry(TackleBox.Instance.Fish.Get("bass"), new FishSize(FishSize.Level.Large, 1f)));
		// best reads a board's single score through a callback and returns right away, so it
		// relies on LoadScores calling back before returning; otherwise it gives 0.
		Func<string, long> best = id => { long value = 0; Rebar.LeaderboardsManager.LoadScores(id, Rebar.LeaderboardScope.Overall, false, loaded => value = loaded.Single().Value); return value; };
		menu.PressedLeaderboards();
		LeaderboardsDialog dialog = Shown<LeaderboardsDialog>();
		LeaderboardsDialogRow top = dialog.Rungs.GetComponentInChildren<LeaderboardsDialogRow>();
		Assert.Equal("Local Player", top.Name.text);
		// Top angler scores show a white backquote before the score in N0 format, e.g. 12345 as
		// 12,345 in an English culture.
		Assert.Equal("<color=white>`</color>" + ((int)scores[0].Value).ToString("N0"), top.SingleRowScore.text);

		dialog.transform.Find("Box/MostFish").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
		Assert.Equal(best("mostFish").ToString("N0"), top.SingleRowScore.text);
		// Picking the first fish cell shows the weight view with the largest bass score.
		Click(dialog, "Box/Fish/Row/Cell1");
		Assert.True(top.WeightContainer.activeSelf);
		Assert.Equal(best("largestBass"), top.CurrentScore.Value);
		dialog.Daily.isOn = true;
		dialog.transform.Find("Box/TimeSpan/AllTime").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
		// After Daily and then AllTime, only the third time span toggle is on.
		Assert.Equal(new[] { false, false, true }, dialog.TimeSpanSelector.GetComponentsInChildren<UnityEngine.UI.Toggle>().Select(toggle => toggle.isOn));

		dialog.transform.Find("Box/TopAngler").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
		// Going back to TopAngler turns MostFish off and shows the earlier score again.
		Assert.False(dialog.transform.Find("Box/MostFish").GetComponent<UnityEngine.UI.Toggle>().isOn);
		Assert.Equal("<color=white>`</color>" + ((int)scores[0].Value).ToString("N0"), top.SingleRowScore.text);
	}

	[Fact]
	public void MainMenu_ANewPlayerWithoutANameGetsTheStartDialog_WhichTakesANameAndALookToPlayAsAGuest()
	{
		GoToMainMenu(() => Save.Tutorials.SetHasSeenTutorial(Tutorial.ClaimDialog));
		StartDialog start = Shown<StartDialog>();
		// No without a name brings up an alert and keeps the dialog open.
		Click(start, "Box/No");
		ShownMessage("You must provide a name or log in to Facebook to continue.", "the name alert").Yes();
		Engine.Step(2);
		Assert.False(start.Dismissed);

		start.PlayerInputText.text = "Guest Angler";
		start.PlayerInputText.onEndEdit.Invoke(start.PlayerInputText.text);
		start.transform.Find("Box/Character/Female").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
		Click(start, "Box/No");
		// With a name and a look chosen, No asks to confirm playing as a guest; Yes closes the
		// dialog and saves the name, the female character and White skin.
		ShownMessage("Are you sure you want to continue without logging in?", "the guest confirmation").Yes();
		Assert.True(Engine.StepUntil(() => start == null, 100));
		Assert.Equal("Guest Angler", Save.GameData.Player.PlayerName);
		Assert.Equal(PlayerData.PlayerCharacterType.HumanFemale, Save.GameData.Player.Character);
		Assert.Equal(PlayerData.PlayerSkinColor.White, Save.GameData.Player.SkinColor);
	}

	[Fact]
	public void MainMenu_EscapeAsksToLeaveWithYesAndNoAndYesQuits()
	{
		GoToMainMenu();
		// Escape counts as released for one frame only; finally removes it even when the step
		// throws.
		Input.ReleasedKeys.Add(KeyCode.Escape);
		try {
			Engine.Step();
		}
		finally {
			Input.ReleasedKeys.Remove(KeyCode.Escape);
		}
		Dialog leave = ShownMessage("Do you really want to leave?", "the quit question");
		// The question shows its first two buttons and hides the third.
		Assert.Equal(new[] { true, true, false }, leave.Buttons.Select(button => button.gameObject.activeSelf));
		leave.Yes();
		// Yes asks the engine to quit.
		Assert.True(Engine.QuitRequested);
	}
}
