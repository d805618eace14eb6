/*
 * Checks that events reach Facebook's log in order during a start, sign-in, store purchase and
 * interstitial, and that the user funnel does not log twice. The constructor clears
 * AnalyticsManager's private statics, FacebookAnalytics' private queue and FB.LoggedAppEvents
 * through reflection, so the log holds only this test's events.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Facebook.Unity;
using Rebar.Analytics;
using Rebar.Sauron;
using UnityEngine;
using Xunit;

// Events from the start reach the sinks that GameSplashScene's SauronBehaviour sets (Facebook's kept here, where they
// wait until the game initializes Facebook at sign-in); the user funnel logs each of its steps once and nothing after the user leaves it.
[Collection("Engine")]
public class AnalyticsTests : IDisposable
{
	public AnalyticsTests()
	{
		SauronShutdown.End();
		// Null statics, so the manager of an earlier test in the collection does not carry over
		// into this start.
		typeof(AnalyticsManager).GetField("Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(AnalyticsManager).GetField("FastStartAnalytics", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		((Queue<EventParameters>)typeof(FacebookAnalytics).GetField("queuedEvents", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		FB.LoggedAppEvents.Clear();
	}

	public void Dispose()
	{
		GameStart.End();
		SauronShutdown.End();
	}

	[Fact]
	public void EventsFromTheStartReachTheSinksAndTheFunnelLogsEachStepOnce()
	{
		GameStart.Run();
		// Accepting the first dialog signs in. The save's identity gaining an ID marks when that
		// is done.
		GameStart.ShownDialog("TutorialOrLogin").Yes();
		Assert.True(Engine.StepUntil(() => AldedexSaveManager.Instance.CurrentSaveGame.Identity.ID != null));
		Assert.IsType<PurchaseResult>(TackleBox.Instance.Store.Get("bundle_line_promix4").Purchase(AldedexSaveManager.Instance.CurrentSaveGame, "store"));
		AdManager.Instance.EnsureInterstitialLoading("exitFishing");
		Assert.True(Engine.StepUntil(() => AdManager.Instance.IsInterstitialReady("exitFishing"), 20));
		bool done = false;
		AdManager.Instance.ShowInterstitial("exitFishing", () => done = true, true, true);
		Assert.True(Engine.StepUntil(() => done, 5));
		// Steps one more frame before the log is read.
		Engine.Step();
		// Events whose names begin with "Currency" are left out. The rest must appear in exactly
		// this order.
		Assert.Equal(new[] { "Loading Screen Shown", "Store Item Purchased", "Ad Displayed" }, FB.LoggedAppEvents.FindAll(e => !e.StartsWith("Currency")));

		// Two CreateCharacter calls, then TutorialFinished after ExitFunnel, must together leave
		// one "Tutorial Message Shown", as the last event.
		UserFunnel.CreateCharacter();
		UserFunnel.CreateCharacter();
		UserFunnel.ExitFunnel();
		UserFunnel.TutorialFinished(false);
		Engine.Step();
		Assert.Equal("Tutorial Message Shown", FB.LoggedAppEvents[FB.LoggedAppEvents.Count - 1]);
		Assert.Single(FB.LoggedAppEvents.FindAll(e => e == "Tutorial Message Shown"));
	}
}
