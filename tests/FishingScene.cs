/*
 * Builds in code the objects that the loaded scenes would hold, and plays the fishing game by
 * feeding Input and stepping the engine. The constructor subscribes to level loads and log
 * messages, queues the start data with SceneLoadHelper.RunOnLoad, then loads a level; LevelLoaded
 * picks a builder by level name. The builders wire the game's components by hand, using Add for
 * new children and Fill for empty engine-typed fields. Flick, Swipe, JigUntilBite and Fight drive
 * the phases, and Until steps until a condition holds. Dispose must run, as the using block in
 * LeaveOuting does, or the static events keep calling this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

// The objects that the FishingUI scene and a location scene hold, as far as the code reads them: the game's controllers
// linked as in the scenes, and for each engine-typed field they leave empty a plain child object of that type.
public sealed class FishingScene : IDisposable
{
	public LakeController Lake;
	public GamePhaseController Phases;
	public LocationContentController Content;
	public LiveWellController LiveWell;
	public ShopController Shop;
	public GlobeMapController Globe;
	public LakeMapController LakeMap;
	public DownloadingSceneController Downloading;
	/// <summary>
	/// Each level name in load order; LeaveOuting clears it before leaving so that it sees only the
	/// level loaded afterwards.
	/// </summary>
	public readonly List<string> Levels = new List<string>();
	/// <summary>
	/// Errors takes both errors and exceptions, and Exceptions only exceptions, each as the
	/// message, a newline and the stack trace.
	/// </summary>
	public readonly List<string> Errors = new List<string>();
	public readonly List<string> Exceptions = new List<string>();

	/// <summary>
	/// Loads FishingUI and waits for the lake's loaded notification. The save comes from the game
	/// when one is given, otherwise from the parameter, and the settings come from
	/// LakeController.Settings(game).
	/// </summary>
	public FishingScene(Game game, SaveGame save = null)
		: this("FishingUI", LakeController.LoadedNotification, game != null ? game.SaveGame : save, LakeController.Settings(game))
	{
	}

	public FishingScene(string level, string loadedNotification, SaveGame save, Dictionary<string, object> settings)
	{
		// Subscribes and queues the start data before LoadLevel, so the load of this level is
		// caught and built like any later one.
		Application.LevelLoaded += LevelLoaded;
		Application.logMessageReceived += Logged;
		SceneLoadHelper.RunOnLoad(loadedNotification, save, settings);
		Application.LoadLevel(level);
	}

	/// <summary>
	/// The handlers are static events; without this, a scene from an earlier test would go on
	/// building objects and collecting logs.
	/// </summary>
	public void Dispose()
	{
		Application.LevelLoaded -= LevelLoaded;
		Application.logMessageReceived -= Logged;
	}

	/// <summary>
	/// One group per SoundCategory value, named by its enum name, so a group can be found by the
	/// category's name.
	/// </summary>
	public static UnityEngine.Audio.AudioMixer Mixer()
	{
		UnityEngine.Audio.AudioMixer mixer = new UnityEngine.Audio.AudioMixer();
		foreach (SoundCategory category in Enum.GetValues(typeof(SoundCategory))) {
			mixer.groups.Add(new UnityEngine.Audio.AudioMixerGroup { name = category.ToString(), audioMixer = mixer });
		}
		return mixer;
	}

	void Logged(string condition, string stackTrace, LogType type)
	{
		if (type == LogType.Error || type == LogType.Exception) {
			Errors.Add(condition + "\n" + stackTrace);
		}
		if (type == LogType.Exception) {
			Exceptions.Add(condition + "\n" + stackTrace);
		}
	}

	/// <summary>
	/// Takes frames + 2 steps: a press frame, one frame per point moved to, and a release frame.
	/// The pressed and released sets are cleared after their step, so each lasts exactly one frame,
	/// while held stays set through the moves. With 5 frames the pointer reaches 20%, 40% ... 100%
	/// of the way, in viewport coordinates scaled to pixels.
	/// </summary>
	public void Flick(Vector2 fromViewport, Vector2 toViewport, int frames = 5)
	{
		Input.mousePosition = new Vector3(fromViewport.x * Screen.width, fromViewport.y * Screen.height, 0);
		Input.PressedMouseButtons.Add(0);
		Input.HeldMouseButtons.Add(0);
		Engine.Step();
		Input.PressedMouseButtons.Clear();
		for (int i = 1; i <= frames; i++) {
			Vector2 at = Vector2.Lerp(fromViewport, toViewport, (float)i / frames);
			Input.mousePosition = new Vector3(at.x * Screen.width, at.y * Screen.height, 0);
			Engine.Step();
		}
		Input.HeldMouseButtons.Clear();
		Input.ReleasedMouseButtons.Add(0);
		Engine.Step();
		Input.ReleasedMouseButtons.Clear();
	}

	public void Swipe(LureSwipeDirection direction)
	{
		Vector2 from = new Vector2(0.5f, 0.5f);
		// Any direction other than Left, Right or Up is taken as Down.
		Vector2 step = direction == LureSwipeDirection.Left ? Vector2.left : direction == LureSwipeDirection.Right ? Vector2.right : direction == LureSwipeDirection.Up ? Vector2.up : Vector2.down;
		// A flick from the screen centre to 0.3 of the viewport in that direction.
		Flick(from, from + step * 0.3f);
	}

	/// <summary>
	/// Swipes the lure's pattern in order, wrapping with i % length and stepping 40 frames after
	/// each swipe. Once the lure is striking a fish it stops swiping and steps up to 120 frames for
	/// the phase to leave jigging; those iterations count against swipes too. The loop ends when
	/// the phase is no longer jigging or the swipes are used up, and anything but HookPhase then
	/// throws with the phase and the logged errors.
	/// </summary>
	public FishSwimBehavior JigUntilBite(int swipes = 60)
	{
		LureBehavior lure = Phase.Lure;
		for (int i = 0; i < swipes && Phase is JiggingPhase; i++) {
			if (lure.StrikingFish) {
				Engine.StepUntil(() => !(Phase is JiggingPhase), 120);
			}
			else {
				Swipe(lure.ReferenceLure.Pattern[i % lure.ReferenceLure.Pattern.Length]);
				Engine.Step(40);
			}
		}
		if (!(Phase is HookPhase)) {
			throw new Xunit.Sdk.XunitException("no fish bit; phase " + Phase + "; errors:\n" + string.Join("\n", Errors));
		}
		return Phases.GetComponent<HookPhase>().AttackingFish;
	}

	// Reels while the rule says so (the fighting ring held and dragged down), until the fight ends.
	public void Fight(Func<FishFightBehavior, float, bool> reel, int frames = 60 * 120)
	{
		FightingPhase fight = Phases.GetComponent<FightingPhase>();
		bool holding = false;
		// The default of 60 * 120 = 7200 frames bounds the fight; the loop also ends as soon as
		// the phase is no longer fighting.
		for (int i = 0; i < frames && Phase is FightingPhase; i++) {
			bool hold = reel(fight.HookedFish, Lake.FishingLine.TensionPercent);
			// A press happens only when the rule turns from false to true: the pointer goes to the
			// centre and the ring's input gets OnPointerDown with no event data.
			if (hold && !holding) {
				Input.mousePosition = new Vector3(0.5f * Screen.width, 0.5f * Screen.height, 0);
				Input.PressedMouseButtons.Add(0);
				Input.HeldMouseButtons.Add(0);
				Lake.Ring.Input.OnPointerDown(null);
			}
			else if (!hold && holding) {
				Input.HeldMouseButtons.Clear();
				Input.ReleasedMouseButtons.Add(0);
			}
			else if (holding) {
				Input.mousePosition = new Vector3(0.5f * Screen.width, 0.2f * Screen.height, 0);
			}
			holding = hold;
			Engine.Step();
			// Press and release edges are cleared after their step so that each lasts one frame.
			Input.PressedMouseButtons.Clear();
			Input.ReleasedMouseButtons.Clear();
		}
		// Releases a button still held when the fight ended or the frames ran out.
		Input.HeldMouseButtons.Clear();
	}

	// An outing at this spot, left from its loadout: the level it goes back to.
	public static string LeaveOuting(SaveGame save, string locationID)
	{
		// Marks the fishing tutorial as seen before the scene loads. The method waits for the
		// loadout with no active message queue, then clears Levels, so Single sees only the level
		// loaded after the leave prompt is answered, and it throws if more than one loads. It also
		// asserts that no exception was logged.
		save.Tutorials.SetHasSeenTutorial(Tutorial.Fishing);
		LakeLocation location = TackleBox.Instance.LakeLocations.Get(locationID);
		using (FishingScene scene = new FishingScene(new SoloGame(save, location.Lake, location, Rebar.Util.GameTime.Now))) {
			scene.Until(() => scene.Phase is ChooseEquipmentPhase && MessageQueue.ActiveQueue == null, "the loadout");
			scene.Levels.Clear();
			scene.Lake.Leave();
			GameStart.ShownDialog(d => d.Message == "Return to the Map?", "the leave prompt").Yes();
			scene.Until(() => scene.Levels.Count > 0, "a map scene");
			Xunit.Assert.True(scene.Exceptions.Count == 0, string.Join("\n", scene.Exceptions));
			return scene.Levels.Single();
		}
	}

	public GenericPhase Phase
	{
		// Null before FishingUI is built, and when the controller has been destroyed, because the
		// Unity object tests false then.
		get { return Phases ? Phases.CurrentPhase : null; }
	}

	/// <summary>
	/// Steps at most frames frames (1200 by default) and throws, with the phase and the logged
	/// errors, if the condition never held.
	/// </summary>
	public void Until(Func<bool> condition, string what, int frames = 1200)
	{
		if (!Engine.StepUntil(condition, frames)) {
			throw new Xunit.Sdk.XunitException(what + " did not happen; phase " + Phase + "; errors:\n" + string.Join("\n", Errors));
		}
	}

	void LevelLoaded(string name, bool additive)
	{
		Levels.Add(name);
		if (name == "FishingUI") {
			BuildFishingUI();
		}
		else if (name == "ShopHome") {
			BuildShop();
		}
		else if (name == "LiveWell") {
			BuildLiveWell();
		}
		else if (name == "GlobeMap") {
			BuildGlobeMap();
		}
		else if (name == "DownloadingScene") {
			BuildDownloading();
		}
		else if (TackleBox.Instance.Lakes.Any(lake => lake.MapScene == name)) {
			BuildLakeMap(TackleBox.Instance.Lakes.First(lake => lake.MapScene == name));
		}
		else if (additive && Lake && Content == null) {
			BuildLocation();
		}
	}

	/// <summary>
	/// Every GameObject already has a Transform, so a Transform request returns that one instead of
	/// adding a component. Passing false to SetParent keeps the local position.
	/// </summary>
	static T Add<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		if (parent) {
			go.transform.SetParent(parent.transform, false);
		}
		return typeof(T) == typeof(Transform) ? (T)(Component)go.transform : go.AddComponent<T>();
	}

	/// <summary>
	/// Fills only public instance fields whose type's namespace starts with UnityEngine; a field
	/// holding a live Unity object is left alone, and the game's own types are left to the
	/// builders. A null plain class with a parameterless constructor gets a new instance. Graphic
	/// is replaced by Image so a concrete component can be added. GameObject and concrete Component
	/// fields each get a child named after the field with a RectTransform; a Transform-typed field
	/// takes that RectTransform, and a component already on the child is reused. Abstract types and
	/// value types stay as they are.
	/// </summary>
	static void Fill(Component component)
	{
		foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
			Type type = field.FieldType;
			if (type.Namespace == null || !type.Namespace.StartsWith("UnityEngine") || field.GetValue(component) as UnityEngine.Object) {
				continue;
			}
			if (type.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null && field.GetValue(component) == null) {
				field.SetValue(component, Activator.CreateInstance(type));
				continue;
			}
			if (type == typeof(Graphic)) {
				type = typeof(Image);
			}
			if (type == typeof(GameObject)) {
				field.SetValue(component, new GameObject(field.Name, typeof(RectTransform)).Also(go => go.transform.SetParent(component.transform, false)));
			}
			else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) {
				GameObject go = new GameObject(field.Name, typeof(RectTransform));
				go.transform.SetParent(component.transform, false);
				field.SetValue(component, typeof(Transform).IsAssignableFrom(type) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type));
			}
		}
	}

	static T Filled<T>(GameObject parent, string name) where T : Component
	{
		T component = Add<T>(parent, name);
		Fill(component);
		return component;
	}

	/// <summary>
	/// Each root is made inactive while it is wired, so the components' Awake and OnEnable wait
	/// until every reference is set, and the final SetActive(true) runs them.
	/// </summary>
	void BuildFishingUI()
	{
		new GameObject("DialogRoot", typeof(RectTransform), typeof(DialogRoot));
		GameObject overlayRoot = new GameObject("Overlay");
		overlayRoot.SetActive(false);
		overlayRoot.AddComponent<Canvas>();
		Overlay overlay = overlayRoot.AddComponent<Overlay>();
		overlay.HUD = Add<HUDController>(overlayRoot, "HUD");
		overlay.BottomBar = Filled<BottomBar>(overlayRoot, "BottomBar");
		overlay.BottomBar.Owner = overlay;
		// BottomBar.Ticker is a GameObject that Fill created; the Ticker added to it starts
		// disabled.
		Ticker ticker = overlay.BottomBar.Ticker.AddComponent<Ticker>();
		ticker.Owner = overlay.BottomBar;
		ticker.enabled = false;
		overlay.OverlayCamera = Add<Camera>(overlayRoot, "OverlayCamera");
		overlay.OverlayCamera.gameObject.AddComponent<AudioListener>();
		overlayRoot.SetActive(true);

		GameObject root = new GameObject("FishingUI");
		root.SetActive(false);
		Lake = root.AddComponent<LakeController>();
		overlay.Owner = Lake;
		Lake.UI = Add<Canvas>(root, "UI");
		Lake.Camera2D = Add<Camera>(root, "Camera2D");
		Lake.Camera2D.orthographic = true;
		Lake.Loadout = Filled<LoadoutController>(root, "Loadout");
		Lake.Loadout.Lake = Lake;
		Lake.Loadout.ChallengeDisplayer = Filled<ChallengeDisplayer>(Lake.Loadout.gameObject, "Challenge");
		Lake.Loadout.ChallengeDisplayer.Controller = Lake;
		Lake.FishCaught = Filled<FishCaughtController>(root, "FishCaught");
		Lake.FishCaught.Lake = Lake;
		Lake.FishCaught.gameObject.AddComponent<Animator>();
		Fill(Lake.FishCaught.gameObject.AddComponent<ShareController>());
		Lake.FishCaught.Measurement = Filled<MeasurementBar>(Lake.FishCaught.gameObject, "Measurement");
		// Four size markers, Size0 to Size3, under the measurement bar.
		Lake.FishCaught.Measurement.Sizes = new[] { 0, 1, 2, 3 }.Select(i => Add<RectTransform>(Lake.FishCaught.Measurement.gameObject, "Size" + i)).ToArray();
		Lake.Findicator = Filled<FindicatorController>(root, "Findicator");
		// Moves the Fish and Line objects that Fill made under their own bars.
		Lake.Findicator.Fish.transform.SetParent(Add<RectTransform>(Lake.Findicator.gameObject, "Bar").transform, false);
		Lake.Findicator.Line.transform.SetParent(Add<RectTransform>(Lake.Findicator.gameObject, "LineBar").transform, false);
		Lake.Status = Filled<PersistentStatusController>(root, "Status");
		Lake.Status.Lake = Lake;
		Lake.PauseController = Filled<PauseController>(root, "Pause");
		Lake.TournamentProgress = Filled<TournamentProgressController>(root, "TournamentProgress");
		Fill(Lake.TournamentProgress.gameObject.AddComponent<ShareController>());
		TournamentProgressFishingUIDelegate progress = Add<TournamentProgressFishingUIDelegate>(Lake.TournamentProgress.gameObject, "Delegate");
		progress.Lake = Lake;
		Lake.TournamentProgress.Delegate = progress;
		Lake.TournamentProgress.CountdownTimer = Filled<CountdownTimer>(Lake.TournamentProgress.gameObject, "Countdown");
		Filled<TournamentProgressFishRow>(Lake.TournamentProgress.Rows, "Row").gameObject.AddComponent<Animator>();
		Lake.Ring = Filled<FightingRing>(root, "Ring");
		Lake.Ring.Input = Add<FightingRingButton>(Lake.Ring.gameObject, "Input");
		Lake.Status.WelcomeBar.AddComponent<Animator>();
		Lake.Status.Timer = Add<GameTimeDisplayer>(Lake.Status.gameObject, "Timer");
		Lake.Status.Timer.Owner = Lake.Status;
		Fill(Lake.Status.Timer);
		// Templates stay under an inactive parent, so the reticle, trail, hotspot markers and
		// message object never run as live objects.
		GameObject templates = new GameObject("Templates");
		templates.SetActive(false);
		Lake.TargetingReticle = Filled<TargetingReticle>(templates, "TargetingReticle").gameObject;
		Lake.SwipeTrailRenderer = Add<TrailRenderer>(templates, "SwipeTrail").gameObject;
		Lake.HotspotPrefabs = new[] { Add<HotspotMarker>(templates, "HotspotMarker") };
		Lake.SecretHotspotPrefab = Add<HotspotMarker>(templates, "SecretHotspotMarker");

		GameObject input = new GameObject("Input");
		input.transform.SetParent(root.transform, false);
		Phases = input.AddComponent<GamePhaseController>();
		Phases.LakeController = Lake;
		Phases.MessagePrefab = Add<TextMesh>(templates, "Message").gameObject;
		Phases.MessagePrefab.AddComponent<Animator>();
		input.AddComponent<FishingSoundManager>();
		input.AddComponent<ReelSoundManager>();
		Lake.Input = Phases;
		// The twelve phase components all sit on the Input object, each added disabled.
		foreach (Type phase in new[] { typeof(WelcomePhase), typeof(ChooseEquipmentPhase), typeof(CastLinePhase), typeof(BeforeJiggingPhase), typeof(JiggingPhase), typeof(HookPhase), typeof(FightingPhase), typeof(NetPhase), typeof(FishCaughtPhase), typeof(LineSnappedPhase), typeof(TournamentProgressPhase), typeof(PausedPhase) }) {
			GenericPhase added = (GenericPhase)input.AddComponent(phase);
			added.enabled = false;
		}
		input.GetComponent<CastLinePhase>().CameraController = Add<StaticCameraController>(input, "CastCamera");
		// A touch area 0.1 of the viewport wide, centred on the origin.
		input.GetComponent<CastLinePhase>().ViewportReticleTouchArea = new Rect(-0.05f, -0.05f, 0.1f, 0.1f);
		FollowLureOnCastCameraController follow = Add<FollowLureOnCastCameraController>(input, "FollowLureCamera");
		follow.TimeController = Add<TimeScaleController>(input, "TimeScale");
		// The three cast-to-hook phases share one follow camera, and fighting and netting share
		// the fight camera.
		input.GetComponent<BeforeJiggingPhase>().CameraController = follow;
		input.GetComponent<JiggingPhase>().CameraController = follow;
		input.GetComponent<HookPhase>().CameraController = follow;
		FishFightCameraController fightCamera = Add<FishFightCameraController>(input, "FightCamera");
		input.GetComponent<FightingPhase>().CameraController = fightCamera;
		input.GetComponent<NetPhase>().CameraController = fightCamera;
		input.GetComponent<FishCaughtPhase>().CameraController = Add<FishCaughtCameraController>(input, "CaughtCamera");
		// The true argument includes inactive children, so every camera controller under Input
		// starts disabled.
		foreach (CameraController camera in input.GetComponentsInChildren<CameraController>(true)) {
			camera.enabled = false;
		}

		root.SetActive(true);
	}

	void BuildLiveWell()
	{
		GameObject root = new GameObject("LiveWell");
		root.SetActive(false);
		LiveWell = Filled<LiveWellController>(root, "LiveWellController");
		// The row template sits in the scroll container, with a Button and a Name text.
		LiveWell.FirstRow = Add<LiveWellRecordDisplayer>(LiveWell.ScrollContainer.gameObject, "Row");
		LiveWell.FirstRow.gameObject.AddComponent<Button>();
		Add<Text>(LiveWell.FirstRow.gameObject, "Name");
		// The MainCamera tag lets Camera.main find this camera.
		Add<Camera>(LiveWell.Content3D, "Camera").tag = "MainCamera";
		root.SetActive(true);
	}

	// The shop scene with its lure picker: a grid of toggle cells, the fish filter's dropdown, and the scene's overlay that hands the overlay's owner to the shop.
	void BuildShop()
	{
		GameObject root = new GameObject("ShopHome");
		root.SetActive(false);
		Shop = Filled<ShopController>(root, "Shop");
		Shop.Rods = Filled<ShopPage>(root, "Rods");
		Shop.Line = Filled<ShopPage>(root, "Line");
		Shop.Funds = Filled<ShopPage>(root, "Funds");
		Shop.Funds.ItemPrefab = Filled<ShopDisplayItem>(Shop.Funds.gameObject, "Item");
		// The funds page's item template is kept inactive.
		Shop.Funds.ItemPrefab.gameObject.SetActive(false);
		Shop.Other = Filled<ShopPage>(root, "Other");
		InventorySelectionController lures = Shop.Lures = Filled<InventorySelectionController>(root, "Lures");
		// The lure grid is three cells wide, and its cells share one toggle group.
		lures.Grid.constraintCount = 3;
		ToggleGroup group = lures.Grid.gameObject.AddComponent<ToggleGroup>();
		Toggle cell = Add<Toggle>(lures.Grid.gameObject, "Cell");
		cell.group = group;
		Fill(cell.gameObject.AddComponent<InventorySelectionInstance>());
		InventoryFilterRow row = Filled<InventoryFilterRow>(lures.Dropdown, "Row");
		row.Owner = lures;
		row.Title.font = new Font();
		lures.ActiveFilterRow = Filled<InventoryFilterRow>(lures.gameObject, "ActiveFilter");
		lures.PatternDisplay = Filled<LurePatternDisplayer>(lures.gameObject, "Pattern");
		Add<Image>(lures.PatternDisplay.Arrows, "Arrow");
		root.SetActive(true);
		// Created after the shop root is active, and outside it.
		new GameObject("Overlay").AddComponent<Overlay>().Owner = Shop;
	}

	void BuildGlobeMap()
	{
		GameObject root = new GameObject("GlobeMap");
		root.SetActive(false);
		Globe = Filled<GlobeMapController>(root, "GlobeMapController");
		Globe.Globe = Add<GlobeController>(root, "Globe");
		Globe.Poster = Filled<TournamentPoster>(root, "Poster");
		Globe.Poster.CountdownTimer = Filled<CountdownTimer>(Globe.Poster.gameObject, "Countdown");
		// One empty array stands for all three poster text lists, and the buttons are empty as
		// well.
		Globe.Poster.Costs = Globe.Poster.CurrencyRewards = Globe.Poster.TournamentPointRewards = new Text[0];
		Globe.Poster.CostButtons = new Button[0];
		Globe.Poster.gameObject.SetActive(false);
		// One icon per lake in the TackleBox, named by and holding the lake's ID, each with an
		// Image and the SaturationBrightnessContrast component.
		Globe.LakeIconsOnGlobe = TackleBox.Instance.Lakes.Select(lake => Filled<LakeIconIdentifier>(root, lake.ID).Also(icon => icon.tackleBoxID = lake.ID).Also(icon => icon.gameObject.AddComponent<Image>()).Also(icon => icon.gameObject.AddComponent<SaturationBrightnessContrast>())).ToArray();
		// The overlay's object is activated only after the root is active.
		Overlay overlay = StartScenes.Overlay(Globe);
		root.SetActive(true);
		overlay.gameObject.SetActive(true);
	}

	// The lake map: a spot for each location, with the three button templates (locked shows its level) and the info panel's go button.
	void BuildLakeMap(Lake lake)
	{
		GameObject root = new GameObject(lake.MapScene);
		root.SetActive(false);
		LakeMap = Filled<LakeMapController>(root, "LakeMapController");
		// Spots and Screenshots both follow the order of the lake's LocationIDs, one of each per
		// location, so an index matches across the two arrays.
		LakeMap.Spots = lake.LocationIDs.Select(id => Add<RawImage>(root, id).transform).ToArray();
		LakeMap.Screenshots = lake.LocationIDs.Select(id => Add<RawImage>(root, "Screenshot")).ToArray();
		GameObject templates = new GameObject("Templates");
		templates.SetActive(false);
		LakeMap.NewButton = Add<Button>(templates, "NewButton").Also(button => button.gameObject.AddComponent<Animator>());
		LakeMap.AvailableButton = Add<Button>(templates, "AvailableButton").Also(button => button.gameObject.AddComponent<Animator>());
		LakeMap.LockedButton = Add<Button>(templates, "LockedButton").Also(button => button.gameObject.AddComponent<Animator>());
		Add<Text>(LakeMap.LockedButton.gameObject, "Level");
		LakeMap.Info = Filled<LakeMapInfoPanel>(root, "Info");
		LakeMap.Info.FishNames = new[] { Add<Text>(LakeMap.Info.gameObject, "FishName") };
		LakeMap.Info.FishIcons = new[] { Add<Image>(LakeMap.Info.gameObject, "FishIcon") };
		LakeMap.Info.ChallengeDisplayer = Filled<ChallengeDisplayer>(LakeMap.Info.gameObject, "Challenge");
		LakeMap.TournamentProgress = Filled<TournamentProgressController>(root, "TournamentProgress");
		// The map's tournament progress starts inactive.
		LakeMap.TournamentProgress.gameObject.SetActive(false);
		Overlay overlay = StartScenes.Overlay(LakeMap);
		root.SetActive(true);
		overlay.gameObject.SetActive(true);
	}

	void BuildDownloading()
	{
		GameObject root = new GameObject("DownloadingScene");
		root.SetActive(false);
		Downloading = Filled<DownloadingSceneController>(root, "DownloadingSceneController");
		Overlay overlay = StartScenes.Overlay(Downloading);
		root.SetActive(true);
		overlay.gameObject.SetActive(true);
	}

	void BuildLocation()
	{
		GameObject root = new GameObject("Location");
		root.SetActive(false);
		Content = root.AddComponent<LocationContentController>();
		Content.GameplayContent = Add<Transform>(root, "GameplayContent").gameObject;
		Content.AboveWater = Add<Transform>(Content.GameplayContent, "AboveWater").gameObject;
		Content.UnderWater = Add<Transform>(Content.GameplayContent, "UnderWater").gameObject;
		Content.Camera3D = Add<Camera>(Content.GameplayContent, "Camera3D");
		// The 3D camera is placed 3 up and 6 back from the origin.
		Content.Camera3D.transform.position = new Vector3(0, 3, -6);
		Content.WaterTransition = Content.Camera3D.gameObject.AddComponent<WaterTransitionDetector>();
		Content.Boat = Add<Transform>(Content.GameplayContent, "Boat").gameObject;
		Content.FishermanPlaceholder = Add<Transform>(Content.Boat, "FishermanPlaceholder");
		Content.FishingLine = Add<FishingLineBehavior>(Content.GameplayContent, "FishingLine");
		Content.FishingLine.Glow = Add<MeshRenderer>(Content.FishingLine.gameObject, "Glow");
		Content.FishingLine.Boat = Content.Boat.transform;
		Content.Splasher = Add<rippleSharp>(Content.AboveWater, "Splasher");
		Content.LakeCastArea = Add<LakeCastArea>(Content.GameplayContent, "LakeCastArea");
		// Three identical cast areas: 1 wide, 20 away, with a hotspot 0.5 wide.
		Content.LakeCastArea.CastAreas = new[] {
			new LakeCastArea.CastingArea { Width = 1f, Distance = 20f, HotSpotWidth = 0.5f },
			new LakeCastArea.CastingArea { Width = 1f, Distance = 20f, HotSpotWidth = 0.5f },
			new LakeCastArea.CastingArea { Width = 1f, Distance = 20f, HotSpotWidth = 0.5f }
		};
		Content.LakeCastArea.AngleSpread = 60f;
		Content.LakeCastArea.MaxAngleSpread = 120f;
		Content.LakeCastArea.MaxDistance = 40f;
		Content.LakeCastArea.PopulationArea = Add<FishPopulationArea>(Content.LakeCastArea.gameObject, "PopulationArea");
		// A 6 by 4 by 6 fish population box centred 4 below the origin.
		Content.LakeCastArea.PopulationArea.Size = new Vector3(6, 4, 6);
		Content.LakeCastArea.PopulationArea.transform.position = new Vector3(0, -4, 0);
		root.SetActive(true);
	}
}

static class FishingSceneExtensions
{
	/// <summary>
	/// Runs the action on the value and returns the same value, so a new object can be changed in
	/// the middle of an expression.
	/// </summary>
	public static T Also<T>(this T value, Action<T> action)
	{
		action(value);
		return value;
	}
}
