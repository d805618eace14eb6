using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class SavingTests
{
	static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "aldedex-saving-test-" + Guid.NewGuid().ToString("N"));

	static SavingTests()
	{
		EvaluatorVariablesInitialization.StaticInitialization();
		AwardDataParser.Instance = new AldedexAwardDataParser();
		TackleBox tackleBox = TackleBox.Instance;
		CurrencyManager.Initialize();
		InventoryManager.Initialize();
	}

	public SavingTests()
	{
		Engine.Reset();
		Engine.DataPath = DataFolder;
	}

	static string RecordPath
	{
		get { return Path.Combine(ApplicationUtils.PersistentDataPath, "FakeCognito", "Main", "Main"); }
	}

	static AldedexSaveManager NewManager(bool wipe = false)
	{
		typeof(AbstractSaveManager).GetField("abstractInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		if (wipe && File.Exists(RecordPath))
			File.Delete(RecordPath);
		new AldedexSaveManager();
		AldedexSaveManager.Instance.IdentityProvider = IdentityProviderFacebook.Instance;
		return AldedexSaveManager.Instance;
	}

	static SaveGame NamedGame(AldedexSaveManager manager, string name)
	{
		var game = manager.CurrentSaveGame;
		game.GameData.Player.PlayerName = name;
		return game;
	}

	[Fact]
	public void Job1_NewGameIsSavedAsMk01AndLoadsBackEqual_BadChecksumGivesFreshGame()
	{
		var manager = NewManager(true);
		NamedGame(manager, "Ada").Currency.Basic.AwardInGame(10, "test");
		Assert.Equal(AbstractSaveManager.SaveResult.Success, manager.SaveData(false));
		string record = File.ReadAllText(RecordPath);
		Assert.StartsWith("Mk01a", record);

		var loaded = NewManager().CurrentSaveGame;
		Assert.Equal("Ada", loaded.GameData.Player.PlayerName);
		Assert.False(loaded.GameData.DiffersFrom(manager.CurrentSaveGame.GameData));

		MainData data;
		char[] chars = record.ToCharArray();
		chars[10] = chars[10] == 'A' ? 'B' : 'A';
		Assert.Equal(ErrorCode.BadChecksum, AldedexSaveManager.Instance.LoadMainRecord(new string(chars), out data).Code);
		File.WriteAllText(RecordPath, new string(chars));
		Assert.Null(NewManager().CurrentSaveGame.GameData.Player.PlayerName);
	}

	[Fact]
	public void Job2_CoinsAreAwardedSpentRefusedCappedAndKept()
	{
		var manager = NewManager(true);
		var coins = manager.CurrentSaveGame.Currency.Basic;
		int start = coins.Balance;
		Assert.Equal(50, coins.AwardInGame(50, "test"));
		Assert.True(coins.Spend(20, "test"));
		Assert.False(coins.Spend(start + 31, "test"));
		Assert.Equal(start + 30, coins.Balance);
		coins.AwardInGame(coins.MaxBalance - coins.Balance, "test");
		Assert.True(coins.MaxedOut);
		Assert.Equal(0, coins.AwardInGame(1, "test"));
		manager.SaveData(false);
		Assert.Equal(coins.MaxBalance, NewManager().CurrentSaveGame.Currency.Basic.Balance);
	}

	[Fact]
	public void Job3_DefaultItemsAreOwnedAndItemsAreAwardedSpentSubtracted()
	{
		var inventory = NewManager(true).CurrentSaveGame.Inventory;
		Assert.True(inventory.OwnAny("rod_spinner1"));
		Assert.Equal(5, inventory["line_promix4"]);
		inventory.AwardInGame("line_promix4", 3);
		Assert.True(inventory.Spend("line_promix4", 2));
		inventory.Subtract("line_promix4", 1);
		Assert.Equal(5, inventory["line_promix4"]);
		Assert.False(inventory.Spend("line_promix4", 6));
	}

	[Fact]
	public void Job4_LakeLicenceIsActiveUntilItsDateAndExtendedByBuyingAgain()
	{
		var game = NewManager(true).CurrentSaveGame;
		var licence = TackleBox.Instance.Lakes.Get("lakeTutorial").License;
		game.Expirables.PurchaseInGame(licence, GameTime.Now.AddYears(-1));
		Assert.True(licence.IsExpired(game));

		game.Expirables.PurchaseInGame(licence);
		DateTime first = game.Expirables.GetExpirationDate(licence);
		Assert.True(licence.IsActive(game));
		game.Expirables.PurchaseInGame(licence);
		Assert.True(game.Expirables.GetExpirationDate(licence) > first);
	}

	[Fact]
	public void Job5_TransactionIsClaimedOnceMergedWithoutDoublingAndTrustFundPaysDaily()
	{
		var game = NewManager(true).CurrentSaveGame;
		int before = game.Currency.Premium.Balance;
		var tx = new TransactionData(game, "promo-1", DateTime.UtcNow) { Contents = new AwardData().AddCurrency(CurrencyType.Premium, 25) };
		game.Transactions.AddTransaction(tx);
		game.Transactions.AddTransaction(tx);
		Assert.Equal(before + 25, game.Currency.Premium.Balance);

		var other = new MergedTransactionDataBase();
		other.Merge(game.Transactions);
		game.Transactions.Merge(other);
		Assert.Equal(before + 25, game.Currency.Premium.Balance);

		var fund = new TransactionData(game, "fund-1", DateTime.UtcNow.AddDays(-2)) { Contents = new AwardData().AddTrustFund(CurrencyType.Basic, 30, 10) };
		game.Transactions.AddTransaction(fund);
		Assert.True(game.Transactions.WithdrawAll(DateTime.UtcNow));
		Assert.False(game.Transactions.WithdrawAll(DateTime.UtcNow));
	}

	[Fact]
	public void Job6_TrivialSideLosesAutomatically_OtherwiseThePlayerResolves()
	{
		var manager = NewManager(true);
		string trivial = manager.SaveDataToString(manager.CurrentSaveGame);
		NamedGame(manager, "Local").Currency.Basic.AwardInGame(5, "test");
		string local = manager.SaveDataToString(manager.CurrentSaveGame);
		Assert.Equal(local, manager.Backing.ConflictHandler(local, trivial, "k0").NewData);

		var other = manager.CurrentSaveGame;
		other.GameData.Player.PlayerName = "Remote";
		other.Currency.Basic.AwardInGame(7, "test");
		string remote = manager.SaveDataToString(other);
		Assert.Equal(ConflictResolutionType.Cancel, manager.Backing.ConflictHandler(local, remote, "k1").Type);
		manager.Resolve(true, "k1", null);
		var resolved = manager.Backing.ConflictHandler(local, remote, "k1");
		MainData chosen;
		manager.LoadMainRecord(resolved.NewData, out chosen);
		Assert.Equal("Remote", chosen.GameData.Player.PlayerName);
	}

	[Fact]
	public void Job7_RecoveryForSupportIsTaken_AnotherPlayersRecordIsForbidden()
	{
		var manager = NewManager(true);
		var game = NamedGame(manager, "Support");
		game.Identity.ID = "someone-else";
		game.Identity.Provider = "facebook";
		string record = manager.SaveDataToString(game);
		Assert.Equal(ErrorCode.NoError, manager.LoadRecoveryData(record, true).Code);
		Assert.Equal(ErrorCode.ForbiddenData, manager.LoadRecoveryData(record, false).Code);
	}

	[Fact]
	public void Job8_CollectDifferencesListsWhatDiffers()
	{
		var manager = NewManager(true);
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
}
