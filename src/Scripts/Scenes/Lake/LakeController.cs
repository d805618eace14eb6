/*
 * Builds and runs the fishing scene around a Game. The Game is taken from the load settings or, if
 * none is given, created as a solo or tutorial game. Awake starts two coroutines: one assembles
 * the fisherman with skin and sponsor shirt textures, the other loads a tutorials prefab and then
 * additively loads the location's 3D content scene, which is handed to LoadContent. A counter of
 * three loading steps makes FinishedLoading run after the fisherman, the tutorials and the content
 * are all ready, in any order. Public methods then handle escaped fish, cut lines and leaving by
 * switching game phases, saving progress and picking the next scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityStandardAssets.ImageEffects;

using Rebar;
using Rebar.Config;
using Rebar.Util;
using Rebar.Util.DesignConsole;
using Rebar.Saving;
using Rebar.Sauron;

/// <summary>
/// The controller for the scene where players fish.
/// </summary>
public class LakeController : SceneController
{
	/// <summary>The tutorial level we use for messaging</summary>
	const int MaxTutorialLevel = 2;
	
	/// <summary>The name of the notification sent once the scene is loaded.  Most other objects in this scene listen for this notification.</summary>
	public const string LoadedNotification = "GameSceneLoaded";
	/// <summary>The key to use for a <see cref="Game"/> object in any user info dictionaries for this scene.</summary>
	const string CreatedGameKey = "game";
	
	public Canvas UI;
	public TutorialsController Tutorials;
	public LoadoutController Loadout;
	public FishCaughtController FishCaught;
	public FindicatorController Findicator;
	public PersistentStatusController Status;
	public PauseController PauseController;
	public TournamentProgressController TournamentProgress;
	public FightingRing Ring;
	public GamePhaseController Input;
	public Camera Camera2D;
	
	public Game Game;
	
	protected override string NotificationName { get { return LoadedNotification; } }
	
	public HUDController HUD { get { return Overlay.ActiveOverlay.HUD; } }
	
	public GameObject GameplayContent { get; private set; }
	
	public Camera Camera3D { get; private set; }
	
	public LakeCastArea LakeCastArea { get; private set; }
	
	public Fisherman Fisherman { get; set; }
		
	public FishingLineBehavior FishingLine { get; private set; }
	
	public GameObject Boat { get; private set; }
	
	public HotspotMarker[] HotspotPrefabs;
	public HotspotMarker SecretHotspotPrefab;
	/// <summary>
	/// The secret hotspot marker currently shown; while it is non-null, ShowSecretHotspotMarker
	/// creates no second one.
	/// </summary>
	private HotspotMarker ActiveSecretHotspotMarker;
	
	public rippleSharp Splasher { get; private set; }
	
	public GameObject SwipeTrailRenderer;
	public GameObject TargetingReticle;
	
	public GameObject AboveWaterContainer { get; private set; }
	public GameObject UnderwaterContainer { get; private set; }
	
	public WaterTransitionDetector WaterTransition { get; private set;}
	
	/// <summary>
	/// Set by LoadContent from the content scene. LoadGeneratedAssets copies its position,
	/// rotation, parent and sibling index to the fisherman and then destroys it.
	/// </summary>
	private Transform FishermanPlaceholder = null;

	/// <summary>
	/// Both come from the content scene and may be absent, so LoadContent and DisplaceSounds test
	/// them before use.
	/// </summary>
	private WeatherSettings Weather = null;
	private WaterConditionsSettings WaterConditions = null;
	
	/// <summary>
	/// Parallel lists: entry i of FormerDisplacedSoundsParents is the parent that sound i had
	/// before DisplaceSounds detached it. Both are null while nothing is displaced.
	/// </summary>
	private List<GameObject> DisplacedSounds;
	private List<Transform> FormerDisplacedSoundsParents;
	
	/// <summary>
	/// Counts the three asynchronous loads: generated assets, tutorials and the content scene. Each
	/// load decrements it, and the one that brings it to zero calls FinishedLoading.
	/// </summary>
	private int LoadingStepsRequired = 3;
	
	/// <summary>
	/// Loads the game via a dictionary of data to pass to the <see cref="Game"/> constructors.
	/// This is how the app should load this scene.
	/// </summary>
	/// <param name="game">The <see cref="Game"/> being played in this scene.</param>
	/// <returns>A dictionary of settings used when loading this scene.</returns>
	public static Dictionary<string, object> Settings(Game game = null) {
		// A null game is allowed; LoadScene then builds a game itself from the loaded scene and
		// the save data.
		Dictionary<string, object> settings = new Dictionary<string, object>();
		settings.Add(CreatedGameKey, game);
		return settings;
	}

	public override void LoadScene(SaveGame saveGame, Dictionary<string, object> userInfo) {
		base.LoadScene(saveGame, userInfo);
		
		Game = userInfo.Get<Game>(CreatedGameKey);
		
		// With no game in the settings, one is created here. It uses the location whose scene
		// matches the loaded level, or else the first location of the first lake. It is a tutorial
		// game until the fishing tutorial has been seen.
		if (Game == null) {
			// Figure out why we're here
			LakeLocation location = TackleBox.Instance.LakeLocations.FirstOrDefault(e => e.LocationScene == Application.loadedLevelName);
			
			Lake lake;
			if (location == null) {
				// We don't know the location, so just use the first one.
				lake = TackleBox.Instance.Lakes.First();
				location = lake.GetLocations()[0];
			} else {
				lake = location.Lake;
			}
			
			if (saveGame == null) saveGame = AldedexSaveManager.Instance.CurrentSaveGame;
			
			// If the player has seen the fishing tutorial then they can play a custom game, otherwise they need to play the tutorial.
			if (saveGame.Tutorials.HasSeenTutorial(Tutorial.Fishing)) {
				Game = new SoloGame(saveGame, lake, location, GameTime.Now);
			} else {
				Game = new TutorialGame(saveGame);
			}
		}
		
		// A caller can pass already loaded location content under "content". LoadContent then runs
		// now, and LoadContentScene later skips the additive load because GameplayContent is
		// already set.
		LocationContentController contentData = userInfo.Get<LocationContentController>("content");
		if (contentData != null) LoadContent(contentData);
		
		// Starts loading the interstitial now, so ReturnToMap can show it under the same
		// "exitFishing" key when an outing ends.
		AdManager.Instance.EnsureInterstitialLoading("exitFishing");
	}
	
	protected override void Awake() {
		base.Awake();
		
		// Overlays start hidden and are turned on by later phases; only the status display and HUD
		// are visible while loading.
		Loadout.gameObject.SetActive(false);
		FishCaught.gameObject.SetActive(false);
		Findicator.gameObject.SetActive(false);
		Ring.gameObject.SetActive(false);
		PauseController.gameObject.SetActive(false);
		TournamentProgress.gameObject.SetActive(false);
		Status.gameObject.SetActive(true);
		HUD.gameObject.SetActive(true);
		
		// Solid colour clearing covers the empty 3D view during loading; FinishedLoading switches
		// to depth-only clearing.
		Camera2D.clearFlags = CameraClearFlags.SolidColor;
		
		// Both coroutines run concurrently. LoadGeneratedAssets waits inside for GameplayContent,
		// which LoadContentScene's additive load provides.
		StartCoroutine(LoadGeneratedAssets());
		
		// Covers the scene being opened directly, without a game passed in through Settings.
		if (Game == null) {
			this.LoadScene(SaveGame, null);
			Debug.Log("Fishing UI loaded without game. Starting custom game.");
		}
		
		StartCoroutine(LoadContentScene());
	}
	
	/// <summary>
	/// Releases the prefabs of every fish and of every lure and rod in the inventory when the scene
	/// is torn down.
	/// </summary>
	void OnDestroy() {
		// Unload prefabs
		foreach (Fish fish in TackleBox.Instance.Fish) {
			fish.UnloadPrefab();
		}
		foreach (Lure lure in TackleBox.Instance.Inventory.GetItems<Lure>()) {
			lure.UnloadPrefab();
		}
		foreach (Rod rod in TackleBox.Instance.Inventory.GetItems<Rod>()) {
			rod.UnloadPrefab();
		}
		
		// Runs after the loops, so the prefabs released above can be freed by this call.
		Resources.UnloadUnusedAssets();
	}
	
	private IEnumerator LoadGeneratedAssets() {
		//---- Assemble the sponsorhsip clothing ----\\
		
		Sponsorship[] sponsorships = TackleBox.Instance.Inventory.GetItems<Sponsorship>().Where(e => SaveGame.Inventory.OwnAny(e.ID)).ToArray();
		// Only sponsorships the player owns go onto the shirt. Icons not yet loaded start loading,
		// and the coroutine waits one frame when at least one load was started.
		bool needToLoadIcons = false;
		foreach (Sponsorship sponsor in sponsorships) {
			// Load these icons in the background (preload, in a sense) to make scene switching happen faster.
			if (sponsor.Icon == null) {
				sponsor.LoadIcon(null);
				needToLoadIcons = true;
			}
		}
		if (needToLoadIcons) yield return null;		
		
		bool female = SaveGame.GameData.Player.Character == PlayerData.PlayerCharacterType.HumanFemale;
		string characterName;
		if (female) characterName = "FishingGal";
		else characterName = "FishingGuy";
		
		Texture skinTexture = null;
		PlayerData.PlayerSkinColor color = SaveGame.GameData.Player.SkinColor;
		// The fairest skin keeps skinTexture null. Other colours load a texture named from the
		// character and the enum's integer value, for example "FishingGalSkin2" for value 2.
		if (color != PlayerData.PlayerSkinColor.Fairest) {
			string skinTextureName = characterName + "Skin" + ((int)color).ToString();
			yield return StartCoroutine(PrefabLoader.LoadCoroutine(skinTextureName, (Texture2D result) => {
				skinTexture = result;
			}, true));
		}
		
		// No shirt texture is loaded, so null is passed to CreateTexture below.
		Texture shirtTexture = null;
		
		// Now that we have all the textures, render them onto a mesh.
		ShirtTextureCreator instantiatedCreator = null;
		// The female character uses the "_f" creator prefab. The instance renders the shirt, skin
		// and sponsor icons into a texture that the fisherman's character receives through
		// RenderedTextureReference.
		yield return StartCoroutine(PrefabLoader.LoadCoroutine(female ? "ShirtTextureCreator_f" : "ShirtTextureCreator", (ShirtTextureCreator creator) => {
			instantiatedCreator = (ShirtTextureCreator)GameObject.Instantiate(creator);
			instantiatedCreator.CreateTexture(shirtTexture, skinTexture, sponsorships.Select(e => e.Icon).ToArray());
		}, true));
		
		//---- Create the fisherman ----\\		
		
		yield return StartCoroutine(PrefabLoader.LoadCoroutine(characterName, (Fisherman result) => Fisherman = (Fisherman)GameObject.Instantiate(result), true));
		
		Fisherman.Character.SetPropertyBlock(instantiatedCreator.RenderedTextureReference);
		
		// Wait for the scene load to get to a point where we have a placeholder.
		while (GameplayContent == null) {
			yield return null;
		}
		// The placeholder from the content scene fixes where the fisherman stands. Copying its
		// sibling index keeps the hierarchy order before the placeholder is removed.
		Fisherman.transform.position = FishermanPlaceholder.position;
		Fisherman.transform.rotation = FishermanPlaceholder.rotation;
		Fisherman.transform.parent = FishermanPlaceholder.parent;
		Fisherman.transform.SetSiblingIndex(FishermanPlaceholder.GetSiblingIndex());
		Destroy(FishermanPlaceholder.gameObject);
		
		// Mark this as finished loading
		if (--LoadingStepsRequired == 0) {
			FinishedLoading();
		}
	}
	
	private IEnumerator LoadContentScene() {
		// Start loading tutorials.
		
		string tutorialsPrefabName;
		// Tutorial games get the initial tutorials and players at level 2 (MaxTutorialLevel) or
		// lower get reminders. Everyone else gets message tutorials; for example, a level 3 player
		// in a solo game gets "MessageTutorials".
		if (Game is TutorialGame) {
			tutorialsPrefabName = "InitialTutorials";
		} else if (SaveGame.GameData.Player.Level <= MaxTutorialLevel) {
			tutorialsPrefabName = "ReminderTutorials";
		} else {
			tutorialsPrefabName = "MessageTutorials";
		}
		
		yield return StartCoroutine(PrefabLoader.LoadCoroutine(tutorialsPrefabName, (GameObject t) => {
			Tutorials = ((GameObject)Instantiate(t)).GetComponent<TutorialsController>();
		}, false));
		
		// Parenting next to Camera2D and setting the canvas world camera make the tutorial UI
		// render with the 2D camera.
		Tutorials.transform.SetParent(Camera2D.transform.parent);
		Tutorials.Lake = this;
		
		Tutorials.GetComponent<Canvas>().worldCamera = Camera2D;
		// Counts as one of the three loading steps.
		FinishedLoadingAssets();
		
		// Start loading the 3d scene
		if (GameplayContent == null) {
			SceneLoadHelper.RunOnLoad("LocationContentSceneLoaded", (Notification note) => {
				LoadContent((LocationContentController)note.Sender);
			});
			yield return Application.LoadLevelAdditiveAsync(Game.Location.LocationScene);
		}
	}
	
	private void LoadContent(LocationContentController content) {
		// Copies references from the content scene's controller. LoadGeneratedAssets polls
		// GameplayContent, so a non-null value also means FishermanPlaceholder is set.
		GameplayContent = content.GameplayContent;
		Camera3D = content.Camera3D;
		LakeCastArea = content.LakeCastArea;
		FishingLine = content.FishingLine;
		Boat = content.Boat;
		Splasher = content.Splasher;
		AboveWaterContainer = content.AboveWater;
		UnderwaterContainer = content.UnderWater;
		WaterTransition = content.WaterTransition;
		FishermanPlaceholder = content.FishermanPlaceholder;
		
		// Begin with fishing setup hidden.
		Splasher.gameObject.SetActive(false);
		
		Weather = content.Weather;
		WaterConditions = content.WaterConditions;
		// Applies the game's weather and water condition to the scene's settings objects when they
		// exist.
		if (Weather) Weather.EnableSettings(Game.Weather);
		if (WaterConditions) WaterConditions.EnableSettings(Game.WaterCondition);
		
		content.FinishedLoading();
		
		// Update our status
		if (--LoadingStepsRequired == 0) {
			FinishedLoading();
		}
	}
	
	/// <summary>
	/// LoadContentScene calls this once the tutorials are set up; it is the tutorials' share of the
	/// three loading steps.
	/// </summary>
	public void FinishedLoadingAssets() {
		if (--LoadingStepsRequired == 0) {
			FinishedLoading();
		}
	}

	/// <summary>
	/// Seeds Unity's shared random generator from the date plus the location's sort order. Dividing
	/// ticks by 10,000,000 gives whole seconds, and Date drops the time of day, so a given day and
	/// location always give the same three draws. The previous seed is restored so other random
	/// sequences are unaffected. The third draw is mapped to 0.5 through 1.25; for example, 0.5
	/// becomes 0.875.
	/// </summary>
	void SetSecretHotspot(System.DateTime day)
	{
		int oldSeed = Random.seed;
		Random.seed = (int)(day.Date.Ticks/10000000L) + Game.Location.SortOrder;
		LakeCastArea.SetSecretHotspot(
			Random.value,
			Random.value,
			Mathf.Lerp(.5f, 1.25f, Random.value));
		Random.seed = oldSeed;
	}

	/// <summary>
	/// Creates the marker only once, and only after the save records the secret hotspot as
	/// discovered for this game. It is placed under the above-water container at
	/// LakeCastArea.SecretHotspot.
	/// </summary>
	void ShowSecretHotspotMarker() {
		if (ActiveSecretHotspotMarker == null && SaveGame.Lakes.HasDiscoveredSecretHotspot(Game)) {
			ActiveSecretHotspotMarker = Instantiate(SecretHotspotPrefab) as HotspotMarker;
			ActiveSecretHotspotMarker.Lake = this;
			ActiveSecretHotspotMarker.IsSecret = true;
			ActiveSecretHotspotMarker.transform.parent = AboveWaterContainer.transform;
			ActiveSecretHotspotMarker.transform.position = LakeCastArea.SecretHotspot;
		}
	}
	
	private void FinishedLoading() {
		// Set up the cast area and initial hotspot.
		int area = 0;
		// Tries up to ten random cast areas, passing true only on the tenth try (attempt 9). If no
		// try succeeds, area keeps the last pick, and the marker below still goes to that area's
		// centre.
		for (int attempt = 0; attempt < 10; attempt++) {
			area = Random.Range(0, LakeCastArea.CastAreas.Length);
			if (LakeCastArea.SetActiveHotspot(area, attempt == 9)) {
				break; // Successfully placed a hotspot!
			}
		}
		
		// The visible marker uses one of the hotspot prefabs chosen at random.
		int index = Random.Range(0, HotspotPrefabs.Length);
		HotspotMarker marker = Instantiate(HotspotPrefabs[index]) as HotspotMarker;
		marker.Lake = this;
		marker.transform.parent = AboveWaterContainer.transform;
		marker.transform.position = LakeCastArea.GetAreaCenter(area);
		
		SetupSecretHotspot();
		
		// Depth-only clearing lets the loaded 3D scene show behind the 2D UI.
		Camera2D.clearFlags = CameraClearFlags.Depth;
		
		AnalyticsEvents.StartGame(Game);
		this.SaveGame.Tutorials.StartGame(Game);
		
		Status.CrossfadeToScene();
		Input.SwitchToPhase<WelcomePhase>(true);
		
		// The PerformanceTuner is added only after loading completes.
		gameObject.AddComponent<PerformanceTuner>();
	}
	
	void OnApplicationPause(bool paused) {
		// Pause and resume analytics events
		if (Game == null) return;
		if (paused) {
			AnalyticsEvents.PauseGame(Game);
		} else {
			AnalyticsEvents.ResumeGame(Game);
		}
	}
	
	/// <summary>
	/// When the save says the secret hotspot needs resolving, asks the player whether to keep it.
	/// Yes starts a rewarded video; completing it resolves with true, and No resolves with false.
	/// Both outcomes rerun SetupSecretHotspot and then call onFinish. Any other video result calls
	/// this method again with that result, so the player is asked again. Without pending
	/// resolution, onFinish runs at once.
	/// </summary>
	public void ResolveSecretHotspot(System.Action onFinish, IncentivizedAdResult? previousAttemptResult = null) {
		if (!SaveGame.Lakes.SecretHotspotNeedsResolution(Game)) {
			onFinish();
			return;
		}
		
		MessageQueue.MessageCallback callback = delegate(MessageQueue.MessageResult result) {
			if (result.Result == DialogResult.Yes) {
				new IncentivizedVideoLoader("keepSecretHotspot", delegate(IncentivizedAdResult videoResult) {
					if (videoResult == IncentivizedAdResult.Completed) {
						SaveGame.Lakes.ResolveSecretHotspot(Game, true);
						SetupSecretHotspot();
						onFinish();
					} else {
						ResolveSecretHotspot(onFinish, videoResult);
					}
				});
			} else {
				SaveGame.Lakes.ResolveSecretHotspot(Game, false);
				SetupSecretHotspot();
				onFinish();
			}
		};
		
		// Only a ContentUnavailable result from the previous attempt gets the plain retry dialog.
		// First attempts and other results show the KeepHotspotDialog prefab.
		bool previousAttemptUnavailable = previousAttemptResult.HasValue && previousAttemptResult.Value == IncentivizedAdResult.ContentUnavailable;
		if (previousAttemptUnavailable) {
			MessageQueue.GameMessages.QueueMessage("Sorry, no videos could be found to play. Check your internet connection and try again.", "Content Unavailable", callback, "Retry", "Cancel", null);
		} else {
			MessageQueue.GameMessages.QueueMessage(new PrefabDialogMessage("KeepHotspotDialog", null), callback);
		}
	}
	
	/// <summary>
	/// Recomputes the secret hotspot for the date the save assigns to this game, then shows its
	/// marker if it has been discovered.
	/// </summary>
	private void SetupSecretHotspot() {
		SetSecretHotspot(SaveGame.Lakes.GetDateForSecretHotspot(Game));
		ShowSecretHotspotMarker();
	}
	
	public override void EscapePressed () {
		// Escape is forwarded only while gameplay content exists and is active, not while
		// SetSceneContentVisible(false) has hidden it.
		if (GameplayContent && GameplayContent.activeSelf) {
			Input.EscapePressed();
		}
	}
	
	public void Leave() {
		// Prompt, and then leave if yes
		MessageQueue.GameMessages.QueueMessage("Return to the Map?", "Confirm", delegate(MessageQueue.MessageResult result) {
			if (result.Result == DialogResult.Yes) {
				// Leaving by choice is a non-timeout finish.
				FinishFishing(false);
			}
		}, "Yes", "No", null);
	}

	/// <summary>
	/// Tournament games switch to the tournament progress phase when time ran out, and otherwise
	/// return to the map without ending the outing. Tutorial games end through EndTutorial, and
	/// every other game ends its outing and returns.
	/// </summary>
	public void FinishFishing(bool timeRanOut) {
		if (Game is TournamentGame) {
			if (timeRanOut) {
				// End the tournament
				TournamentProgressPhase progress = Input.SwitchToPhase<TournamentProgressPhase>(false);
				progress.TimeRanOut();
			} else {
				// Back to the lake scene
				ReturnToMap(false);
			}
		} else if (Game is TutorialGame) {
			// End the tutorial, going to the cinematic ending if needed
			EndTutorial();
		} else {
			// Nothing special - end the trip
			ReturnToMap(true);
		}
	}
	
	public void ReturnToMap(bool endGame) {
		if (endGame) {
			// With endGame, the outing is closed in the game, the tutorials and the analytics
			// before saving.
			Game.EndOuting();
			SaveGame.Tutorials.EndGame(Game);
			AnalyticsEvents.EndGame(Game);
		}
		
		SaveGame.Lakes.FinishedFishing(Game);
		AldedexSaveManager.Instance.SaveData(false, false, false, null);
		
		AldedexTournament tournament = (Game is TournamentGame) ? ((TournamentGame)Game).Tournament : null;
		
		// Tournaments go back to the lake map unless the game ended; otherwise go back if the license is still active
		bool returnToLake;
		if (tournament != null) {
			returnToLake = !endGame;
		} else {
			// Non-tournament games return to the lake map only while the lake's license is active;
			// a solo game with an expired license goes to "GlobeMap".
			returnToLake = Game.Lake.License.IsActive(SaveGame);
		}
		
		if (returnToLake) {
			GotoScene(Game.Lake.MapScene, "LakeMapSceneLoaded", LakeMapController.Settings(Game.Lake, null, Game.ReferenceTime, tournament, Game as TournamentGame, Game.Location));
		} else {
			// Otherwise, return to the globe map.
			GotoScene("GlobeMap", "GlobeMapSceneLoaded", GlobeMapController.Settings(Game.Lake, tournament, false));
		}
		
		// Show an interstitial for ending game
		if (endGame) AdManager.Instance.ShowInterstitial("exitFishing", null, false, false);
	}
	
	/// <summary>
	/// Ends the outing and saves like ReturnToMap, but skips analytics and lake bookkeeping and
	/// always goes to the main menu.
	/// </summary>
	public void EndTutorial() {
		Game.EndOuting();
		
		SaveGame.Tutorials.EndGame(Game);
		AldedexSaveManager.Instance.SaveData(false, false, false, null);
		
		GotoScene("MainMenu", "MainMenuSceneLoaded", null);
	}
	
	/// <summary>
	/// Treats a null item, or one the player owns none of, as missing; the alert names the type,
	/// for example "You must select a rod".
	/// </summary>
	private bool ValidateInventory(InventoryItem item, string type, bool showMessage) {
		if (item == null || !SaveGame.Inventory.OwnAny(item.ID)) {
			if (showMessage) MessageQueue.GameMessages.QueueAlert("You must select a " + type);
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Overload for callers that need only the overall result.
	/// </summary>
	public bool ValidateEquipment(bool showMessage) {
		bool noLure, noRod, noReel, noLine;
		return ValidateEquipment(showMessage, out noLure, out noRod, out noReel, out noLine);
	}
	
	public bool ValidateEquipment(bool showMessage, out bool noLure, out bool noRod, out bool noReel, out bool noLine) {
		noLure = !ValidateInventory(Game.Player.SelectedLure, "lure", showMessage);
		// Each &= turns alerts off after the first missing item, so at most one alert appears.
		// With no lure and no rod, only the lure alert is queued.
		showMessage &= !noLure;
		noRod = !ValidateInventory(Game.Player.SelectedRod, "rod", showMessage);
		showMessage &= !noRod;
		noReel = !ValidateInventory(Game.Player.SelectedReel, "reel", showMessage);
		showMessage &= !noReel;
		// Line needs special treatment. In case it's not set and they have some tied up, use that.
		noLine = !Game.ActiveLines.Contains(Game.Player.SelectedLine.ID) && !ValidateInventory(Game.Player.SelectedLine, "line", showMessage);
		showMessage &= !noLine;
		return !(noLure || noRod || noReel || noLine);
	}
	
	public void FishEscaped(FishEntry fish) {
		Game.UpdateInventoryForEscapedFish(fish);
		
		// The game updates the inventory first, so OwnAny sees the count after the escape: "some"
		// while line remains, "the last" when none is left.
		string amount = SaveGame.Inventory.OwnAny(Game.Player.SelectedLine.ID) ? "some" : "the last";
		
		string message = "The fish escaped with your " + Game.Player.SelectedLure.Name + " and " + amount + " of your " + Game.Player.SelectedLine.Name + ".";
		ResetToFirstPhase(GameFishingEndReason.LineSnapped, message);
	}
		
	public void CutLine() {
		// The inventory is updated before validation, so the checks below reflect what the cut
		// took.
		Game.UpdateInventoryForCutLine();
		
		bool noLure, noRod, noReel, noLine;
		string message = null;
		if (!ValidateEquipment(false, out noLure, out noRod, out noReel, out noLine)) {
			// A message is built only for shortages the player was already told about through the
			// NeedLure and NeedLine tutorials. Missing rods or reels produce none, and so does
			// missing both lure and line with only one tutorial seen.
			bool seenNeedLure = SaveGame.Tutorials.HasSeenTutorial(Tutorial.NeedLure);
			bool seenNeedLine = SaveGame.Tutorials.HasSeenTutorial(Tutorial.NeedLine);
			
			if (noLure && noLine) {
				if (seenNeedLure && seenNeedLine) {
					message = "That was your last " + Game.Player.SelectedLure.Name + " and all the " + Game.Player.SelectedLine.Name + " you had left went with it.";
				}
			} else if (noLure) {
				if (seenNeedLure) {
					message = "That was your last " + Game.Player.SelectedLure.Name + ".";
				}
			} else if (noLine) {
				if (seenNeedLine) {
					message = "That was the last of your " + Game.Player.SelectedLine.Name + ".";
				}
			}
		}
		
		ResetToFirstPhase(GameFishingEndReason.LineCut, message);
	}
	
	/// <summary>
	/// Ends the fishing outing after a line snaps or while casting.
	/// </summary>
	/// <param name="reason">The reason the fishing outing has ended.</param>
	/// <param name="message">An optional message that will be sent to the player. Leave empty to show no message.</param>
	public void ResetToFirstPhase(GameFishingEndReason reason, string message = null) {
		Game.EndFishing(reason);
		// A null or empty message shows nothing; otherwise an InvisibleActionMessage of 0.5 is
		// queued ahead of the alert.
		if (!string.IsNullOrEmpty(message)) {
			MessageQueue.GameMessages.QueueMessage(new InvisibleActionMessage(.5f), null);
			MessageQueue.GameMessages.QueueAlert(message);
		}
		
		// Once the tutorial lake is finished, the player goes back to choosing equipment if the
		// game asks for the loadout or gear is missing. Otherwise the selected equipment is
		// re-announced and casting starts again.
		if (SaveGame.Tutorials.TutorialLakeFinished() && (Game.ShouldShowLoadout || !ValidateEquipment(false))) {
			Input.SwitchToPhase<ChooseEquipmentPhase>(false);
		} else {
			Input.SendMessage("SelectedEquipment");
			Input.SwitchToPhase<CastLinePhase>(false);
		}
		// Creates the secret marker if it has since been discovered and none exists yet.
		ShowSecretHotspotMarker();
	}
	
	public override bool HasDesignScreen { get { return true; } }
	
	public override DesignConsoleScreen CreateDesignConsoleScreen() {
		DesignConsoleScreen result = new DesignConsoleScreen();
		
		result.AddButton("Wind", ShowWindControls);
		
		// Sets the jump size and a squared jump start distance of 10000, which is a distance of
		// 100, on the fish hooked in the fighting phase.
		System.Action<bool> makeFishJump = delegate(bool big) {
			var fishFightBehavior = Input.GetComponent<FightingPhase>().HookedFish;
			fishFightBehavior.BigJump = big;
			fishFightBehavior.SqrJumpStartDistance = 10000;
		};

		DesignConsoleButtonControl makeFishJumpBigButton = new DesignConsoleButtonControl("Make Fish Jump Big", delegate(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			makeFishJump(true);
			parameters.Displayer.CloseConsole();
		});

		DesignConsoleButtonControl makeFishJumpLittleButton = new DesignConsoleButtonControl("Make Fish Jump Little", delegate(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			makeFishJump(false);
			parameters.Displayer.CloseConsole();
		});

		// The predicate for the jump buttons is true only while the fighting phase component is
		// enabled.
		result.AddGroup(
			delegate()
			{
				return Input != null && Input.GetComponent<FightingPhase>().enabled;
			}, 
			makeFishJumpBigButton, makeFishJumpLittleButton);

		result.AddButton("Fish Bucket", ShowFishBucketControls);
		
		result.AddEnumSelectionGrid("Weather", Game.Weather, delegate(WeatherType newWeather) {
			Game.Weather = newWeather;
			Weather.EnableSettings(newWeather);
		});
		
		result.AddEnumSelectionGrid("Water Conditions", Game.WaterCondition, delegate(WaterConditionType newWaterConditions) {
			Game.WaterCondition = newWaterConditions;
			WaterConditions.EnableSettings(newWaterConditions);
		});
		
		result.AddButton("Move Secret Hotspot", delegate() {
			// Unity's integer Random.Range excludes its maximum, so this picks years 1 to 9998,
			// months 1 to 11 and days 1 to 27, always a valid date. The marker is moved explicitly
			// because ShowSecretHotspotMarker leaves an existing marker in place.
			SetSecretHotspot(new System.DateTime(Random.Range(1, 9999), Random.Range(1, 12), Random.Range(1, 28)));
			ShowSecretHotspotMarker();
			ActiveSecretHotspotMarker.transform.position = LakeCastArea.SecretHotspot;
		});
		
		// Each toggle stores the new value in the shared gameplay constants and applies it through
		// UpdateEffect. The twirl toggle drives both Twirl and Vortex.
		result.AddToggle("Show underwater vignette", GameplayConfigurationConstants.Instance.ShowVignette, delegate(bool value) {
			UpdateEffect<VignetteAndChromaticAberration>(GameplayConfigurationConstants.Instance.ShowVignette = value);
		});
		result.AddToggle("Show underwater depth of field", GameplayConfigurationConstants.Instance.ShowDOF, delegate(bool value) {
			UpdateEffect<DepthOfField>(GameplayConfigurationConstants.Instance.ShowDOF = value);
		});
		result.AddToggle("Show underwater blur", GameplayConfigurationConstants.Instance.ShowBlur, delegate(bool value) {
			UpdateEffect<BlurOptimized>(GameplayConfigurationConstants.Instance.ShowBlur = value);
		});
		result.AddToggle("Show underwater twirl and vortex", GameplayConfigurationConstants.Instance.ShowTwirlAndVortex, delegate(bool value) {
			UpdateEffect<Twirl>(GameplayConfigurationConstants.Instance.ShowTwirlAndVortex = value);
			UpdateEffect<Vortex>(value);
		});
		
		result.AddButton("Gameplay Content Hierarchy", (param) => {
			param.Displayer.PushScreen(new DesignConsoleBrowseGameObjectsScreen("Game Content", GameplayContent));
		});
		result.AddButton("Other Hierarchies", (param) => {
			DesignConsoleScreen screen = new DesignConsoleScreen();
			
			System.Type transformType = typeof(Transform);
			// Collects the distinct root of every transform and adds one browse button per root.
			// root is a fresh local each iteration, so each lambda captures its own object.
			Object[] allTransforms = GameObject.FindObjectsOfType(transformType);
			System.Collections.Generic.HashSet<Transform> rootTransforms = new System.Collections.Generic.HashSet<Transform>();
			foreach (Transform t in allTransforms) {
				rootTransforms.Add(t.root);
			}
			
			foreach (Transform rootTransform in rootTransforms) {
				GameObject root = rootTransform.gameObject;
				screen.AddButton("Browse " + root.name, (DesignConsoleButtonControl.ButtonClickParameters p) => {
					p.Displayer.PushScreen(new DesignConsoleBrowseGameObjectsScreen(root.name, root));
				});
			}
			
			param.Displayer.PushScreen(screen);
		});
		
		return result;
	}
	
	/// <summary>
	/// Changes the effect component only while WaterTransition.CenterAboveWater is false; otherwise
	/// only the stored setting changes.
	/// </summary>
	private void UpdateEffect<T>(bool shouldBeEnabled) where T : MonoBehaviour {
		if (!WaterTransition.CenterAboveWater) {
			T effect = WaterTransition.GetComponent<T>();
			effect.enabled = shouldBeEnabled;
		}
	}
	
	private void ShowWindControls(DesignConsoleButtonControl.ButtonClickParameters parameters) {
		DesignConsoleScreen screen = new DesignConsoleScreen("Wind");
		
		// The true argument includes inactive wind objects. Each slider writes one component of
		// Strength in the range -1 to 1 and calls ResetStrength.
		WindSettings[] allWind = GameplayContent.GetComponentsInChildren<WindSettings>(true);
		foreach (WindSettings wind in allWind) {
			screen.AddText(wind.name);
			screen.AddSlider("X", -1, 1, wind.Strength.x, delegate(float value) {
				wind.Strength.x = value;
				wind.ResetStrength();
			});
			screen.AddSlider("Y", -1, 1, wind.Strength.y, delegate(float value) {
				wind.Strength.y = value;
				wind.ResetStrength();
			});
			screen.AddSlider("Z", -1, 1, wind.Strength.z, delegate(float value) {
				wind.Strength.z = value;
				wind.ResetStrength();
			});
			screen.AddSlider("W", -1, 1, wind.Strength.w, delegate(float value) {
				wind.Strength.w = value;
				wind.ResetStrength();
			});
		}
		
		parameters.Displayer.PushScreen(screen);
	}
	
	private void ShowFishBucketControls(DesignConsoleButtonControl.ButtonClickParameters parameters) {
		DesignConsoleScreen screen = new DesignConsoleScreen("Fish Bucket");
		
		// Needs at least one fish in the location, because the first fish is the default
		// selection.
		string[] fishInLocation = Game.Location.GetFishInLocation().ToArray();
		// Holds the current selections until the catch button is pressed: [0] fish ID, [1] size
		// level, [2] scale. The defaults are the first fish, Medium and 0.5.
		object[] toAddData = new object[] {
			fishInLocation[0],
			FishSize.Level.Medium,
			0.5f
		};
		
		screen.AddSelectionGrid("ID", 0, fishInLocation, delegate(int value) {
			toAddData[0] = fishInLocation[value];
		});
		screen.AddEnumSelectionGrid("Size", FishSize.Level.Medium, delegate(FishSize.Level value) {
			toAddData[1] = value;
		});
		screen.AddSlider("Scale", 0, 1, 0.5f, delegate(float value) {
			toAddData[2] = value;
		});

		screen.AddButton("Catch This Fish Now", delegate(DesignConsoleButtonControl.ButtonClickParameters subParameters) {
			subParameters.Displayer.CloseConsole();

			FishEntry entry = new FishEntry(TackleBox.Instance.Fish.Get((string)toAddData[0]), new FishSize((FishSize.Level)(int)toAddData[1], (float)toAddData[2]));
			// Launch the fish.
			GameObject newFish = GameObject.Instantiate(entry.ReferenceFish.Prefab) as GameObject;
			// Builds a caught fish by hand. It sets the entry, stops swimming with the mouth blend
			// shape at 100, and hooks the line to the lure attachment. It then hangs the fish 0.5
			// below the rod tip before switching to the caught phase.
			WaterTransition.enabled = true;
			newFish.SendMessage("SetFishEntry", entry);
			
			// Don't wiggle yet.
			FishSwimBehavior fish = newFish.GetComponent<FishSwimBehavior>();
			fish.Mouth.SetBlendShapeWeight(0, 100);
			fish.enabled = false;
			
			FishingLine.AttatchedTo = newFish.GetComponent<FishFightBehavior>().LureAttatch;
			FishingLine.Caught(Fisherman.DisplayFishPosition.position);
			
			newFish.GetComponentInChildren<Renderer>().useLightProbes = false;
			// Two rotators with different frequencies (0.5 and 0.7) and magnitudes (20 and 30) are
			// both added.
			RotateFishOnLine rotator = newFish.AddComponent<RotateFishOnLine>();
			rotator.Frequency = 0.5f;
			rotator.Magnitude = 20;
			rotator = newFish.AddComponent<RotateFishOnLine>();
			rotator.Frequency = 0.7f;
			rotator.Magnitude = 30;
			
			newFish.transform.parent = LakeCastArea.PopulationArea.transform;
			newFish.transform.position = Fisherman.Rod.Nub.position + Vector3.down * 0.5f;
			newFish.transform.rotation = Quaternion.Euler(270, 270, 0);
			
			Input.SwitchToPhase<FishCaughtPhase>(true).SetFish(newFish);
		});
		
		parameters.Displayer.PushScreen(screen);
	}
	
	/// <summary>
	/// Hiding detaches the ambient weather sounds and showing restores them. The loadout panel
	/// follows visibility only in the equipment phase, and the 2D camera is toggled along with the
	/// content.
	/// </summary>
	public override void SetSceneContentVisible(bool visible) {
		if (visible) {
			ReplaceSounds();
			SoundManager.PlaySound(SoundEffect.CloseTackleBox);
			GameplayContent.SetActive(true);
			if (Input.CurrentPhase is ChooseEquipmentPhase) {
				Loadout.gameObject.SetActive(true);
			}
			Camera2D.gameObject.SetActive(true);
		} else {
			DisplaceSounds();
			SoundManager.PlaySound(SoundEffect.OpenTackleBox);
			GameplayContent.SetActive(false);
			if (Input.CurrentPhase is ChooseEquipmentPhase) {
				Loadout.gameObject.SetActive(false);
			}
			Camera2D.gameObject.SetActive(false);
		}
	}
	
	private void DisplaceSounds() {
		// Restores any earlier displacement first, so a second hide does not overwrite the
		// recorded parents. Only non-null AmbientSounds of the enabled weather settings are
		// detached to the scene root, which keeps them outside GameplayContent when it is
		// deactivated.
		ReplaceSounds();
		
		if (Weather) {
			DisplacedSounds = Weather.GetEnabledSettings(Game.Weather).Select(p => p.AmbientSounds).Where(go => go).ToList();
			FormerDisplacedSoundsParents = DisplacedSounds.Select(go => go.transform.parent).ToList();
			foreach (GameObject displaced in DisplacedSounds) {
				displaced.transform.SetParent(null, false);
			}
		}
	}
	
	private void ReplaceSounds() {
		// Restores parents only when both lists exist and have the same length. Setting them to
		// null marks that nothing is displaced.
		if (DisplacedSounds != null && FormerDisplacedSoundsParents != null && DisplacedSounds.Count == FormerDisplacedSoundsParents.Count) {
			for (int i = 0; i < DisplacedSounds.Count; i++) {
				DisplacedSounds[i].transform.SetParent(FormerDisplacedSoundsParents[i], false);
			}
			DisplacedSounds = null;
			FormerDisplacedSoundsParents = null;
		}
	}
	
	public void LiveWellButtonPressed() {
		Overlay.ActiveOverlay.LoadOverlay("LiveWell", "LiveWellSceneLoaded", null, null);
	}
	
	public void StartHotspotTutorial() {
		// No duplicate tutorials, please!
		if (Tutorials.GetComponentInChildren<ForceHotspotTutorial>() == null) {
			// The duplicate check looks for a ForceHotspotTutorial under Tutorials. The loaded
			// instance is parented there with its local transform kept.
			PrefabLoader.Load("RescueHotspotTutorial", (GameObject t) => {
				GameObject instance = (GameObject)Instantiate(t);
				instance.transform.SetParent(Tutorials.transform, false);
			}, false);
		}
	}
	
	public override MusicSituation MusicSituation {
		get { return global::MusicSituation.Fishing; }
	}
}
