/*
 * Award entry for reputation. It applies by adding its amount to the save's reputation and is
 * written under "rap". It merges with another reputation entry by summing the two, and is
 * displayed with a white "~" prefix.
 */
using System.Collections.Generic;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;

public class AwardEntryRaputation : AwardEntry
{
	private AldedexAwardType AldedexType;

	public AwardEntryRaputation(int amount) : base("Award.Raputation", amount) {}
	// constructor for reflection serialization/deserialization. Artificial 'amount' > 0 is set so AddReward doesn't get skipped
	internal AwardEntryRaputation() : base("Award.Raputation", 1) {}

	public override void Apply(ISaveGameBase genericSaveGame, string source)
	{
		SaveGame saveGame = genericSaveGame as SaveGame;
		saveGame.Raputation.AwardRaputation((int)Amount);
	}

	public override string GetDisplayString()
	{
		return "<color=white>~</color>" + ((int)Amount).ToString("N0");
	}

	public override void AddToDictionary(Dictionary<string, object> dict)
	{
		// Written under the same "rap" key that the award parser reads back.
		dict["rap"] = (int)Amount;
	}

	public override AwardEntry Combine(AwardEntry other)
	{
		if (other is AwardEntryRaputation)
		{
			// Summing builds a new entry, e.g. 5 and 7 give 12; neither input is changed.
			return new AwardEntryRaputation((int)Amount + (int)other.Amount);
		}
		return null;
	}

	/// <summary>
	/// Position among displayed entries; tournament points use 400.
	/// </summary>
	public override int DisplayOrder { get { return 300; } }

}
