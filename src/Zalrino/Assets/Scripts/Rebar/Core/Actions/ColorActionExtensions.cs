/*
 * Builds color animations for a GameObject hierarchy by adding one ColorAction per SpriteRenderer,
 * MeshRenderer and Graphic found under it, inactive children included, to a CompositeAction so
 * they run together.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rebar.Ui
{
    public static class ColorActionExtensions
    {
        public static IAction FadeColorTo(this GameObject obj, float duration, Color color)
        {
            CompositeAction action = new CompositeAction();
            foreach (SpriteRenderer sprite in obj.GetComponentsInChildren<SpriteRenderer>(true))
            {
                // Each action starts from its component's own color at the first update, so
                // components with different colors all move toward the same target.
                action = action.And(new ColorAction(sprite, duration, color));
            }
            
            foreach (MeshRenderer mesh in obj.GetComponentsInChildren<MeshRenderer>(true))
            {
                action = action.And(new ColorAction(mesh, duration, color));
            }
            
            foreach (Graphic img in obj.GetComponentsInChildren<Graphic>(true))
            {
                action = action.And(new ColorAction(img, duration, color));
            }
           
            // With no matching components, the composite is empty and has duration 0.
            return action;
        }
        
        public static IAction FadeColor(this GameObject obj, float duration, Color startColor, Color endColor)
        {
            CompositeAction action = new CompositeAction();
            foreach (SpriteRenderer sprite in obj.GetComponentsInChildren<SpriteRenderer>(true))
            {
                // Every component's curve starts at startColor, whatever color the component had
                // before.
                action = action.And(new ColorAction(sprite, duration, startColor, endColor));
            }
            
            foreach (MeshRenderer mesh in obj.GetComponentsInChildren<MeshRenderer>(true))
            {
                action = action.And(new ColorAction(mesh, duration, startColor, endColor));
            }
            
            foreach(Graphic img in obj.GetComponentsInChildren<Graphic>(true))
            {
                action = action.And(new ColorAction(img, duration, startColor, endColor));
            }
            
            return action;
        }
    }
}
