using System;
using UnityEngine;
using System.Collections.Generic;
using Rebar;
using Rebar.Config;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using Rebar.Ui;
using UnityEngine.UI;

public class LakeMapController : SceneController
{
    /// <summary>
    /// The notification dispatched when the scene finishes loading.
    /// </summary>
    public const string LoadedNotification = "LakeMapSceneLoaded";

    /// <summary>
    /// The key for getting the array of unlocked locations from the userInfo parameter when loading a scene with LoadScene().
    /// This is an array of LakeLocations.
    /// </summary>
    const string UnlockedLocationsKey = "unlockedLocations";

    /// <summary>
    /// The key for getting the lake from the userInfo parameter when loading a scene with LoadScene()
    /// </summary>
    const string LakeKey = "lake";

    /// <summary>
    /// The key for getting the game time from the userInfo parameter when loading a scene with LoadScene()
    /// </summary>
    const string ReferenceTimeKey = "time";

    /// <summary>
    /// The key for getting the active tournament from the userInfo parameter when loading a scene with LoadScene()
    /// </summary>
    const string TournamentKey = "tournament";

    /// <summary>
    /// The key for getting the game the player was returned to the lake map scene for from the userInfo parameter when loading a scene with LoadScene()
    /// </summary>
    const string InProgressTournamentGameKey = "game";

    /// <summary>
    /// The key for getting the location the player was returned to the lake map scene for from the userInfo parameter when loading a scene with LoadScene()
    /// </summary>
    const string SelectedLocationKey = "lastLocation";

    /// <summary>
    /// Gets the lake that is represented by this lake map.
    /// </summary>
    public Lake Lake { get; private set; }

    private DateTime ReferenceTime;
    private LakeLocation SelectedLocation;
    private WeatherType CurrentWeather;
    private WaterConditionType CurrentWaterConditions;
    private LakeLocation[] UnlockedLocations;
    private LakeLocation DefaultLocation;
    
    public Transform[] Spots; //spots on the map where the buttons will appear.
    public RawImage[] Screenshots; //screenshot images

    private Button[] Buttons; //the instantiated buttons
    public Button NewButton; //prefab for new location button
    public Button AvailableButton; //prefab for available location button
    public Button LockedButton; //prefab for locked location button
    public LakeMapInfoPanel Info; //info panel
    public TournamentProgressController TournamentProgress;
    public AldedexTournament ActiveTournament { get; private set; }
    public TournamentGame InProgressTournamentGame;

    void Start()
    {
        var download = LakeDownloadManager.EnsureLakeReady(Lake, LakeDownloadAllowance.WifiOnly);
        if (download != null && download.Status == LakeDownloadStatus.NotDownloading) {
            Info.DownloadRequired = true;
        }

        UpdateButtonStates();

        if (InProgressTournamentGame != null) {
            var fish = InProgressTournamentGame.FishBucket.LastFish;
            if (fish != null) {
                TournamentProgress.SetFishCaught(fish);
            }

            if (InProgressTournamentGame.Tournament.State != TournamentState.Active) {
                ShowTournamentProgress();
            }
        }
    }


    #region SceneController overrides

    /// <summary>
    /// Gets the name of the notification dispatched when the scene finishes loading.
    /// </summary>
    protected override string NotificationName {
        get { return LoadedNotification; }
    }

    /// <summary>
    /// Builds the userInfo dictionary with the given values. For an explanation of userInfo, 
    /// @see SceneController
    /// </summary>
    public static Dictionary<string, object> Settings(Lake lake = null, LakeLocation[] unlockedLocations = null, 
        DateTime referenceTime = default(DateTime), AldedexTournament tournament = null, 
        TournamentGame inProgressTournamentGame = null, LakeLocation defaultLocation = null)
    {
        var settings = new Dictionary<string, object>();
        settings.Add(UnlockedLocationsKey, unlockedLocations);
        settings.Add(LakeKey, lake);
        settings.Add(TournamentKey, tournament);
        settings.Add(ReferenceTimeKey, referenceTime);
        settings.Add(InProgressTournamentGameKey, inProgressTournamentGame);
        settings.Add(SelectedLocationKey, defaultLocation);
        return settings;
    }

    /// <summary>
    /// Loads the scene with the given parameters. For an explanation of userInfo, 
    /// @see SceneController.
    /// </summary>
    public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
    {
        base.LoadScene(game, userInfo);

        //get the lake we want to load from the map using the key.
        UnlockedLocations = userInfo.Get<LakeLocation[], string, object>(UnlockedLocationsKey, null);
		Lake = userInfo.Get<Lake, string, object>(LakeKey, null);
        ActiveTournament = userInfo.Get<AldedexTournament, string, object>(TournamentKey, null);
        ReferenceTime = userInfo.GetValueType<DateTime>(ReferenceTimeKey);
        InProgressTournamentGame = userInfo.Get<TournamentGame, string, object>(InProgressTournamentGameKey, null);
        DefaultLocation = userInfo.Get<LakeLocation, string, object>(SelectedLocationKey, null);

        if (Lake == null) {
            foreach (var l in TackleBox.Instance.Lakes) {
                if (l.MapScene == Application.loadedLevelName) {
                    Lake = l;
                    break;
                }
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();

        if (Lake == null) {
            LoadScene(SaveGame, null);
        }
    }

    public void GoBack()
    {
        if (InProgressTournamentGame != null) {
            ToggleTournamentProgress();
        } else {
            GotoScene("GlobeMap", "GlobeMapSceneLoaded", GlobeMapController.Settings(Lake, null, false));
        }
    }

    public override void EscapePressed()
    {
        GoBack();
    }

    private void ShowTournamentProgress()
    {
        TournamentProgress.gameObject.SetActive(true);
    }

    private void ToggleTournamentProgress()
    {
        TournamentProgress.gameObject.SetActive(!TournamentProgress.gameObject.activeSelf);
    }

    #endregion


    #region Private Methods

    /// <summary>
    /// Updates all the buttons based on the state in the save file and any configuration from the server.
    /// </summary>
    private void UpdateButtonStates()
    {
        var locs = Lake.GetLocations();
        var count = Mathf.Min(Spots.Length, locs.Count);
        var defaultLoc = 0;
        Buttons = new Button[count];
        int i = 0;
        List<int> unlockedIndexes = new List<int>();
        for (; i < count; ++i) {
            var locStatus = SaveGame.Lakes.GetLocationStatus(locs[i]);
            Button button = null;
            switch (locStatus) {
                case LakeData.LocationStatus.New:
                    button = Instantiate(NewButton);
                    break;
                case LakeData.LocationStatus.Available:
                    button = Instantiate(AvailableButton);
                    break;
                case LakeData.LocationStatus.Locked:
                    button = Instantiate(LockedButton);
                    button.GetComponentInChildren<Text>().text = "LVL " + locs[i].UnlockLevel;
                    break;
            }

            Buttons[i] = button;

            int myIdx = i;
            Spots[i].GetComponent<RawImage>().enabled = false;
            button.onClick.AddListener(() => ClickedSpot(myIdx));
            button.transform.SetParent(Spots[i], false);

            if (UnlockedLocations != null && Array.IndexOf(UnlockedLocations, locs[i]) >= 0) {
                unlockedIndexes.Add(i);
            }

            if (DefaultLocation == locs[i]) {
                defaultLoc = i;
            }
        }

        ClickedSpot(defaultLoc);

        if (unlockedIndexes.Count > 0) {
        	#if r2_beta
            var message = locs.Count > 1 ?
				string.Format("{0} additional fishing spots are being tested", unlockedIndexes.Count) :
				"An additional fishing spot is being tested";
            Dialog.ShowAlert(message);
			#endif
        }
    }

    private Game CreateGame(LakeLocation location)
    {
        if (ActiveTournament == null) {
            return new SoloGame(SaveGame, Lake, location, ReferenceTime);
        }
        if (InProgressTournamentGame != null) {
            InProgressTournamentGame.PrepareForNewOutingTo(location);
            return InProgressTournamentGame;
        }

        return new TournamentGame(SaveGame, Lake, location, ReferenceTime, ActiveTournament);
    }

    /// <summary>
    /// Shows the fancy button animation and loads new location screenshot
    /// </summary>
    private void ClickedSpot(int index)
    {
        for (int i = 0; i < Buttons.Length; i++) {
            var animator = Buttons[i].GetComponent<Animator>();
            animator.SetBool("Active", i == index);
            if (i != index) {
                animator.SetTrigger("Normal");
            }
        }

        var locationId = Lake.LocationIDs[index];
        SelectedLocation =  TackleBox.Instance.LakeLocations.Get(locationId) ?? LakeLocation.DefaultLocation;

        Info.Initialize(this, SelectedLocation);

        for (int i = 0; i < Screenshots.Length; ++i) {
            var opacity = i != index ? 0 : 0.5f;
            if (Screenshots[i].color.a != opacity) {
                Screenshots[i].GetActionRunner().RemoveAllActions();
                Screenshots[i].GetActionRunner().AddAction(new FadeAction(Screenshots[i], 0.25f, opacity));
            }
        }
    }

    /// <summary>
    /// Just loads the scene of the game mode the player has selected.
    /// </summary>
    public void GoToLocation()
    {
        var game = CreateGame(SelectedLocation);
        if (ActiveTournament != null && InProgressTournamentGame == null) {
            SaveGame.GameData.TeamPlay.StartTournamentGame(ActiveTournament.TournamentID);
        }
        DownloadingSceneController.StartGameAfterDownload(game, LakeDownloadAllowance.Always);
    }

    public override void SetSceneContentVisible(bool visible)
    {
        gameObject.SetActive(visible);
    }

    #endregion

    #region TickerMessageSource

    public override ITickerMessageSource GetTickerMessages()
    {
        if (GameServices.IsLoggedIn()) {
            var weights = new float[] {
                8, // Great catches on this lake
                4, // Great catches overall
                2, // Lake or general hint
            };
            var sources = new ITickerMessageSource[]
            {
                new LakeGreatCatchesTickerMessageSource(Lake, true),
                new LakeGreatCatchesTickerMessageSource(Lake, false),
                new HintTickerMessageSource(Lake)
            };
            return new WeightedRandomTickerMessageSource(weights, sources);
        }

        var fallbackWeights = new float[] {
            1, // Login hint
            9, // Lake or general hint
        };
        var fallbackSources = new ITickerMessageSource[]
        {
            new LoginForScoresTickerMessageSource(),
            new HintTickerMessageSource(Lake)
        };
        return new WeightedRandomTickerMessageSource(fallbackWeights, fallbackSources);
    }

    #endregion

    public override MusicSituation MusicSituation {
        get { return global::MusicSituation.LakeMap; }
    }
}
