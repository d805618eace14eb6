using UnityEngine;
using System.Collections.Generic;

using System.Linq;

using Rebar.Config;
using Rebar;


public static class GameLeaderboards {
	public class ScoreMetadata {
		const int CurrentVersion = 0;

		public readonly int Version;

		public readonly Lure Lure;
		public readonly FishingLine Line;

		public readonly int ScoreIndex;

		public ScoreMetadata(Lure lure, FishingLine line, int scoreIndex) {
			Version 	= CurrentVersion;
			Lure 		= lure;
			Line 		= line;

			ScoreIndex 	= scoreIndex & 0x1ff;
		}

		public ScoreMetadata(Rebar.LeaderboardScore score) : this(score.ScoreTag) { }

		public ScoreMetadata(string raw) {
			// 2 Number Digits (Version)
			// 1 Char (~)
			// Lure Index
			// 1 Char (~)
			// Line Index
			// 1 Char (~)
			// Score Index (optional)

			// Empty 
			if(string.IsNullOrEmpty(raw) || raw.Length < 8) {
				Version 	= 0;
				Lure 		= null;
				Line		= null;

				ScoreIndex	= 0;
			}
			else {
				string rawVersion = raw.Substring(0, 2);
				if(!int.TryParse(rawVersion, out Version) || Version != CurrentVersion) {
					// Unexpected version, don't bother trying to parse other information, will be better safe than sorry.
					Lure = null;
					Line = null;
				}
				else {
					string[] numbers = raw.Split('~');

					if(numbers.Length < 3) {
						// Not enough data to continue ~ we need at least Lure and Line IDs
						Lure = null;
						Line = null;
					}
					else {
						// Items are looked up by their position in the sorted inventory
						int lureIndex;
						if(int.TryParse(numbers[1], out lureIndex)) {
							Lure = InvItemAtIndex<Lure>(lureIndex);
						}

						int lineIndex;
						if(int.TryParse(numbers[2], out lineIndex)) {
							Line = InvItemAtIndex<FishingLine>(lineIndex);
						}

						// Score index is optional
						if(numbers.Length > 3) {
							int.TryParse(numbers[3], out ScoreIndex);
						}
					}
				}
			}
		}

		
		// Compressed on a ulong
		// 2 bits -> Version			(unused for now, will always be 0)
		// 8 bits -> Lure Index			(0 - 255)
		// 5 bits -> Line Index			(0 - 31)
		// 9 bits -> Score Index		(0 - 511)
		// - 24 bits 
		public ScoreMetadata(ulong raw) {
			Version = 	(int)((raw >> 62) & 3);
			if(Version != CurrentVersion) {
				// Unexpected version, don't bother trying to parse other information, will be better safe than sorry.
				Lure = null;
				Line = null;
			}
			else {
				int lureIndex = (int)((raw >> 54) & 255);
				int lineIndex = (int)((raw >> 49) & 31);
				Lure		= InvItemAtIndex<Lure>(lureIndex);
				Line		= InvItemAtIndex<FishingLine>(lineIndex);

				ScoreIndex	= (int)((raw >> 40) & 511);
			}
		}

		public string ToRawString() {
			string[] numbers = {
				CurrentVersion.ToString("D2"),

				InvIndex<Lure>(Lure).ToString(),
				InvIndex<FishingLine>(Line).ToString(),

				ScoreIndex.ToString()
			};

			return string.Join("~", numbers);
		}

		int InvIndex<T>(T item) where T : InventoryItem {
			return new List<T>(TackleBox.Instance.Inventory.GetItems<T>().OrderBy(e => e.SortOrder)).IndexOf(item);
		}
		T InvItemAtIndex<T>(int index) where T : InventoryItem {
			return TackleBox
				.Instance.Inventory.GetItems<T>().OrderBy(e => e.SortOrder).ElementAtOrDefault(index);
		}

		// Compressed on a ulong
		// 2 bits -> Version			(unused for now, will always be 0)
		// 8 bits -> Lure Index			(0 - 255)
		// 5 bits -> Line Index			(0 - 31)
		// 9 bits -> Score Index		(0 - 511)

		// Cutting it perhaps too close, but it works for this usage
		public ulong ToRawLong() {
			ulong ret = 0;

			// Don't allow for a raw string to overflow in case something changes
			if(Lure != null) {
				int lureIndex = InvIndex<Lure>(Lure);
				if(lureIndex >= 0 && lureIndex < 255) {
					ret = ret | ((ulong)lureIndex) << 54;
				}
				else {
					ret = ret | (255UL << 54);
				}
			}

			// Don't allow for a raw string to overflow in case something changes
			if(Line != null) {
				int lineIndex = InvIndex<FishingLine>(Line);
				if(lineIndex >= 0 && lineIndex < 31) {
					ret = ret | ((ulong)lineIndex) << 49;
				}
				else {
					ret = ret | (31UL << 49);
				}
			}

			// Will always be within range (0 - 511)
			int scoreIndex = ScoreIndex & 0x1ff;
			ret = ret | ((ulong)scoreIndex << 40);

			return ret;
		}

		public string ToRaw() {
			return ToRawString();
		}
	}

	/// <summary>
	/// Get the "weight" of a score in pounds for leaderboards that report weight as the score's value.
	/// Pull this out to a helper, because this can get confusing and C# extensions are awesome.
	/// </summary>
	/// <returns>The weight in pounds.</returns>
	/// <param name="score">The leaderboard score to find the weight of.</param>
	public static float GetScoreAsWeightInPounds(this LeaderboardScore score) {
		const float weightDecimalFactor = 10000.0f;

		return score.Value / weightDecimalFactor;
	}

	public static uint GetWeightDecimals() {
		return 4;
	}

	public enum LeaderboardType {
		TournamentPoints,
		FishCount,
		FishWeight
	}
}
