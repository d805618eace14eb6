/*
 * Static double helpers for clamping, rounding and interpolation. Lerp and InverseLerp clamp their
 * parameter to 0..1, and PingPong is built on Repeat.
 */
using System;

namespace Rebar.Util
{
    /// <summary>
    /// UnityEngine.Mathf's functions for doubles.
    /// </summary>
    public static class Mathd
    {
        public static double Clamp(double value, double min, double max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        public static double Clamp01(double value)
        {
            return Clamp(value, 0, 1);
        }

        public static int RoundToInt(double value)
        {
            // Math.Round rounds halves to the nearest even integer, so 2.5 gives 2 and 3.5 gives
            // 4.
            return (int)Math.Round(value);
        }

        public static double Lerp(double from, double to, double t)
        {
            return from + (to - from) * Clamp01(t);
        }

        public static double InverseLerp(double from, double to, double value)
        {
            // When from equals to, the division would be by zero, so the result is 0 instead.
            return from != to ? Clamp01((value - from) / (to - from)) : 0;
        }

        public static double Repeat(double t, double length)
        {
            // Wraps t into 0..length, also for negative t: Repeat(-1, 3) gives -1 - (-1) * 3 = 2.
            return Clamp(t - Math.Floor(t / length) * length, 0, length);
        }

        public static double PingPong(double t, double length)
        {
            // PingPong(4, 3) takes Repeat(4, 6) = 4, then 3 - |4 - 3| = 2, so the result rises
            // from 0 to length and falls back again.
            return length - Math.Abs(Repeat(t, length * 2) - length);
        }
    }
}
