/*
 * Binds the generic save manager to this game's data types, and supplies its hooks for creating,
 * loading, merging and reporting on saves. A static offers-currency total is kept apart from any
 * save game and is pushed into the current game whenever it changes, a new game is created or a
 * game loads. Merge conflicts are settled automatically when either side has no player name;
 * otherwise the user is sent to a separate conflict scene. Version problems queue an upgrade
 * alert, followed by a quit alert.
 */
using UnityEngine;

using Rebar;
using Rebar.Saving;
using Rebar.Sauron;
using Rebar.Util;

public class AldedexSaveManager : SaveManager<MainData, SaveGame, GameData, MergedTransactionDataBase, AldedexPromoCodeRedeemer> {
	private const int AldedexCurrentAppVersion = 10000;
	private const int AldedexMinAppVersion = 10000;
	private const string PoolID = "YOUR_IDENTITY_POOL_ID";

	/// <summary>
	/// The save backing is built from the pool ID, and the current and minimum app versions are
	/// passed to the base for its version checks.
	/// </summary>
	public AldedexSaveManager() : base(new CognitoUnitySaveBacking(PoolID), AldedexCurrentAppVersion, AldedexMinAppVersion) {
	}

	public static AldedexSaveManager Instance {
		get { return (AldedexSaveManager) SaveManager<MainData, SaveGame, GameData, MergedTransactionDataBase, AldedexPromoCodeRedeemer>.Instance; }
	}

	public void UpdateTapjoyCurrency(int newTotalCurrency) {
		currentTapjoyValue = (SecureValue) newTotalCurrency;
		SetTapjoyCurrencyInGame(CurrentSaveGame);
	}

	public int TapjoyCurrency {
		get { return (int) currentTapjoyValue; }
	}


	/// <summary>
	/// This does nothing until a non-negative total is known, so the initial -1 never reaches a
	/// save game's premium currency.
	/// </summary>
	private static void SetTapjoyCurrencyInGame(SaveGame game) {
		if(game != null && (int) currentTapjoyValue >= 0) {
			game.Currency.Premium.UpdateTotalAwardedFromOffers((int) currentTapjoyValue);
		}
	}

	/// <summary>
	/// The value is static so it outlives save-game replacement; -1 marks that no total has been
	/// received yet.
	/// </summary>
	private static SecureValue currentTapjoyValue = (SecureValue) (-1);


	protected override SaveGame CreateNewSaveGame() {
		GameData gameData = new GameData();

		PreferencesData prefs = new PreferencesData();

		SaveGame game = new SaveGame(gameData, prefs, new IdentityData(), new MergedTransactionDataBase());

		// A fresh game starts with the already-known offers total, because DidLoadGame does not
		// run for it.
		SetTapjoyCurrencyInGame(game);

		return game;
	}

	protected override void DataDidReload() {
		Application.LoadLevel("GameSplashScene");
	}

	protected override void DidLoadGame() {
		SetTapjoyCurrencyInGame(CurrentSaveGame);
	}

	protected override void DisplayMessage(Message message, params object[] formatArguments) {
		// A restore-login error starts the full sign-in flow on the game queue instead of showing
		// a plain system alert.
		if(message == Message.RestoreLoginError) {
			FacebookSigninErrorFlow flow = new FacebookSigninErrorFlow(CurrentSaveGame, FacebookSigninFlowType.Full, false, MessageQueue.GameMessages);
			flow.StartFlow();
		} else {
			MessageQueue.SystemMessages.QueueAlert(GetMessage(message, formatArguments), GetMessageTitle (message, formatArguments));
		}
	}

	/// <summary>
	/// The user is asked only when both sides have a player name and their game data differs. If
	/// either name is empty, AutomaticResolution decides instead.
	/// </summary>
	protected override bool ConflictResolutionRequiresUserAction(MainData local, MainData remote) {
		return !string.IsNullOrEmpty(remote.GameData.Player.PlayerName)
			&& !string.IsNullOrEmpty(local.GameData.Player.PlayerName)
			&& local.GameData.DiffersFrom(remote.GameData);
	}

	/// <summary>
	/// A remote side with no player name counts as empty, so local wins. Every other case takes
	/// remote, including a local side with no name.
	/// </summary>
	protected override ConflictResolution AutomaticResolution(MainData local, MainData remote) {
		if(string.IsNullOrEmpty(remote.GameData.Player.PlayerName)) {
			return ConflictResolution.LocalResolution;
		}
		return ConflictResolution.RemoteResolution;
	}

	/// <summary>
	/// The scene settings are registered with RunOnLoad before LoadLevel, so the conflict scene
	/// finds them when it loads. Listeners are notified before the scene change.
	/// </summary>
	protected override void PresentConflictToUser(MainData local, MainData remote, string resolutionKey) {
		if(string.IsNullOrEmpty(local.GameData.Player.PlayerName)) {
			Resolve(true, resolutionKey, null);
		} else {
			NotificationCenter.DefaultCenter.PostNotification(ConflictSceneWillDisplayNotification, this);
			SceneLoadHelper.RunOnLoad("conflictSceneLoaded", (SaveGame)null, ConflictSceneController.Settings(local, remote, resolutionKey));
			Application.LoadLevel("ConflictScene");
		}
	}

	protected override void ReportIncompatibleVersion(Message message, params object[] formatArguments) {
		// The first alert opens the store when dismissed. The second, queued after it, quits the
		// app.
		MessageQueue.SystemMessages.QueueAlert(GetMessage(message, formatArguments), GetMessageTitle (message, formatArguments), delegate(MessageQueue.MessageResult r) {
			Rebar.Sauron.Sauron.Instance.GetAppInstanceManager().AppVariation.Store.OpenStore();
		});
		MessageQueue.SystemMessages.QueueAlert("Please Upgrade to Continue.", "Unsafe to Load Data", delegate(MessageQueue.MessageResult r) {
			Application.Quit();
		}, "Quit");
	}

	protected override bool IsNonmergeableDataTrivial(MainData data) {
		return !data.GameData.HasNontrivialData();
	}

	public const string ConflictSceneWillDisplayNotification = "SaveManagerConflictSceneWillDisplay";

#region Serialization

	protected override bool ShouldReplaceCurrentGameWithGame(SaveGame currentGame, SaveGame newGame) {
		return newGame.GameData.DiffersFrom(currentGame.GameData);
	}

	protected override MainData CreateDataFromSaveGame(SaveGame game, Metadata metadata) {
		return new MainData(game, metadata);
	}

	protected override SaveGame CreateSaveGameFromData(MainData data) {
		return new SaveGame(data);
	}
#endregion
}
