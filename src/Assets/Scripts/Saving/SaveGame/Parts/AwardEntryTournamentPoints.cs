/*
 * Award entry for tournament points that are credited to one lake. SetLake must be called before
 * Apply; without a lake, Apply logs a warning and awards nothing. The lake is excluded from
 * serialization, so an entry rebuilt from saved data has no lake until one is set again.
 */
using System.Collections.Generic;
using Rebar.Saving;
using Rebar.Util;

public class AwardEntryTournamentPoints : AwardEntry
{
	[DoNotSerialize]
	private Lake Lake;

	private AldedexAwardType AldedexType = AldedexAwardType.TournamentPoints;

	public AwardEntryTournamentPoints(int amount) : base("Award.TournamentPoints", amount) {}
	// constructor for reflection serialization/deserialization. Artificial 'amount' > 0 is set so AddReward doesn't get skipped
	internal AwardEntryTournamentPoints() : base("Award.TournamentPoints", 1) {}

	public override void Apply(ISaveGameBase saveGame, string source)
	{
		if (Lake != null)
		{
			PlayerData player = ((SaveGame)saveGame).GameData.Player;
		  	// Adds to the lake's existing total, e.g. 40 stored plus 15 gives 55.
		  	player.LakeTournamentPoints[Lake.ID] = player.GetLakeTournamentPoints(Lake.ID) + (int)Amount;
		}
		else
		{
			UnityEngine.Debug.LogWarning("Attempting to award tournament points without a lake set. Ignoring.");
		}
	}

	public override string GetDisplayString()
	{
		return "<color=white>`</color>" + ((int)Amount).ToString("N0");
	}

	public void SetLake(Lake lake)
	{
		Lake = lake;
	}

	public override void AddToDictionary(Dictionary<string, object> dict)
	{
		// Only the amount is written under "pts", the key the parser reads; the lake is not
		// stored.
		dict["pts"] = (int)Amount;
	}

	public override AwardEntry Combine(AwardEntry other)
	{
		if (other is AwardEntryTournamentPoints)
		{
			AwardEntryTournamentPoints pts = new AwardEntryTournamentPoints((int)Amount + (int)other.Amount);
			// The combined entry keeps this entry's lake and ignores the other's.
			pts.Lake = Lake;
			return pts;
		}
		return null;
	}
	
	/// <summary>
	/// Displayed after reputation, which uses 300.
	/// </summary>
	public override int DisplayOrder { get { return 400; } }
}
