/*
 * Award entry that tops an item up to Amount rather than adding Amount. The quantity given is
 * Amount minus what the save already holds, and transactions receive a plain inventory entry for
 * that difference.
 */
using System.Collections.Generic;
using Rebar.Saving;
using Rebar.Util;

public class AwardEntryDurability : AwardEntryInventory
{
    private AldedexAwardType AldedexType = AldedexAwardType.Durability;

    internal AwardEntryDurability() { }
    public AwardEntryDurability(string inventoryItem, int amount) : base(inventoryItem, amount) { }

    public override void Apply(Rebar.Saving.ISaveGameBase saveGame, string source)
    {
        saveGame.Inventory.AwardInGame(ItemID, GetQuantity(saveGame));
    }

    public override Rebar.Saving.AwardEntry GetEntryForTransaction(Rebar.Saving.ISaveGameBase saveGame)
    {
        return new AwardEntryInventory(ItemID, this.GetQuantity(saveGame));
    }

    public override void AddToDictionary(Dictionary<string, object> dict)
    {
        List<object> list = dict.GetList("dur");
        if (list == null)
        {
            dict["dur"] = list = new List<object>();
        }

        // A single unit is written as the bare item ID. Larger amounts are written as a dictionary
        // with id and amt, and either form is appended to the dur list.
        if (Amount == 1)
        {
            list.Add(ItemID);
        }
        else
        {
            list.Add(new Dictionary<string, object>
            {
                { "id", ItemID },
                { "amt", (int)Amount }
            });
        }
    }

    private int GetQuantity(Rebar.Saving.ISaveGameBase saveGame)
    {
        // For example, Amount 5 with 3 owned gives 2. Owning 5 or more gives zero or less, so
        // IsValid returns false.
        return Amount - saveGame.Inventory[ItemID];
    }

    public override bool IsValid(Rebar.Saving.ISaveGameBase saveGame)
    {
        return GetQuantity(saveGame) > 0;
    }
}
