using System;

/// <summary>
/// A ring buffer of objects with positive, non-decreasing timestamps. It grows up to MaxCapacity,
/// otherwise it overwrites the oldest entry.
/// </summary>
public class TimedList<T>
{
    float[] Times;
    T[] Objects;
    int NextIndex;
    Int32 MaxCapacity;
    float MaxDuration;

    public TimedList(int capacity, int maxCapacity = -1, float maxDuration = Single.PositiveInfinity)
    {
        if (capacity < 1)
        {
            throw new ArgumentException("Must have positive capacity", "capacity");
        }

        Times = new float[capacity];
        Objects = new T[capacity];
        // A maxCapacity at or below capacity, including the default -1, fixes the size.
        MaxCapacity = Math.Max(capacity, maxCapacity);
        MaxDuration = maxDuration;
    }

    public int Count { get; private set; }

    int GetPreviousIndex(int index)
    {
        // Steps back one slot, wrapping over Count. With Count 5, index 0 gives 4. An empty list
        // gives 0.
        return (index == 0 ? (Count == 0 ? 1 : Count) : index) - 1;
    }

    /// <summary>
    ///   Adds a new element to the list.  Enforces the correct chronological ordering.
    ///   Will either replace old elements or grow, depending how the list was initialized.
    /// </summary>
    /// <param name="time">The timestamp for checking chronology is the same as GetOldestElement</param>
    /// <returns>False if you tried to add something that wasn't later than any other element
    ///   in the list, or if the time was not positive.</returns>
    public bool Add(T obj, float time)
    {
        // Times of 0 or less are refused because GetOldestElement treats such slots as unused.
        if (time <= 0)
        {
            return false;
        }

        var mostRecentTime = Times[GetPreviousIndex(NextIndex)];
        // Equal timestamps are accepted. Only strictly earlier ones are rejected.
        if (time < mostRecentTime)
        {
            return false;
        }

        // if you're allowed to grow...
        bool canGrow = MaxCapacity > Times.Length;

        // if you just filled up the last remaining space...
        bool isNextFull = NextIndex == Times.Length;

        if (canGrow)
        {
            if (isNextFull)
            {
                // grow the queue.
                int newCapacity = Math.Min(MaxCapacity, Times.Length * 3 / 2 + 1);
                Array.Resize(ref Times, newCapacity);
                Array.Resize(ref Objects, newCapacity);
            }
            else if (Count == Times.Length)
            {
                float oldestTime = Times[NextIndex != Times.Length ? NextIndex : 0];
                // A wrapped, full buffer grows only if the span from oldest to new is under
                // MaxDuration; otherwise the oldest entry is overwritten. Growth copies the
                // entries oldest first, so NextIndex then points at the first free slot.
                if (time - oldestTime < MaxDuration)
                {
                    // if it wasn't full, obviously NextTime != OldestTime
                    int newCapacity =
                        Math.Min(MaxCapacity, Times.Length * 3 / 2 + 1);
                    float[] newTimes = new float[newCapacity];
                    T[] newObjs = new T[newCapacity];
                    int tailLength = Times.Length - NextIndex;

                    Array.Copy(Times, NextIndex, newTimes, 0, tailLength);
                    Array.Copy(Times, 0, newTimes, tailLength, NextIndex);
                    Array.Copy(Objects, NextIndex, newObjs, 0, tailLength);
                    Array.Copy(Objects, 0, newObjs, tailLength, NextIndex);

                    NextIndex = Times.Length;
                    Times = newTimes;
                    Objects = newObjs;
                }
            }
        }
        else if (isNextFull)
        {
            // At fixed size, wraps round to overwrite the oldest entry.
            NextIndex = 0;
        }

        Times[NextIndex] = time;
        Objects[NextIndex] = obj;
        ++NextIndex;
        // Count stops at the array length. Overwriting does not raise it.
        if (Count < Times.Length)
        {
            ++Count;
        }

        return true;
    }

    /// <summary>
    /// Walks back from the newest entry and returns the oldest one no older than the window before
    /// the newest. With times 1, 5, 9 and window 5 the threshold is 4, so it returns the entry at
    /// 5.
    /// </summary>
    public T GetOldestElement(out float time, float maximumAllowedTimePassedSinceMostRecentEntry = Single.PositiveInfinity)
    {
        time = 0;

        // because nextIndex is 1 past the end.
        int curIndex = GetPreviousIndex(NextIndex);

        if (Count == 0)
        {
            return default(T);
        }

        if (Times[curIndex] <= 0)
        {
            return default(T);
        }

        int stepsTaken = 0;
        float threshold = Math.Max(0f, Times[curIndex] - maximumAllowedTimePassedSinceMostRecentEntry);

        // we don't want to have accidentally have curIndex increment past Count.
        int lastValidIndex = curIndex;
        do
        {
            if (Times[curIndex] < threshold || Times[curIndex] <= 0)
            {
                break;
            }

            lastValidIndex = curIndex;
            curIndex = GetPreviousIndex(curIndex);
        }
        while (++stepsTaken < Count);

        time = Times[lastValidIndex];
        return Objects[lastValidIndex];
    }

    public T GetOldestElement(float maximumAllowedTimePassedSinceMostRecentEntry = Single.PositiveInfinity)
    {
        float time;
        return GetOldestElement(out time, maximumAllowedTimePassedSinceMostRecentEntry);
    }

    public T GetMostRecentElement()
    {
        return Objects[GetPreviousIndex(NextIndex)];
    }

    public bool Empty
    {
        get
        {
            return Count == 0;
        }
    }

    public void Clear()
    {
        // Only the indices are reset. The arrays keep their old times and object references.
        NextIndex = 0;
        Count = 0;
    }
}
