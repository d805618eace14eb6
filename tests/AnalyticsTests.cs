using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Rebar;
using Rebar.Analytics;
using UnityEngine;
using Xunit;

// Issue 6 job 5: events logged before the analytics are set wait in the FastStart queue, then reach every sink of the
// Compound analytics; the user funnel logs each of its steps once and nothing after the user leaves it.
[Collection("Engine")]
public class AnalyticsTests
{
	class Recorder : IAnalytics
	{
		public readonly List<string> Events = new List<string>();
		public readonly List<string> Purchases = new List<string>();
		public void LogEvent(EventParameters parameters) { Events.Add(parameters.EventName); }
		public void LogTransaction(IAPPurchase purchase, IAPProduct product) { Purchases.Add(purchase.ProductID); }
		public AnalyticsState GetState() { return AnalyticsState.Running; }
	}

	[Fact]
	public void EventsQueuedBeforeStartReachTheCompoundSinksAndTheFunnelLogsEachStepOnce()
	{
		Engine.Reset();
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "aldedex-analytics-test-" + Guid.NewGuid().ToString("N"));
		PlayerPrefs.DeleteAll();

		UserFunnel.Initialize();
		UserFunnel.LoadingScreenShown();
		UserFunnel.LoadingScreenShown();
		RebarAnalyticsEvents.AdFilled("TapjoyInterstitial");
		AnalyticsManager.LogTransaction(new IAPPurchase("coins_100", "GPA.1", "receipt", null), new IAPProduct("coins_100", "100 Coins", "", "$0.99", "USD"));
		Assert.Equal(AnalyticsState.Running, AnalyticsManager.AnalyticsInstance.GetState());

		var compound = new CompoundAnalytics(true, true, true);
		var recorder = new Recorder();
		var sinks = (List<IAnalytics>)typeof(CompoundAnalytics).GetField("analytices", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(compound);
		sinks.Add(recorder);
		AnalyticsManager.AnalyticsInstance = compound;

		Assert.Equal(new[] { "Loading Screen Shown", "Ad Filled" }, recorder.Events);
		Assert.Equal(new[] { "coins_100" }, recorder.Purchases);

		UserFunnel.CreateCharacter();
		UserFunnel.CreateCharacter();
		UserFunnel.ExitFunnel();
		UserFunnel.TutorialFinished(false);
		Assert.Equal(new[] { "Loading Screen Shown", "Ad Filled", "Tutorial Message Shown" }, recorder.Events);
	}
}
