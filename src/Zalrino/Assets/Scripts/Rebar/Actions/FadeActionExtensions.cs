/*
 * Builds fade animations for a whole GameObject hierarchy. It creates one FadeAction per sprite,
 * mesh or canvas renderer found under the object, inactive children included, and joins them in a
 * CompositeAction so they run side by side. FadeIn and FadeOut wrap that fade with steps that
 * activate, deactivate or restore opacity.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace Rebar.Ui
{
    public static class FadeActionExtensions
    {
        private static IEnumerable<Component> Fadables(GameObject obj)
        {
            foreach (SpriteRenderer sprite in obj.GetComponentsInChildren<SpriteRenderer>(true))
            {
                yield return sprite;
            }
            foreach (MeshRenderer mesh in obj.GetComponentsInChildren<MeshRenderer>(true))
            {
                yield return mesh;
            }
            foreach (CanvasRenderer canvasRenderer in obj.GetComponentsInChildren<CanvasRenderer>(true))
			{
				yield return canvasRenderer;
			}
        }

        public static DurationAction FadeTo(this GameObject obj, float duration, float opacity)
        {
            // An object with no matching renderers yields an empty composite of duration 0.
            CompositeAction action = new CompositeAction();
            foreach (Component fade in Fadables(obj))
            {
                action = action.And(new FadeAction(fade, duration, opacity));
            }
            return action;
        }

        public static DurationAction Fade(this GameObject obj, float duration, float startOpacity, float endOpacity)
        {
            CompositeAction action = new CompositeAction();
            foreach (Component fade in Fadables(obj))
            {
                action = action.And(new FadeAction(fade, duration, startOpacity, endOpacity));
            }
            return action;
        }

        public static IAction FadeIn(this GameObject obj, float duration)
        {
            RunnableAction activate = new RunnableAction(
                delegate () { obj.SetActive(true); },
                0);
            CompositeAction fade = new CompositeAction();
            foreach (Component fadable in Fadables(obj))
            {
                // The start opacity of 0 is given, and each component's end point is taken from
                // its current opacity at the first update, so the object fades from invisible up
                // to the opacity it had.
                fade = fade.And(new FadeAction(fadable, duration, 0, true));
            }

            return activate.Then(fade);
        }

        public static IAction FadeOut(this GameObject obj, float duration)
        {
            // The component list is collected once, when the action is built, and reused when the
            // sequence runs.
            List<Component> components = new List<Component>();
            foreach (Component c in Fadables(obj))
            {
                components.Add(c);
            }

            CompositeAction restoreOpacity = new CompositeAction();
            DurationAction fade = obj.FadeTo(duration, 0);
            RunnableAction deactivate = new RunnableAction(
                delegate () { obj.SetActive(false); },
                 0);
            // When it runs, this step fills the still-empty restoreOpacity composite with
            // zero-duration actions that record each component's opacity at that moment.
            // restoreOpacity is listed last, after the fade to 0 and deactivate.
            RunnableAction readyAgain = new RunnableAction(
                delegate ()
                {
                    foreach (Component component in components)
                    {
                        restoreOpacity = restoreOpacity.And(new FadeAction(component));
                    }
                },
                0);
            return new SequenceAction(readyAgain, fade, deactivate, restoreOpacity);
        }
    }
}
