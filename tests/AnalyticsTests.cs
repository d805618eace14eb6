using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Facebook.Unity;
using Rebar.Analytics;
using Rebar.Sauron;
using UnityEngine;
using Xunit;

// Issue 6 job 5: events logged before SauronBehaviour sets the analytics wait in the FastStart queue, then reach the
// Compound analytics' sinks (Facebook's kept here); the user funnel logs each of its steps once and nothing after the user leaves it.
[Collection("Engine")]
public class AnalyticsTests : IDisposable
{
	public AnalyticsTests()
	{
		SauronShutdown.End();
		Engine.Reset();
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "aldedex-analytics-test-" + Guid.NewGuid().ToString("N"));
		Engine.ServerUrl = "http://127.0.0.1:1";
		typeof(AnalyticsManager).GetField("Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		FB.LoggedAppEvents.Clear();
	}

	public void Dispose()
	{
		SauronShutdown.End();
	}

	static void StartSauronBehaviour()
	{
		GameObject host = new GameObject("Sauron");
		SauronBehaviour sauron = host.AddComponent<SauronBehaviour>();
		sauron.encryptionKey = AldedexServer.SharedSettings.EncryptionKey;
		sauron.defaultAndroidAppConfigFile = Resources.Load<TextAsset>("SauronDefaultConfig");
		sauron.AppID = "aldedex";
		sauron.BuildType = "DEV";
		sauron.EnableGoogleAnalyticsAndroid = true;
		sauron.EnableFacebookAnalyticsAndroid = true;
		sauron.EnableUnityAnalytics = true;
		host.SendMessage("DoInitialization");
		AppConfigFile.Post(new Dictionary<string, object> {
			{ "adPoints", new Dictionary<string, object> {
				{ "exitFishing", new Dictionary<string, object> {
					{ "configs", new Dictionary<string, object> { { "1", new Dictionary<string, object> { { "type", "TapjoyInterstitial" }, { "placement", "exit_fishing" } } } } },
				} },
			} },
		});
	}

	[Fact]
	public void EventsQueuedBeforeStartReachTheSinksAndTheFunnelLogsEachStepOnce()
	{
		FB.Init();
		UserFunnel.Initialize();
		UserFunnel.LoadingScreenShown();
		UserFunnel.LoadingScreenShown();
		TackleBox.TackleBoxLoader.ReloadBuiltinConfig();
		SaveGame game = GameStart.NewSaveManager().CurrentSaveGame;
		Assert.IsType<PurchaseResult>(TackleBox.Instance.Store.Get("bundle_line_promix4").Purchase(game, "store"));
		Engine.Step();
		Assert.Empty(FB.LoggedAppEvents);

		StartSauronBehaviour();
		AdManager.Instance.EnsureInterstitialLoading("exitFishing");
		Assert.True(Engine.StepUntil(() => AdManager.Instance.IsInterstitialReady("exitFishing"), 20));
		bool done = false;
		AdManager.Instance.ShowInterstitial("exitFishing", () => done = true, true, true);
		Assert.True(Engine.StepUntil(() => done, 5));
		Engine.Step();
		Assert.Equal(new[] { "Loading Screen Shown", "Store Item Purchased", "Ad Displayed" }, FB.LoggedAppEvents.FindAll(e => !e.StartsWith("Currency")));

		UserFunnel.CreateCharacter();
		UserFunnel.CreateCharacter();
		UserFunnel.ExitFunnel();
		UserFunnel.TutorialFinished(false);
		Engine.Step();
		Assert.Equal("Tutorial Message Shown", FB.LoggedAppEvents[FB.LoggedAppEvents.Count - 1]);
		Assert.Single(FB.LoggedAppEvents.FindAll(e => e == "Tutorial Message Shown"));
	}
}
