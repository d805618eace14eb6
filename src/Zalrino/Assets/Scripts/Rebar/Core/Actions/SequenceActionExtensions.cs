/*
 * Chains two actions into a sequence, and runs an action as a Unity coroutine that advances it by
 * each frame's delta time until Update reports it done.
 */
using System.Collections;
using UnityEngine;

namespace Rebar.Ui
{
    public static class SequenceActionExtensions
    {
        public static IAction Then(this IAction first, IAction then)
        {
            return new SequenceAction(first, then);
        }

        public static IAction ThenRun(this IAction first, RunnableAction.DoAction then)
        {
            return first.Then(new RunnableAction(then));
        }

        public static IEnumerator AsCoroutine(this IAction action)
        {
            while (!action.Update(Time.deltaTime))
            {
                yield return null;
            }
        }
    }
}
