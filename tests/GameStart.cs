using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Facebook.Unity;
using Rebar.Sauron;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using Xunit;

// The start as host/ joins it, against the server stand-in (one per run): GameSplashScene, whose InitializationScript makes the save manager with the Facebook identity and joins the design console. Run starts a new install on a fresh data folder for a new player; RunAnotherInstall does so for the same player; Restart quits and starts again on the same install (or the one given); End stops building the scenes when they load (GameSplashScene's objects, the other scenes' DialogRoot), signs out and ends Sauron.
public static class GameStart
{
	static void LevelLoaded(string name, bool additive)
	{
		if (name == GameSplashScene.Name) {
			GameSplashScene.Build();
		}
		else if (!additive) {
			new GameObject("DialogRoot", typeof(RectTransform), typeof(DialogRoot));
		}
	}

	public static void Run()
	{
		NewPlayer();
		Start(NewDataFolder());
	}

	public static void RunAnotherInstall()
	{
		Restart(NewDataFolder());
	}

	static string NewDataFolder()
	{
		return Path.Combine(Path.GetTempPath(), "aldedex-test-" + Guid.NewGuid().ToString("N"));
	}

	// The Facebook account that the next sign-in uses: one of its own, so that no other test's cloud save is linked to it.
	public static void NewPlayer()
	{
		FB.TestUserId = Guid.NewGuid().ToString("N");
	}

	public static void Restart(string dataPath = null)
	{
		Engine.Quit();
		Start(dataPath ?? Engine.DataPath);
	}

	public static void End()
	{
		Application.LevelLoaded -= LevelLoaded;
		if (IdentityProviderFacebook.Instance.Authenticated) {
			IdentityProviderFacebook.Instance.Logout(null);
		}
		if (Rebar.GameServices.IsLoggedIn()) {
			Rebar.GameServices.LogOut();
		}
		SauronShutdown.End();
	}

	static void Start(string dataPath)
	{
		Application.LevelLoaded -= LevelLoaded;
		NewProcess(dataPath);
		Application.LevelLoaded += LevelLoaded;
		Application.LoadLevel(GameSplashScene.Name);
		Assert.True(Engine.StepUntil(() => AbstractSaveManager.AbstractInstance != null && RequestParameters.Instance.UserID != 0), "the start's session did not answer");
	}

	// What a new process starts without: no Sauron, no messages, a fresh engine on the server stand-in, an inbox read from the data folder, no music, nothing initialized, no Facebook session in memory, no save manager, the request parameters read afresh from its data folder.
	public static void NewProcess(string dataPath)
	{
		SauronShutdown.End();
		typeof(FB).GetProperty("IsInitialized").SetValue(null, false);
		typeof(AccessToken).GetProperty("CurrentAccessToken").SetValue(null, null);
		MessageQueue.GameMessages.Clear();
		MessageQueue.SystemMessages.Clear();
		typeof(MessageQueue).GetMethod("UpdateDisplayedMessage", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
		Engine.Reset();
		Engine.ServerUrl = ServerStandIn.Shared.Url;
		Engine.DataPath = dataPath;
		NotificationCenter.DefaultCenter.RemoveObserver(RequestParameters.Instance);
		Activator.CreateInstance(typeof(RequestParameters), true);
		typeof(InboxManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Activator.CreateInstance(typeof(InboxManager), true));
		typeof(MusicManager).GetField("currentSituation", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, MusicSituation.BeforeLaunch);
		typeof(InitializationScript).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		typeof(IdentityProviderFacebook).GetProperty("Instance").SetValue(null, Activator.CreateInstance(typeof(IdentityProviderFacebook), true));
		ClearSaveManager();
		NoLakeLoaded();
	}

	// No lake scene loaded and no lake download under way: an earlier test's download, ended by its reset or not, leaves neither.
	public static void NoLakeLoaded()
	{
		BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Static;
		((System.Collections.Generic.HashSet<string>)typeof(LakeDownloadManager).GetField("LoadedScenes", statics).GetValue(null)).Clear();
		((System.Collections.IDictionary)typeof(LakeDownloadManager).GetField("Downloaders", statics).GetValue(null)).Clear();
		((System.Collections.Generic.HashSet<AssetBundle>)typeof(PrefabLoader).GetField("sceneBundles", statics).GetValue(null)).Clear();
	}

	static void ClearSaveManager()
	{
		typeof(AbstractSaveManager).GetField("abstractInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	// The save manager as the start makes it, with the managers it needs and the Facebook identity provider, without the rest of the start.
	public static AldedexSaveManager NewSaveManager()
	{
		AwardDataParser.Instance = new AldedexAwardDataParser();
		CurrencyManager.Initialize();
		InventoryManager.Initialize();
		ClearSaveManager();
		AldedexSaveManager manager = new AldedexSaveManager();
		manager.IdentityProvider = IdentityProviderFacebook.Instance;
		return manager;
	}

	public static Dialog ShownDialog(Func<Dialog, bool> which, string what)
	{
		Dialog shown = null;
		Assert.True(Engine.StepUntil(() => (shown = UnityEngine.Object.FindObjectsOfType<Dialog>().FirstOrDefault(d => !d.Dismissed && which(d))) != null, 3000), what + " was not shown");
		return shown;
	}

	public static Dialog ShownDialog(string name)
	{
		return ShownDialog(d => d.name.StartsWith(name), name);
	}

	// Yes to the start's sign-in offer; the game is linked and synced when the player's name comes from the profile, and no alert follows.
	public static SaveGame SignInFromTheOffer()
	{
		ShownDialog("TutorialOrLogin").Yes();
		Assert.True(Engine.StepUntil(() => AldedexSaveManager.Instance.CurrentSaveGame.GameData.Player.PlayerName != null));
		Engine.Step(2);
		Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Dialog>(), d => !d.Dismissed);
		return AldedexSaveManager.Instance.CurrentSaveGame;
	}

	// The save in the server stand-in's Cognito dataset of this install's identity, or null.
	public static SaveGame CloudSave()
	{
		string identity = ((CognitoUnitySaveBacking)AldedexSaveManager.Instance.Backing).CognitoIdentityID;
		JsonNode record = JsonNode.Parse(File.ReadAllText(Path.Combine(ServerStandIn.Shared.DataFolder, "cognito.json")))["Datasets"][identity + "/Main"]?["Records"]["Main"];
		MainData data;
		if (record == null || AldedexSaveManager.Instance.LoadMainRecord((string)record["Value"], out data).Code != ErrorCode.NoError) {
			return null;
		}
		return new SaveGame(data);
	}

	public static string UploadedGameDataKey()
	{
		JsonObject state = JsonNode.Parse(File.ReadAllText(Path.Combine(ServerStandIn.Shared.DataFolder, "state.json"))).AsObject();
		return (string)state["GameDataKeyByUser"][RequestParameters.Instance.UserID.ToString()];
	}
}
