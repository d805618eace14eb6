/*
 * Store bundle that is locked below a player level threshold, and also when its contents hold a
 * percentage currency amount of zero or less.
 */
using Rebar.Config;
using Rebar.Saving;

public class AldedexStoreItemBundle : StoreItemBundle
{
	public AldedexStoreItemBundle(ConfigurationFile config, System.Collections.Generic.Dictionary<string, object> dict, int sortOrder)
		: base(config, dict, sortOrder)
	{
	}

	/// <summary>
	/// A null save counts as unlocked. Otherwise the save must be a SaveGame, or the cast throws.
	/// Example: a level 4 player against a threshold of 5 is locked.
	/// </summary>
	public override bool GetUnlocked(ISaveGameBase baseSaveGame)
	{
		if (baseSaveGame == null)
		{
			return true;
		}
		SaveGame saveGame = (SaveGame)baseSaveGame;
		int level = saveGame.GameData.Player.Level;
		if (level < TackleBox.Instance.GetIntValue(UnlockedVariable, null, 0))
		{
			return false;
		}
		AwardEntryBasicCurrencyPercent awardEntryBasicCurrencyPercent = base.Contents.GetBasicCurrency() as AwardEntryBasicCurrencyPercent;
		if (awardEntryBasicCurrencyPercent != null && awardEntryBasicCurrencyPercent.GetAmount(baseSaveGame) <= 0)
		{
			return false;
		}
		return true;
	}
}
