using System;
using System.IO;
using System.Linq;
using Rebar.Util;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class GameplayTests : IDisposable
{
	static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "aldedex-gameplay-" + Guid.NewGuid().ToString("N"));

	public GameplayTests()
	{
		ClearMessages();
		SauronShutdown.End();
		Engine.Reset();
		if (AldedexSaveManager.Instance == null) {
			Engine.DataPath = DataFolder;
			new GameObject("Init").AddComponent<InitializationScript>().Initialize();
		}
		AldedexSaveManager.ResetInstanceForTest(null);
		Rebar.Sauron.Sauron.Initialize("gameplay", null, null, null, "aldedex", "DEV", Rebar.Sauron.AppStore.Google, 0);
	}

	public void Dispose()
	{
		ClearMessages();
		SauronShutdown.End();
		Engine.Reset();
	}

	static void ClearMessages()
	{
		MessageQueue.SystemMessages.Clear();
		NotificationCenter.DefaultCenter.PostNotification("SaveManagerDataWillReload", null);
	}

	static SaveGame Save
	{
		get { return AldedexSaveManager.Instance.CurrentSaveGame; }
	}

	static SoloGame NewSoloGame(string locationID)
	{
		LakeLocation location = TackleBox.Instance.LakeLocations.Get(locationID);
		return new SoloGame(Save, location.Lake, location, GameTime.Now);
	}

	static LakeCastArea NewCastArea()
	{
		GameObject go = new GameObject("LakeCastArea");
		go.SetActive(false);
		LakeCastArea area = go.AddComponent<LakeCastArea>();
		area.CastAreas = new[] {
			new LakeCastArea.CastingArea { Width = 1f, Distance = 20f },
			new LakeCastArea.CastingArea { Width = 1f, Distance = 20f, HotSpotWidth = 0.5f },
			new LakeCastArea.CastingArea { Width = 1f, Distance = 20f }
		};
		area.AngleSpread = 60f;
		area.MaxAngleSpread = 120f;
		area.MaxDistance = 40f;
		go.SetActive(true);
		area.SetActiveHotspot(1, false);
		area.SetCastTarget(area.GetAreaCenter(1), 100f);
		return area;
	}

	[Fact]
	public void Job1_Cast_StraightLandsInHotspot_CrookedShanksRight_ShortFallsShort()
	{
		LakeCastArea area = NewCastArea();
		float target = area.CastTarget.magnitude;

		CastResult straight = area.GetCastResult(0f, target, 1f, 25f, 0f, 1f);
		Assert.Equal(HotspotType.Normal, straight.Hotspot);
		Assert.Equal(area.GetAreaCenter(1), straight.Location);
		Assert.Equal(1, straight.SpeedAccuracy);
		Assert.Equal(1, straight.AngleAccuracy);

		CastResult crooked = area.GetCastResult(1f, target, 1f, 25f, 0f, 1f);
		Assert.Equal(HotspotType.None, crooked.Hotspot);
		Assert.Equal(1, crooked.SpeedAccuracy);
		Assert.Equal(2, crooked.AngleAccuracy);
		Assert.True(crooked.Location.x > 5f);
		Assert.True(crooked.Accuracy < 0.75f);

		CastResult tooShort = area.GetCastResult(0f, 10f, 1f, 25f, 0f, 1f);
		Assert.Equal(HotspotType.None, tooShort.Hotspot);
		Assert.Equal(0, tooShort.SpeedAccuracy);
		Assert.Equal(1, tooShort.AngleAccuracy);
		Assert.Equal(10f, tooShort.Distance, 3);
		Assert.Equal(0.75f, tooShort.Accuracy, 3);
	}

	[Fact]
	public void Job2_Population_ANormalCastGetsTheDefaultCountOfMediumFish_AHotspotCastTenMonstersAndOneLure()
	{
		UnityEngine.Random.seed = 8;
		FishPopulator populator = new FishPopulator(NewSoloGame("minnetonkaDock"));
		string[] locationFish = { "bass", "perch" };

		var normal = populator.CreatePopulation(new CastResult(Vector3.zero, 1f, 1, 1, HotspotType.None, 20f));
		Assert.Equal(5, normal.Count);
		Assert.All(normal, spawn => Assert.Equal(FishSize.Level.Medium, spawn.Fish.Size.FishLevel));
		Assert.All(normal, spawn => Assert.Contains(spawn.Fish.ReferenceFish.ID, locationFish));
		Assert.Equal(locationFish, normal.Take(2).Select(spawn => spawn.Fish.ReferenceFish.ID));
		Assert.All(normal, spawn => Assert.Null(spawn.AwardedLure));

		var hotspot = populator.CreatePopulation(new CastResult(Vector3.zero, 1f, 1, 1, HotspotType.Normal, 20f));
		Assert.Equal(10, hotspot.Count);
		Assert.All(hotspot, spawn => Assert.Equal(FishSize.Level.Monster, spawn.Fish.Size.FishLevel));
		Assert.Single(hotspot, spawn => spawn.AwardedLure != null);
	}

	static FishingScene StartOuting(Game game)
	{
		FishingScene scene = new FishingScene(game);
		scene.Until(() => scene.Phase is WelcomePhase, "the welcome phase");
		return scene;
	}

	[Fact]
	public void Job3_AnOuting_WelcomeLoadoutFlickCastAndTheLureSinksToJigging()
	{
		Save.Tutorials.SetHasSeenTutorial(Tutorial.Fishing);
		SoloGame game = NewSoloGame("minnetonkaDock");
		using (FishingScene scene = StartOuting(game)) {
			Assert.Equal(new[] { "FishingUI", "MinnetonkaLocation1" }, scene.Levels);
			scene.Until(() => scene.Phase is ChooseEquipmentPhase, "the loadout");
			Assert.True(scene.Lake.ValidateEquipment(false));
			scene.Lake.Loadout.EquipmentSelectionFinished();
			scene.Until(() => scene.Phase is CastLinePhase && scene.Lake.Fisherman.Rod && MessageQueue.ActiveQueue == null, "the cast phase");

			scene.Flick(new Vector2(0.5f, 0.2f), new Vector2(0.5f, 0.8f));
			Assert.False(scene.Phase.enabled);
			scene.Lake.Fisherman.SendMessage("LineHasBeenCast");
			Assert.IsType<BeforeJiggingPhase>(scene.Phase);
			Assert.NotNull(game.LastCastResult);
			Assert.True(scene.Lake.LakeCastArea.PopulationArea.GetComponentsInChildren<FishSwimBehavior>(true).Length > 0, string.Join("\n", scene.Errors));
			scene.Until(() => scene.Phase is JiggingPhase, "the lure under water");
		}
	}
}
