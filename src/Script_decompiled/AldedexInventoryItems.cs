/*
 * Names the starting tackle IDs and turns inventory config entries into lures, rods, lines, reels
 * and sponsorships by their type string. Each default getter tries its fixed ID, then the first
 * loaded item of that kind, then the class's built-in default.
 */
using System.Collections.Generic;
using System.Linq;
using Rebar;
using Rebar.Config;
using Rebar.Saving;

public static class AldedexInventoryItems
{
	public const string TutorialLureID = "lure_originalfloater";

	public const string DefaultLureID = "lure_originalfloater";

	public const string DefaultRodID = "rod_spinner1";

	public const string DefaultReelID = "reel_spinner1";

	public const string DefaultLineID = "line_promix4";

	public const string UnlockAllID = "unlockall";

	/// <summary>
	/// With no "lure_originalfloater" the first loaded lure is used, and with no lures at all
	/// Lure.DefaultLure; the rod, reel and line getters below follow the same chain.
	/// </summary>
	public static Lure GetDefaultLure(this InventoryItemDatabase self)
	{
		return self.Get<Lure>(DefaultLureID) ?? self.GetItems<Lure>().FirstOrDefault() ?? Lure.DefaultLure;
	}

	public static Rod GetDefaultRod(this InventoryItemDatabase self)
	{
		return self.Get<Rod>(DefaultRodID) ?? self.GetItems<Rod>().FirstOrDefault() ?? Rod.DefaultRod;
	}

	public static Reel GetDefaultReel(this InventoryItemDatabase self)
	{
		return self.Get<Reel>(DefaultReelID) ?? self.GetItems<Reel>().FirstOrDefault() ?? Reel.DefaultReel;
	}

	public static FishingLine GetDefaultLine(this InventoryItemDatabase self)
	{
		return self.Get<FishingLine>(DefaultLineID) ?? self.GetItems<FishingLine>().FirstOrDefault() ?? FishingLine.DefaultLine;
	}

	public static void Setup()
	{
		InventoryItemDatabase.AddItemFactory(delegate(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
		{
			// Any other type string gets null from this factory rather than an item.
			if (type == "lure")
			{
				return new Lure(dict, index);
			}
			if (type == "rod")
			{
				return new Rod(dict, index);
			}
			if (type == "line")
			{
				return new FishingLine(dict, index);
			}
			if (type == "reel")
			{
				return new Reel(dict, index);
			}
			if (type == "sponsorship")
			{
				return new Sponsorship(dict, index);
			}
			return null;
		});
	}

	/// <summary>
	/// Counts sponsorship items in the global inventory for which OwnAny holds on their ID, so each
	/// sponsorship adds one however many copies are owned.
	/// </summary>
	public static int GetSponsorships(this InventoryManager self)
	{
		return TackleBox.Instance.Inventory.GetItems<Sponsorship>().Count((Sponsorship e) => self.OwnAny(e.ID));
	}
}
