using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rebar.Util;
using UnityEngine;
using Xunit;

// The start as host/ joins it: GameSplashScene's objects, the frame loop, the server stand-in and a fresh data folder.
[Collection("Engine")]
public class StartTests : IDisposable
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

	readonly ServerStandIn server = new ServerStandIn();
	readonly List<string> levels = new List<string>();

	public StartTests()
	{
		Engine.Reset();
		Engine.ServerUrl = server.Url;
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "aldedex-start-" + Guid.NewGuid().ToString("N"));
		Application.LevelLoaded += LevelLoaded;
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
		server.Dispose();
	}

	static Dialog ShownDialog(string name)
	{
		Dialog shown = null;
		Assert.True(Engine.StepUntil(() => (shown = UnityEngine.Object.FindObjectsOfType<Dialog>().FirstOrDefault(d => d.name.StartsWith(name))) != null, 3000), name + " was not shown");
		return shown;
	}

	[Fact]
	public void AFreshStartOffersSignInBeforeTheTutorialAndNoGoesToTheTutorialLake()
	{
		Application.LoadLevel(GameSplashScene.Name);
		ShownDialog("TutorialOrLogin").No();

		Assert.True(Engine.StepUntil(() => FishingUIProbe.Settings != null, 3000));
		Assert.Contains("FishingUI", levels);
		Assert.Contains(FishingUIProbe.Settings.Values, value => value is TutorialGame);
		Assert.Same(AldedexSaveManager.Instance.CurrentSaveGame, FishingUIProbe.Save);
	}
}
