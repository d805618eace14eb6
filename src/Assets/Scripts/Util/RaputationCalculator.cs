/*
 * Maps raputation totals to levels, level progress, titles and ranks. A static table holds the
 * cumulative raputation needed for levels 0 through 70. Past level 70, closed formulas replace the
 * table. The last lookup is cached.
 */
using System;

using UnityEngine;

using Rebar.Util;

public static class RaputationCalculator {

	private const int MaxLevel = 70;
	private static readonly int[] LevelBoundaries;

	static RaputationCalculator() {
		LevelBoundaries = new int[MaxLevel + 1];

		LevelBoundaries[0] = 0;

		LevelBoundaries[1] = 5;

		LevelBoundaries[2] = 20;

		FillLevelBoundaries(3, 16, 20);

		FillLevelBoundaries(17, 26, 25);

		FillLevelBoundaries(27, 36, 30);

		FillLevelBoundaries(37, 46, 35);

		FillLevelBoundaries(47, 56, 40);

		FillLevelBoundaries(57, 66, 50);

		FillLevelBoundaries(67, 67, 60);

		FillLevelBoundaries(68, 68, 70);
		
		FillLevelBoundaries(69, 69, 80);
		
		FillLevelBoundaries(70, 70, 90);
	}

	private static void FillLevelBoundaries(int min, int max, int multiplier) {
		for(int i = min; i <= max; ++i) {
			// Each level adds multiplier*(i-1) to the previous total. For example, level 3 = 20 +
			// 20*2 = 60, and level 4 = 60 + 20*3 = 120.
			LevelBoundaries[i] = LevelBoundaries[i - 1] + multiplier * (i - 1);
		}
	}

	/// <summary>
	/// Both start at 0, which is correct because raputation 0 is level 0.
	/// </summary>
	private static int LastRaputationRequest = 0;
	private static int LastRaputationResult = 0;
	
	public static int LevelForRaputation(int rap) {
		if(LastRaputationRequest == rap)
			return LastRaputationResult;
		
		LastRaputationRequest = rap;

		if(rap < LevelBoundaries[0]) {
			LastRaputationResult = 0;
		} else if(rap > LevelBoundaries[MaxLevel]) {
			LastRaputationResult = (((int)Mathf.Sqrt(2 * rap + 279825)) + 5)/10;
		} else {
			// An exact match gives that level. Otherwise ~index is the first larger boundary, so
			// subtracting 1 gives the level reached. For example, 30 in 0,5,20,60 gives ~index 3,
			// which is level 2.
			int index = Array.BinarySearch(LevelBoundaries, rap);
			if(index < 0) {
				LastRaputationResult = ~index - 1;
			} else {
				LastRaputationResult = index;
			}
		}
		
		return LastRaputationResult;
	}



	public static float CurrentLevelProgressForExperience(int rap) {
		int level = LevelForRaputation(rap);
		int lowerBound = TotalRaputationForLevel(level);
		int upperBound = TotalRaputationForLevel(level + 1);
		int total = upperBound - lowerBound;
		int between = rap - lowerBound;
		return (float) between / (float) total;
	}

	public static int TotalRaputationForLevel(int level) {
		if(level < 0)
			return 0;
		
		if(level > MaxLevel) {
			// Beyond MaxLevel, the level-70 total gets a MathUtilities.Sum term for the extra
			// levels added to it.
			return LevelBoundaries[LevelBoundaries.Length - 1] + MathUtilities.Sum((MaxLevel * 100), level - MaxLevel - 1, 100);
		} else {
			return LevelBoundaries[level];
		}
	}
	
	public static string TitleForLevel(int level) {
		if(level == 0)
			return "First-Timer";
		// Titles change every five levels, so levels 1-5 are First-Timer and 6-10 are Seasonal
		// Dabbler. Level 71 gives title 14, which is "Aldedex Pro 1".
		int title = (level - 1) / 5;
		switch(title) {
		case 0:
			return "First-Timer";
		case 1:
			return "Seasonal Dabbler";
		case 2:
			return "Hobbyist";
		case 3:
			return "Early Riser";
		case 4:
			return "Weekend Warrior";
		case 5:
			return "Local Legend";
		case 6:
			return "Rookie";
		case 7:
			return "Semi-Pro";
		case 8:
			return "Pro";
		case 9:
			return "Superstar";
		case 10:
			return "Great One";
		case 11:
			return "Legend";
		case 12:
			return "Super Legend";
		case 13:
			return "Aldedex Pro";
		default:
			int count = title - 13;
			return "Aldedex Pro " + count;
		}
	}
	
	public static string RankForLevel(int level) {
		// Ranks cycle every five levels. For level 0, C#'s % yields -1, so the result is an empty
		// string.
		int rank = (level - 1) % 5;
		switch(rank) {
		case 0:
			return "Bronze";
		case 1:
			return "Silver";
		case 2:
			return "Gold";
		case 3:
			return "Platinum";
		case 4:
			return "Diamond";
		default:
			return string.Empty;
		}
	}
}
