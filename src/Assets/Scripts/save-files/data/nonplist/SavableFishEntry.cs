/*
 * Serializable snapshot of a caught fish, holding its id, size level and scale, that can be saved
 * and turned back into a FishEntry. Ordering compares only level and scale, through FishSize,
 * while equality and hashing also include the fish id. Two entries for different fish can
 * therefore compare as 0 and still be unequal.
 */
using System;

[Serializable]
public class SavableFishEntry : IComparable, IComparable<SavableFishEntry>, IEquatable<SavableFishEntry>
{
	public string FishID;
	public FishSize.Level Level;
	public float Scale;

	public SavableFishEntry()
	{
	}

	public SavableFishEntry(FishEntry fish)
	{
		// Keeps only the reference fish's id, not the fish object itself.
		this.FishID = fish.ReferenceFish.ID;
		this.Level = fish.Size.FishLevel;
		this.Scale = fish.Size.FishScale;
	}

	public int CompareTo(object obj)
	{
		return CompareTo(obj as SavableFishEntry);
	}

	public int CompareTo(SavableFishEntry other)
	{
		// Any entry sorts after null.
		if (other == null)
			return 1;
		return new FishSize(this.Level, this.Scale).CompareTo(new FishSize(other.Level, other.Scale));
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as SavableFishEntry);
	}

	public bool Equals(SavableFishEntry other)
	{
		return !ReferenceEquals(other, null)
			&& this.FishID == other.FishID
			&& this.Level == other.Level
			&& this.Scale == other.Scale;
	}

	public override int GetHashCode()
	{
		// XOR of the three field hashes, matching Equals over the same fields; a null id
		// contributes 0.
		return (this.FishID == null ? 0 : this.FishID.GetHashCode()) ^ this.Level.GetHashCode() ^ this.Scale.GetHashCode();
	}

	public static bool operator ==(SavableFishEntry a, SavableFishEntry b)
	{
		return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
	}

	public static bool operator !=(SavableFishEntry a, SavableFishEntry b)
	{
		return !(a == b);
	}

	public static bool operator >(SavableFishEntry a, SavableFishEntry b)
	{
		// Calls CompareTo on a, so a null left operand throws NullReferenceException, while a null
		// right operand makes a compare as greater.
		return a.CompareTo(b) > 0;
	}

	public static bool operator <(SavableFishEntry a, SavableFishEntry b)
	{
		return a.CompareTo(b) < 0;
	}

	public static implicit operator FishEntry(SavableFishEntry entry)
	{
		// Looks the id up in TackleBox's fish and uses Fish.DefaultFish when the lookup gives
		// null.
		return new FishEntry(TackleBox.Instance.Fish.Get(entry.FishID) ?? Fish.DefaultFish, new FishSize(entry.Level, entry.Scale));
	}
}
