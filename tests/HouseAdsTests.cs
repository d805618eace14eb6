using System;
using System.IO;
using System.Text;
using Rebar.Sauron;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A ConcreteAdPoint fetches its house ads from the server stand-in, shows the one whose conditions hold,
// and a click on the ad runs its action. The ad's bundle holds the ad as a prefab in the engine stand-in's JSON form.
[Collection("Engine")]
public class HouseAdsTests : IDisposable
{
	readonly ServerStandIn server;

	public HouseAdsTests()
	{
		server = ServerStandIn.Shared;
		SauronShutdown.End();
		Engine.Reset();
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "aldedex-houseads-test-" + Guid.NewGuid().ToString("N"));
		Engine.ServerUrl = server.Url;
	}

	public void Dispose()
	{
		SauronShutdown.End();
	}

	[Fact]
	public void ExitFishingHouseAdIsFetchedShownAndItsButtonOpensItsLink()
	{
		server.AddBundle("aldedex", "ads/tournaments", Encoding.UTF8.GetBytes(
			"{ \"name\": \"TournamentAd\", \"components\": [ { \"type\": \"Rebar.Sauron.ConcreteAdDisplayer\" } ], \"children\": [" +
			" { \"name\": \"Go\", \"components\": [ { \"type\": \"UnityEngine.UI.Button\", \"fields\": { \"onClick\": [ { \"method\": \"PerformCustomAction\", \"argument\": \"OpenURL:https://aldedex.example/tournaments\" } ] } } ] } ] }"));
		RemoteBundleManager.Instance.DefaultBucket = "aldedex";
		Sauron.Initialize(AldedexServer.SharedSettings.EncryptionKey, Resources.Load<TextAsset>("SauronDefaultConfig"), null, null, "aldedex", "DEV", AppStore.Google, 0);

		GameObject host = new GameObject("AdHost");
		host.SetActive(false);
		ConcreteAdPoint point = host.AddComponent<ConcreteAdPoint>();
		point.AdPointName = "exitFishing";
		host.SetActive(true);
		string clicked = null;
		Assert.True(Engine.StepUntil(() => point.Ad != null, 5));
		point.Ad.AdClicked += (sender, e) => clicked = e.ButtonAction;

		Assert.True(Engine.StepUntil(() => point.Ad.CurrentAdID != 0, 3000));
		Assert.Equal(1, point.Ad.CurrentAdID);
		ConcreteAdDisplayer shown = host.GetComponentInChildren<ConcreteAdDisplayer>();
		Assert.NotNull(shown);

		shown.GetComponentInChildren<Button>().onClick.Invoke();
		Assert.Equal("OpenURL:https://aldedex.example/tournaments", clicked);
		Assert.Contains("https://aldedex.example/tournaments", Engine.OpenedUrls);
	}
}
