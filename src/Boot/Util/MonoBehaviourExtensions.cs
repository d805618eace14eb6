using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Util
{
    /// <summary>
    /// This class adds some functionality to `MonoBehaviour` that is available in Unity
    /// scripts but not in Unity C# scripts.  `MonoBehaviour` bases `Invoke`,
    /// `InvokeRepeating`, and `CancelInvoke` are available in normal Unity scripts but not
    /// in C# scripts.  These methods add that functionality with the exception of the
    /// ablility to use strings in your method calls.
    /// </summary>
    public static class MonoBehaviourExtensions
    {
        /// <summary>
        /// Hashtable of coroutines for each behavior and method combination.  They're keyed on the
        /// behavior independently so we can just clear out the behavior's table when the behavior
        /// is destroyed.  This has the potential to hold on to a bunch of stale behaviors for a
        /// while, but since they're weak references it shouldn't be an issue.
        /// </summary>
        private static WeakIdentityDictionary<MonoBehaviour, Dictionary<Action, CoroutinePointer>> ActiveCoroutines = new WeakIdentityDictionary<MonoBehaviour, Dictionary<Action, CoroutinePointer>>();

        /// <summary>
        /// Invokes a method after a delay on the current `MonoBehaviour` object.  This
        /// functions the same as the `Invoke` method in Unity scripts.
        /// </summary>
        /// <param name="behavior">The `MonoBehaviour` object to run this method on.</param>
        /// <param name="method">The callback method to run after the specified time.</param>
        /// <param name="time">The delay before the callback method to run on this
        /// `MonoBehaviour`, in seconds.</param>
        public static void Invoke(this MonoBehaviour behavior, Action method, float time)
        {
            CoroutinePointer pointer = new CoroutinePointer();
            Coroutine coroutine = behavior.StartCoroutine(CallAfterDelay(behavior, method, time, 0, pointer));
            pointer.Obj = coroutine;
            AddRunningCoroutine(behavior, method, pointer);
        }

        /// <summary>
        /// Invokes a method after a delay repeatedly on the current `MonoBehaviour` object.
        /// This functions the same as the `InvokeRepeating` method in Unity scripts.
        /// </summary>
        /// <param name="behavior">The `MonoBehaviour` object to run this method on.</param>
        /// <param name="method">The callback method to run after the specified time.</param>
        /// <param name="time">The delay before the callback method to run on this
        /// `MonoBehaviour`, in seconds.</param>
        /// <param name="repeatRate">The amount of time between invocations of the
        /// method, in seconds.</param>
        public static void InvokeRepeating(this MonoBehaviour behavior, Action method, float time, float repeatRate)
        {
            CoroutinePointer pointer = new CoroutinePointer();
            Coroutine coroutine = behavior.StartCoroutine(CallAfterDelay(behavior, method, time, repeatRate, pointer));
            pointer.Obj = coroutine;
            AddRunningCoroutine(behavior, method, pointer);
        }

        private static void AddRunningCoroutine(MonoBehaviour behavior, Action action, CoroutinePointer coroutine)
        {
            Dictionary<Action, CoroutinePointer> coroutineList = ActiveCoroutines[behavior];
            if (coroutineList == null)
            {
                coroutineList = new Dictionary<Action, CoroutinePointer>();
                ActiveCoroutines[behavior] = coroutineList;
            }
            coroutineList[action] = coroutine;
        }

        private static void RemoveRunningCoroutine(MonoBehaviour behavior, Action action)
        {
            Dictionary<Action, CoroutinePointer> coroutineList = ActiveCoroutines[behavior];
            if (coroutineList == null)
            {
                return;
            }
            coroutineList.Remove(action);
        }

        /// <summary>Cancel the invocation of a method which was set up with either
        /// the `Invoke` or `InvokeRepeating` methods.</summary>
        /// <param name="behavior">The `MonoBehaviour` that the target method was
        /// called on.</param>
        /// <param name="method">
        /// The callback method to stop invoking on the current `MonoBehaviour` object.
        /// This functions the same as the parameter of the `CancelInvoke` method in Unity
        /// scripts.
        /// </param>
        public static void CancelInvoke(this MonoBehaviour behavior, Action method)
        {
            Dictionary<Action, CoroutinePointer> coroutineList = ActiveCoroutines[behavior];
            if (coroutineList == null)
            {
                return;
            }
            CoroutinePointer pointer;
            if (coroutineList.TryGetValue(method, out pointer))
            {
                pointer.Canceled = true;
                behavior.StopCoroutine(pointer.Obj);
                coroutineList.Remove(method);
            }
            if (coroutineList.Count == 0)
            {
                ActiveCoroutines.Remove(behavior);
            }
        }

        private class CoroutinePointer
        {
            public Coroutine Obj;
            public bool Canceled = false;
        }

        /// <summary>
        /// Callback for invocation of methods after a specified delay.
        /// </summary>
        /// <param name="behavior">The `MonoBehaviour` that the target method was
        /// called on.</param>
        /// <param name="action">The callback method to run after the specified time.</param>
        /// <param name="time">The delay before the callback method to run on this
        /// `MonoBehaviour`, in seconds.</param>
        /// <param name="repeatRate">The amount of time between invocations of the
        /// method, in seconds.</param>
        /// <param name="ptr">The pointer to the current coroutine, so that the coroutine's
        /// job can be stopped by `CancelInvoke`.</param>
        private static IEnumerator CallAfterDelay(MonoBehaviour behavior, Action action, float time, float repeatRate, CoroutinePointer ptr)
        {
            yield return new WaitForSeconds(time);
            if (repeatRate > 0)
            {
                while (!ptr.Canceled)
                {
                    action();
                    yield return new WaitForSeconds(repeatRate);
                }
            }
            else
            {
                action();
                RemoveRunningCoroutine(behavior, action);
            }
        }
    }
}
