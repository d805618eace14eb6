/*
 * Tests the built-in tacklebox and the economy rules on fresh saves, mostly without a full game
 * start. For each test, the constructor resets Engine, points DataPath at a new temporary
 * directory so saved files never carry over, prepares evaluator variables and the award parser,
 * and reloads the built-in config. FreshGame builds a new save manager over that directory, so a
 * second call loads what the first one saved. Other tests check that a downloaded or cached
 * tacklebox failing its signature check is refused. They also cover purchases, awards, challenges,
 * promo codes, reputation levels, lake licences, secret hotspots, the weekly lake report and a
 * free licence for a player with no coins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class ConfigEconomyTests
{
	public ConfigEconomyTests()
	{
		Engine.Reset();
		// The "N" format gives 32 hex digits without hyphens, so each test gets its own directory.
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "aldedex-config-" + Guid.NewGuid().ToString("N"));
		EvaluatorVariablesInitialization.StaticInitialization();
		AwardDataParser.Instance = new AldedexAwardDataParser();
		TackleBox.TackleBoxLoader.ReloadBuiltinConfig();
	}

	static SaveGame FreshGame()
	{
		// A new manager on each call, so it reads what the last call's save wrote to disk.
		return GameStart.NewSaveManager().CurrentSaveGame;
	}

	[Fact]
	public void TheBuiltInTackleBoxHoldsTheShippedCatalogueAndAnswersItsValues()
	{
		TackleBox box = TackleBox.Instance;
		Assert.Same(box, ConfigurationFile.Instance);
		Assert.Equal(new[] { "minnetonkaDock", "minnetonkaBay" }, box.Lakes.Get("lakeMinnetonka").GetLocations().Select(l => l.ID));
		Assert.Equal("pike", box.LakeLocations.Get("minnetonkaBay").Population[0].FishID);
		Assert.NotNull(box.Fish.Get("bass"));
		Assert.Equal("lure_originalfloater", box.Inventory.GetDefaultLure().ID);
		Assert.Equal("licenseTahoe", box.Lakes.Get("lakeTahoe").License.ID);
		Assert.Equal(10, box.GetIntValue("Population.Hotspot.Total"));
		var context = new EvaluatorVariables();
		context.SetVariable("Player.Level", 3);
		// The value depends on the context: with Player.Level set to 3, the coin cap evaluates to
		// 2500.
		Assert.Equal(2500, box.GetValue("Currency.Basic.Max", context));
		// A key that does not exist answers the passed default, 7.
		Assert.Equal(7, box.GetValue("No.Such.Value", null, 7));
	}

	[Fact]
	public void ADownloadedRevisionThatFailsTheSignatureCheckIsRefusedAndTheBuiltInStays()
	{
		TackleBox builtIn = TackleBox.Instance;
		Engine.ServerUrl = ServerStandIn.Shared.Url;
		MessageQueue.SystemMessages.Clear();
		var log = new List<string>();
		Application.LogCallback listen = (message, stack, type) => log.Add(message);
		Application.logMessageReceived += listen;
		// The downloaded data fails the signature check. A system message being queued marks that
		// the download was handled, within 600 frames.
		TackleBox.TackleBoxLoader.DownloadTestData(1, false);
		try {
			Assert.True(Engine.StepUntil(() => MessageQueue.SystemMessages.HasQueuedMessages, 600));
		}
		finally {
			// Removed in finally, so the listener never outlives the test.
			Application.logMessageReceived -= listen;
		}
		Assert.Contains("Refused a downloaded tacklebox that is not valid", log);
		Assert.Same(builtIn, TackleBox.Instance);
		// A refused download must leave the built-in instance in place and write no tacklebox
		// file.
		Assert.Empty(Directory.GetFiles(Application.persistentDataPath, "tacklebox*"));
	}

	[Fact]
	public void BuyingABundleWithCoinsSpendsThePriceGivesTheContentsAndSaves_TooFewCoinsChangeNothing()
	{
		SaveGame game = FreshGame();
		var line = TackleBox.Instance.Store.Get("bundle_line_promix8");
		int coins = game.Currency.Basic.Balance;

		Assert.IsType<PurchaseResult>(line.Purchase(game, "test", 1));
		// The price is 25 coins for five lines. The reload on the next lines shows the purchase
		// was saved.
		Assert.Equal(coins - 25, game.Currency.Basic.Balance);
		Assert.Equal(5, game.Inventory["line_promix8"]);
		game = FreshGame();
		Assert.Equal(coins - 25, game.Currency.Basic.Balance);
		Assert.Equal(5, game.Inventory["line_promix8"]);

		// Leaves 10 coins, so the 25-coin price is short by 25 - 10 = 15.
		game.Currency.Basic.Spend(game.Currency.Basic.Balance - 10, "test");
		var refused = Assert.IsType<PurchaseResultError>(line.Purchase(game, "test", 1));
		Assert.Equal(15, refused.Shortage);
		Assert.Equal(10, game.Currency.Basic.Balance);
		Assert.Equal(5, game.Inventory["line_promix8"]);
	}

	[Fact]
	public void AnInAppPurchaseTheBillingStandInLeavesUnpaidGivesNothingAndReportsFailure()
	{
		SaveGame game = FreshGame();
		int bucks = game.Currency.Premium.Balance;
		string outcome = null;

		var result = TackleBox.Instance.Store.Get("bundle_premium_small").Purchase(game, "test", 1);
		result.HandlePurchaseResult(game, () => outcome = "paid", () => outcome = "failed");

		// An in-app purchase is deferred, and the failure callback runs because payment never
		// completes.
		Assert.IsType<PurchaseResultDeferred>(result);
		Assert.Equal("failed", outcome);
		Assert.Equal(bucks, game.Currency.Premium.Balance);
		// Failure credits no premium currency and records no transaction.
		Assert.Equal(0, game.Transactions.Count);
	}

	[Fact]
	public void AnAwardFromConfigGivesCurrencyItemsReputationAndALicence_AnUnclaimedAwardIsClaimedOnce()
	{
		SaveGame game = FreshGame();
		// Set to level 3 first. The award's "rap" adds 5, so the expected 65 means level 3 leaves
		// the player at 60.
		game.Raputation.SetLevel(3);
		int coins = game.Currency.Basic.Balance;
		// Coins come as a string, an item as a bare ID or as an id with "amt", reputation as
		// "rap", and a licence as "exp".
		var contents = JSONObject.Parse("{\"bas\": \"30\", \"inv\": [\"lure_spoon\", {\"id\": \"line_promix8\", \"amt\": 3}], \"rap\": 5, \"exp\": \"licenseTahoe\"}").ToDictionary();

		AwardDataParser.Instance.ConstructFromDictionary(contents).ApplyAwards(game, "test");
		Assert.Equal(coins + 30, game.Currency.Basic.Balance);
		Assert.Equal(1, game.Inventory["lure_spoon"]);
		Assert.Equal(3, game.Inventory["line_promix8"]);
		Assert.Equal(65, (int)game.GameData.Player.Raputation);
		// The licence is expected to run about a day. A 23 to 25 hour window keeps the check
		// independent of test timing.
		Assert.InRange(game.Expirables.GetExpirationDate(TackleBox.Instance.Lakes.Get("lakeTahoe").License), DateTime.Now.AddHours(23), DateTime.Now.AddHours(25));

		var unclaimed = new UnclaimedAwardData(TackleBox.Instance.Challenges.Get("catchThree"), DateTime.Now);
		game.GameData.UnclaimedAwards.Add(unclaimed);
		Assert.NotNull(game.UnclaimedAwards.Claim(unclaimed));
		// A second claim of the same award returns null and gives nothing.
		Assert.Null(game.UnclaimedAwards.Claim(unclaimed));
		// The catchThree award adds 15 coins and, from 65 to 85, 20 reputation.
		Assert.Equal(coins + 30 + 15, game.Currency.Basic.Balance);
		Assert.Equal(85, (int)game.GameData.Player.Raputation);
	}

	static FishEntry Caught(string fishID)
	{
		return new FishEntry(TackleBox.Instance.Fish.Get(fishID), new FishSize(FishSize.Level.Large, 1f));
	}

	[Fact]
	public void AChallengeChosenForALocationCountsMatchingFishAndLeavesAnUnclaimedAwardWhenDone()
	{
		SaveGame game = FreshGame();
		var locations = TackleBox.Instance.LakeLocations;
		// The active challenge chosen depends on the location.
		Assert.Equal("catchThree", game.Challenges.SelectActiveChallenge(locations.Get("tahoeShore")).Challenge.ID);
		Assert.Equal("tutorialChallenge", game.Challenges.SelectActiveChallenge(locations.Get("tutorialDock")).Challenge.ID);

		var bass = game.Challenges.SetActiveChallenge(locations.Get("minnetonkaDock"), TackleBox.Instance.Challenges.Get("catchThreeBass"));
		// A perch does not count toward catchThreeBass, and each bass does.
		Assert.False(bass.CaughtFish(Caught("perch"), null));
		Assert.True(bass.CaughtFish(Caught("bass"), null));
		Assert.True(bass.CaughtFish(Caught("bass"), null));
		// Two of the three bass are not enough to finish. The third finishes the challenge and
		// leaves exactly one unclaimed award.
		Assert.False(game.Challenges.FinishChallenge(bass));
		Assert.True(bass.CaughtFish(Caught("bass"), null));
		Assert.True(game.Challenges.FinishChallenge(bass));
		Assert.Equal("catchThreeBass", game.GameData.UnclaimedAwards.Single().ID);
	}

	static PromoCodeResult? Redeem(SaveGame game, string code)
	{
		PromoCodeResult? result = null;
		game.PromoCodes.HandleCode(code, r => result = r);
		// Waits up to 10 frames. The result stays null if the code was never answered.
		Engine.StepUntil(() => result != null, 10);
		return result;
	}

	[Fact]
	public void APromoCodeFromTheConfigIsRedeemedOnceWithinItsDates()
	{
		SaveGame game = FreshGame();
		// Turned on for the date checks, and reset in finally so later tests get the defaults.
		GameplayConfigurationConstants.Instance.UseLocalTime = true;
		try {
			// Codes match without regard to case: "FreeLure" is stored as "freelure", and
			// redeeming "freelure" afterwards reports it as already redeemed.
			Assert.Equal(PromoCodeResult.Success, Redeem(game, "FreeLure"));
			var transaction = game.Transactions.GetUnclaimedTransactions().Single();
			Assert.Equal("freelure", transaction.Identifier);
			Assert.Equal(25, (int)transaction.Contents.GetBasicCurrency().Amount);
			Assert.Equal(PromoCodeResult.AlreadyRedeemedLocally, Redeem(game, "freelure"));
			Assert.Equal(PromoCodeResult.InvalidCode, Redeem(game, "nosuchcode"));
			Assert.Equal(PromoCodeResult.Expired, Redeem(game, "oldcode"));
			// Failed redemptions add no transaction, so the single one from the first code
			// remains.
			Assert.Single(game.Transactions.GetUnclaimedTransactions());
		}
		finally {
			GameplayConfigurationConstants.Instance.ResetToDefaults();
		}
	}

	[Fact]
	public void ReputationRaisesTheLevelUnlocksItsLocationsAndGivesEachLevelUpAward()
	{
		SaveGame game = FreshGame();
		int coins = game.Currency.Basic.Balance;
		int bucks = game.Currency.Premium.Balance;

		// One point past the total for level 2 raises the player to level 2. The coin gain is
		// expected as 10 + 20, and 2 premium.
		game.Raputation.AwardRaputation(RaputationCalculator.TotalRaputationForLevel(2) + 1);
		Assert.Equal(2, game.GameData.Player.Level);
		Assert.Equal(coins + 10 + 20, game.Currency.Basic.Balance);
		Assert.Equal(bucks + 2, game.Currency.Premium.Balance);
		var locations = TackleBox.Instance.LakeLocations;
		// Level 2 makes tahoeShore and its lake New, while tahoeCove stays Locked.
		Assert.Equal(LakeData.LocationStatus.New, game.Lakes.GetLocationStatus(locations.Get("tahoeShore")));
		Assert.Equal(LakeData.LocationStatus.New, game.Lakes.GetLakeStatus(TackleBox.Instance.Lakes.Get("lakeTahoe")));
		Assert.Equal(LakeData.LocationStatus.Locked, game.Lakes.GetLocationStatus(locations.Get("tahoeCove")));
	}

	[Fact]
	public void ALakesLicenceItsLocationsAndTheDaysSecretHotspot()
	{
		SaveGame game = FreshGame();
		Lake tahoe = TackleBox.Instance.Lakes.Get("lakeTahoe");
		Assert.False(game.Lakes.HasLicenseForLake(tahoe));
		// Buying the licence's store item is what grants the licence.
		Assert.IsType<PurchaseResult>(tahoe.License.GetStoreItem().Purchase(game, "test", 1));
		Assert.True(game.Lakes.HasLicenseForLake(tahoe));

		game.Raputation.SetLevel(2);
		LakeLocation shore = TackleBox.Instance.LakeLocations.Get("tahoeShore");
		// A fixed day, so the later games are placed one and three days after it.
		DateTime day = new DateTime(2024, 6, 3);
		var first = new SoloGame(game, tahoe, shore, day);
		Assert.Equal(LakeData.LocationStatus.New, game.Lakes.GetLocationStatus(shore));
		// Finishing a first outing turns a New location into Available.
		game.Lakes.FinishedFishing(first);
		Assert.Equal(LakeData.LocationStatus.Available, game.Lakes.GetLocationStatus(shore));

		game.Lakes.DiscoverSecretHotspot(first);
		Assert.True(game.Lakes.HasDiscoveredSecretHotspot(first));
		var next = new SoloGame(game, tahoe, shore, day.AddDays(1));
		// On the next day the hotspot is not yet discovered but needs resolving.
		Assert.False(game.Lakes.HasDiscoveredSecretHotspot(next));
		Assert.True(game.Lakes.SecretHotspotNeedsResolution(next));
		// Resolving with true carries the hotspot over, keeping the day it was first found.
		game.Lakes.ResolveSecretHotspot(next, true);
		Assert.True(game.Lakes.HasDiscoveredSecretHotspot(next));
		Assert.Equal(day, game.Lakes.GetDateForSecretHotspot(next));
		// Resolving with false three days later clears the need to resolve for the next-day game
		// too.
		game.Lakes.ResolveSecretHotspot(new SoloGame(game, tahoe, shore, day.AddDays(3)), false);
		Assert.False(game.Lakes.SecretHotspotNeedsResolution(next));
	}

	[Fact]
	public void TheWeeksLakeReport_AndAPlayerWhoCannotAffordALicenceGetsTheCheapestFreeAfterTheStaticAdWhenNoVideoPlays()
	{
		SaveGame game = FreshGame();
		var bonuses = TackleBox.Instance.WeeklyLakeBonuses;
		DateTime evenWeek = new DateTime(2024, 1, 4);
		// This week Minnetonka has a report, the following week it has none, and that week Tahoe
		// has one.
		Assert.Equal("Northern Pike are biting on the Silver Spoon this week.", bonuses.GetFromLake("lakeMinnetonka", evenWeek).ReportText);
		Assert.Null(bonuses.GetFromLake("lakeMinnetonka", evenWeek.AddDays(7)));
		Assert.Equal("Yellow Perch love the Original Floater this week.", bonuses.GetFromLake("lakeTahoe", evenWeek.AddDays(7)).ReportText);

		// With no coins, the player cannot afford any licence.
		game.Currency.Basic.Spend(game.Currency.Basic.Balance, "test");
		SoundManager.Initialize(FishingScene.Mixer());
		Dialog.InitializeWithDialogPrefab(Resources.Load<GameObject>("Dialog"));
		MessageQueue.SystemMessages.Clear();
		// No server answers, so the shipped app config stays, whose poorhouse point has no network: no video plays.
		string server = Engine.ServerUrl;
		// Nothing listens on port 1 of the loopback address, so no config arrives and the shipped
		// one stays.
		Engine.ServerUrl = "http://127.0.0.1:1";
		Rebar.Sauron.Sauron.Initialize("config", null, null, null, "aldedex", "DEV", Rebar.Sauron.AppStore.Google, 0);
		Lake cheapest = TackleBox.Instance.Lakes.Get("lakeTutorial");
		try {
			using (FishingScene scene = new FishingScene("GlobeMap", GlobeMapController.LoadedNotification, game, GlobeMapController.Settings())) {
				GameStart.ShownDialog(d => d.TitleText == "Handouts!", "the handout offer").Yes();
				// Pressing the static ad's first exit button stands for the ad being watched when
				// no video can play.
				Assert.IsType<StaticAdDialog>(GameStart.ShownDialog("StaticAd")).ExitButtons[0].onClick.Invoke();
				scene.Until(() => scene.LakeMap, "the cheapest lake's map");
				Assert.True(scene.Exceptions.Count == 0, string.Join("\n", scene.Exceptions));
			}
		}
		finally {
			// In finally, so Sauron ends and the server address comes back even if the scene
			// fails.
			SauronShutdown.End();
			Engine.ServerUrl = server;
		}
		// The cheapest lake's licence is expected to have been given for free.
		Assert.True(game.Lakes.HasLicenseForLake(cheapest));
	}

	[Fact]
	public void ACachedTackleBoxThatFailsTheSignatureCheckIsDeletedAndTheBuiltInLoads()
	{
		string cached = Path.Combine(Application.persistentDataPath, "tacklebox.json.gz");
		Directory.CreateDirectory(Application.persistentDataPath);
		byte[] json = System.Text.Encoding.UTF8.GetBytes("{\"revision\": 2, \"values\": {}}");
		// Signed with a freshly generated RSA key, so the signature cannot pass the loader's
		// check.
		byte[] signature = System.Security.Cryptography.RSA.Create(2048).SignData(json, System.Security.Cryptography.HashAlgorithmName.SHA512, System.Security.Cryptography.RSASignaturePadding.Pkcs1);
		// The cached file is the gzipped JSON bytes followed directly by the signature bytes.
		File.WriteAllBytes(cached, GZipUtil.Compress(json.Concat(signature).ToArray()));
		TackleBox.TackleBoxLoader.InitializeConfigurationFile();
		// The loader deletes the bad file and loads the built-in revision 1, which has Tahoe.
		Assert.False(File.Exists(cached));
		Assert.Equal(1, TackleBox.Instance.Revision);
		Assert.NotNull(TackleBox.Instance.Lakes.Get("lakeTahoe"));
	}

	[Fact]
	public void AStoreItemWaitsForItsLevel()
	{
		SaveGame game = FreshGame();
		var spoon = TackleBox.Instance.Store.Get("bundle_lure_spoon");
		// Below the item's level, the purchase is invalid. At level 2 it succeeds.
		Assert.IsType<PurchaseResultInvalid>(spoon.Purchase(game, "test", 1));
		game.Raputation.SetLevel(2);
		Assert.IsType<PurchaseResult>(spoon.Purchase(game, "test", 1));
	}
}
