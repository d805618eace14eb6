/*
 * Loads the fishing location content and makes sure the "FishingUI" scene gets loaded additively
 * next to it. Both LoadScene and Awake check finishedLoading, which only FinishedLoading sets.
 * While it is still false, each puts this controller into a user-info dictionary under ContentKey,
 * registers a "GameSceneLoaded" run-on-load with SceneLoadHelper, and loads FishingUI additively.
 */
using UnityEngine;
using Rebar.Util;

public class LocationContentController: SceneController
{
	public const string LoadedNotification = "LocationContentSceneLoaded";
	public const string ContentKey = "content";

	public GameObject GameplayContent;
	public Camera Camera3D;
	public WaterTransitionDetector WaterTransition;
	public LakeCastArea LakeCastArea;
	public Transform FishermanPlaceholder;
	public FishingLineBehavior FishingLine;
	public GameObject Boat;
	public rippleSharp Splasher;
	public GameObject AboveWater;
	public GameObject UnderWater;
	public WeatherSettings Weather;
	public WaterConditionsSettings WaterConditions;

	private bool finishedLoading;

	protected override string NotificationName
	{
		get { return LoadedNotification; }
	}

	public void FinishedLoading()
	{
		finishedLoading = true;
	}

	public override void LoadScene(SaveGame game, System.Collections.Generic.Dictionary<string, object> userInfo)
	{
		base.LoadScene(game, userInfo);

		if (!finishedLoading)
		{
			// This writes into the caller's dictionary, so the caller's userInfo also gains the
			// content entry.
			userInfo[ContentKey] = this;
			SceneLoadHelper.RunOnLoad("GameSceneLoaded", game, userInfo);
			Application.LoadLevelAdditive("FishingUI");
		}
	}

	protected override void Awake()
	{
		WaterTransition.SupplementalAboveWater.Add(AboveWater);
		WaterTransition.SupplementalBelowWater.Add(UnderWater);
		WaterTransition.SupplementalBelowWater.Add(FishingLine.Glow.gameObject);

		// This runs after the three supplemental registrations, so UnderWater and the line glow
		// are already in the lists when the preload happens.
		WaterTransition.PreloadUnderWater();

		// The notification is posted before the finishedLoading check, whether or not the UI has
		// already loaded.
		NotificationCenter.DefaultCenter.PostNotification(NotificationName, this);

		if (!finishedLoading)
		{
			Debug.Log("Location content loaded before fishing UI. Loading UI manually");

			// This is the same path as LoadScene, but with no save game and a fresh dictionary.
			var userInfo = new System.Collections.Generic.Dictionary<string, object>();
			userInfo.Add(ContentKey, this);
			SceneLoadHelper.RunOnLoad("GameSceneLoaded", null, userInfo);
			Application.LoadLevelAdditive("FishingUI");
		}

		if (Overlay.ActiveOverlay)
		{
			Overlay.ActiveOverlay.SetupAudioListener();
		}
	}

	public override MusicSituation MusicSituation
	{
		get { return MusicSituation.Fishing; }
	}
}
