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

// The start as host/ joins it, against the server stand-in (one per run): GameSplashScene, whose InitializationScript makes the save manager with the Facebook identity and joins the design console. Run starts a new install on a fresh data folder; Restart quits and starts again on the same one; End stops building the scenes when they load (GameSplashScene's objects, the other scenes' DialogRoot).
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
		FB.LogOut();
		Start(Path.Combine(Path.GetTempPath(), "aldedex-test-" + Guid.NewGuid().ToString("N")));
	}

	public static void Restart()
	{
		Engine.Quit();
		Start(Engine.DataPath);
	}

	public static void End()
	{
		Application.LevelLoaded -= LevelLoaded;
	}

	static void Start(string dataPath)
	{
		End();
		NewProcess(dataPath);
		typeof(IdentityProviderFacebook).GetProperty("Instance").SetValue(null, Activator.CreateInstance(typeof(IdentityProviderFacebook), true));
		Application.LevelLoaded += LevelLoaded;
		Application.LoadLevel(GameSplashScene.Name);
		Engine.StepUntil(() => AbstractSaveManager.AbstractInstance != null && RequestParameters.Instance.UserID != 0);
	}

	// What a new process starts without: no messages, a fresh engine on the server stand-in, an inbox read from the data folder, no music, nothing initialized, no save manager.
	public static void NewProcess(string dataPath)
	{
		MessageQueue.GameMessages.Clear();
		MessageQueue.SystemMessages.Clear();
		typeof(MessageQueue).GetMethod("UpdateDisplayedMessage", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
		Engine.Reset();
		Engine.ServerUrl = ServerStandIn.Shared.Url;
		Engine.DataPath = dataPath;
		typeof(InboxManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Activator.CreateInstance(typeof(InboxManager), true));
		typeof(MusicManager).GetField("currentSituation", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, MusicSituation.BeforeLaunch);
		typeof(InitializationScript).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		ClearSaveManager();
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

	public static string UploadedGameDataKey()
	{
		JsonObject state = JsonNode.Parse(File.ReadAllText(Path.Combine(ServerStandIn.Shared.DataFolder, "state.json"))).AsObject();
		return (string)state["GameDataKeyByUser"][RequestParameters.Instance.UserID.ToString()];
	}
}
