/*
 * Moves a Transform by handing BezierAction one array of control values per axis, x, y and z. The
 * values BezierAction passes to Update become the new position. The constructors give two or three
 * control values per axis. The form with only a target flags its first values to be filled from
 * the transform's position in PrepareForFirstUpdate, before the first update.
 */
using UnityEngine;

namespace Rebar.Ui
{
    public class MoveAction : BezierAction
    {
        private Transform transform;
        private bool resetFirstPoint;

        /// <summary>
        /// The first value of each axis is overwritten with the current position before the first
        /// update.
        /// </summary>
        public MoveAction(Transform transform, float duration, Vector3 to) : this(transform, duration, new float[][] { new float[] { 0, to.x }, new float[] { 0, to.y }, new float[] { 0, to.z } }, true)
        {
        }

        public MoveAction(Transform transform, float duration, Vector3 from, Vector3 to) : this(transform, duration, new float[][] { new float[] { from.x, to.x }, new float[] { from.y, to.y }, new float[] { from.z, to.z } }, false)
        {
        }

        public MoveAction(Transform transform, float duration, Vector3 from, Vector3 control, Vector3 to) : this(transform, duration, new float[][] { new float[] { from.x, control.x, to.x }, new float[] { from.y, control.y, to.y }, new float[] { from.z, control.z, to.z } }, false)
        {
        }

        private MoveAction(Transform transform, float duration, float[][] controlPoints, bool shouldResetFirstPoint) : base(duration, controlPoints)
        {
            this.transform = transform;
            resetFirstPoint = shouldResetFirstPoint;
        }

        /// <summary>
        /// Reading the position here, rather than in the constructor, starts the move where the
        /// object is when the action first runs, not where it was when the action was built.
        /// </summary>
        protected override void PrepareForFirstUpdate()
        {
            if (resetFirstPoint)
            {
                Vector3 position = transform.position;
                ControlPoints[0][0] = position.x;
                ControlPoints[1][0] = position.y;
                ControlPoints[2][0] = position.z;
            }
        }

        protected override void Update(float[] values)
        {
            // values arrive in x, y, z order, the same order as the control arrays.
            transform.position = new Vector3(values[0], values[1], values[2]);
        }
    }
}
