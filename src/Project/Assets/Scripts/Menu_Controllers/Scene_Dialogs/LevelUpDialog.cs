/*
 * Shows a level-up dialog listing the lake locations and store items unlocked between two levels,
 * plus the award for reaching the level. DisplayIfNecessary queues it when the saved level has
 * passed the last one shown, and records the new level at once so each gain is queued only once.
 * DisplayNextLevelInfo puts a preview of the next level at the front of the queue. Both pass a
 * callback that initializes the spawned prefab and plays the level-up sound.
 */
using Rebar;
using Rebar.Saving;
using Rebar.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LevelUpDialog : Dialog
{
	public Image Border;

	public Text Level;

	public Text LevelTitle;

	public GameObject UnlockedLocationsContainer;

	public GameObject UnlockedShopContainer;

	public GameObject PayoutContainer;

	public Text Payouts;

	public Color[] BorderLevelColors;

	public static void DisplayIfNecessary(SaveGame saveGame)
	{
		int level = saveGame.GameData.Player.Level;
		int lastLevel = (int)saveGame.GameData.Player.LastLevelUpDisplayed;
		if (lastLevel < level)
		{
			// Gaps of more than two levels are cut to one: with last shown 3 and level 7, 3 < 5
			// holds, so only unlocks from level 6 to 7 are listed.
			if (lastLevel < level - 2)
			{
				lastLevel = level - 1;
			}
			saveGame.GameData.Player.LastLevelUpDisplayed = level;
			MessageQueue.GameMessages.QueueMessage(new PrefabDialogMessage("LevelUpDialog", delegate(GameObject go)
			{
				go.GetComponent<LevelUpDialog>().Initialize(lastLevel, level, saveGame, activelyLevelingUp: true);
				SoundManager.PlaySound(SoundEffect.LevelUp);
			}));
		}
	}

	public static void DisplayNextLevelInfo(SaveGame saveGame)
	{
		int level = saveGame.GameData.Player.Level;
		MessageQueue.GameMessages.InsertMessage(0, new PrefabDialogMessage("LevelUpDialog", delegate(GameObject go)
		{
			go.GetComponent<LevelUpDialog>().Initialize(level, level + 1, saveGame, activelyLevelingUp: false);
			SoundManager.PlaySound(SoundEffect.LevelUp);
		}));
	}

	public void Initialize(int oldLevel, int level, SaveGame saveGame, bool activelyLevelingUp)
	{
		if (activelyLevelingUp)
		{
			Title.text = "Welcome To";
		}
		else
		{
			Title.text = "Next Level: ~" + saveGame.GameData.Player.Raputation + "/" + RaputationCalculator.TotalRaputationForLevel(level);
		}
		Level.text = "Level " + level;
		LevelTitle.text = RaputationCalculator.TitleForLevel(level) + " - " + RaputationCalculator.RankForLevel(level);
		TackleBox tackleBox = TackleBox.Instance;
		IEnumerable<LakeLocation> unlockedBetweenLevels = TackleBox.Instance.LakeLocations.GetUnlockedBetweenLevels(oldLevel, level);
		SetupUnlockedItems(UnlockedLocationsContainer, unlockedBetweenLevels);
		// An item counts when its unlock level lies in (oldLevel, level], so items unlocked
		// exactly at oldLevel are left out.
		IEnumerable<Rebar.Config.StoreItem> items = tackleBox.Store.Where(delegate(Rebar.Config.StoreItem item)
		{
			int unlockLevel = tackleBox.GetIntValue(item.UnlockedVariable);
			return unlockLevel > oldLevel && unlockLevel <= level;
		});
		SetupUnlockedItems(UnlockedShopContainer, items, delegate(Rebar.Config.StoreItem item, Image image)
		{
			tackleBox.Inventory.Get(item.PrimaryInventoryItem).LoadIcon(image);
		});
		AwardData awardForLevelingUp = saveGame.Raputation.GetAwardForLevelingUp(oldLevel, level);
		if (awardForLevelingUp.Count > 0)
		{
			Payouts.text = awardForLevelingUp.GetList(" ");
			PayoutContainer.SetActive(value: true);
		}
		else
		{
			PayoutContainer.SetActive(value: false);
		}
		if (level > 0)
		{
			// Colors cycle every five levels: level 7 uses index (7-1)%5 = 1. Level 0 or below
			// keeps the current color. BorderLevelColors needs at least five entries.
			Border.color = BorderLevelColors[(level - 1) % 5];
		}
	}

	private static void SetupUnlockedItems<T>(GameObject container, IEnumerable<T> items, Action<T, Image> imageSetter = null) where T : Rebar.Config.Item
	{
		bool hasItems = false;
		foreach (T item in items)
		{
			// Child 1 of the container is the template row: the first item fills it and each later
			// item fills a clone of it.
			Transform transform = container.transform.GetChild(1);
			if (hasItems)
			{
				transform = UnityEngine.Object.Instantiate(transform);
				transform.SetParent(container.transform, worldPositionStays: false);
			}
			(from text in (from component in transform.GetComponentsInChildren<Text>()
					select component).AsEnumerable()
				select text).Last().text = item.Name;
			if (imageSetter != null)
			{
				imageSetter(item, transform.GetComponentInChildren<Image>());
			}
			hasItems = true;
		}
		container.SetActive(hasItems);
	}
}
