/*
 * Keeps a player's saved achievement progress: a bit mask of unlocked achievements, integer
 * counters keyed by string id, and per-id runs of consecutive days. Counters and day runs share
 * ids. ResetOldTrackedDateAndData clears an id's counter once on each new day, and
 * IncrementTrackedDate extends a run only when its last day was yesterday.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rebar.Saving;
using Rebar.Util;

[System.Serializable]
public class AchievementsData : ReflectionSerializable
{
	/// <summary>
	/// One bit per achievement index, read and written through the indexer with BitSetUtil.
	/// </summary>
	private ulong Unlocked;
	private Dictionary<string, int> TrackedData = new Dictionary<string, int>();
	private Dictionary<string, TrackedDate> TrackedDates = new Dictionary<string, TrackedDate>();

	private class TrackedDate
	{
		public int Count;
		public DateTime Date;
		public bool WasReset;

		private TrackedDate()
		{
		}

		public TrackedDate(int count, DateTime date, bool reset = false)
		{
			Count = count;
			Date = date;
			WasReset = reset;
		}

		public override bool Equals(object obj)
		{
			if (obj is TrackedDate)
			{
				TrackedDate other = (TrackedDate)obj;
				// WasReset is left out of equality.
				return Count == other.Count && Date == other.Date;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return Count.GetHashCode() ^ Date.GetHashCode();
		}
	}

	public AchievementsData()
	{
	}

	[PlistIgnore]
	public bool this[int index]
	{
		get
		{
			return BitSetUtil.IsBitSet(Unlocked, index);
		}

		set
		{
			Unlocked = BitSetUtil.SetBit(Unlocked, index, value);
		}
	}

	public IEnumerable<int> UnlockedAchievements
	{
		get
		{
			return BitSetUtil.BitEnumerator(Unlocked);
		}
	}

	public int IncrementTrackedData(string id, int amount = 1)
	{
		if (TrackedData.ContainsKey(id))
			return TrackedData[id] += amount;

		return TrackedData[id] = amount;
	}

	public int GetTrackedData(string id)
	{
		int amount = 0;
		TrackedData.TryGetValue(id, out amount);

		return amount;
	}

	public void SetTrackedData(string id, int amount)
	{
		// A zero count drops the key; GetTrackedData still reads it as 0.
		if (amount == 0)
			TrackedData.Remove(id);
		else
			TrackedData[id] = amount;
	}

	public void ResetOldTrackedDateAndData(string id, DateTime now)
	{
		if (TrackedDates.ContainsKey(id))
		{
			TrackedDate tracked = TrackedDates[id];
			DateTime today = now.Date;
			if (tracked.Date == today)
			{
				return;
			}
			DateTime yesterday = now.AddDays(-1).Date;
			if (tracked.Date == yesterday)
			{
				// WasReset makes the counter clear happen once: a later call the same day finds it
				// set and keeps the counter.
				if (!tracked.WasReset)
				{
					TrackedDates[id] = new TrackedDate(tracked.Count, yesterday, true);
					TrackedData.Remove(id);
				}
				return;
			}
		}

		// An unknown or gap-broken id gets count 0 dated yesterday, so the next
		// IncrementTrackedDate gives 0 + 1 = 1.
		TrackedDates[id] = new TrackedDate(0, now.Date.AddDays(-1), true);
		TrackedData.Remove(id);
	}

	public int IncrementTrackedDate(string id, DateTime now)
	{
		if (TrackedDates.ContainsKey(id))
		{
			TrackedDate tracked = TrackedDates[id];
			// For example, count 3 dated Monday becomes 4 dated Tuesday.
			if (tracked.Date == now.AddDays(-1).Date)
			{
				int count = tracked.Count + 1;
				TrackedDates[id] = new TrackedDate(count, now.Date);
				return count;
			}
			else if (tracked.Date >= now.Date)
			{
				// A second call on the same day returns the count unchanged.
				return tracked.Count;
			}
		}

		TrackedDates[id] = new TrackedDate(1, now.Date);
		return 1;
	}
}
