/*
 * Binds the settings dialog's controls to the save game's preferences, writing each change back as
 * it happens. Unit choice is also saved on dismiss. The dialog destroys itself when save data
 * reloads or a conflict screen appears, and refreshes the Facebook buttons when sign-in state
 * changes.
 */
using System;
using Rebar;
using Rebar.Identity;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class SettingsDialog : StaticDialog
{
	public Toggle MetricImperialUnits;

	public GameObject GoogleButton;

	public GameObject FacebookConnectButton;

	public GameObject FacebookLogoutButton;

	public Toggle Vibration;

	/// <summary>
	/// True while Initialize assigns slider values. Those assignments fire the sliders' change
	/// callbacks, and UpdateVolumes must not apply them again.
	/// </summary>
	private bool settingVolumes;

	public Slider SoundVolume;

	public Slider MusicVolume;

	public Slider BackgroundVolume;

	private SaveGame SaveGame;

	public void Initialize(SaveGame saveGame)
	{
		SaveGame = saveGame;
		MetricImperialUnits.isOn = SaveGame.PreferencesData.ImperialUnits;
		// The Google button appears only on Android with an active game-services login.
		GoogleButton.SetActive(Application.platform == RuntimePlatform.Android && GameServices.IsLoggedIn());
		UpdateFacebookButton(null);
		Vibration.isOn = SaveGame.PreferencesData.VibrationEnabled;
		settingVolumes = true;
		SoundVolume.value = SaveGame.PreferencesData.SoundVolume;
		MusicVolume.value = SaveGame.PreferencesData.MusicVolume;
		BackgroundVolume.value = SaveGame.PreferencesData.BackgroundVolume;
		settingVolumes = false;
	}

	protected override void Start()
	{
		base.Start();
		NotificationCenter defaultCenter = NotificationCenter.DefaultCenter;
		defaultCenter.AddObserver(DestroyMe, "SaveManagerDataWillReload", null);
		defaultCenter.AddObserver(DestroyMe, "SaveManagerConflictSceneWillDisplay", null);
		defaultCenter.AddObserver(UpdateFacebookButton, "IdentityProviderAuthenticationChangedNotification", null);
	}

	private void OnDestroy()
	{
		// Drops every registration made in Start, so no notification reaches a destroyed dialog.
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	private void DestroyMe(Notification note)
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public override void Dismiss()
	{
		SaveGame.PreferencesData.ImperialUnits = MetricImperialUnits.isOn;
		base.Dismiss();
	}

	public void GoogleLoginLogout()
	{
		GameServices.LogOut();
		GoogleButton.SetActive(value: false);
	}

	public void FacebookLoginLogout()
	{
		FacebookSigninDialogManager.DisplayFacebookDialog(SaveGame, FacebookSigninFlowType.Abbreviated, MessageQueue.GameMessages);
	}

	public void SetImperial(bool value)
	{
		SaveGame.PreferencesData.ImperialUnits = value;
	}

	public void SetVibrationEnabled(bool value)
	{
		SaveGame.PreferencesData.VibrationEnabled = value;
		TouchSense.instance.hapticsEnabled = SaveGame.PreferencesData.VibrationEnabled;
		// Plays an effect and vibrates right away as feedback for the newly chosen setting.
		TouchSense.instance.playBuiltinEffect(28);
		SaveGame.Prefs.Vibrate();
	}

	public void UpdateVolumes()
	{
		if (!settingVolumes)
		{
			SaveGame.Prefs.SetVolume(GetVolume(SoundVolume), GetVolume(MusicVolume), GetVolume(BackgroundVolume));
		}
	}

	private static float GetVolume(Slider slider)
	{
		// At the slider's lowest position the value -80 is sent in place of minValue; anywhere
		// else the raw slider value is used.
		return (!(slider.minValue == slider.value)) ? slider.value : (-80f);
	}

	private void UpdateFacebookButton(Notification note)
	{
		// The notification argument is unused, so Initialize can pass null.
		bool signedIn = IdentityProviderFacebook.Instance.AuthenticationState == IdentityProvider.State.Authenticated;
		FacebookLogoutButton.SetActive(signedIn);
		FacebookConnectButton.SetActive(!signedIn);
	}
}
