/*
 * Extension helpers that test and change single bits of a ulong and list its set bits in ascending
 * order.
 */
using System;
using System.Collections.Generic;

namespace Rebar.Util
{
    /// <summary>
    /// A ulong used as a set of the bit indices 0..63.
    /// </summary>
    public static class BitSetUtil
    {
        public static bool IsBitSet(this ulong bits, int index)
        {
            // Out-of-range indices read as unset rather than throwing, unlike SetBit.
            return index >= 0 && index < 64 && (bits & (1UL << index)) != 0;
        }

        public static ulong SetBit(this ulong bits, int index, bool value = true)
        {
            if (index < 0 || index >= 64)
            {
                throw new ArgumentOutOfRangeException("index", index, "A bit index is 0 to 63");
            }
            return value ? bits | (1UL << index) : bits & ~(1UL << index);
        }

        public static IEnumerable<int> BitEnumerator(ulong bits)
        {
            // Shifts right until no bits remain, so 0 yields nothing and 0b1010 yields 1 then 3.
            for (int index = 0; bits != 0; index++, bits >>= 1)
            {
                if ((bits & 1UL) != 0)
                {
                    yield return index;
                }
            }
        }
    }
}
