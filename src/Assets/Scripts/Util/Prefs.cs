/*
 * Wraps one save game's preferences and drives startup navigation. SetLastLocation records the
 * lake map or solo location the player is in, and GotoFirstScene reads that record on launch. The
 * record is cleared and saved before use, so it is consumed once. A missing lake or location, or
 * an inactive license, falls back to the main menu. Volume setters write the preferences and the
 * SoundManager category volumes together.
 */
using Rebar;
using Rebar.Util;
using Rebar.Identity;

public class Prefs {

	public Prefs(SaveGame game) {
		this.Game = game;
	}

	public PreferencesData Data {
		get { return Game.PreferencesData; } 
	}

	public void SetLastLocation(SceneController controller) {
		// Only tournament-free lake maps with a lake and only solo lake games are recorded. The
		// globe map and main menu clear the record. Any other controller leaves it unchanged.
		if(controller is LakeMapController && ((LakeMapController)controller).ActiveTournament == null) {
			if(((LakeMapController)controller).Lake != null) {
				Game.PreferencesData.LastLocationType = PreferencesData.SceneType.LakeMap;
				Game.PreferencesData.LastLocation = ((LakeMapController)controller).Lake.ID;
			}
		} else if(controller is LakeController && ((LakeController)controller).Game is SoloGame) {
			Game.PreferencesData.LastLocationType = PreferencesData.SceneType.Location;
			Game.PreferencesData.LastLocation = ((LakeController)controller).Game.Location.ID;
		} else if(controller is GlobeMapController || controller is MainMenuController) {
			Game.PreferencesData.LastLocationType = PreferencesData.SceneType.None;
			Game.PreferencesData.LastLocation = null;
			return;
		}
	}

	public void GotoFirstScene() {
		// Until the tutorial lake is finished, an unauthenticated player sees the sign-in dialog
		// first; otherwise the tutorial starts directly.
		if(!Game.Tutorials.TutorialLakeFinished()) {
			if(AldedexSaveManager.Instance.IdentityProvider.AuthenticationState == IdentityProvider.State.NotAuthenticated)
				FacebookSigninDialogManager.DisplayFacebookDialog(Game, FacebookSigninFlowType.BeforeTutorial, MessageQueue.GameMessages);
			else 
				GotoTutorial();
		}
		else {
			// GotoFirstScene is passed as a callback, so a handled launch notification can
			// re-enter this method later.
			if(AldedexLocalNotifications.HandleLaunchNotification(Game, GotoFirstScene))
				return;

			var preferences = this.Data;
			var sceneType = preferences.LastLocationType;
			var lastLocation = preferences.LastLocation;

			if(sceneType != PreferencesData.SceneType.None) {
				preferences.LastLocationType = PreferencesData.SceneType.None;
				preferences.LastLocation = null;
				AldedexSaveManager.Instance.SaveData(false);
			}

			// If either branch returns false, control falls through to MainMenu. The stored
			// location has already been cleared either way.
			switch(sceneType) {
			case PreferencesData.SceneType.LakeMap:
				if(GotoLastLake(lastLocation)) 
					return;
				break;
			case PreferencesData.SceneType.Location:
				if(GotoLastLocation(lastLocation)) 
					return;
				break;
			}

			UnityEngine.Application.LoadLevel("MainMenu");
		}
	}

	private bool GotoLastLake(string lakeID) {
		var lake = TackleBox.Instance.Lakes.Get(lakeID);
		if(lake != null && lake.License.IsActive(Game)) {
			var settings = LakeMapController.Settings(lake, null, GameTime.Now);
			// Settings are queued for the lake map scene before it loads, with no tournament.
			SceneLoadHelper.RunOnLoad("LakeMapSceneLoaded", Game, settings);
			UnityEngine.Application.LoadLevel(lake.MapScene);
			return true;
		}
		return false;
	}

	private bool GotoLastLocation(string locationID) {
		var location = TackleBox.Instance.LakeLocations.Get(locationID);
		// The && chain short-circuits, so GotoGame runs only for a known location whose lake
		// license is active.
		return location != null
			&& location.Lake.License.IsActive(Game)
			&& GotoGame(new SoloGame(Game, location.Lake, location, GameTime.Now));
	}

	public void GotoTutorial() {
		GotoGame(new TutorialGame(Game));
	}

	private bool GotoGame(SoloGame game) {
		return DownloadingSceneController.StartGameAfterDownload(game, LakeDownloadAllowance.Never); 
	}

	public void Vibrate() {
		
	}
	
	public void SetVolume(float soundVolume, float musicVolume, float backgroundVolume) {
		Data.SoundVolume = soundVolume;
		Data.MusicVolume = musicVolume;
		Data.BackgroundVolume = backgroundVolume;

		SoundManager.Volumes[SoundCategory.Ambience] = backgroundVolume;
		// The single sound volume drives both the Gameplay and UI categories.
		SoundManager.Volumes[SoundCategory.Gameplay] = soundVolume;
		SoundManager.Volumes[SoundCategory.UI]       = soundVolume;
		SoundManager.Volumes[SoundCategory.Music]    = musicVolume;
	}

	public void BecomeCurrentGame () {
		// Reapplies the stored volumes to SoundManager when this game becomes current.
		SetVolume(Data.SoundVolume, Data.MusicVolume, Data.BackgroundVolume);
	}

	private readonly SaveGame Game;
}
