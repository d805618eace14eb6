/*
 * Collects a new player's name, character and skin color into temporary fields of the save game's
 * player data, and commits them when No is pressed. Initialize must run first, since every handler
 * reads the stored save game. Yes goes straight to the callback without applying anything.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartDialog : Dialog
{
	public const int NameLengthLimit = 15;

	public Toggle[] CharacterToggles;

	public InputField PlayerInputText;

	private SaveGame SaveGame;

	public GameObject CharacterCreationSection;

	public Text NoButtonText;

	public void Initialize(SaveGame saveGame, DialogDismissedCallback callback)
	{
		SaveGame = saveGame;
		base.Callback = callback;
	}

	public void SetPlayerName(string newName)
	{
		// A rejected name is cleared from both the input field and the temporary name, and the HUD
		// shows that same value.
		if (!SwearFilter.CheckIfAllowed(newName))
		{
			newName = string.Empty;
			PlayerInputText.text = newName;
			MessageQueue.SystemMessages.QueueAlert("Please try again", "Invalid Name");
		}
		Overlay.ActiveOverlay.HUD.PlayerName.text = (SaveGame.GameData.Player.TemporaryPlayerName = newName);
	}

	public void SetCharacter(int character)
	{
		SaveGame.GameData.Player.TemporaryCharacter = (PlayerData.PlayerCharacterType)character;
	}

	public void SetSkinColor(int color)
	{
		SaveGame.GameData.Player.TemporarySkinColor = (PlayerData.PlayerSkinColor)color;
	}

	public override void No()
	{
		// An empty name blocks closing, and dismissing the alert puts focus back on the input
		// field.
		if (string.IsNullOrEmpty(PlayerInputText.text))
		{
			MessageQueue.GameMessages.QueueAlert("You must provide a name or log in to Facebook to continue.", string.Empty, delegate
			{
				PlayerInputText.Select();
			});
			return;
		}
		// Unset choices fall back to defaults before ApplyTemporaryData commits them.
		if (SaveGame.GameData.Player.TemporaryCharacter == PlayerData.PlayerCharacterType.Undefined)
		{
			SaveGame.GameData.Player.TemporaryCharacter = PlayerData.PlayerCharacterType.HumanMale;
		}
		if (SaveGame.GameData.Player.TemporarySkinColor == PlayerData.PlayerSkinColor.Undefined)
		{
			SaveGame.GameData.Player.TemporarySkinColor = PlayerData.PlayerSkinColor.White;
		}
		SaveGame.GameData.Player.ApplyTemporaryData();
		if (base.Callback != null)
		{
			base.Callback(this, DialogResult.No);
		}
	}

	public override void Yes()
	{
		if (base.Callback != null)
		{
			base.Callback(this, DialogResult.Yes);
		}
	}
}
