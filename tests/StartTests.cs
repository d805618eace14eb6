using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using Xunit;

public sealed class StartServer
{
	public readonly ServerStandIn Server = ServerStandIn.Shared;
}

// The start as host/ joins it: GameSplashScene's objects, the frame loop, the server stand-in and a fresh data folder.
[Collection("Engine")]
public class StartTests : IClassFixture<StartServer>, IDisposable
{
	class FishingUIProbe : SceneController
	{
		public static Dictionary<string, object> Settings;
		public static SaveGame Save;

		public override MusicSituation MusicSituation { get { return MusicSituation.Fishing; } }
		protected override string NotificationName { get { return "GameSceneLoaded"; } }

		public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
		{
			base.LoadScene(game, userInfo);
			Save = game;
			Settings = userInfo;
		}
	}

	readonly string server;
	readonly List<string> levels = new List<string>();

	public StartTests(StartServer fixture)
	{
		server = fixture.Server.Url;
		NewProcess(Path.Combine(Path.GetTempPath(), "aldedex-start-" + Guid.NewGuid().ToString("N")));
		Application.LevelLoaded += LevelLoaded;
	}

	void NewProcess(string dataPath)
	{
		MessageQueue.GameMessages.Clear();
		MessageQueue.SystemMessages.Clear();
		typeof(MessageQueue).GetMethod("UpdateDisplayedMessage", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
		SauronShutdown.End();
		Engine.Reset();
		Engine.ServerUrl = server;
		Engine.DataPath = dataPath;
		typeof(AbstractSaveManager).GetField("abstractInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(InitializationScript).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		FishingUIProbe.Settings = null;
		levels.Clear();
	}

	void LevelLoaded(string name, bool additive)
	{
		levels.Add(name);
		if (name == GameSplashScene.Name) {
			GameSplashScene.Build();
		}
		else if (name == "FishingUI") {
			new GameObject("FishingUI").AddComponent<FishingUIProbe>();
		}
	}

	public void Dispose()
	{
		Application.LevelLoaded -= LevelLoaded;
		SauronShutdown.End();
	}

	static Dialog ShownDialog(Func<Dialog, bool> which, string what)
	{
		Dialog shown = null;
		Assert.True(Engine.StepUntil(() => (shown = UnityEngine.Object.FindObjectsOfType<Dialog>().FirstOrDefault(d => !d.Dismissed && which(d))) != null, 3000), what + " was not shown");
		return shown;
	}

	static Dialog ShownDialog(string name)
	{
		return ShownDialog(d => d.name.StartsWith(name), name);
	}

	static SaveGame Save
	{
		get { return AldedexSaveManager.Instance.CurrentSaveGame; }
	}

	void StartAndWaitForTheSignInOffer()
	{
		Application.LoadLevel(GameSplashScene.Name);
		ShownDialog("TutorialOrLogin");
	}

	void ReloadTo(string level)
	{
		levels.Clear();
		Application.LoadLevel(GameSplashScene.Name);
		Assert.True(Engine.StepUntil(() => levels.Contains(level), 3000), level + " not loaded: " + string.Join(", ", levels));
	}

	[Fact]
	public void Job1_AFreshStartOffersSignInBeforeTheTutorialAndNoGoesToTheTutorialLake()
	{
		Application.LoadLevel(GameSplashScene.Name);
		ShownDialog("TutorialOrLogin").No();

		Assert.True(Engine.StepUntil(() => FishingUIProbe.Settings != null, 3000));
		Assert.Contains("FishingUI", levels);
		Assert.Contains(FishingUIProbe.Settings.Values, value => value is TutorialGame);
		Assert.Same(Save, FishingUIProbe.Save);
	}

	[Fact]
	public void Job1_ASecondStartReadsTheSaveAndOnceTheTutorialIsDoneGoesToMainMenu()
	{
		StartAndWaitForTheSignInOffer();
		Save.Tutorials.SetHasSeenTutorial(Tutorial.Fishing);
		Save.GameData.Player.PlayerName = "Second Start";
		AldedexSaveManager.Instance.SaveData(false);

		NewProcess(Engine.DataPath);
		ReloadTo("MainMenu");
		Assert.Equal("Second Start", Save.GameData.Player.PlayerName);
	}

	[Fact]
	public void Job1_ALastLakeWithAnActiveLicenceResumesAtItsMap()
	{
		StartAndWaitForTheSignInOffer();
		Lake lake = TackleBox.Instance.Lakes.Get("lakeMinnetonka");
		Save.Tutorials.SetHasSeenTutorial(Tutorial.Fishing);
		Save.Expirables.PurchaseInGame(lake.License);
		Save.PreferencesData.LastLocationType = PreferencesData.SceneType.LakeMap;
		Save.PreferencesData.LastLocation = lake.ID;

		ReloadTo(lake.MapScene);
		Assert.Equal(PreferencesData.SceneType.None, Save.PreferencesData.LastLocationType);
	}

	[Fact]
	public void Job2_RunOnLoadHandsTheNextControllerItsSaveAndSettings()
	{
		StartAndWaitForTheSignInOffer();
		Dictionary<string, object> settings = new Dictionary<string, object> { { "lake", "lakeTahoe" } };

		SceneLoadHelper.RunOnLoad("GameSceneLoaded", Save, settings);
		Application.LoadLevel("FishingUI");

		Assert.True(Engine.StepUntil(() => FishingUIProbe.Settings != null, 300));
		Assert.Same(settings, FishingUIProbe.Settings);
		Assert.Same(Save, FishingUIProbe.Save);
	}

	[Fact]
	public void Job3_MessagesShowOneAtATimeByPriorityAndTheGameQueueIsClearedOnADataReload()
	{
		StartAndWaitForTheSignInOffer();
		List<MessageQueue.MessageResult> results = new List<MessageQueue.MessageResult>();
		MessageQueue.GameMessages.QueueMessage("Keep fishing?", "Game", results.Add);
		MessageQueue.SystemMessages.QueueAlert("The server is down.", "System", results.Add);

		Dialog system = ShownDialog(d => d.Message == "The server is down.", "the system alert");
		Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Dialog>(), d => d.Message == "Keep fishing?");
		system.Yes();
		Assert.Equal(DialogResult.Yes, results.Single().Result);

		Save.GameData.Player.PlayerName = "Signing Out";
		AldedexSaveManager.Instance.SaveData(false);
		AldedexSaveManager.Instance.SignOutAndResetGame();
		Assert.Equal(DialogResult.Destroyed, results.Last().Result);
		Assert.Equal("Keep fishing?", ((DialogMessage)results.Last().Message).Message);
		Assert.False(MessageQueue.GameMessages.HasQueuedMessages);
	}

	[Fact]
	public void Job4_TheTickerDrawsTheHintsForTheLevelAndALinkedHintRunsItsAction()
	{
		StartAndWaitForTheSignInOffer();
		Save.GameData.Player.Raputation = RaputationCalculator.TotalRaputationForLevel(2);
		HintTickerMessageSource hints = new HintTickerMessageSource(TackleBox.Instance.Lakes.Get("lakeMinnetonka"));
		Assert.Equal("Buy a license to fish a new lake.", hints.NextMessage(Save).Text);
		ITickerMessage linked = hints.NextMessage(Save);
		Assert.Equal("New lures are in the shop.", linked.Text);

		List<string> actions = new List<string>();
		EventHandler<Rebar.Sauron.AdvertisingEvents.AdvertisingAppEventArgs> handler = (sender, e) => actions.Add(e.ActionType + ":" + e.ActionInfo);
		Rebar.Sauron.AdvertisingEvents.Instance.AppAction += handler;
		try {
			linked.OnClicked();
		}
		finally {
			Rebar.Sauron.AdvertisingEvents.Instance.AppAction -= handler;
		}
		Assert.Equal(new[] { "ViewShop:bundle_lure_spoon" }, actions);
		Assert.Empty(Engine.OpenedUrls);
	}
}
