/*
 * Animates a Transform's local scale along Bézier curves, with one curve for each axis and that
 * curve's points listed from start to end. Update receives one value per axis, in x, y, z order,
 * and writes them together as the new localScale.
 */
using UnityEngine;

namespace Rebar.Ui
{
    public class ScaleAction : BezierAction
    {
        private Transform transform;
        private bool resetFirstPoint;

        /// <summary>
        /// Only the end scale is given here. Each axis starts at 0 as a placeholder, and
        /// PrepareForFirstUpdate overwrites it with the scale the transform has when the animation
        /// begins, not when the action is built.
        /// </summary>
        public ScaleAction(Transform transform, float duration, Vector3 to) : this(transform, duration, new float[][] { new float[] { 0, to.x }, new float[] { 0, to.y }, new float[] { 0, to.z } }, true)
        {
        }

        public ScaleAction(Transform transform, float duration, Vector3 from, Vector3 control, Vector3 to) : this(transform, duration, new float[][] { new float[] { from.x, control.x, to.x }, new float[] { from.y, control.y, to.y }, new float[] { from.z, control.z, to.z } }, false)
        {
        }

        private ScaleAction(Transform transform, float duration, float[][] controlPoints, bool shouldResetFirstPoint) : base(duration, controlPoints)
        {
            this.transform = transform;
            resetFirstPoint = shouldResetFirstPoint;
        }

        protected override void PrepareForFirstUpdate()
        {
            if (resetFirstPoint)
            {
                Vector3 scale = transform.localScale;
                ControlPoints[0][0] = scale.x;
                ControlPoints[1][0] = scale.y;
                ControlPoints[2][0] = scale.z;
            }
        }

        protected override void Update(float[] values)
        {
            transform.localScale = new Vector3(values[0], values[1], values[2]);
        }
    }
}
