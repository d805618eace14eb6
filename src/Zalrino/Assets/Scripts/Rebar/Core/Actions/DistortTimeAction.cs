/*
 * Replays a wrapped action with its timing reshaped by an easing function, while keeping the
 * wrapped action's total duration. Each Update advances this action's own timer and maps its
 * elapsed fraction through the ease function. It scales the result back to seconds and steps the
 * inner action forward by the gap between that target and the inner action's Elapsed. Finish and
 * Rewind are forwarded to the inner action, and the two static factories build validated Bezier or
 * polynomial ease functions.
 */
using UnityEngine;
using System;
using Rebar.Util;

namespace Rebar.Ui
{
    public class DistortTimeAction : DurationAction
    {
        /// <summary>
        /// Takes and returns a fraction of the duration, which Update then scales back into
        /// seconds.
        /// </summary>
        public delegate float EaseFunction(float t);

        private EaseFunction easeFunction;

        private IAction action;

        public DistortTimeAction(IAction action, EaseFunction function) : base(action.Duration)
        {
            this.action = action;
            easeFunction = function;
        }

        public override bool Update(float dt)
        {
            bool done = base.Update(dt);

            float duration = Duration;
            float originalTime = duration != 0 ? Elapsed / duration : 1;
            float transformedTime = easeFunction(originalTime) * duration;

            // Example: Duration 2 and Elapsed 1 give 0.5; if the ease returns 0.25 the target is
            // 0.5 s, and an inner Elapsed of 0.3 yields a step of 0.2.
            float dtActionTime = transformedTime - action.Elapsed;

            // Only forward steps are applied: when the eased time falls behind the inner action's
            // elapsed time, the inner action is left where it is rather than rewound.
            if (dtActionTime > 0)
            {
                action.Update(dtActionTime);
            }

            if (done)
            {
                // The inner action is finished in the same Update in which this one completes,
                // whatever step the eased time gave it.
                action.Finish();
            }

            return done;
        }

        public override void Finish()
        {
            action.Finish();
            base.Finish();
        }

        public override void Rewind()
        {
            base.Rewind();
            action.Rewind();
        }

        public static EaseFunction BezierEaseFunction(float[] controlPoints)
        {
            if (controlPoints.Length < 2)
            {
                throw new ArgumentException("A distort time action must have an order of at least 2");
            }
            if (controlPoints[0] != 0)
            {
                throw new ArgumentException("The first element in a distort time action's control points must be 0");
            }
            if (controlPoints[controlPoints.Length - 1] != 1)
            {
                throw new ArgumentException("The last element in a distort time action's control points must be 1");
            }

            // Non-decreasing points, together with the fixed 0 and 1 ends checked above, make the
            // curve return 0 at t 0 and 1 at t 1, so eased time starts and ends with the inner
            // action.
            for (int i = 1; i < controlPoints.Length; ++i)
            {
                if (controlPoints[i - 1] > controlPoints[i])
                {
                    throw new ArgumentException("The elements in a distort time action's control points must be monotonically increasing");
                }
            }

            // With {0,0,1}, t 0.5 maps to 0.25, so the inner action starts slowly and catches up
            // near the end.
            return delegate (float t)
            {
                switch (controlPoints.Length)
                {
                    case 1:
                        {
                            return controlPoints[0];
                        }
                    case 2:
                        {
                            float linterp = (controlPoints[1] - controlPoints[0]) * t + controlPoints[0];
                            return linterp;
                        }
                    case 3:
                        {
                            float oneMinusT = 1 - t;
                            float oneMinusTSquared = oneMinusT * oneMinusT;

                            float quadBezier = oneMinusTSquared * controlPoints[0] + 2 * oneMinusT * t * controlPoints[1] + t * t * controlPoints[2];
                            return quadBezier;
                        }
                    default:
                        {
                            int highestIndex = controlPoints.Length - 1; //highestIndex is the same as in the general Bezier equation - it's one less than the total number of points.  So B(t) = P0(1-t)^highestIndex + P1*highestIndex t(1-t)^(highestIndex-1) + ... + Phighest t^(highestIndex), i.e. normal polynomials with different coefficients.
                            float result = 0;

                            float oneMinusT = 1 - t;
                            for (int pointIndex = 0; pointIndex <= highestIndex; ++pointIndex)
                            {
                                float value = Mathf.Pow(oneMinusT, highestIndex - pointIndex) * Mathf.Pow(t, pointIndex) * MathUtilities.Binomial(highestIndex, pointIndex);
                                result += value * controlPoints[pointIndex];
                            }
                            return result;
                        }
                }
            };
        }

        public static EaseFunction PolynomialEaseFunction(float power)
        {
            // Written as !(power > 0) so that NaN is rejected along with zero and negative powers.
            if (!(power > 0))
            {
                throw new ArgumentException("Bad power " + power + "; powers must be positive");
            }

            return delegate (float t)
            {
                return MathUtilities.TweenTime(t, power);
            };
        }
    }
}
