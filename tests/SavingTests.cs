/*
 * Exercises the save layer end to end: records saved to and loaded from the manager's backing,
 * checksums, currency and inventory rules, expiring licences, claimed and merged transactions,
 * conflict resolution, recovery and a two-install cloud sync. The constructor gives each test a
 * new process state in its own data folder and a new player. A test then usually creates a manager
 * with NewManager, changes its CurrentSaveGame and creates another manager to read back what was
 * saved. Checks that depend on time move the shared TimeUtil.TimeOffset and put it back
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit never runs test classes of one collection in parallel, which the shared static engine,
/// managers and time offset require.
/// </summary>
[Collection("Engine")]
public class SavingTests
{
	/// <summary>
	/// Runs once, before the first test of the class: sets up evaluator variables and the award
	/// parser, and reads TackleBox.Instance so its getter has run before any test uses it.
	/// </summary>
	static SavingTests()
	{
		EvaluatorVariablesInitialization.StaticInitialization();
		AwardDataParser.Instance = new AldedexAwardDataParser();
		_ = TackleBox.Instance;
	}

	/// <summary>
	/// xUnit builds a new instance for every test, so each test starts in its own GUID-named temp
	/// folder with a new player, and one test's saves aren't read by the next.
	/// </summary>
	public SavingTests()
	{
		GameStart.NewProcess(Path.Combine(Path.GetTempPath(), "aldedex-saving-test-" + Guid.NewGuid().ToString("N")));
		GameStart.NewPlayer();
	}

	/// <summary>
	/// Each call builds a new manager that reads whatever the backing record holds at that moment;
	/// this is how the tests reload a save.
	/// </summary>
	static AldedexSaveManager NewManager()
	{
		return GameStart.NewSaveManager();
	}

	/// <summary>
	/// Sets the player name on the current save and returns that same save, so callers can chain a
	/// further change on it.
	/// </summary>
	static SaveGame NamedGame(AldedexSaveManager manager, string name)
	{
		var game = manager.CurrentSaveGame;
		game.GameData.Player.PlayerName = name;
		return game;
	}

	[Fact]
	public void NewGameIsSavedAsMk01AndLoadsBackEqual_BadChecksumGivesFreshGame()
	{
		var manager = NewManager();
		// Awarding coins gives the game content before the first save.
		NamedGame(manager, "Ada").Currency.Basic.AwardInGame(10, "test");
		Assert.Equal(AbstractSaveManager.SaveResult.Success, manager.SaveData(false));
		string record = manager.Backing.GetData();
		Assert.StartsWith("Mk01a", record);

		var loaded = NewManager().CurrentSaveGame;
		Assert.Equal("Ada", loaded.GameData.Player.PlayerName);
		// DiffersFrom returning false means the reloaded game data matches what was saved.
		Assert.False(loaded.GameData.DiffersFrom(manager.CurrentSaveGame.GameData));
		loaded.PreferencesData.ImperialUnits = true;
		// Saves through Instance, which here is the newest manager, the one that produced loaded.
		Assert.Equal(AbstractSaveManager.SaveResult.Success, AldedexSaveManager.Instance.SaveData(false));
		Assert.True(NewManager().CurrentSaveGame.PreferencesData.ImperialUnits);
		record = AldedexSaveManager.Instance.Backing.GetData();

		MainData data;
		char[] chars = record.ToCharArray();
		// Changes one character after the five-character prefix so the checksum no longer matches:
		// 'A' becomes 'B' and any other character becomes 'A', so the character always changes.
		chars[10] = chars[10] == 'A' ? 'B' : 'A';
		Assert.Equal(ErrorCode.BadChecksum, AldedexSaveManager.Instance.LoadMainRecord(new string(chars), out data).Code);
		// With the corrupted record stored, the next manager starts a new game whose player has no
		// name.
		AldedexSaveManager.Instance.Backing.PutData(new string(chars));
		Assert.Null(NewManager().CurrentSaveGame.GameData.Player.PlayerName);
	}

	[Fact]
	public void CoinsAreAwardedSpentRefusedCappedAndKept()
	{
		var manager = NewManager();
		var coins = manager.CurrentSaveGame.Currency.Basic;
		int start = coins.Balance;
		Assert.Equal(50, coins.AwardInGame(50, "test"));
		Assert.True(coins.Spend(20, "test"));
		// After +50 and -20 the balance is start + 30, so asking for start + 31 is one coin too
		// many; the spend is refused and the balance is left as it was.
		Assert.False(coins.Spend(start + 31, "test"));
		Assert.Equal(start + 30, coins.Balance);
		// Awarding exactly the gap up to MaxBalance fills the purse; a further award then returns
		// 0, the amount actually granted.
		coins.AwardInGame(coins.MaxBalance - coins.Balance, "test");
		Assert.True(coins.MaxedOut);
		Assert.Equal(0, coins.AwardInGame(1, "test"));
		manager.SaveData(false);
		// The capped balance survives a save and a reload.
		Assert.Equal(coins.MaxBalance, NewManager().CurrentSaveGame.Currency.Basic.Balance);
	}

	[Fact]
	public void DefaultItemsAreOwnedAndItemsAreAwardedSpentSubtracted()
	{
		var inventory = NewManager().CurrentSaveGame.Inventory;
		Assert.True(inventory.OwnAny("rod_spinner1"));
		// A new player owns 5 of this line by default; +3, spend 2 and subtract 1 bring it back to
		// 5, so spending 6 fails.
		Assert.Equal(5, inventory["line_promix4"]);
		inventory.AwardInGame("line_promix4", 3);
		Assert.True(inventory.Spend("line_promix4", 2));
		inventory.Subtract("line_promix4", 1);
		Assert.Equal(5, inventory["line_promix4"]);
		Assert.False(inventory.Spend("line_promix4", 6));
	}

	[Fact]
	public void LakeLicenceBoughtIsActiveUntilItsDate_BuyingAgainExtendsIt()
	{
		var game = NewManager().CurrentSaveGame;
		var licence = TackleBox.Instance.Lakes.Get("lakeMinnetonka").License;
		var store = licence.GetStoreItem();
		int coins = game.Currency.Basic.Balance;
		// Before any purchase the licence counts as expired.
		Assert.True(licence.IsExpired(game));

		store.Purchase(game, "map");
		// The store item's purchase is paid in basic coins.
		Assert.Equal(coins - store.Price, game.Currency.Basic.Balance);
		DateTime first = game.Expirables.GetExpirationDate(licence);
		Assert.True(licence.IsActive(game));
		store.Purchase(game, "map");
		// The second purchase extends from the first expiry date, not from now.
		Assert.Equal(licence.CalculateExpirationDate(first), game.Expirables.GetExpirationDate(licence));

		// TimeOffset is static, so the old value is kept here and restored in finally even when an
		// assert fails.
		TimeSpan offset = TimeUtil.TimeOffset;
		try
		{
			// Moves game time to one minute past the licence's expiry.
			TimeUtil.TimeOffset = offset + (game.Expirables.GetExpirationDate(licence) - GameTime.Now) + TimeSpan.FromMinutes(1);
			Assert.True(licence.IsExpired(game));
			// Validate drops the expired licence, leaving the expirables with no nontrivial data.
			Assert.True(game.Validate());
			Assert.False(game.GameData.Expirables.HasNontrivialData());
		}
		finally
		{
			TimeUtil.TimeOffset = offset;
		}
	}

	[Fact]
	public void PromoIsClaimedOnce_MergedWithoutDoubling_TrustFundPaysDaily()
	{
		var manager = NewManager();
		var game = NamedGame(manager, "Ada");
		int coins = game.Currency.Basic.Balance;
		// The promo's award comes from the configuration's "freelure" universal code.
		var promo = new TransactionData(game, "freelure", GameTime.Now) { Source = "promo", Contents = ConfigurationFile.Instance.UniversalCodes.Get("freelure").Award };
		game.Transactions.AddUnclaimedTransaction(promo);
		// An unclaimed transaction pays nothing until it is claimed.
		Assert.Equal(coins, game.Currency.Basic.Balance);
		game.Transactions.ClaimTransaction(promo);
		// Claiming the same transaction twice pays once: 25 coins and the spoon lure.
		game.Transactions.ClaimTransaction(promo);
		Assert.Equal(coins + 25, game.Currency.Basic.Balance);
		Assert.True(game.Inventory.OwnAny("lure_spoon"));

		MainData data;
		// Round-trips the game through a record to get an independent copy with the same history,
		// used as a second device.
		manager.LoadMainRecord(manager.SaveDataToString(game), out data);
		var otherDevice = new SaveGame(data);
		otherDevice.Transactions.AddTransaction(new TransactionData(otherDevice, "iap-1", GameTime.Now) { Contents = new AwardData().AddCurrency(CurrencyType.Premium, 10) });
		int premium = game.Currency.Premium.Balance;
		// The merge takes the other device's new purchase (+10 premium) but counts the promo that
		// both sides share only once.
		game.Merge(otherDevice);
		Assert.Equal(coins + 25, game.Currency.Basic.Balance);
		Assert.Equal(premium + 10, game.Currency.Premium.Balance);

		// Adding the trust fund pays nothing at once. The first withdrawal then pays 10, a second
		// one on the same day finds nothing, the next two days pay the remaining 15, and the third
		// day finds nothing left, for 25 in all.
		game.Transactions.AddTransaction(new TransactionData(game, "fund-1", GameTime.Now) { Contents = new AwardData().AddTrustFund(CurrencyType.Basic, 25, 10) });
		Assert.Equal(coins + 25, game.Currency.Basic.Balance);
		Assert.True(game.Transactions.WithdrawAll(GameTime.Now));
		Assert.False(game.Transactions.WithdrawAll(GameTime.Now));
		Assert.Equal(coins + 35, game.Currency.Basic.Balance);
		Assert.True(game.Transactions.WithdrawAll(GameTime.Now.AddDays(1)));
		Assert.True(game.Transactions.WithdrawAll(GameTime.Now.AddDays(2)));
		Assert.False(game.Transactions.WithdrawAll(GameTime.Now.AddDays(3)));
		Assert.Equal(coins + 50, game.Currency.Basic.Balance);
	}

	[Fact]
	public void TrivialSideLosesAutomatically_OtherwiseThePlayerResolvesAndNoPurchaseIsLost()
	{
		var manager = NewManager();
		// The record of the untouched new game is the trivial side of the first conflict.
		string trivial = manager.SaveDataToString(manager.CurrentSaveGame);
		NamedGame(manager, "Local").Currency.Basic.AwardInGame(5, "test");
		string local = manager.SaveDataToString(manager.CurrentSaveGame);
		MainData data;
		// Local against the trivial record is settled without asking: the handler's NewData
		// carries the local player and balance.
		manager.LoadMainRecord(manager.Backing.ConflictHandler(local, trivial, "k0").NewData, out data);
		var merged = new SaveGame(data);
		Assert.Equal("Local", merged.GameData.Player.PlayerName);
		Assert.Equal(manager.CurrentSaveGame.Currency.Basic.Balance, merged.Currency.Basic.Balance);

		manager.LoadMainRecord(local, out data);
		var other = new SaveGame(data);
		other.GameData.Player.PlayerName = "Remote";
		other.Transactions.AddTransaction(new TransactionData(other, "iap-remote", GameTime.Now) { Contents = new AwardData().AddCurrency(CurrencyType.Premium, 10) });
		string remote = manager.SaveDataToString(other);
		// Two sides with content can't be settled silently: the handler answers Cancel, and two
		// frames later the conflict scene is loaded for the player.
		Assert.Equal(ConflictResolutionType.Cancel, manager.Backing.ConflictHandler(local, remote, "k1").Type);
		Engine.Step(2);
		Assert.Equal("ConflictScene", Application.loadedLevelName);

		// After key "k1" is resolved with false, the next call for that key returns the local
		// side, with the remote purchase merged into it.
		manager.Resolve(false, "k1", null);
		MainData chosen;
		manager.LoadMainRecord(manager.Backing.ConflictHandler(local, remote, "k1").NewData, out chosen);
		var kept = new SaveGame(chosen);
		Assert.Equal("Local", kept.GameData.Player.PlayerName);
		Assert.True(kept.Transactions.TransactionExists("iap-remote"));
	}

	[Fact]
	public void RecoveryOfTheSamePlayersRecordAndForSupport_AnotherPlayersRecordIsForbidden()
	{
		var manager = NewManager();
		var facebook = IdentityProviderFacebook.Instance;
		// Logs in through the Facebook identity provider and waits up to 20 frames for the save to
		// take that identity; finally logs out and steps twice so later tests start signed out.
		facebook.Login(null);
		try
		{
			Assert.True(Engine.StepUntil(() => manager.CurrentSaveGame.Identity.ID == facebook.Identity, 20));
			var game = NamedGame(manager, "Mine");
			string mine = manager.SaveDataToString(game);
			// Writes a second record that claims another identity, then restores the game's own
			// identity and clears the name so that each load below can be seen.
			game.GameData.Player.PlayerName = "Support";
			game.Identity.ID = "someone-else";
			string theirs = manager.SaveDataToString(game);
			game.Identity.ID = facebook.Identity;
			game.GameData.Player.PlayerName = null;

			// With false as the second argument, a record of another identity is refused and one
			// of the same identity is accepted; true lets the other player's record load too.
			// Loads finish over later frames, hence StepUntil.
			Assert.Equal(ErrorCode.ForbiddenData, manager.LoadRecoveryData(theirs, false).Code);
			Assert.Equal(ErrorCode.NoError, manager.LoadRecoveryData(mine, false).Code);
			Assert.True(Engine.StepUntil(() => manager.CurrentSaveGame.GameData.Player.PlayerName == "Mine"));
			Assert.Equal(ErrorCode.NoError, manager.LoadRecoveryData(theirs, true).Code);
			Assert.True(Engine.StepUntil(() => manager.CurrentSaveGame.GameData.Player.PlayerName == "Support"));
		}
		finally
		{
			facebook.Logout(null);
			Engine.Step(2);
		}
	}

	[Fact]
	public void CollectDifferencesListsWhatDiffers()
	{
		var manager = NewManager();
		var original = manager.CurrentSaveGame;
		MainData data;
		manager.LoadMainRecord(manager.SaveDataToString(original), out data);
		var changed = new SaveGame(data);
		changed.GameData.Player.PlayerName = "Changed";
		changed.PreferencesData.ImperialUnits = !original.PreferencesData.ImperialUnits;

		var differences = new List<Difference>();
		changed.CollectDifferences(original, differences, new CollectDifferencesContext());
		Assert.Contains(differences, d => d.ToString().Contains("PlayerName"));
		Assert.Contains(differences, d => d.ToString().Contains("ImperialUnits"));
	}

	/// <summary>
	/// Adds a 10-premium purchase to whatever save the current manager instance holds.
	/// </summary>
	static void Buy(string id)
	{
		var game = AldedexSaveManager.Instance.CurrentSaveGame;
		game.Transactions.AddTransaction(new TransactionData(game, id, GameTime.Now) { Contents = new AwardData().AddCurrency(CurrencyType.Premium, 10) });
	}

	static bool Owns(SaveGame game, params string[] purchases)
	{
		// True only when every listed ID is among the save's transactions; with no IDs at all it
		// is true.
		return Array.TrueForAll(purchases, game.Transactions.TransactionExists);
	}

	[Fact]
	public void TwoInstallsOfOnePlayer_TheGuestsSaveAndTheSecondToSyncAreMergedAndNoPurchaseIsLost()
	{
		try
		{
			// Runs a first install and signs it in from the sign-in offer; its data path is kept
			// so it can be restarted later.
			GameStart.Run();
			GameStart.SignInFromTheOffer();
			string first = Engine.DataPath;

			GameStart.RunAnotherInstall();
			string second = Engine.DataPath;
			// The purchase is made and saved while the second install still plays as a guest;
			// signing in then has to bring it along.
			Buy("iap-guest");
			AldedexSaveManager.Instance.SaveData(false);
			Assert.True(Owns(GameStart.SignInFromTheOffer(), "iap-guest"));
			Buy("iap-second");
			// iap-second is bought after sign-in, and the server URL then points at a loopback
			// port where nothing listens.
			Engine.ServerUrl = ServerStandIn.UnreachableUrl();

			GameStart.Restart(first);
			Assert.True(Engine.StepUntil(() => Owns(AldedexSaveManager.Instance.CurrentSaveGame, "iap-guest")));
			Buy("iap-first");
			// Starts at Error so the wait ends only on a reported Success.
			AbstractSaveManager.SyncResult synced = AbstractSaveManager.SyncResult.Error;
			// Saves with the sync flag set and a callback that stores the sync result.
			AldedexSaveManager.Instance.SaveData(true, false, false, result => synced = result);
			Assert.True(Engine.StepUntil(() => synced == AbstractSaveManager.SyncResult.Success));

			GameStart.Restart(second);
			// Back on the second install, the cloud's iap-first arrives while its own two
			// purchases remain, and the cloud save then holds all three.
			Assert.True(Engine.StepUntil(() => Owns(AldedexSaveManager.Instance.CurrentSaveGame, "iap-first")));
			Assert.True(Owns(AldedexSaveManager.Instance.CurrentSaveGame, "iap-guest", "iap-second"));
			Assert.True(Owns(GameStart.CloudSave(), "iap-guest", "iap-second", "iap-first"));
		}
		finally
		{
			// Tears the installs down even when an assert fails.
			GameStart.End();
		}
	}

	[Fact]
	public void PurchasesLoadedFromTheRecordCountWithPurchasesAddedAfterLoading()
	{
		var manager = NewManager();
		var game = manager.CurrentSaveGame;
		int premium = game.Currency.Premium.Balance;
		int lines = game.Inventory["line_promix8"];
		game.Transactions.AddTransaction(new TransactionData(game, "iap-1", GameTime.Now) { Contents = new AwardData().AddCurrency(CurrencyType.Premium, 10).AddInventory("line_promix8", 5) });
		manager.SaveData(false);

		// Purchases read back from the record still count when new ones are added: two purchases
		// give +20 premium and +10 lines.
		var loaded = NewManager().CurrentSaveGame;
		loaded.Transactions.AddTransaction(new TransactionData(loaded, "iap-2", GameTime.Now) { Contents = new AwardData().AddCurrency(CurrencyType.Premium, 10).AddInventory("line_promix8", 5) });
		Assert.Equal(premium + 20, loaded.Currency.Premium.Balance);
		Assert.Equal(lines + 10, loaded.Inventory["line_promix8"]);
	}
}
