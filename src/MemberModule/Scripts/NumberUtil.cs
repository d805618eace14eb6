/*
 * Numeric helpers: bit-preserving signed-to-unsigned conversions and NaN-aware checks on doubles.
 */
namespace Rebar.Util {
    public static class NumberUtil {
        public static uint GetUnsignedInt(int x) {
            // Masks the sign-extended long down to its low 32 bits, so -1 becomes 4294967295.
            return (uint)((long)x & 0xFFFFFFFF);
        }

        public static ulong GetUnsignedLong(long x) {
            return (ulong)x;
        }

        public static bool IsNonZero(this double value) {
            if (double.IsNaN(value)) return false;

            return (value != 0);
        }

        public static double ZeroForNaN(this double value) {
            if (double.IsNaN(value)) return 0;

            return value;
        }
    }
}
