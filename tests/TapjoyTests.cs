/*
 * Awards Tapjoy points through the plugin, then shows the offerwall twice: the first showing must
 * credit the premium balance, and the second must add nothing more.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// Points earned on the Tapjoy offerwall reach the save as premium currency through AldedexSaveManager.UpdateTapjoyCurrency.
[Collection("Engine")]
public class TapjoyTests
{
	[Fact]
	public void PointsEarnedOnTheOfferwallReachTheSaveAsPremiumCurrencyOnce()
	{
		Engine.Reset();
		// Each run gets a new folder under the temp path, named with a fresh GUID, so runs never
		// share a data path.
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "aldedex-tapjoy-test-" + Guid.NewGuid().ToString("N"));
		var premium = GameStart.NewSaveManager().CurrentSaveGame.Currency.Premium;

		GameObject tapjoy = new GameObject("Tapjoy");
		tapjoy.AddComponent<CSTapjoyInit>();
		tapjoy.SendMessage("DoInitialization");
		Engine.Step(2);
		int before = premium.Balance;

		TapjoyPlugin.AwardTapPoints(25);
		TapjoyPlugin.ShowOffers();
		// Waits up to 10 steps for the credit; with a balance of 0 before, it must reach 25, and
		// after the second ShowOffers it must still be 25.
		Assert.True(Engine.StepUntil(() => premium.Balance == before + 25, 10));

		TapjoyPlugin.ShowOffers();
		Engine.Step(5);
		Assert.Equal(before + 25, premium.Balance);
	}
}
