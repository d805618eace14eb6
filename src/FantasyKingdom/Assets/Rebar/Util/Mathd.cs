using System;

namespace Rebar.Util {
    public static class Mathd {
        public static double Clamp(double value, double min, double max) {
            if (value < min) {
                return min;
            }
            if (value > max) {
                return max;
            }
            return value;
        }

        public static double Lerp(double from, double to, double t) {
            return from + (to - from) * Clamp(t, 0, 1);
        }

        public static double InverseLerp(double from, double to, double value) {
            if (from == to) {
                return 0;
            }
            return Clamp((value - from) / (to - from), 0, 1);
        }

        public static double Repeat(double t, double length) {
            return Clamp(t - Math.Floor(t / length) * length, 0, length);
        }

        public static double PingPong(double t, double length) {
            t = Repeat(t, length * 2);
            return length - Math.Abs(t - length);
        }
    }
}
