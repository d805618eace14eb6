/*
 * Edits the player section of a save game through text fields, sliders, enum grids and a button
 * that sets both level-up award markers to the current level. Picking a skin colour schedules a
 * coroutine that rebuilds the shirt texture from a skin texture and the icons of owned
 * sponsorships. Each GUI pass also draws a level-progress slider derived from the Raputation
 * total, which writes back through the save's Raputation object.
 */
using System.Collections;
using System.Linq;
using Rebar.Util;
using Rebar.Util.DesignConsole;
using UnityEngine;

public class DesignConsoleBrowsePlayerDataScreen : DesignConsoleScreen
{
	private PlayerData player;
	private SaveGame SaveGame;

	public DesignConsoleBrowsePlayerDataScreen(SaveGame saveGame) : base("Player Data")
	{
		this.SaveGame = saveGame;
		player = saveGame.GameData.Player;

		AddTextField("Player Name", player.PlayerName, (string value) => player.PlayerName = value);
		// The slider reports a float, which is truncated to int and wrapped in SecureValue before
		// it is stored.
		AddIntSlider("Name Change Count", 0, 12, (int)saveGame.GameData.Player.RenameCount,
			(float value) => saveGame.GameData.Player.RenameCount = (SecureValue)(int)value);
		AddEnumSelectionGrid<PlayerData.PlayerCharacterType>("Character", player.Character, SetCharacter, 3);
		AddEnumSelectionGrid<PlayerData.PlayerSkinColor>("Skin Color", player.SkinColor, SetSkinColor, 3);
		AddIntSlider("Consecutive Days Played", 1, 30, saveGame.GameData.Schedule.ConsecutiveDays,
			(float value) => saveGame.GameData.Schedule.ConsecutiveDays = (int)value);
		AddButton("Reset currency awards to current level", () =>
		{
			saveGame.GameData.Player.LastLevelUpAwarded = saveGame.GameData.Player.LastLevelUpDisplayed = (SecureValue)saveGame.GameData.Player.Level;
		});
		// Level changes go through SetLevel rather than writing player.Level directly.
		AddIntSlider("Level", 0, 100, player.Level, (float value) => saveGame.Raputation.SetLevel((int)value));
	}

	private void SetSkinColor(PlayerData.PlayerSkinColor color)
	{
		player.SkinColor = color;
		// The texture rebuild runs later through ThreadingUtil with zero delay, not inside the
		// selection callback.
		ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(UpdateSkinColor()), 0f);
	}

	private void SetCharacter(PlayerData.PlayerCharacterType character)
	{
		player.Character = character;
	}

	private IEnumerator UpdateSkinColor()
	{
		ShirtTextureCreator creator = UnityEngine.Object.FindObjectOfType<ShirtTextureCreator>();
		if (creator == null)
		{
			yield break;
		}
		creator.Reset();

		string characterName;
		if (player.Character == PlayerData.PlayerCharacterType.HumanFemale)
		{
			characterName = "FishingGal";
		}
		else
		{
			characterName = "FishingGuy";
		}

		Texture skinTexture = null;
		PlayerData.PlayerSkinColor color = player.SkinColor;
		// Colour value 0 loads no texture, so skinTexture stays null. Other values load a texture
		// named from the character and the colour number: for example, FishingGal with colour 2
		// gives FishingGalSkin2.
		if (color != 0)
		{
			string skinTextureName = characterName + "Skin" + ((int)color).ToString();
			yield return PrefabLoader.LoadCoroutine<Texture2D>(skinTextureName, (Texture2D result) => skinTexture = result, true);
		}

		Texture shirtTexture = null;
		// Only sponsorships whose ID the save's inventory owns contribute icons to the shirt.
		Sponsorship[] sponsorships = TackleBox.Instance.Inventory.GetItems<Sponsorship>()
			.Where(e => this.SaveGame.Inventory.OwnAny(e.ID))
			.ToArray();
		creator.CreateTexture(shirtTexture, skinTexture, sponsorships.Select(e => e.Icon).ToArray());
	}

	private IEnumerator UpdateCharacter()
	{
		LakeController lake = UnityEngine.Object.FindObjectOfType<LakeController>();
		if (lake == null)
		{
			yield break;
		}

		string characterName;
		if (player.Character == PlayerData.PlayerCharacterType.HumanFemale)
		{
			characterName = "FishingGal";
		}
		else
		{
			characterName = "FishingGuy";
		}

		// Keeps the old fisherman so that its rod, position, rotation, parent and sibling index
		// can be carried over to the new instance before the old object is destroyed.
		Fisherman oldFisherman = lake.Fisherman;
		yield return PrefabLoader.LoadCoroutine<Fisherman>(characterName, (Fisherman result) => lake.Fisherman = UnityEngine.Object.Instantiate(result), true);
		yield return UpdateSkinColor();

		lake.Fisherman.Character.SetPropertyBlock(UnityEngine.Object.FindObjectOfType<ShirtTextureCreator>().RenderedTextureReference);
		lake.Fisherman.Rod = oldFisherman.Rod;
		lake.FishingLine.Rod = lake.Fisherman.Rod.Nub;
		lake.Fisherman.transform.position = oldFisherman.transform.position;
		lake.Fisherman.transform.rotation = oldFisherman.transform.rotation;
		lake.Fisherman.transform.SetParent(oldFisherman.transform.parent);
		lake.Fisherman.transform.SetSiblingIndex(oldFisherman.transform.GetSiblingIndex());
		UnityEngine.Object.Destroy(oldFisherman.gameObject);
	}

	public override void OnGUI(DesignConsoleDisplayer displayer)
	{
		base.OnGUI(displayer);
		int level = player.Level;
		int levelStart = RaputationCalculator.TotalRaputationForLevel(level);
		int nextLevelStart = RaputationCalculator.TotalRaputationForLevel(level + 1);
		// Progress is the Raputation earned inside the current level. For example, if level 3
		// starts at 300 and level 4 at 500, Raputation 350 gives progress 50 on a 0 to 199 slider,
		// and moving the slider to 120 stores 420.
		float progress = (int)player.Raputation - levelStart;
		if (DesignConsoleSliderControl.DisplayOnce("Level Progress", 0f, nextLevelStart - levelStart - 1, ref progress, DesignConsoleSliderControl.IntDisplayer))
		{
			this.SaveGame.Raputation.SetRaputation(levelStart + (int)progress);
		}
	}
}
