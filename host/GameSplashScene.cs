// The first scene's objects, as the scene file would give them: GameSplashSceneController, its InitializationScript and the components that script initializes, and a DialogRoot.
using System;
using AldedexServer;
using Rebar.Saving;
using Rebar.Sauron;
using Rebar.Util;
using UnityEngine;
using UnityEngine.Audio;

public static class GameSplashScene
{
	public const string Name = "GameSplashScene";

	/// <summary>
	/// Both objects are created inactive and switched on only after all their components and fields
	/// are set, so no component's Awake or OnEnable sees an unset field.
	/// </summary>
	public static GameSplashSceneController Build()
	{
		// The dialog root exists before either object below is activated.
		new GameObject("DialogRoot", typeof(RectTransform), typeof(DialogRoot));

		GameObject initialization = new GameObject("Initialization");
		initialization.SetActive(false);
		InitializationScript script = initialization.AddComponent<InitializationScript>();
		AddSauron(initialization);
		initialization.AddComponent<RecoveryManager>();
		initialization.AddComponent<DialogInitialization>().DialogPrefab = Resources.Load<GameObject>("Dialog");
		initialization.AddComponent<InitializeSounds>().Mixer = Mixer();
		initialization.AddComponent<SystemClockChecker>();
		initialization.AddComponent<CSTapjoyInit>();
		initialization.AddComponent<EvaluatorVariablesInitialization>();

		GameObject splash = new GameObject("GameSplashSceneController");
		splash.SetActive(false);
		GameSplashSceneController controller = splash.AddComponent<GameSplashSceneController>();
		controller.InitializationScript = script;
		controller.MinimumSplashDisplayTime = 1f;
		controller.LoadingIndicator = new GameObject("LoadingIndicator");

		// The controller's object is activated first, so its Awake and OnEnable run before the
		// initialization components'; the returned controller is already active.
		splash.SetActive(true);
		initialization.SetActive(true);
		return controller;
	}

	/// <summary>
	/// On the still inactive initialization object, these fields are all set before the component's
	/// Awake runs.
	/// </summary>
	public static SauronBehaviour AddSauron(GameObject initialization)
	{
		SauronBehaviour sauron = initialization.AddComponent<SauronBehaviour>();
		sauron.encryptionKey = SharedSettings.EncryptionKey;
		sauron.defaultAndroidAppConfigFile = Resources.Load<TextAsset>("SauronDefaultConfig");
		sauron.AppID = "aldedex";
		sauron.BuildType = "DEV";
		sauron.EnableGoogleAnalyticsAndroid = true;
		sauron.EnableFacebookAnalyticsAndroid = true;
		sauron.EnableUnityAnalytics = true;
		sauron.GooglePushRegistrationID = "aldedex-sender";
		return sauron;
	}

	/// <summary>
	/// Builds a mixer with one group per SoundCategory value, each named by the member's name and
	/// pointing back at the mixer, in the order Enum.GetValues gives, which is by underlying value.
	/// </summary>
	static AudioMixer Mixer()
	{
		AudioMixer mixer = new AudioMixer();
		foreach (SoundCategory category in Enum.GetValues(typeof(SoundCategory))) {
			mixer.groups.Add(new AudioMixerGroup { name = category.ToString(), audioMixer = mixer });
		}
		return mixer;
	}
}
