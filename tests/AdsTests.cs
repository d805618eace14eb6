/*
 * Runs the game's ad code by stepping Engine frames in the shared "Engine" collection. It covers
 * interstitial timing read from the config's app/adInfo, rewarded videos at each named point, the
 * poorhouse and mulligan offers inside a fishing scene, and how a banner point reads its refresh
 * interval. The constructor ends any Sauron session that is still open. Dispose ends the game,
 * ends Sauron again and puts the frame length back to 1/60 s. WaitUntil stretches frames to half a
 * second, so config intervals given in seconds pass in a few steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rebar.Config;
using Rebar.Sauron;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using Xunit;

// Ads, from the start, with the app config that it downloads from the server stand-in.
[Collection("Engine")]
public class AdsTests : IDisposable
{
	/// <summary>
	/// At half a second per frame, an interval of N seconds takes 2N frames in WaitUntil.
	/// </summary>
	const float FrameSeconds = 0.5f;

	public AdsTests()
	{
		// Ends a Sauron session left by an earlier test in the collection before this test starts
		// the game.
		SauronShutdown.End();
	}

	public void Dispose()
	{
		GameStart.End();
		SauronShutdown.End();
		// Puts the default frame length back for the next test in the collection.
		Engine.FrameDeltaTime = 1f / 60f;
	}

	static SaveGame Save
	{
		// Read on each access, so after GameStart.Restart it returns the save that is current
		// then.
		get { return AldedexSaveManager.Instance.CurrentSaveGame; }
	}

	// A player past the tutorial: the second start goes to the main menu.
	static void StartPastTheTutorial()
	{
		GameStart.Run();
		// The save is written before the restart so that the second start loads the seen tutorial
		// and opens the main menu, within 3000 frames.
		Save.Tutorials.SetHasSeenTutorial(Tutorial.Fishing);
		AldedexSaveManager.Instance.SaveData(false);
		GameStart.Restart();
		Assert.True(Engine.StepUntil(() => Application.loadedLevelName == "MainMenu", 3000));
	}

	static int AdInfo(string key)
	{
		// Reads an integer from the app config's app/adInfo dictionary, with 0 passed as the
		// default for a missing key.
		return Sauron.Instance.GetConfig().GetChildDictionary("app", "adInfo").Get(key, 0);
	}

	// Half-second frames until the condition holds or this many seconds have passed.
	static bool WaitUntil(Func<bool> condition, int seconds)
	{
		Engine.FrameDeltaTime = FrameSeconds;
		try {
			// Frame count is seconds / 0.5 + 2. For example, 30 seconds gives 60 + 2 = 62 frames,
			// which is 31 s of game time, so the interval has surely passed.
			return Engine.StepUntil(condition, (int)(seconds / FrameSeconds) + 2);
		}
		finally {
			// Restored in finally, so an exception cannot leave half-second frames in place.
			Engine.FrameDeltaTime = 1f / 60f;
		}
	}

	static bool ShowExitFishing()
	{
		bool done = false;
		// The callback sets done when the interstitial flow finishes. The helper reports whether
		// that happened within 5 frames, whether or not an ad was shown.
		AdManager.Instance.ShowInterstitial("exitFishing", () => done = true, false);
		return Engine.StepUntil(() => done, 5);
	}

	[Fact]
	public void LeavingAnOutingShowsTheExitFishingInterstitialAfterTheStartIntervalAndHoldsTheNextBackForTheInterval()
	{
		StartPastTheTutorial();
		int shown = 0;
		// Each AdapterDidShowModalNotification counts as one ad actually shown.
		NotificationCenter.DefaultCenter.AddObserver(note => shown++, AdAdapter.AdapterDidShowModalNotification);

		FishingScene.LeaveOuting(Save, "minnetonkaDock");
		// Before startAppTimeInterval has passed since the start, leaving an outing shows nothing.
		Assert.Equal(0, shown);

		// The condition never holds, so this simply lets the whole start interval pass.
		WaitUntil(() => false, AdInfo("startAppTimeInterval"));
		FishingScene.LeaveOuting(Save, "minnetonkaDock");
		Assert.Equal(1, shown);

		Assert.True(WaitUntil(() => AdManager.Instance.IsInterstitialReady("exitFishing"), AdInfo("timeInterval")));
		// The flow still finishes, but within timeInterval of the last ad nothing is shown, so the
		// count stays at 1.
		Assert.True(ShowExitFishing());
		Assert.Equal(1, shown);

		// Once the full interval has passed, the next exitFishing interstitial is shown.
		WaitUntil(() => false, AdInfo("timeInterval"));
		Assert.True(ShowExitFishing());
		Assert.Equal(2, shown);
	}

	[Fact]
	public void AVideoAtEachRewardedPointPlaysToTheEndAndWithNoNetworkThePlayerIsToldNoneIsAvailable()
	{
		GameStart.Run();
		// Each point must report Completed within 20 frames. The point name is the assertion
		// message, so a failure names it.
		foreach (string point in new[] { "poorhouse", "doublePayouts", "unlockDailyCatch", "mulliganCatch", "keepSecretHotspot", "tournamentEntryFee", "skipChallenge", "addTournamentTime", "insufficientFundsDialog" }) {
			IncentivizedAdResult? played = null;
			new IncentivizedVideoLoader(point, r => played = r);
			Assert.True(Engine.StepUntil(() => played != null, 20), point);
			Assert.Equal(IncentivizedAdResult.Completed, played);
		}

		IncentivizedAdResult? result = null;
		// A point missing from the config reports ContentUnavailable and never shows a video.
		var loader = new IncentivizedVideoLoader("unconfigured", r => result = r);
		Assert.True(Engine.StepUntil(() => result != null, 20));
		Assert.Equal(IncentivizedAdResult.ContentUnavailable, result);
		Assert.False(loader.ShowedVideo);

		bool? given = null;
		// With the bool callback, the loader shows the no-video message instead, and the callback
		// has not been called by the time the dialog appears.
		new IncentivizedVideoLoader("unconfigured", success => given = success);
		GameStart.ShownDialog(d => d.Message.StartsWith("Sorry, no videos could be found"), "the no-video message");
		Assert.Null(given);
	}

	[Fact]
	public void ThePoorhouseVideoGivesAPlayerWithoutGearOrMoneyALureAndLine()
	{
		StartPastTheTutorial();
		// Subtracts the full owned count of every lure and line, leaving the player without gear.
		foreach (InventoryItem item in TackleBox.Instance.Inventory.Where(item => item is Lure || item is FishingLine)) {
			Save.Inventory.Subtract(item.ID, Save.Inventory[item.ID]);
		}
		Currency basic = Save.Currency.GetCurrency(CurrencyType.Basic);
		basic.Spend(basic.Balance, "test");

		LakeLocation dock = TackleBox.Instance.LakeLocations.Get("minnetonkaDock");
		using (FishingScene scene = new FishingScene(new SoloGame(Save, dock.Lake, dock, GameTime.Now))) {
			GameStart.ShownDialog(d => d.TitleText == "Handouts!", "the handout offer").Yes();
			// Accepting the handout is expected to give one original floater and five promix4
			// lines.
			scene.Until(() => Save.Inventory["lure_originalfloater"] == 1 && Save.Inventory["line_promix4"] == 5, "the free gear");
		}
	}

	[Fact]
	public void TheMulliganVideoAfterAMonsterSnapsTheLineResumesTheFight()
	{
		StartPastTheTutorial();
		LakeLocation dock = TackleBox.Instance.LakeLocations.Get("minnetonkaDock");
		using (FishingScene scene = GameplayTests.CastAtMinnetonka(new SoloGame(Save, dock.Lake, dock, GameTime.Now))) {
			FishFightBehavior hooked = GameplayTests.JigAndHook(scene);
			// Making the fish monster-sized, with the fight callback answering true on every
			// frame, is expected to end the fight with a snapped line.
			hooked.FishEntry.Size = new FishSize(FishSize.Level.Monster, 1f);
			scene.Fight((fighting, tension) => true);
			Assert.IsType<LineSnappedPhase>(scene.Phase);

			GameStart.ShownDialog(d => d.TitleText == "Line Snapped!", "the second-chance offer").Yes();
			scene.Until(() => scene.Phase is FightingPhase, "the resumed fight");
			// The resumed fight holds the same fish, not a newly hooked one.
			Assert.Same(hooked, scene.Phases.GetComponent<FightingPhase>().HookedFish);
			// Lists every exception the scene caught in the failure message.
			Assert.True(scene.Exceptions.Count == 0, string.Join("\n", scene.Exceptions));
		}
	}

	[Fact]
	public void ABannerPointTakesAnIntegerRefreshIntervalFromTheConfig()
	{
		GameStart.Run();
		// The interval is given as a long, the form that AppConfigFile's Plist gives integers.
		Sauron.Instance.GetConfig().Get<Dictionary<string, object>>("adPoints")["mainMenu"] = new Dictionary<string, object> {
			{ "configs", new Dictionary<string, object>() },
			{ "settings", new Dictionary<string, object> { { "refreshInterval", 30L } } },
		};
		BannerAdPoint banner = AdManager.Instance.GetBannerAdPoint("mainMenu", 320, 50);
		// Reads the private field by reflection and expects the long 30 to be stored as the float
		// 30.
		Assert.Equal(30f, typeof(BannerAdPoint).GetField("refreshInterval", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(banner));
	}
}
