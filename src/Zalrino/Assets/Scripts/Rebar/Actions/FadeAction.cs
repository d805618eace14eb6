/*
 * Animates the opacity of a single component along one curve of control points. It reads and
 * writes the opacity through delegates chosen for the component's type. Each constructor fills the
 * curve's first or last point either from an argument or with a placeholder. PrepareForFirstUpdate
 * replaces the flagged placeholder with the opacity the component has when the action starts, and
 * Update writes each evaluated value back as the new opacity.
 */
using System;
using UnityEngine;
using System.Security;
using UnityEngine.UI;

namespace Rebar.Ui
{
    public class FadeAction : BezierAction
    {
        delegate void SetOpacity(float opacity);
        delegate float GetOpacity();

        /// <summary>
        /// These flags mark which end of the curve is taken from the component's opacity at the
        /// first update instead of from the constructor.
        /// </summary>
        private bool resetFirstPoint;
        private bool resetLastPoint;

        private SetOpacity setOpacity;
        private GetOpacity getOpacity;

        public FadeAction(Component theFadable, float duration, float startOpacity, float endOpacity) : base(duration, new float[][] { new float[] { startOpacity, endOpacity } })
        {
            SetupOpacityMethods(theFadable);
            resetFirstPoint = false;
        }

        //Resets the first opacity to just the current opacity.
        public FadeAction(Component theFadable, float duration, float endOpacity) : base(duration, new float[][] { new float[] { 0, endOpacity } })
        {
            SetupOpacityMethods(theFadable);
            resetFirstPoint = true;
        }

        //Decides which opacity to reset to the current opacity based on the boolean passed in.
        public FadeAction(Component theFadable, float duration, float opacity, bool startOpacityGiven) : base(duration, new float[][] { new float[2] })
        {
            SetupOpacityMethods(theFadable);
            // Example: opacity 0 with startOpacityGiven true gives the curve {0, 0}. At the first
            // update the end is swapped for the current opacity, say 0.7, so the action fades in
            // from 0 to 0.7.
            ControlPoints[0][startOpacityGiven ? 0 : 1] = opacity;
            resetFirstPoint = !startOpacityGiven;
            resetLastPoint = startOpacityGiven;
        }

        /// <summary>
        /// A zero-duration action whose single point is the opacity read at construction, so it
        /// puts back the opacity the component had when the action was built, not when it runs.
        /// </summary>
        public FadeAction(Component theFadable) : this(theFadable, 0) 
        {
            // This runs after the chained constructor has set up the delegates, so getOpacity is
            // available here.
            ControlPoints[0][0] = getOpacity();
        }

        public FadeAction(Component theFadable, float opacity) : base(0, new float[][] { new float[] { opacity} })
        {
            SetupOpacityMethods(theFadable);
            resetFirstPoint = false;
        }

        public FadeAction(Component theFadable, float duration, float[] controlPoints, bool shouldResetFirstPoint) : base(duration, new float[][] { controlPoints })
        {
            // Only the first and last points are checked, and only for being negative.
            if (controlPoints[0] < 0 || controlPoints[controlPoints.Length - 1] < 0)
            {
                throw new ArgumentException("Fade Actions must always start and end at an opacity above 0.");
            }
            SetupOpacityMethods(theFadable);
            resetFirstPoint = shouldResetFirstPoint;
        }

        protected override void PrepareForFirstUpdate()
        {
            if (resetFirstPoint)
            {
                ControlPoints[0][0] = getOpacity();
            }
            if (resetLastPoint)
            {
                ControlPoints[0][ControlPoints[0].Length - 1] = getOpacity();
            }
        }

        protected override void Update(float[] values)
        {
            setOpacity(values[0]);
        }

        /// <summary>
        /// Each branch changes only alpha. Because Color is a struct, the color is copied out, its
        /// a is set, and it is assigned back. A component of any other type leaves both delegates
        /// unassigned.
        /// </summary>
        private void SetupOpacityMethods(Component theFadable)
        {
            if (theFadable is SpriteRenderer)
            {
                SpriteRenderer renderer = (SpriteRenderer)theFadable;

                setOpacity = delegate (float opacity) { Color c = renderer.color; c.a = opacity; renderer.color = c; };
                getOpacity = delegate () { return renderer.color.a; };

            }
            else if (theFadable is MeshRenderer)
            {
                MeshRenderer renderer = (MeshRenderer)theFadable;
                setOpacity = delegate (float opacity) { Color c = renderer.material.color; c.a = opacity; renderer.material.color = c; };
                getOpacity = delegate () { return renderer.material.color.a; };
            }
            else if (theFadable is CanvasGroup)
            {
                CanvasGroup group = (CanvasGroup)theFadable;
                setOpacity = delegate (float opacity) { group.alpha = opacity; };
                getOpacity = delegate () { return group.alpha; };
            }
            else if (theFadable is CanvasRenderer)
            {
                CanvasRenderer renderer = (CanvasRenderer)theFadable;
                // CanvasRenderer's own SetAlpha and GetAlpha methods serve directly as the
                // delegates.
                setOpacity = renderer.SetAlpha;
                getOpacity = renderer.GetAlpha;
            }
            else if (theFadable is Graphic)
            {
                Graphic image = (Graphic)theFadable;
                setOpacity = delegate (float opacity) { Color c = image.color; c.a = opacity; image.color = c; };
                getOpacity = delegate () { return image.color.a; };
            }
        }
    }
}
