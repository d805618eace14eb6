/*
 * Passes the curve values that the BezierAction base hands to Update straight to a callback
 * supplied by the caller.
 */
using System;

namespace Rebar.Ui
{
    public class RunnableBezierAction : BezierAction
    {
        private Action<float[]> update;

        public RunnableBezierAction(float duration, Action<float[]> update, float[][] controlPoints) : base(duration, controlPoints)
        {
            this.update = update;
        }

        protected override void Update(float[] values)
        {
            update(values);
        }
    }
}
