using System;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using Rebar.Sauron;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;

// The start as host/ joins it, on a fresh engine and data folder against the server stand-in (one per run): GameSplashScene, whose InitializationScript makes the save manager with the Facebook identity and joins the design console.
public static class GameStart
{
	static readonly Lazy<ServerStandIn> server = new Lazy<ServerStandIn>(() => {
		ServerStandIn started = new ServerStandIn();
		AppDomain.CurrentDomain.ProcessExit += (sender, e) => started.Dispose();
		Application.LevelLoaded += (name, additive) => {
			if (name == GameSplashScene.Name) {
				GameSplashScene.Build();
			}
		};
		return started;
	});

	public static void Run()
	{
		Engine.Reset();
		Engine.ServerUrl = server.Value.Url;
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "aldedex-test-" + Guid.NewGuid().ToString("N"));
		typeof(InitializationScript).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		typeof(AbstractSaveManager).GetField("abstractInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Application.LoadLevel(GameSplashScene.Name);
		Engine.StepUntil(() => AbstractSaveManager.AbstractInstance != null && RequestParameters.Instance.UserID != 0);
	}

	public static string UploadedGameDataKey()
	{
		JsonObject state = JsonNode.Parse(File.ReadAllText(Path.Combine(server.Value.DataFolder, "state.json"))).AsObject();
		return (string)state["GameDataKeyByUser"][RequestParameters.Instance.UserID.ToString()];
	}
}
