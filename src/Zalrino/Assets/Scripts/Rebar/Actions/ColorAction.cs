/*
 * Animates a component's color by running each color channel along its own curve of control
 * points, one array per channel in r, g, b, a order. The constructors build those arrays and pick
 * read and write delegates that fit the component's type. PrepareForFirstUpdate can replace each
 * channel's first point with the color the component has when the action starts. Update writes
 * each set of evaluated values back as a Color.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Rebar.Ui
{
    public class ColorAction : BezierAction
    {
        delegate Color GetColor();
        delegate void SetColor(Color color);

        /// <summary>
        /// When true, the first update replaces the first point of every channel with the
        /// component's color at that moment.
        /// </summary>
        private bool resetFirstPoint;
        
        private SetColor setColor;
        private GetColor getColor;
        
        public ColorAction(Component theColorable, float duration, Color startColor, Color endColor) : this(theColorable, duration, new float[][] {new []{startColor.r, endColor.r}, new []{startColor.g, endColor.g}, new []{startColor.b, endColor.b}, new []{startColor.a, endColor.a}}, false)
        {
            
        }

        /// <summary>
        /// The start points are placeholder zeros that PrepareForFirstUpdate overwrites, so the
        /// curve runs from whatever color the component has when the action starts.
        /// </summary>
        public ColorAction(Component theColorable, float duration, Color endColor) : this(theColorable, duration, new float[][] {new []{0, endColor.r}, new []{0, endColor.g}, new []{0, endColor.b}, new []{0, endColor.a}}, true)
        {
            
        }

        /// <summary>
        /// Zero duration and a single point per channel, so the action sets endColor directly.
        /// </summary>
        public ColorAction(Component theColorable, Color endColor) : this(theColorable, 0, new float[][] {new []{endColor.r}, new []{endColor.g}, new []{endColor.b}, new []{endColor.a}}, false)
        {
            
        }

        public ColorAction(Component theColorable, float duration, float[][] controlPoints, bool shouldResetFirstPoint) : base(duration, controlPoints)
        {
            // Three arrays animate only r, g and b and leave alpha alone; four arrays also animate
            // alpha.
            if ( 3 > controlPoints.Length || controlPoints.Length > 4)
            {
                throw new ArgumentException("Color Actions must have either 3 or 4 control point arrays.");
            }
            
            resetFirstPoint = shouldResetFirstPoint;
            SetupColorMethods(theColorable);
        }
        
        /// <summary>
        /// If the component is none of the three listed types, neither delegate is assigned.
        /// </summary>
        private void SetupColorMethods(Component theColorable)
        {
            if (theColorable is SpriteRenderer)
            {
                SpriteRenderer renderer = (SpriteRenderer)theColorable;
                
                setColor = delegate (Color c) { renderer.color = c; };
                getColor = delegate () { return renderer.color; };
            }
            else if (theColorable is MeshRenderer)
            {
                MeshRenderer renderer = (MeshRenderer)theColorable;
                
                setColor = delegate (Color c) { renderer.material.color = c; };
                getColor = delegate () { return renderer.material.color; };
            }
            else if( theColorable is Graphic)
            {
                Graphic image = (Graphic)theColorable;
                setColor = delegate (Color c) { image.color = c; };
                getColor = delegate () { return image.color; };
            }
        }

        protected override void PrepareForFirstUpdate()
        {
            if (resetFirstPoint)
            {
                // Example: a current color of (1, 0, 0, 1) and an endColor of (0, 0, 1, 1) turn
                // the r curve {0, 0} into {1, 0}, and the b curve stays {0, 1}.
                Color firstPoint = getColor();
                ControlPoints[0][0] = firstPoint.r;
                ControlPoints[1][0] = firstPoint.g;
                ControlPoints[2][0] = firstPoint.b;
                if (ControlPoints.Length > 3)
                {
                    ControlPoints[3][0] = firstPoint.a;
                }
            }
        }

        protected override void Update(float[] values)
        {
            // With only three channel curves, alpha is read back from the component, so its
            // current opacity is kept.
            float alpha = values.Length <= 3 ? getColor().a : values[3];
            setColor(new Color(values[0], values[1], values[2], alpha));
        }
    }
}
