/*
 * Serializable user preferences: the last scene type and location, the volume levels, the units
 * and vibration settings, the last-selected tackle and a 64-bit set of tutorials already shown.
 * Each TrivialValue attribute repeats its field's initial value.
 */
using System;

using Rebar.Saving;
using Rebar.Util;

[Serializable]
public class PreferencesData : ReflectionSerializable
{
	public enum SceneType
	{
		None,
		LakeMap,
		Location,
	}

	/// <summary>
	/// Holds all the tutorial flags in one ulong; the bit operations are extension methods on
	/// ulong.
	/// </summary>
	public class BitSet
	{
		public ulong Bits;

		public bool IsBitSet(int index)
		{
			return this.Bits.IsBitSet(index);
		}

		public void SetBit(int index, bool value = true)
		{
			// SetBit returns a new ulong rather than changing Bits in place, so the result has to
			// be stored back.
			this.Bits = this.Bits.SetBit(index, value);
		}
	}

	public SceneType LastLocationType;

	public string LastLocation;

	[TrivialValue(1f)]
	public float SoundVolume = 1f;

	[TrivialValue(1f)]
	public float MusicVolume = 1f;

	[TrivialValue(1f)]
	public float BackgroundVolume = 1f;

	public bool ImperialUnits;

	[TrivialValue(true)]
	public bool VibrationEnabled = true;

	public string LastSelectedFish;

	public string LastSelectedLure;

	public string LastSelectedRod;

	public string LastSelectedReel;

	public string LastSelectedLine;

	public BitSet ShownTutorials = new BitSet();
}
