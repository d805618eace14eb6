/*
 * Tracks a player's catches for saving: a record fish per species per lake, recent catches
 * awaiting sale, the last catch, and a per-lake catch tally. CaughtFish updates the records and
 * tally as each fish lands, while UpdateRecentCatches adds a bucket's fish stamped with today's
 * date. The sale queries and RemoveFishForDailyCatchSale decide which recent catches qualify by
 * comparing their day with the game clock's yesterday and with the latest earlier day that has
 * catches. Validate repairs null collections from older saves and prunes catches older than that
 * day.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rebar;
using Rebar.Saving;
using Rebar.Util;

[Serializable]
public class FishCaughtData : ReflectionSerializable
{
	public FishCaughtData()
	{
		this.InterestingFish = new List<FishCaughtEntry>();
		this.RecentCatches = new List<FishCaughtEntry>();
        this.FishCount = new Dictionary<string, int>();
	}

	/// <summary>
	/// Returns catches from before today, limited to days no earlier than the cutoff from
	/// OldestValidDateForRecentCatch, so yesterday's fish plus the latest earlier batch.
	/// </summary>
	public IEnumerable<FishCaughtEntry> SellableFish()
	{
		DateTime today = GameTime.Now.Date;
		return this.FishOlderThanDate(today);
	}

	public IEnumerable<FishCaughtEntry> YesterdaysCatch()
	{
		DateTime yesterday = GameTime.Now.AddDays(-1).Date;
		return this.RecentCatches.Where(e => e.DateCaught.Date == yesterday);
	}

	public bool HasOlderFish()
	{
		DateTime yesterday = GameTime.Now.AddDays(-1).Date;
		return this.RecentCatches.Any(e => e.DateCaught < yesterday);
	}

	/// <summary>
	/// Because the cutoff is the latest day before yesterday that has catches, this range holds
	/// only that one day's fish.
	/// </summary>
	public IEnumerable<FishCaughtEntry> OldFish()
	{
		DateTime date = GameTime.Now.AddDays(-1).Date;
		return this.FishOlderThanDate(date);
	}

	private IEnumerable<FishCaughtEntry> FishOlderThanDate(DateTime date)
	{
		DateTime oldestValidDate = this.OldestValidDateForRecentCatch();
		return from e in this.RecentCatches
			   where e.DateCaught.Date < date && e.DateCaught.Date >= oldestValidDate
			   select e;
	}

	public void CaughtFish(Game game, FishEntry fish)
	{
		// Records are matched by species and by lake, which GetLake resolves from each entry's
		// stored location.
		int interestingIndex = this.InterestingFish.FindIndex(e => e.Fish.FishID == fish.ReferenceFish.ID && e.GetLake() == game.Lake);

		// if this is the first catch of this fish at this lake, add it to entries
		this.LastFishCaught = new FishCaughtEntry(fish, game, GameTime.Now);
		if (interestingIndex < 0)
		{
			this.InterestingFish.Add(this.LastFishCaught);
		}
		else if (this.LastFishCaught.Fish > this.InterestingFish[interestingIndex].Fish)
		{
			// if this is a new record, overwrite the old fish
			this.InterestingFish[interestingIndex] = this.LastFishCaught;
		}

        // increment the lake's fish stats
        string lakeId = game.Lake.ID;
        if (this.FishCount.ContainsKey(lakeId))
        {
            this.FishCount[lakeId]++;
        }
        else
        {
            this.FishCount[lakeId] = 1;
        }

	}

	public void UpdateRecentCatches(FishBucket fishBucket)
	{
		DateTime now = GameTime.Now.Date;
		// Bucket fish get no game, so their tackle and location stay null, and all share today's
		// date with no time part, which lets ThrowBackSmallFish group them by day.
		this.RecentCatches.AddRange(fishBucket.AllFish.Select(fish => new FishCaughtEntry(fish, null, now)));
	}

	/// <summary>
	/// The entry is found through Equals, so every field must match. It is removed only if caught
	/// yesterday or, when UnlockedOldFish is set, on any day from the oldest valid date up to
	/// yesterday; otherwise the list is left alone and false is returned.
	/// </summary>
	public bool RemoveFishForDailyCatchSale(FishCaughtEntry fish)
	{
		int i = this.RecentCatches.IndexOf(fish);
		if (i >= 0)
		{
			// if this fish is too old, don't accept it for daily catch
			DateTime now = GameTime.Now;
			DateTime yesterday = now.AddDays(-1).Date;
			DateTime oldestValidDate = this.UnlockedOldFish ? this.OldestValidDateForRecentCatch() : yesterday;
			if (fish.DateCaught.Date >= oldestValidDate && fish.DateCaught.Date <= yesterday)
			{
				this.RecentCatches.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	public void ThrowBackSmallFish(int numberToKeep)
	{
		// Zero clears everything; a negative count also leaves nothing, since Take returns no
		// items for it.
		if (numberToKeep == 0)
		{
			this.RecentCatches.Clear();
			return;
		}

		// Groups by exact catch time, then by species, and keeps the numberToKeep highest-ranked
		// fish of each group; for example, keeping 2 of three same-day bass ranked 5, 3 and 4 by
		// the fish comparison leaves the 5 and the 4.
		this.RecentCatches = (from fish in this.RecentCatches
								  group fish by fish.DateCaught into fishOnDay
								  from speciesSet in from fishInfo in fishOnDay
													 group fishInfo by fishInfo.Fish.FishID
								  from keptFish in (from fishInfo in speciesSet
													 orderby fishInfo.Fish descending
													 select fishInfo).Take(numberToKeep)
								  select keptFish).ToList();
	}


	public FishEntry GetRecordsForLake(Lake lake, Fish fish)
	{
		string[] locations = lake.LocationIDs;
		// Takes the first record of this species whose location is one of the lake's locations.
		FishCaughtEntry record = this.InterestingFish.FirstOrDefault(e => e.Fish.FishID == fish.ID && locations.Contains(e.Location));
		if (record != null)
		{
			return record.Fish;
		}
		return null;
	}

	public int GetFishCountAtLake(String lakeID)
	{
		if (String.IsNullOrEmpty(lakeID))
		{
			return this.FishCount.Values.Sum();
		}
		if (this.FishCount.ContainsKey(lakeID))
		{
			return this.FishCount[lakeID];
		}
		return 0;
	}

    public override bool DiffersFrom(ReflectionSerializable otherSerializable)
	{
		FishCaughtData other = (FishCaughtData)otherSerializable;
		// Counts are compared first as a quick check; the sequence checks are order-sensitive and
		// use FishCaughtEntry.Equals.
		if (this.RecentCatches.Count != other.RecentCatches.Count)
		{
			return true;
		}
		if (this.InterestingFish.Count != other.InterestingFish.Count)
		{
			return true;
		}
		if (!this.RecentCatches.SequenceEqual(other.RecentCatches))
		{
			return true;
		}
		if (!this.InterestingFish.SequenceEqual(other.InterestingFish))
		{
			return true;
		}
        if (!this.FishCount.DictionaryEquals(other.FishCount))
        {
            return true;
        }
        return false;
    }

	public override bool HasNontrivialData()
	{
		return this.InterestingFish.Count > 0 || this.RecentCatches.Count > 0 || this.LastFishCaught != null;
	}

	private DateTime OldestValidDateForRecentCatch()
	{
		DateTime yesterday = GameTime.Now.AddDays(-1).Date;
		// Latest catch day strictly before yesterday, or DateTime.MinValue when there is none; for
		// example, on day 10 with catches on days 5, 7 and 9 it returns day 7, so day-5 fish fall
		// out of range.
		DateTime oldestValidDate = this.RecentCatches.Select(e => e.DateCaught).Where(e => e < yesterday).DefaultIfEmpty().Max().Date;
		return oldestValidDate;
	}

	private void RemoveReallyDeadFish()
	{
		DateTime oldestValidDate = this.OldestValidDateForRecentCatch();
		// With no catches before yesterday the cutoff is MinValue and nothing is dropped.
		this.RecentCatches = (from e in this.RecentCatches
							  where e.DateCaught >= oldestValidDate
							  select e).ToList();
	}

	public override bool Validate()
	{
		//some of our lists might be null for legacy saves
		if (this.InterestingFish == null)
		{
			this.InterestingFish = new List<FishCaughtEntry>();
		}
		if (this.RecentCatches == null)
		{
			this.RecentCatches = new List<FishCaughtEntry>();
		}
        if (this.FishCount == null)
        {
            this.FishCount = new Dictionary<string, int>();
        }
		// Pruning runs before the checks, so removed entries are never validated.
		this.RemoveReallyDeadFish();
		return (this.LastFishCaught == null || this.LastFishCaught.Validate()) && this.RecentCatches.All(e => e.Validate());
	}

    /// <summary>
    /// Runtime-only switch kept out of serialization by its attributes; RemoveFishForDailyCatchSale
    /// reads it to widen the accepted range.
    /// </summary>
    [System.NonSerialized, PlistIgnore, DoNotSerialize]
    public bool UnlockedOldFish;

	public List<FishCaughtEntry> InterestingFish;

	public List<FishCaughtEntry> RecentCatches;

	[Optional]
	public FishCaughtEntry LastFishCaught;

    public Dictionary<string, int> FishCount;

	public FishCaughtEntry GetLargestFishAcrossAllLakes(String fishID)
	{
		List<FishCaughtEntry> matchingEntries = this.InterestingFish.Where(e => e.Fish.FishID == fishID).ToList();
		if (matchingEntries.Count == 0)
		{
			return null;
		}

		FishCaughtEntry result = matchingEntries[0];

		for (int i = 1; i < matchingEntries.Count; i++)
		{
			if (matchingEntries[i].Fish > result.Fish)
			{
				result = matchingEntries[i];
			}
		}

		return result;
	}

	[Serializable]
	public class FishCaughtEntry
	{
		public FishCaughtEntry()
		{
		}

		public FishCaughtEntry(FishEntry fish, Game game, DateTime caught)
		{
			this.Fish = new SavableFishEntry(fish);
			if (game != null)
			{
				this.Lure       = game.Player.FinalLure.ID;
				this.Rod        = game.Player.SelectedRod.ID;
				this.Reel       = game.Player.SelectedReel.ID;
				this.Line       = game.Player.SelectedLine.ID;
				this.Location   = game.Location.ID;
			}
			this.DateCaught = PropertyList.NearestPListDateTime(caught);
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as FishCaughtEntry);
		}

		public bool Equals(FishCaughtEntry other)
		{
			if (other == null) return false;
			return (Fish == other.Fish)
				&& (Lure == other.Lure)
				&& (Rod == other.Rod)
				&& (Reel == other.Reel)
				&& (Line == other.Line)
				&& (Location == other.Location)
				&& (DateCaught == other.DateCaught);
		}

		public override int GetHashCode()
		{
			return GetHashCodes(Fish, Lure, Rod, Reel, Line, Location, DateCaught);
		}

		/// <summary>
		/// XORs each field's hash; a null field contributes its position's hash instead, so nulls
		/// in different slots give different values.
		/// </summary>
		private static int GetHashCodes(params Object[] objs)
		{
			int hash = 0;
			for (int i = 0; i < objs.Length; i++)
			{
				hash = hash ^ (objs[i] == null ? i.GetHashCode() : objs[i].GetHashCode());
			}
			return hash;
		}

		public Lake GetLake()
		{
			// Looks up the lake through the stored location, which is null for entries added from
			// a bucket.
			return TackleBox.Instance.LakeLocations.Get(this.Location).Lake;
		}

		public bool Validate()
		{
			return this.Fish != null && this.DateCaught != default(DateTime);
		}

		public SavableFishEntry Fish;

		[Optional]
		public string Lure;
		[Optional]
		public string Rod;
		[Optional]
		public string Reel;
		[Optional]
		public string Line;

		[Optional]
		public string Location;

		public DateTime DateCaught;
	}
}
