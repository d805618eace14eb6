/*
 * Shortcuts that wrap a DurationAction in a DistortTimeAction, which takes an ease function for
 * the action's time. The three preset curves use four Bezier control points that all start at 0
 * and end at 1 and differ only in the two inner values. EasePolynomial uses a function built from
 * a power instead.
 */
using UnityEngine;

namespace Rebar.Ui
{
    public static class DistortTimeExtensions
    {
        /// <summary>
        /// Every other method here goes through this one.
        /// </summary>
        public static DistortTimeAction Ease(this DurationAction originalAction, DistortTimeAction.EaseFunction function)
        {
            return new DistortTimeAction(originalAction, function);
        }

        public static DistortTimeAction EaseIn(this DurationAction originalAction)
        {
            float[] controlPts = new float[] { 0f, 0.1f, 0.15f, 1f };
            return originalAction.Ease(DistortTimeAction.BezierEaseFunction(controlPts));
        }

        public static DistortTimeAction EaseOut(this DurationAction originalAction)
        {
            float[] controlPts = new float[] { 0f, 0.85f, 0.9f, 1f };
            return originalAction.Ease(DistortTimeAction.BezierEaseFunction(controlPts));
        }

        public static DistortTimeAction EaseInEaseOut(this DurationAction originalAction)
        {
            float[] controlPts = new float[] { 0f, 0.1f, 0.9f, 1f };
            return originalAction.Ease(DistortTimeAction.BezierEaseFunction(controlPts));
        }

        public static DistortTimeAction EasePolynomial(this DurationAction originalAction, float power)
        {
            return originalAction.Ease(DistortTimeAction.PolynomialEaseFunction(power));
        }
    }
}
