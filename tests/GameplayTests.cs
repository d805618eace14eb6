/*
 * Runs the fishing game end to end inside the engine and checks what each step leaves in the save,
 * the currencies and the scene's phase. Each test starts from a fresh save and new player, either
 * calls game objects directly or opens a FishingScene and steps it with Until until a named phase
 * or UI state appears. Shared helpers chain the common steps: StartOuting reaches the welcome
 * phase, CastAt goes through the loadout and a cast to jigging, JigAndHook hooks a biter, and
 * CastAgain repeats a cast. RunningTournament, OnServer and OnServersAppConfig point the engine or
 * Sauron at ServerStandIn.Shared, and Dispose undoes those settings. Random.seed is set before
 * casts and populations so random outcomes repeat from run to run.
 */
using System;
using System.IO;
using System.Linq;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit runs tests in one collection one after another, which these tests need because they share
/// static state such as Engine, AldedexSaveManager.Instance and MessageQueue.
/// </summary>
[Collection("Engine")]
public class GameplayTests : IDisposable
{
	/// <summary>
	/// Static, so one temp folder serves the whole test run; the "N" format gives the Guid as 32
	/// hex digits without dashes. It becomes Engine.DataPath only when the save manager is first
	/// created.
	/// </summary>
	static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "aldedex-gameplay-" + Guid.NewGuid().ToString("N"));

	/// <summary>
	/// Runs once, before the first test instance, so sound and the dialog prefab are set up a
	/// single time for all tests.
	/// </summary>
	static GameplayTests()
	{
		SoundManager.Initialize(FishingScene.Mixer());
		Dialog.InitializeWithDialogPrefab(Resources.Load<GameObject>("Dialog"));
	}

	/// <summary>
	/// xUnit builds a new instance for each test, so this runs before every test. Messages, Sauron
	/// and the engine are reset first; the InitializationScript runs only while
	/// AldedexSaveManager.Instance is still null, and the save instance is reset and a new player
	/// created on every run.
	/// </summary>
	public GameplayTests()
	{
		ClearMessages();
		SauronShutdown.End();
		Engine.Reset();
		if (AldedexSaveManager.Instance == null) {
			// Set before Initialize so that the first initialization already uses the temp folder.
			Engine.DataPath = DataFolder;
			new GameObject("Init").AddComponent<InitializationScript>().Initialize();
		}
		AldedexSaveManager.ResetInstanceForTest(null);
		GameStart.NoLakeLoaded();
		GameStart.NewPlayer();
		// Sauron starts last, on the fresh player; OnServersAppConfig ends it and starts it again
		// with the server's key when a test needs app config.
		Rebar.Sauron.Sauron.Initialize("gameplay", null, null, null, "aldedex", "DEV", Rebar.Sauron.AppStore.Google, 0);
	}

	/// <summary>
	/// Runs after each test and clears the test team-play flag that RunningTournament sets and the
	/// ServerUrl that OnServer and OnServersAppConfig set, so the next test starts without them.
	/// </summary>
	public void Dispose()
	{
		GameplayConfigurationConstants.Instance.UseTestTeamPlayServer = false;
		Engine.ServerUrl = null;
		GameStart.End();
		ClearMessages();
		Engine.Reset();
	}

	/// <summary>
	/// Called both before and after each test, so a system message queued by one test never shows
	/// in the next; it also posts SaveManagerDataWillReload with no sender.
	/// </summary>
	static void ClearMessages()
	{
		MessageQueue.SystemMessages.Clear();
		NotificationCenter.DefaultCenter.PostNotification("SaveManagerDataWillReload", null);
	}

	/// <summary>
	/// Reads the current save on every access, because the constructor replaces it for each test; a
	/// cached copy would point at an earlier test's save.
	/// </summary>
	static SaveGame Save
	{
		get { return AldedexSaveManager.Instance.CurrentSaveGame; }
	}

	/// <summary>
	/// Looks the location up by ID in TackleBox and builds a solo game for the current save at the
	/// present game time.
	/// </summary>
	static SoloGame NewSoloGame(string locationID)
	{
		LakeLocation location = TackleBox.Instance.LakeLocations.Get(locationID);
		return new SoloGame(Save, location.Lake, location, GameTime.Now);
	}

	/// <summary>
	/// The GameObject stays inactive while its lanes and limits are filled in, so the component is
	/// only enabled once they are set. There are three lanes, each 1 wide and 20 away, and only the
	/// middle one has a hotspot width (0.5); that hotspot is made active and the cast target is put
	/// at its center.
	/// </summary>
	static LakeCastArea NewCastArea()
	{
		GameObject go = new GameObject("LakeCastArea");
		go.SetActive(false);
		LakeCastArea area = go.AddComponent<LakeCastArea>();
		area.CastAreas = new[] {
			new LakeCastArea.CastingArea { Width = 1f, Distance = 20f },
			new LakeCastArea.CastingArea { Width = 1f, Distance = 20f, HotSpotWidth = 0.5f },
			new LakeCastArea.CastingArea { Width = 1f, Distance = 20f }
		};
		area.AngleSpread = 60f;
		area.MaxAngleSpread = 120f;
		area.MaxDistance = 40f;
		go.SetActive(true);
		area.SetActiveHotspot(1, false);
		area.SetCastTarget(area.GetAreaCenter(1), 100f);
		return area;
	}

	/// <summary>
	/// Only the first argument differs between the straight and crooked casts, and only the second
	/// between the straight and short casts; the other four arguments stay the same throughout.
	/// </summary>
	[Fact]
	public void Cast_StraightLandsInHotspot_CrookedShanksRight_ShortFallsShort()
	{
		LakeCastArea area = NewCastArea();
		// The target's magnitude is the distance from the origin to the middle lane's center, so a
		// cast of that distance lands exactly there.
		float target = area.CastTarget.magnitude;

		CastResult straight = area.GetCastResult(0f, target, 1f, 25f, 0f, 1f);
		Assert.Equal(HotspotType.Normal, straight.Hotspot);
		Assert.Equal(area.GetAreaCenter(1), straight.Location);
		Assert.Equal(1, straight.SpeedAccuracy);
		Assert.Equal(1, straight.AngleAccuracy);

		// Changing the first argument from 0 to 1 moves the landing point more than 5 to the
		// right, out of the 0.5 wide hotspot, and gives AngleAccuracy 2 and Accuracy below 0.75.
		CastResult crooked = area.GetCastResult(1f, target, 1f, 25f, 0f, 1f);
		Assert.Equal(HotspotType.None, crooked.Hotspot);
		Assert.Equal(1, crooked.SpeedAccuracy);
		Assert.Equal(2, crooked.AngleAccuracy);
		Assert.True(crooked.Location.x > 5f);
		Assert.True(crooked.Accuracy < 0.75f);

		// A distance of 10 is half the lanes' 20: the result keeps that distance, gives
		// SpeedAccuracy 0 and scores exactly 0.75.
		CastResult tooShort = area.GetCastResult(0f, 10f, 1f, 25f, 0f, 1f);
		Assert.Equal(HotspotType.None, tooShort.Hotspot);
		Assert.Equal(0, tooShort.SpeedAccuracy);
		Assert.Equal(1, tooShort.AngleAccuracy);
		Assert.Equal(10f, tooShort.Distance, 3);
		Assert.Equal(0.75f, tooShort.Accuracy, 3);

		// With the target at negative z, a straight cast of 20 still resolves to the middle lane's
		// center.
		area.SetCastTarget(new Vector3(0f, 0f, -5f), 100f);
		CastResult behind = area.GetCastResult(0f, 20f, 1f, 25f, 0f, 1f);
		Assert.Equal(area.GetAreaCenter(1), behind.Location);
	}

	[Fact]
	public void Population_ANormalCastGetsTheDefaultCountOfMediumFish_AHotspotCastTenMonstersAndOneLure()
	{
		// The seed is set before the populator is built, so the species order checked by Take(2)
		// is the same on every run.
		UnityEngine.Random.seed = 8;
		FishPopulator populator = new FishPopulator(NewSoloGame("minnetonkaDock"));
		string[] locationFish = { "bass", "perch" };

		// A cast with no hotspot gives five medium fish from the location's species, starting in
		// the order bass, perch, and with no lure attached to any of them.
		var normal = populator.CreatePopulation(new CastResult(Vector3.zero, 1f, 1, 1, HotspotType.None, 20f));
		Assert.Equal(5, normal.Count);
		Assert.All(normal, spawn => Assert.Equal(FishSize.Level.Medium, spawn.Fish.Size.FishLevel));
		Assert.All(normal, spawn => Assert.Contains(spawn.Fish.ReferenceFish.ID, locationFish));
		Assert.Equal(locationFish, normal.Take(2).Select(spawn => spawn.Fish.ReferenceFish.ID));
		Assert.All(normal, spawn => Assert.Null(spawn.AwardedLure));

		// The same cast with a Normal hotspot gives ten monster fish, and exactly one of them
		// carries a lure.
		var hotspot = populator.CreatePopulation(new CastResult(Vector3.zero, 1f, 1, 1, HotspotType.Normal, 20f));
		Assert.Equal(10, hotspot.Count);
		Assert.All(hotspot, spawn => Assert.Equal(FishSize.Level.Monster, spawn.Fish.Size.FishLevel));
		Assert.Single(hotspot, spawn => spawn.AwardedLure != null);
	}

	/// <summary>
	/// Builds the scene for the given game and steps it until the welcome phase shows.
	/// </summary>
	static FishingScene StartOuting(Game game)
	{
		FishingScene scene = new FishingScene(game);
		scene.Until(() => scene.Phase is WelcomePhase, "the welcome phase");
		return scene;
	}

	/// <summary>
	/// Casts for whichever game is passed, with no extra loadout step.
	/// </summary>
	internal static FishingScene CastAtMinnetonka(SoloGame game)
	{
		return CastAt(game, null);
	}

	/// <summary>
	/// Seed 3 keeps bites and fights repeatable. The fishing tutorial is marked as seen, and two of
	/// the selected lure and ten of the selected line are awarded so that ValidateEquipment passes.
	/// The helper then finishes the loadout, waits for the cast phase with a rod and no active
	/// message queue, flicks upward from 0.2 to 0.8 of the viewport height, sends LineHasBeenCast
	/// to the fisherman and steps until JiggingPhase.
	/// </summary>
	static FishingScene CastAt(Game game, Action<FishingScene> atLoadout)
	{
		UnityEngine.Random.seed = 3;
		Save.Tutorials.SetHasSeenTutorial(Tutorial.Fishing);
		Save.Inventory.AwardInGame(game.Player.SelectedLure.ID, 2);
		Save.Inventory.AwardInGame(game.Player.SelectedLine.ID, 10);
		FishingScene scene = StartOuting(game);
		scene.Until(() => scene.Phase is ChooseEquipmentPhase, "the loadout");
		// The day's secret hotspot lies where the date puts it; at the left edge it is clear of the straight cast below, whatever the day.
		scene.Lake.LakeCastArea.SetSecretHotspot(0f, 1f, 0.5f);
		// The loadout hook runs in ChooseEquipmentPhase, after the secret hotspot has moved and
		// before the equipment check, so a test can answer dialogs or buy and pick gear there.
		if (atLoadout != null) {
			atLoadout(scene);
		}
		Assert.True(scene.Lake.ValidateEquipment(false));
		scene.Lake.Loadout.EquipmentSelectionFinished();
		scene.Until(() => scene.Phase is CastLinePhase && scene.Lake.Fisherman.Rod && MessageQueue.ActiveQueue == null, "the cast phase");
		scene.Flick(new Vector2(0.5f, 0.2f), new Vector2(0.5f, 0.8f));
		scene.Lake.Fisherman.SendMessage("LineHasBeenCast");
		scene.Until(() => scene.Phase is JiggingPhase, "the lure under water");
		return scene;
	}

	/// <summary>
	/// JigUntilBite returns the fish that bit. A shorter upward flick, from 0.3 to 0.7, hooks it.
	/// The checks confirm that the same GameObject now runs the enabled fight behavior while its
	/// swim behavior is off.
	/// </summary>
	internal static FishFightBehavior JigAndHook(FishingScene scene)
	{
		FishSwimBehavior biter = scene.JigUntilBite();
		scene.Flick(new Vector2(0.5f, 0.3f), new Vector2(0.5f, 0.7f));
		Assert.IsType<FightingPhase>(scene.Phase);
		FishFightBehavior hooked = scene.Phases.GetComponent<FightingPhase>().HookedFish;
		Assert.Same(biter.gameObject, hooked.gameObject);
		Assert.True(hooked.enabled);
		Assert.False(biter.enabled);
		return hooked;
	}

	[Fact]
	public void AnOuting_CastJigBiteHookFightNetAndCatch_TheRecordBucketAndChallengeShowIt()
	{
		SoloGame game = NewSoloGame("minnetonkaDock");
		Rebar.GameServices.Authenticate();
		using (FishingScene scene = CastAtMinnetonka(game)) {
			Assert.Equal(new[] { "FishingUI", "MinnetonkaLocation1" }, scene.Levels);
			Assert.NotNull(game.LastCastResult);
			JigAndHook(scene);
			// Both counts are read after hooking and before the fight, so the asserted +1 fish and
			// +50 coins come from this catch alone.
			int caughtAtLake = Save.GameData.Fish.GetFishCountAtLake(game.Lake.ID);
			int coins = Save.Currency.Basic.Balance;

			// In the line-snap test the predicate is always true and the line snaps; here it is
			// true only while tension is below 0.5.
			scene.Fight((fighting, tension) => tension < 0.5f);
			scene.Until(() => scene.Phase is FishCaughtPhase, "the fish netted");

			FishEntry fish = scene.Phases.GetComponent<FightingPhase>().HookedFish.FishEntry;
			Assert.Equal(caughtAtLake + 1, Save.GameData.Fish.GetFishCountAtLake(game.Lake.ID));
			Assert.Same(fish, scene.Phases.GetComponent<FishCaughtPhase>().LastCaughtFish);
			Assert.Same(fish, game.FishBucket.LastFish);
			Assert.Equal(1, game.FishBucket.GetNumberOfFishInBucket());
			Assert.Same(fish.ReferenceFish, Save.GameData.Fish.GetRecordsForLake(game.Lake, fish.ReferenceFish).ReferenceFish);
			Assert.True(game.LastFishCaughtCountsTowardChallenge);
			Assert.True(game.LastFishWasGreatCatch);
			Assert.Equal(coins + 50, Save.Currency.Basic.Balance);
			Assert.True(scene.Exceptions.Count == 0, string.Join("\n", scene.Exceptions));

			// In a solo game PressedNext reaches CastLinePhase at once, so the phase is checked
			// without stepping.
			scene.Lake.FishCaught.PressedNext();
			Assert.IsType<CastLinePhase>(scene.Phase);
		}
	}

	[Fact]
	public void ACatchThatWinsALureShowsWhichLure_AndTheMessagesQueuedAfterItRun()
	{
		SoloGame game = NewSoloGame("minnetonkaDock");
		Lure spoon = TackleBox.Instance.Inventory.Get<Lure>("lure_spoon");
		using (FishingScene scene = CastAtMinnetonka(game)) {
			// The lure is set on the hooked fish's swim behavior after the hook and before the
			// fight, so this catch is the one that wins it.
			JigAndHook(scene).GetComponent<FishSwimBehavior>().SetAwardedLure(spoon);
			scene.Fight((fighting, tension) => tension < 0.5f);
			scene.Until(() => scene.Phase is FishCaughtPhase, "the fish netted");
			// The lure dialog is present right after the measurement animation starts. The spoon
			// is already in the inventory, and the solo play buttons stay hidden until the dialog
			// is answered.
			scene.Lake.FishCaught.StartAnimateMeasurement();

			LureWonDialog won = Assert.IsType<LureWonDialog>(GameStart.ShownDialog("LureWonDialog"));
			Assert.Equal(spoon.Name, won.LureName.text);
			Assert.Equal(1, Save.Inventory[spoon.ID]);
			Assert.False(scene.Lake.FishCaught.SoloPlayButtons.activeSelf);
			won.Yes();
			scene.Until(() => scene.Lake.FishCaught.SoloPlayButtons.activeSelf, "the next cast's buttons");
			Assert.True(scene.Exceptions.Count == 0, string.Join("\n", scene.Exceptions));
		}
	}

	// Sauron on the server stand-in, with the app config that it sends.
	static void OnServersAppConfig()
	{
		// The running Sauron is ended first and ServerUrl is set before Initialize, so the new
		// instance uses the server and its settings' encryption key. StepUntil fails the test if
		// the config hasn't arrived within its 600 limit.
		SauronShutdown.End();
		Engine.ServerUrl = ServerStandIn.Shared.Url;
		Rebar.Sauron.Sauron.Initialize(AldedexServer.SharedSettings.EncryptionKey, null, null, null, "aldedex", "DEV", Rebar.Sauron.AppStore.Google, 0);
		Assert.True(Engine.StepUntil(() => Rebar.Sauron.Sauron.Instance.GetConfig() != null, 600), "no app config");
	}

	[Fact]
	public void YesterdaysSecretHotspotIsOfferedToKeep_YesPlaysTheVideoAndKeepsItForToday_NoDropsIt()
	{
		Save.Tutorials.SetHasSeenTutorial(Tutorial.Fishing);
		OnServersAppConfig();
		SoloGame game = NewSoloGame("minnetonkaDock");
		// A discovery made with a reference time one day back counts as yesterday's hotspot for
		// the game being started.
		Save.Lakes.DiscoverSecretHotspot(new SoloGame(Save, game.Lake, game.Location, game.ReferenceTime.AddDays(-1)));
		int coins = Save.Currency.Basic.Balance, bucks = Save.Currency.Premium.Balance, videos = 0;
		// Counts every completed incentivized ad, so the test can check that Yes plays exactly one
		// video.
		NotificationCenter.DefaultCenter.AddObserver(note => videos++, Rebar.Sauron.AdAdapter.IncentivizedActionCompletedNotification);
		using (FishingScene scene = StartOuting(game)) {
			GameStart.ShownDialog("KeepHotspotDialog").Yes();
			scene.Until(() => scene.Phase is ChooseEquipmentPhase, "the loadout");
			Assert.Equal(1, videos);
			Assert.True(Save.Lakes.HasDiscoveredSecretHotspot(game));
			// Keeping the hotspot sets its expiry to the current game day's date and costs neither
			// coins nor premium currency.
			Assert.Equal(game.ReferenceTime.Date, Save.GameData.Lakes.GetHotSpotExpirationDate(game.Location.ID));
			Assert.Equal(coins, Save.Currency.Basic.Balance);
			Assert.Equal(bucks, Save.Currency.Premium.Balance);
			Assert.True(scene.Exceptions.Count == 0, string.Join("\n", scene.Exceptions));
		}
		// One day after the kept day, the kept hotspot is yesterday's again, so the keep dialog
		// appears once more; answering No leaves nothing to resolve and no discovered hotspot.
		SoloGame tomorrow = new SoloGame(Save, game.Lake, game.Location, game.ReferenceTime.AddDays(1));
		using (FishingScene scene = StartOuting(tomorrow)) {
			GameStart.ShownDialog("KeepHotspotDialog").No();
			scene.Until(() => scene.Phase is ChooseEquipmentPhase, "the loadout");
			Assert.False(Save.Lakes.SecretHotspotNeedsResolution(tomorrow));
			Assert.False(Save.Lakes.HasDiscoveredSecretHotspot(tomorrow));
			Assert.True(scene.Exceptions.Count == 0, string.Join("\n", scene.Exceptions));
		}
	}

	[Fact]
	public void AfterSoloOutingsWithoutAHotspot_YesToCastingHelpShowsItUntilAHotspotCast_AndTheNextCastIsNormal()
	{
		// Three earlier outings without a hotspot make the loadout offer casting help.
		Save.GameData.Schedule.GamesWithoutHotspot = 3;
		SoloGame game = NewSoloGame("minnetonkaDock");
		ForceHotspotTutorial help = null;
		using (FishingScene scene = CastAt(game, loadout => {
			GameStart.ShownDialog(d => d.Message == "You aren't hitting hotspots. Do you want help with casting?", "the casting help offer").Yes();
			// The predicate stores the tutorial it finds in help; Unity's implicit bool on that
			// object ends the wait once it exists.
			loadout.Until(() => help = loadout.Lake.Tutorials.GetComponentInChildren<ForceHotspotTutorial>(), "the casting help");
		})) {
			Assert.Equal(HotspotType.None, game.LastCastResult.Hotspot);
			// Unity's implicit bool is true while the tutorial object exists; Assert.False(help)
			// below passes once it has been destroyed.
			Assert.True(help);
			scene.Lake.Status.Recast();
			scene.Until(() => scene.Phase is CastLinePhase && MessageQueue.ActiveQueue == null, "the cast phase");
			Assert.True(help.DragReticleToHotspot.activeSelf);
			LakeCastArea area = scene.Lake.LakeCastArea;
			// The cast target and the active hotspot's center are turned into viewport points. The
			// drag starts 0.05 of the viewport height below the reticle and ends the same amount
			// below the hotspot.
			Vector2 reticle = scene.Lake.Camera3D.WorldToViewportPoint(area.CastTarget), hotspot = scene.Lake.Camera3D.WorldToViewportPoint(area.GetAreaCenter(area.ActiveHotspot));
			scene.Flick(reticle + Vector2.down * 0.05f, hotspot + Vector2.down * 0.05f);
			CastAgain(scene);
			Assert.NotEqual(HotspotType.None, game.LastCastResult.Hotspot);
			Assert.False(help);
			// After the hotspot cast the help is gone, and a further recast creates no new
			// ForceHotspotTutorial.
			scene.Lake.Status.Recast();
			CastAgain(scene);
			Assert.Null(scene.Lake.Tutorials.GetComponentInChildren<ForceHotspotTutorial>());
			Assert.True(scene.Exceptions.Count == 0, string.Join("\n", scene.Exceptions));
		}
	}

	[Fact]
	public void TheLineSnapsInAFight_TheFishEscapesWithTheLureAndSomeLine()
	{
		SoloGame game = NewSoloGame("minnetonkaDock");
		string lure = game.Player.SelectedLure.ID, line = game.Player.SelectedLine.ID;
		using (FishingScene scene = CastAtMinnetonka(game)) {
			JigAndHook(scene);
			// Counts are read after hooking, so the asserted loss of one lure and five line comes
			// only from the snap.
			int lures = Save.Inventory[lure], lines = Save.Inventory[line];

			// A predicate that is always true ends in LineSnappedPhase without stepping.
			scene.Fight((fighting, tension) => true);
			Assert.IsType<LineSnappedPhase>(scene.Phase);
			Assert.True(scene.Phases.GetComponent<FightingPhase>().HookedFish.FishEntry.Size.FishLevel < FishSize.Level.Monster);

			Dialog escaped = GameStart.ShownDialog(d => d.Message.StartsWith("The fish escaped with your " + game.Player.SelectedLure.Name), "the escape message");
			Assert.Equal(lures - 1, Save.Inventory[lure]);
			Assert.Equal(lines - 5, Save.Inventory[line]);
			Assert.Equal(0, game.FishBucket.GetNumberOfFishInBucket());
			escaped.Yes();
			// Either phase may follow the escape message, so the wait accepts both.
			scene.Until(() => scene.Phase is ChooseEquipmentPhase || scene.Phase is CastLinePhase, "the next cast");
			Assert.True(scene.Exceptions.Count == 0, string.Join("\n", scene.Exceptions));
		}
	}

	[Fact]
	public void LeavingGoesToTheLakeMapWhileTheLicenceIsActive_ElseToTheGlobeMap()
	{
		Lake minnetonka = TackleBox.Instance.LakeLocations.Get("minnetonkaDock").Lake;
		// With Minnetonka's licence bought, leaving the dock returns its MapScene.
		Save.Expirables.PurchaseInGame(minnetonka.License);
		Assert.Equal(minnetonka.MapScene, FishingScene.LeaveOuting(Save, "minnetonkaDock"));

		// Tahoe's licence is first confirmed as inactive, so the GlobeMap result is the one for a
		// lake without a licence.
		Assert.False(TackleBox.Instance.LakeLocations.Get("tahoeShore").Lake.License.IsActive(Save));
		Assert.Equal("GlobeMap", FishingScene.LeaveOuting(Save, "tahoeShore"));
	}

	[Fact]
	public void TheTutorialOuting_ANewPlayerCatchesAFishAndTheTutorialEnds()
	{
		// The fresh player has not seen the fishing tutorial, so a FishingScene built with a null
		// game and the save starts a TutorialGame on lakeTutorial.
		Assert.False(Save.Tutorials.HasSeenTutorial(Tutorial.Fishing));
		UnityEngine.Random.seed = 3;
		using (FishingScene scene = new FishingScene(null, Save)) {
			scene.Until(() => scene.Phase is WelcomePhase, "the welcome phase");
			// A flick whose start and end are the same point is passed with an extra argument of 1
			// to move past the welcome phase.
			scene.Flick(new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), 1);
			scene.Until(() => scene.Phase is CastLinePhase && scene.Lake.Fisherman && scene.Lake.Fisherman.Rod && MessageQueue.ActiveQueue == null, "the cast phase");
			TutorialGame game = Assert.IsType<TutorialGame>(scene.Lake.Game);
			Assert.Equal("lakeTutorial", game.Lake.ID);
			Assert.Contains("TutorialLocation1", scene.Levels);
			Assert.Equal("InitialTutorials", scene.Lake.Tutorials.name.Replace("(Clone)", ""));
			scene.Flick(new Vector2(0.5f, 0.2f), new Vector2(0.5f, 0.8f));
			scene.Lake.Fisherman.SendMessage("LineHasBeenCast");
			scene.Until(() => scene.Phase is JiggingPhase, "the lure under water");
			JigAndHook(scene);
			scene.Fight((fighting, tension) => tension < 0.5f);
			scene.Until(() => scene.Phase is FishCaughtPhase, "the fish netted");
			Assert.True(Save.Tutorials.HasSeenTutorial(Tutorial.Fishing));

			// Levels is cleared first, so Single checks only the scene loaded by PressedNext,
			// which must be MainMenu.
			scene.Levels.Clear();
			scene.Lake.FishCaught.PressedNext();
			scene.Until(() => scene.Levels.Count > 0, "the main menu");
			Assert.Equal("MainMenu", scene.Levels.Single());
			Assert.True(scene.Exceptions.Count == 0, string.Join("\n", scene.Exceptions));
		}
	}

	/// <summary>
	/// Writes a catch record through UpdateRecord with no outing, using the named species from
	/// TackleBox and the given size level.
	/// </summary>
	static void Caught(SoloGame game, string fish, FishSize.Level level)
	{
		game.UpdateRecord(new FishEntry(TackleBox.Instance.Fish.Get(fish), new FishSize(level, 1f)));
	}

	[Fact]
	public void TheLiveWellShowsTheLargestCatchOfEachSpecies()
	{
		Save.Tutorials.SetHasSeenTutorial(Tutorial.Fishing);
		// Bass is caught large at the dock and medium at Tahoe; the live well must keep the larger
		// dock catch.
		Caught(NewSoloGame("minnetonkaDock"), "bass", FishSize.Level.Large);
		Caught(NewSoloGame("minnetonkaBay"), "perch", FishSize.Level.Medium);
		SoloGame tahoe = NewSoloGame("tahoeShore");
		Caught(tahoe, "bass", FishSize.Level.Medium);
		using (FishingScene scene = StartOuting(tahoe)) {
			scene.Lake.LiveWellButtonPressed();
			// The wait ends once the fish name text is filled in, which is when the first row's
			// details are showing.
			scene.Until(() => scene.LiveWell && scene.LiveWell.FishNameText.text != "", "the live well");

			// Rows are keyed by fish ID, and ToDictionary throws on a repeated key, so each
			// species appears in at most one row.
			var rows = scene.LiveWell.ScrollContainer.GetComponentsInChildren<LiveWellRecordDisplayer>().ToDictionary(row => row.Fish.ID);
			Assert.Equal(new[] { "bass", "perch", "pike" }, rows.Keys.OrderBy(id => id));
			Assert.Equal(FishSize.Level.Large, ((FishEntry)rows["bass"].Record.Fish).Size.FishLevel);
			Assert.Equal("minnetonkaDock", rows["bass"].Record.Location);
			Assert.Equal("minnetonkaBay", rows["perch"].Record.Location);
			// Pike has no catch, so its row has no record and its button cannot be pressed.
			Assert.Null(rows["pike"].Record);
			Assert.False(rows["pike"].GetComponent<UnityEngine.UI.Button>().interactable);
			Assert.Equal("Largemouth Bass", scene.LiveWell.FishNameText.text);
			Assert.Equal("Lake Minnetonka", scene.LiveWell.LocationCaught.text);
			Assert.True(scene.Exceptions.Count == 0, string.Join("\n", scene.Exceptions));
		}
	}

	[Fact]
	public void TheLurePickerShowsItsTutorialUntilAFishIsChosen_ListsTheLuresForIt_BuysOne_AndTheNextCastUsesIt()
	{
		// The player's Raputation is set to the total needed for level 2.
		Save.GameData.Player.Raputation = RaputationCalculator.TotalRaputationForLevel(2);
		int coins = Save.Currency.Basic.Balance;
		Lure spoon = TackleBox.Instance.Inventory.Get<Lure>("lure_spoon");
		Assert.Equal(0, Save.Inventory[spoon.ID]);
		using (FishingScene scene = CastAt(NewSoloGame("minnetonkaBay"), loadout => {
			loadout.Lake.Loadout.ChooseLure();
			// The wait checks that the lure list is active and the shop's home page is not.
			loadout.Until(() => loadout.Shop && loadout.Shop.Lures.gameObject.activeSelf && !loadout.Shop.Home.activeSelf, "the lure picker");
			InventorySelectionController picker = loadout.Shop.Lures;
			Assert.NotNull(GameObject.Find("tutorial_shoplures"));
			picker.ToggleDropdown();
			// The Northern Pike filter row is searched among inactive children as well, and
			// exactly one row may match.
			picker.Dropdown.GetComponentsInChildren<InventoryFilterRow>(true).Single(row => row.Title.text == "Northern Pike").ApplyFilter();
			loadout.Until(() => Save.Tutorials.HasSeenTutorial(Tutorial.ShopLures) && !GameObject.Find("tutorial_shoplures"), "the end of the lures tutorial");
			// Grid cells with no displayed item are left out, so only real listings are compared
			// with the spoon.
			InventorySelectionInstance[] listed = picker.Grid.GetComponentsInChildren<InventorySelectionInstance>().Where(cell => cell.DisplayedItem != null).ToArray();
			Assert.Equal(new[] { spoon.ID }, listed.Select(cell => cell.DisplayedItem.ID));

			// Turning the toggle on and calling NewLureSelected together select the cell, which
			// makes Buy available.
			listed[0].GetComponent<UnityEngine.UI.Toggle>().isOn = true;
			picker.NewLureSelected(listed[0].gameObject);
			Assert.True(picker.BuyButton.interactable);
			picker.BuyPresed();
			Assert.Equal(1, Save.Inventory[spoon.ID]);
			// Buying takes 60 coins and adds one spoon; Use then closes the shop before the
			// loadout is finished.
			Assert.Equal(coins - 60, Save.Currency.Basic.Balance);
			Assert.True(picker.UseButton.interactable);
			picker.Use();
			loadout.Until(() => !loadout.Shop, "the shop closed");
		})) {
			Assert.Same(spoon, scene.Phase.Lure.ReferenceLure);
			Assert.True(scene.Exceptions.Count == 0, string.Join("\n", scene.Exceptions));
		}
	}

	/// <summary>
	/// Switches to the test team-play server (Dispose switches it back) and asks for the lake's
	/// tournament schedule with no time requirement. It steps until the schedule callback has run,
	/// then does the same for the current tournaments. Single throws unless exactly one tournament
	/// is running.
	/// </summary>
	static AldedexTournament RunningTournament(Lake lake)
	{
		GameplayConfigurationConstants.Instance.UseTestTeamPlayServer = true;
		TournamentSchedule schedule = null;
		Save.TeamPlay.Session.TournamentScheduleFactory.Get(lake.TournamentScheduleID, TeamPlaySession.NoTimeRequirement, null, (response, s) => schedule = s);
		Assert.True(Engine.StepUntil(() => schedule != null, 600), "no schedule");
		Tournament[] tournaments = null;
		schedule.GetCurrentTournaments((response, t) => tournaments = t);
		Assert.True(Engine.StepUntil(() => tournaments != null, 600), "no tournaments");
		return tournaments.Cast<AldedexTournament>().Single();
	}

	/// <summary>
	/// Repeats CastAt's cast, from waiting for the cast phase to reaching JiggingPhase, for a scene
	/// that is already past the loadout.
	/// </summary>
	static void CastAgain(FishingScene scene)
	{
		scene.Until(() => scene.Phase is CastLinePhase && MessageQueue.ActiveQueue == null, "the cast phase");
		scene.Flick(new Vector2(0.5f, 0.2f), new Vector2(0.5f, 0.8f));
		scene.Lake.Fisherman.SendMessage("LineHasBeenCast");
		scene.Until(() => scene.Phase is JiggingPhase, "the lure under water");
	}

	[Fact]
	public void ATournamentOuting_TimeRuns_ARecastCostsItsPenalty_TheFishIsScored_AndWhenTimeRunsOutTheScoreCanBeSubmitted()
	{
		LakeLocation location = TackleBox.Instance.LakeLocations.Get("minnetonkaDock");
		AldedexTournament tournament = RunningTournament(location.Lake);
		Save.GameData.TeamPlay.StartTournamentGame(tournament.TournamentID);
		TournamentGame game = new TournamentGame(Save, location.Lake, location, GameTime.Now, tournament);
		using (FishingScene scene = CastAt(game, null)) {
			// Time has already run during the loadout and cast, so elapsed is above zero and
			// remaining is the outing's length minus it.
			float elapsed = game.TimeElapsed;
			Assert.True(elapsed > 0f);
			Assert.Equal(tournament.OutingDuration.TotalSeconds - elapsed, game.TimeRemaining, 3);
			// A recast adds a 10 second penalty to the elapsed time, so 3 seconds would become 13,
			// and raises RecastCount to 1.
			scene.Lake.Status.Recast();
			Assert.Equal(elapsed + 10f, game.TimeElapsed, 3);
			Assert.Equal(1, game.RecastCount);

			CastAgain(scene);
			JigAndHook(scene);
			scene.Fight((fighting, tension) => tension < 0.5f);
			scene.Until(() => scene.Phase is FishCaughtPhase, "the fish netted");
			FishEntry fish = scene.Phases.GetComponent<FishCaughtPhase>().LastCaughtFish;
			scene.Lake.FishCaught.PressedNext();
			// After a tournament catch, Next goes to the progress phase. The fish is scored at
			// 1000 and the recast count returns to 0.
			Assert.IsType<TournamentProgressPhase>(scene.Phase);
			Assert.Equal(new[] { fish }, game.GetTournamentFish());
			Assert.Equal(1000L, game.TournamentScore);
			Assert.Equal(0, game.RecastCount);

			scene.Lake.TournamentProgress.KeepFishingPressed();
			CastAgain(scene);
			// Elapsed is set half a second short of the outing's length; stepping then runs past
			// the end, and the progress phase shows Submit but not Keep Fishing.
			game.TimeElapsed = (float)tournament.OutingDuration.TotalSeconds - 0.5f;
			scene.Until(() => scene.Phase is TournamentProgressPhase, "the end of the outing");
			Assert.True(game.TimeRemaining < 0f);
			Assert.True(scene.Lake.TournamentProgress.Submit.gameObject.activeSelf);
			Assert.False(scene.Lake.TournamentProgress.KeepFishing.gameObject.activeSelf);
			Assert.True(scene.Exceptions.Count == 0, string.Join("\n", scene.Exceptions));
		}
	}

	// The lake's bundle on the server stand-in, as the content server holds it for a lake that is not built in.
	static void OnServer(Lake lake)
	{
		// The bundle path is "lakes/v5/" plus the lake ID in lower case, so lakeTahoe becomes
		// lakes/v5/laketahoe. Its body is JSON naming the scene of the lake's first location.
		Engine.ServerUrl = ServerStandIn.Shared.Url;
		RemoteBundleManager.Instance.DefaultBucket = "aldedex";
		ServerStandIn.Shared.AddBundle("aldedex", "lakes/v5/" + lake.ID.ToLower(), System.Text.Encoding.UTF8.GetBytes("{\"scenes\": [\"Assets/Scenes/" + lake.GetLocations()[0].LocationScene + ".unity\"]}"));
	}

	[Fact]
	public void TheGlobeMapSellsALicence_AndTheLakeMapStartsASoloGameAtTheChosenSpotAfterTheDownload()
	{
		Lake tahoe = TackleBox.Instance.Lakes.Get("lakeTahoe");
		OnServer(tahoe);
		// Reachability over the carrier network is set before the globe map opens.
		Engine.InternetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
		Save.Tutorials.SetHasSeenTutorial(Tutorial.Fishing);
		// Two locations are unlocked before the globe map opens.
		Save.Lakes.UnlockLocations(2);
		long coins = Save.Currency.Basic.Balance;
		using (FishingScene scene = new FishingScene("GlobeMap", GlobeMapController.LoadedNotification, Save, GlobeMapController.Settings())) {
			scene.Until(() => scene.Globe && scene.Globe.SceneLoadTime != default(DateTime), "the globe map");
			scene.Globe.GotoLakeMapForSoloPlay(tahoe);
			// Accepting the licence costs 100 coins and activates it before the lake map shows.
			GameStart.ShownDialog(d => d.TitleText == "Purchase License?", "the licence offer").Yes();
			scene.Until(() => scene.LakeMap, "the lake map");
			Assert.True(tahoe.License.IsActive(Save));
			Assert.Equal(coins - 100, Save.Currency.Basic.Balance);

			scene.Until(() => scene.LakeMap.Info.LocationName.text == "Tahoe Shore", "the first spot chosen");
			// The lake is not downloaded yet, so the Go button reads Download; GoFish then loads
			// GlobeMap, the lake map, DownloadingScene and FishingUI in that order.
			Assert.Equal("Download", scene.LakeMap.Info.GoButtonTitle.text);
			scene.LakeMap.Info.GoFish();
			scene.Until(() => scene.Phase is ChooseEquipmentPhase, "the outing");
			Assert.Equal(new[] { "GlobeMap", tahoe.MapScene, "DownloadingScene", "FishingUI" }, scene.Levels.Take(4));
			SoloGame game = Assert.IsType<SoloGame>(scene.Lake.Game);
			Assert.Equal("tahoeShore", game.Location.ID);
			Assert.True(LakeDownloadManager.IsLakeReady(tahoe));
			Assert.True(scene.Exceptions.Count == 0, string.Join("\n", scene.Exceptions));
		}
	}

	[Fact]
	public void ALicenceThePlayerCannotAfford_SpendsNothing_AndYesOnNotEnoughCoinsOpensTheShopOnItsFunds()
	{
		Lake tahoe = TackleBox.Instance.Lakes.Get("lakeTahoe");
		Save.Tutorials.SetHasSeenTutorial(Tutorial.Fishing);
		Save.Lakes.UnlockLocations(2);
		// Spends everything except 60 coins, so the licence, which cost 100 in the previous test,
		// is out of reach.
		Save.Currency.Basic.Spend(Save.Currency.Basic.Balance - 60, "test");
		using (FishingScene scene = new FishingScene("GlobeMap", GlobeMapController.LoadedNotification, Save, GlobeMapController.Settings())) {
			scene.Until(() => scene.Globe && scene.Globe.SceneLoadTime != default(DateTime), "the globe map");
			scene.Globe.GotoLakeMapForSoloPlay(tahoe);
			GameStart.ShownDialog("NotEnoughBasicDialog").Yes();
			// The wait ends when the funds page has at least one item, so GetChild(0) below is
			// safe to call.
			scene.Until(() => scene.Shop && scene.Shop.Funds.ItemParent.childCount > 0, "the shop's funds page");
			Assert.True(scene.Shop.Funds.gameObject.activeSelf);
			Assert.Equal(60, Save.Currency.Basic.Balance);
			Assert.False(tahoe.License.IsActive(Save));
			Assert.Equal("Sack of Coins", scene.Shop.Funds.ItemParent.GetChild(0).GetComponent<ShopDisplayItem>().Name.text);
			Assert.True(scene.Exceptions.Count == 0, string.Join("\n", scene.Exceptions));
		}
	}

	[Fact]
	public void TheGlobeMapJoinsATournament_TheLakeMapStartsItsGame_AndBackFromAnOutingResumesIt()
	{
		Lake minnetonka = TackleBox.Instance.LakeLocations.Get("minnetonkaDock").Lake;
		OnServersAppConfig();
		OnServer(minnetonka);
		Save.Tutorials.SetHasSeenTutorial(Tutorial.Fishing);
		AldedexTournament tournament = RunningTournament(minnetonka);
		Save.GameData.Player.PlayerName = "Tester";
		bool signedIn = false;
		// The identity login must finish before the team-play login, and each step fails with its
		// own message if its callback reports an error or doesn't run in time.
		AldedexSaveManager.Instance.IdentityProvider.Login((provider, error) => signedIn = error == null);
		Assert.True(Engine.StepUntil(() => signedIn, 600), "not signed in");
		bool loggedIn = false;
		Save.TeamPlay.Login(error => loggedIn = error == null);
		Assert.True(Engine.StepUntil(() => loggedIn, 600), "not in team play");
		var fee = Save.Currency.GetCurrency(tournament.EntryFeeCurrency);
		long balance = fee.Balance;
		using (FishingScene scene = new FishingScene("GlobeMap", GlobeMapController.LoadedNotification, Save, GlobeMapController.Settings())) {
			scene.Until(() => scene.Globe && scene.Globe.SceneLoadTime != default(DateTime), "the globe map");
			scene.Globe.JoinTournament(minnetonka, tournament);
			scene.Until(() => scene.LakeMap, "the lake map");
			Assert.True(Save.GameData.TeamPlay.IsInTournament(tournament.TournamentID));
			// Joining takes the entry fee in the tournament's currency before the lake map shows.
			Assert.Equal(balance - tournament.EntryFee, fee.Balance);

			scene.Until(() => scene.LakeMap.Info.LocationName.text == "Minnetonka Dock", "the first spot chosen");
			scene.LakeMap.Info.GoFish();
			scene.Until(() => scene.Phase is ChooseEquipmentPhase, "the outing");
			TournamentGame game = Assert.IsType<TournamentGame>(scene.Lake.Game);
			Assert.Same(tournament, game.Tournament);

			// Dropping the old map reference means the later wait can only succeed on the lake map
			// that opens after leaving.
			scene.LakeMap = null;
			scene.Until(() => MessageQueue.ActiveQueue == null, "the loadout");
			scene.Lake.Leave();
			GameStart.ShownDialog(d => d.Message == "Return to the Map?", "the leave prompt").Yes();
			scene.Until(() => scene.LakeMap && scene.LakeMap.Info.LocationName.text == "Minnetonka Dock", "the lake map again");
			scene.LakeMap.Info.GoFish();
			scene.Until(() => scene.Phase is ChooseEquipmentPhase, "the outing again");
			// Going fishing again after leaving resumes the same TournamentGame object instead of
			// creating a new one.
			Assert.Same(game, scene.Lake.Game);
			Assert.True(scene.Exceptions.Count == 0, string.Join("\n", scene.Exceptions));
		}
	}
}
