/*
 * Animates one or more float values along per-value Bezier curves over the action's duration. The
 * constructor validates and stores one control-point array per value. Each Update advances the
 * base timer and, once after construction or Rewind, calls PrepareForFirstUpdate. It then turns
 * elapsed time into a fraction of the duration, evaluates every curve into one shared output array
 * and hands that array to the subclass's abstract Update(float[]).
 */
using System;
using Rebar.Util;

using Rebar;

namespace Rebar.Ui
{
    public abstract class BezierAction : DurationAction
    {
        public enum OffsetType { Absolute, FirstPointUnknown, Relative };

        
        /// <summary>
        /// One array per animated value, and its length picks the curve order in UpdateValues: {a}
        /// holds a constant, {a,b} interpolates linearly and longer arrays give higher-order
        /// curves.
        /// </summary>
        protected float[][] ControlPoints;
        private float[] outputValues;

        public BezierAction(float duration, float[][] controlPoints) : base(duration)
        {
            if (controlPoints.Length == 0)
            {
                throw new ArgumentException("Bezier actions must have at least one array to animate over.");
            }

            for (int i = 0; i < controlPoints.Length; ++i)
            {
                if (controlPoints[i].Length == 0)
                {
                    throw new ArgumentException("Bezier action control arrays must have at least one value.");
                }
            }

            // The array is stored as given, not copied, so later edits to it by the caller or a
            // subclass change the curves.
            ControlPoints = controlPoints;
            outputValues = new float[controlPoints.Length];
        }

        protected abstract void Update(float[] values);

        private bool firstUpdate = true;
        
        public override bool Update(float dt)
        {
            // The base update runs first, so Elapsed already includes dt when the curve position
            // is computed below.
            bool isDone = base.Update(dt);
            
            if (firstUpdate)
            {
                firstUpdate = false;
                
                // This runs before any curve is evaluated, so a subclass can still adjust
                // ControlPoints for the first frame.
                PrepareForFirstUpdate();
            }
            
            // A zero duration jumps straight to the end of each curve; otherwise, for example,
            // Elapsed 0.5 of Duration 2 gives 0.25.
            float time = Duration == 0 ? 1 : Elapsed / Duration;

            UpdateValues(time);

            Update(outputValues);
            return isDone;
        }

        public override void Finish()
        {
            base.Finish();
            //Have to set the final value so floating point roundoff never leaves us something that's not quite right at the end.
            Update(0);
        }

        public override void Rewind()
        {
            // Cleared so that PrepareForFirstUpdate runs again on the next Update after a rewind.
            firstUpdate = true;
            base.Rewind();
        }

        protected virtual void PrepareForFirstUpdate()
        {

        }

        private void UpdateValues(float t)
        {
            for (int curveIndex = 0; curveIndex < ControlPoints.Length; ++curveIndex)
            {
                switch (ControlPoints[curveIndex].Length)
                {
                    case 1:
                    {
                        outputValues[curveIndex] = ControlPoints[curveIndex][0];
                        break;
                    }
                    case 2:
                    {
                        float linterp = (ControlPoints[curveIndex][1] - ControlPoints[curveIndex][0])*t + ControlPoints[curveIndex][0];
                        outputValues[curveIndex] = linterp;
                        break;
                    }
                    case 3:
                    {
                        // Quadratic example: points {0,10,20} at t 0.5 give 0.25*0 + 2*0.5*0.5*10
                        // + 0.25*20 = 10.
                        float oneMinusT = 1-t;
                        float oneMinusTSquared = oneMinusT*oneMinusT;

                        //QuadraticBezier - hardcoded here rather than delegating off to an Interpolator for now
                        //since that's the most common bezier method, plus it's a lot easier to read.
                        float quadBezier = oneMinusTSquared * ControlPoints[curveIndex][0] + 2 * oneMinusT * t * ControlPoints[curveIndex][1] + t * t * ControlPoints[curveIndex][2];
                        outputValues[curveIndex] = quadBezier;
                        break;
                    }
                    default:
                    {
                        int highestIndex = ControlPoints[curveIndex].Length - 1; //highestIndex is the same as in the general Bezier equation - it's one less than the total number of points.  So B(t) = P0(1-t)^highestIndex + P1*highestIndex t(1-t)^(highestIndex-1) + ... + Phighest t^(highestIndex), i.e. normal polynomials with different coefficients.
                        // Reset because the loop below accumulates into this slot, which still
                        // holds the previous frame's value.
                        outputValues[curveIndex] = 0;

                        float oneMinusT = 1-t;
                        for (int pointIndex = 0; pointIndex <= highestIndex; ++pointIndex)
                        {
                            // This is the Bernstein weight for this point; with four points at t
                            // 0.5, both power terms multiply to 0.125 before the Binomial factor.
                            float value = (float)Math.Pow(oneMinusT, highestIndex - pointIndex) * (float)Math.Pow(t, pointIndex) * MathUtilities.Binomial(highestIndex, pointIndex);
                            outputValues[curveIndex] += value * ControlPoints[curveIndex][pointIndex];
                        }
                        break;
                    }
                }
            }
        }
    }
}
