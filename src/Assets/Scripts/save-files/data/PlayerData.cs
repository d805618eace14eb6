/*
 * Serializable player profile. It holds the name, character and skin colour, each with a temporary
 * counterpart, a Level derived from Raputation, level-up bookkeeping, tournament statistics and
 * per-lake tournament points. ApplyTemporaryData copies the temporary choices over the real ones
 * and skips any that were left unset.
 */
using System;
using System.Collections.Generic;

using Rebar.Saving;
using Rebar.Util;

[Serializable]
public class PlayerData : ReflectionSerializable
{
	public enum PlayerCharacterType
	{
		Undefined = 0,
		/// <summary>
		/// Invalid is an alias of Undefined; both are 0 and cannot be told apart.
		/// </summary>
		Invalid = Undefined,
		HumanMale = 1,
		HumanFemale = 2,
	}

	public enum PlayerSkinColor
	{
		Undefined = 0,
		/// <summary>
		/// Fairest shares the value 0 with Undefined, so a TemporarySkinColor of Fairest counts as
		/// unset in ApplyTemporaryData.
		/// </summary>
		Fairest = Undefined,
		White,
	}

	public string PlayerName;

	public string TemporaryPlayerName;

	public PlayerCharacterType Character;

	public PlayerCharacterType TemporaryCharacter;

	public PlayerSkinColor SkinColor;

	public PlayerSkinColor TemporarySkinColor;

	public SecureValue Raputation = 0;

	public SecureValue LastLevelUpDisplayed = 0;

	public SecureValue LastLevelUpAwarded = 0;

	public SecureValue RenameCount = 0;

	public Dictionary<string, SecureValue> LakeTournamentPoints = new Dictionary<string, SecureValue>();

	public int TournamentsEntered;

	public int TournamentsPlaced;

	public int TournamentsWon;

	public bool UserFunnelFinished;

	public int TotalLeaderboardScoresSubmitted;

	public int Level
	{
		get { return RaputationCalculator.LevelForRaputation(this.Raputation); }
	}

	/// <summary>
	/// With no lake id, sums the points of every lake, giving 0 when there are none. With an id,
	/// returns that lake's points, or 0 when the lake has none. E.g. {a:5, b:7}: null gives 12, "a"
	/// gives 5 and "c" gives 0.
	/// </summary>
	public int GetLakeTournamentPoints(string lakeID = null)
	{
		if (lakeID == null)
		{
			int total = 0;
			foreach (var points in this.LakeTournamentPoints.Values)
				total += points;
			return total;
		}

		SecureValue lakePoints;
		return this.LakeTournamentPoints.TryGetValue(lakeID, out lakePoints) ? (int)lakePoints : 0;
	}

	/// <summary>
	/// Each field is copied independently. An empty name, an Undefined character or an Undefined
	/// skin colour leaves the real value in place, and the temporary fields are not cleared
	/// afterwards.
	/// </summary>
	public void ApplyTemporaryData()
	{
		if (!string.IsNullOrEmpty(this.TemporaryPlayerName))
			this.PlayerName = this.TemporaryPlayerName;
		if (this.TemporaryCharacter != PlayerCharacterType.Undefined)
			this.Character = this.TemporaryCharacter;
		if (this.TemporarySkinColor != PlayerSkinColor.Undefined)
			this.SkinColor = this.TemporarySkinColor;
	}
}
