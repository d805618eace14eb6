using System;
using System.Collections.Generic;
using System.IO;
using Rebar.Sauron;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using Xunit;

// One test per ads job of issue 6, through AdManager and the ad points, with the test's own app config.
[Collection("Engine")]
public class AdsTests : IDisposable
{
	const float FrameSeconds = 0.5f;
	const int StartAppSeconds = 20;
	const int IntervalSeconds = 60;

	public AdsTests()
	{
		SauronShutdown.End();
		Engine.Reset();
		Engine.FrameDeltaTime = FrameSeconds;
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "aldedex-ads-test-" + Guid.NewGuid().ToString("N"));
		Engine.ServerUrl = "http://127.0.0.1:1";
	}

	public void Dispose()
	{
		SauronShutdown.End();
		Engine.FrameDeltaTime = 1f / 60f;
	}

	static Dictionary<string, object> Network(string type, string key = null, string value = null)
	{
		var network = new Dictionary<string, object> { { "type", type } };
		if (key != null) {
			network[key] = value;
		}
		return network;
	}

	static void StartSauron()
	{
		Sauron.Initialize(AldedexServer.SharedSettings.EncryptionKey, null, null, null, "aldedex", "DEV", AppStore.Google, 0);
		AppConfigFile.Post(new Dictionary<string, object> {
			{ "adPoints", new Dictionary<string, object> {
				{ "exitFishing", new Dictionary<string, object> {
					{ "configs", new Dictionary<string, object> {
						{ "1", Network("MoPub") },
						{ "2", Network("AdMobInterstitial") },
						{ "3", Network("TapjoyInterstitial", "placement", "exit_fishing") },
						{ "4", Network("Vungle", "appID", "vungle") },
					} },
					{ "settings", new Dictionary<string, object> { { "strictOrdering", true } } },
				} },
				{ "mulliganCatch", new Dictionary<string, object> {
					{ "configs", new Dictionary<string, object> { { "1", Network("TapjoyInterstitial", "placement", "mulligan_video") } } },
				} },
				{ "skipChallenge", new Dictionary<string, object> { { "configs", new Dictionary<string, object>() } } },
			} },
			{ "app", new Dictionary<string, object> {
				{ "adInfo", new Dictionary<string, object> { { "startAppTimeInterval", StartAppSeconds }, { "timeInterval", IntervalSeconds } } },
			} },
		});
	}

	static int Frames(int seconds)
	{
		return (int)(seconds / FrameSeconds) + 2;
	}

	static bool ShowExitFishing()
	{
		bool done = false;
		AdManager.Instance.ShowInterstitial("exitFishing", () => done = true, false);
		return Engine.StepUntil(() => done, 5);
	}

	[Fact]
	public void ExitFishingShowsTheFirstNetworkOfTheWaterfallThatFillsAndHoldsTheNextBackForTheInterval()
	{
		StartSauron();
		int shown = 0;
		NotificationCenter.DefaultCenter.AddObserver(note => shown++, AdAdapter.AdapterDidShowModalNotification);

		AdManager.Instance.EnsureInterstitialLoading("exitFishing");
		Assert.True(Engine.StepUntil(() => AdManager.Instance.IsInterstitialReady("exitFishing"), 20));
		Assert.Equal("TapjoyInterstitial", AdManager.Instance.GetAdPointStatus("exitFishing").CurrentAdAdapter);

		Assert.True(ShowExitFishing());
		Assert.Equal(0, shown);

		Engine.Step(Frames(StartAppSeconds));
		Assert.True(ShowExitFishing());
		Assert.Equal(1, shown);

		Assert.True(Engine.StepUntil(() => AdManager.Instance.IsInterstitialReady("exitFishing"), Frames(15)));
		Assert.True(ShowExitFishing());
		Assert.Equal(1, shown);

		Engine.Step(Frames(IntervalSeconds));
		Assert.True(ShowExitFishing());
		Assert.Equal(2, shown);
	}

	[Fact]
	public void ACompletedVideoGivesTheRewardAndWithNoNetworkThePlayerIsToldNoneIsAvailable()
	{
		StartSauron();
		bool rewarded = false;
		new IncentivizedVideoLoader("mulliganCatch", () => rewarded = true);
		Assert.True(Engine.StepUntil(() => rewarded, 20));

		IncentivizedAdResult? result = null;
		var loader = new IncentivizedVideoLoader("skipChallenge", r => result = r);
		Assert.True(Engine.StepUntil(() => result != null, 20));
		Assert.Equal(IncentivizedAdResult.ContentUnavailable, result);
		Assert.False(loader.ShowedVideo);

		bool? given = null;
		new IncentivizedVideoLoader("skipChallenge", success => given = success);
		Assert.True(Engine.StepUntil(() => MessageQueue.GameMessages.HasQueuedMessages, 20));
		Assert.Null(given);
	}

	[Fact]
	public void ABannerPointTakesAnIntegerRefreshIntervalFromTheConfig()
	{
		StartSauron();
		var config = Sauron.Instance.GetConfig();
		config.Get<Dictionary<string, object>>("adPoints")["mainMenu"] = new Dictionary<string, object> {
			{ "configs", new Dictionary<string, object>() },
			{ "settings", new Dictionary<string, object> { { "refreshInterval", 30L } } },
		};
		Assert.NotNull(AdManager.Instance.GetBannerAdPoint("mainMenu", 320, 50));
	}
}
