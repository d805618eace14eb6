/*
 * Defines timed actions and a MonoBehaviour runner that steps them each frame. DurationAction
 * clamps elapsed time at its duration and reports done on the first update after reaching the end.
 * AbstractRunnableAction runs its code when that happens, or when finished early. ActionRunner
 * keeps a list that it either updates all together or treats as a queue, passing leftover frame
 * time to the next action; breakpoints split the queue so FinishToNextBreakPoint can jump ahead.
 * Extension methods find or create a runner on a GameObject, and runners they create destroy
 * themselves once empty.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

namespace Rebar.Ui
{
    /// <summary>
    ///   A normal Cocos2d / Sparrow style action.
    /// </summary>
    public interface IAction
    {
        float Duration { get; }
        float Elapsed { get; }
        void Finish();
        bool Update(float dt);
        void Rewind();
    }

    /// <summary>
    ///   Standard Cocos2d / Sparrow Action.  "Finish" is new, but effectively
    ///   calls update with the remaining time so the action ends up at its end.
    /// </summary>
    public abstract class DurationAction : IAction
    {
        private float elapsed;
        public float Elapsed
        {
            get
            {
                return elapsed;
            }
            protected set
            {
                elapsed = value;
            }
        }

        private float duration;
        public float Duration
        {
            get
            {
                return duration;
            }
            protected set
            {
                duration = value;
            }
        }

        public event Action OnCompletion;

        protected DurationAction(float duration = 0f)
        {
            this.duration = duration;
            elapsed = 0f;
        }

        /// <summary>
        /// make "elapsed" be an amount exactly somewhere beyond the end
        /// of this action.
        /// </summary>
        public virtual void Finish()
        {
            // With zero duration nothing is updated; otherwise one Update with the remaining time
            // should land exactly on the end, and the check below forces it if an override did
            // not.
            if (elapsed < duration)
            {
                Update(duration - elapsed);
                if (elapsed < duration)
                {
                    Debug.LogError("Something messed up in Finish, in " + GetType().Name);
                    elapsed = duration;
                }
            }
        }

        public virtual bool Update(float dt)
        {
            // Done is reported only when already at the end on entry, so a 1 second action given
            // dt 2 sets elapsed to 1 and returns false, then returns true next call; a
            // zero-duration action returns true on its first call.
            if (elapsed >= duration)
            {
                return true;
            }

            elapsed = Mathf.Min(elapsed + dt, duration);
            return false;
        }

        public virtual void Rewind()
        {
            elapsed = 0f;
        }

        /// <summary>
        /// a + b builds a sequence and a &amp; b a composite of the two actions.
        /// </summary>
        public static SequenceAction operator +(DurationAction first, DurationAction then)
        {
            return new SequenceAction(first, then);
        }

        public static CompositeAction operator &(DurationAction first, DurationAction with)
        {
            return new CompositeAction(first, with);
        }
    }

    /// <summary>
    ///   Base class for actions that run a piece of code once their
    ///   duration has elapsed, or when they are finished early.
    /// </summary>
    public abstract class AbstractRunnableAction : DurationAction
    {
        /// <summary>
        /// Guards Update so Run fires at most once until Rewind clears it.
        /// </summary>
        bool done;

        public AbstractRunnableAction(float duration = 0f) : base(duration) { }

        public override void Finish()
        {
            // Finish does not test done, so Run is called directly here after the time is brought
            // to the end.
            base.Finish();
            done = true;
            Run();
        }

        public override bool Update(float dt)
        {
            if (base.Update(dt))
            {
                if (!done)
                {
                    done = true;
                    Run();
                }
                return true;
            }
            return false;
        }

        public override void Rewind()
        {
            base.Rewind();
            done = false;
        }

        protected abstract void Run();
    }

    public class ActionRunner : MonoBehaviour
    {
        // actions already included in here don't have to immediately exist, or be "started"
        private List<IAction> actions;

        public bool RunInParallel;
        public bool DisposeOnFinish;
        public bool UnscaledTime;
        /// <summary>
        /// When false, FinishToNextBreakPoint does nothing.
        /// </summary>
        public bool Finishable = true;

        public ActionRunner()
        {
            actions = new List<IAction>();
        }

        public virtual void AddAction(IAction action, bool compositeWithLastAction = false)
        {
            // The new action is merged with the last queued one and replaces it, unless that last
            // entry is a breakpoint, which keeps the breakpoint as a boundary.
            if (compositeWithLastAction && actions.Count > 0)
            {
                IAction last = actions[actions.Count - 1];
                if (!(last is BreakPointAction))
                {
                    action = new CompositeAction(last, action);
                    actions.RemoveAt(actions.Count - 1);
                }
            }

            actions.Add(action);
        }

        public virtual void AddAction(RunnableAction.DoAction action)
        {
            AddAction(new RunnableAction(action));
        }

        public virtual void AddWait(float duration)
        {
            // A runnable with no code and a duration acts as a plain pause of that length in the
            // queue.
            AddAction(new RunnableAction(null, duration));
        }

        public void AddBreakPoint()
        {
            // Nothing is added to an empty list or when the head of the list is a breakpoint.
            if (actions.Count > 0 && !(actions[0] is BreakPointAction))
            {
                AddAction(new BreakPointAction());
            }
        }

        public void FinishToNextBreakPoint()
        {
            if (actions.Count > 0 && Finishable)
            {
                // Each action is removed before Finish is called, and the loop stops right after
                // consuming the first breakpoint; with no breakpoint the whole list is finished
                // and emptied.
                while (actions.Count > 0)
                {
                    IAction action = actions[0];
                    actions.RemoveAt(0);
                    action.Finish();
                    if (action is BreakPointAction)
                    {
                        break;
                    }
                }
            }
        }

        public List<IAction> GetActions()
        {
            // Returns a copy, so changes to it leave the runner's list alone.
            return new List<IAction>(actions);
        }

        public virtual bool RemoveAction(IAction action)
        {
            return actions.Remove(action);
        }

        public virtual void RemoveAllActions()
        {
            actions.Clear();
        }

        public int Count
        {
            get { return actions.Count; }
        }

        public virtual void Update()
        {
            if (actions.Count > 0)
            {
                float dt = UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;

                // you don't want two actions to both run 100% when they're added on the same frame..
                if (RunInParallel)
                {
                    // i is the count at the start of the pass, and on removal both j and i step
                    // back so the next element is not skipped and actions appended during the pass
                    // wait a frame.
                    for (int i = actions.Count, j = 0; j < i; ++j)
                    {
                        IAction action = actions[j];
                        bool actionDone = action.Update(dt);
                        if (actionDone)
                        {
                            actions.RemoveAt(j--);
                            --i;
                        }
                    }
                }
                else
                {
                    int i = actions.Count;
                    if (i > 0)
                    {
                        while (i > 0)
                        {
                            IAction action = actions[0];
                            // you could totally overshoot an action's allowance here...
                            float actionLength = action.Duration;
                            // A zero or negative dt, as with paused scaled time, halts the queue
                            // at an action with length, while zero-length actions still drain.
                            if (dt <= 0f && actionLength > 0f)
                            {
                                // execution is already accumulated, but the last frame wasn't all
                                // that she promised...  but also, this means we don't remove the actions :)
                                break;
                            }

                            float oldElapsed = action.Elapsed;
                            bool actionDone = action.Update(dt);
                            if (!actionDone)
                            {
                                break;
                            }
                            // Subtracts whatever length the finished action had left before this
                            // update; a DurationAction only reports done once already at its end,
                            // so it uses none and the whole dt passes to the next action.
                            dt -= Mathf.Max(actionLength - oldElapsed, 0f);
                            actions.Remove(action);

                            // Limits the loop to the actions present at the start of the frame,
                            // and to the list size if an update removed entries.
                            i = Math.Min(i - 1, actions.Count);
                        }
                    }
                }
            }

            if (DisposeOnFinish && actions.Count == 0)
            {
                // Set before Destroy because Unity removes the component only at the end of the
                // frame; GetActionRunner skips flagged runners and builds a new one in the
                // meantime.
                Destroyed = true;
                UnityEngine.Object.Destroy(this);
            }
        }

        public bool Destroyed { get; set; }

        /// <summary>
        /// Zero length and done on its first update, so in a running queue it passes at once
        /// without using time, and its only effect is as a stop marker for FinishToNextBreakPoint.
        /// </summary>
        private class BreakPointAction : IAction
        {
            public float Duration
            {
                get
                {
                    return 0f;
                }
            }
            public float Elapsed
            {
                get
                {
                    return 0f;
                }
            }
            public void Finish()
            {
            }
            public bool Update(float dt)
            {
                return true;
            }
            public void Rewind() { }
        }

        }

    public static class UnityObjectActionRunnerAdditions
    {
        public static ActionRunner GetActionRunner(
            this GameObject obj)
        {
            var comps = obj.GetComponents<ActionRunner>();
            ActionRunner comp = null;
            // The last runner not flagged as destroyed wins.
            foreach (var candidate in comps.Where(e=>!e.Destroyed))
            {
                comp = candidate;
            }

            // Runners created here remove themselves once their list empties, so each call after
            // that gets a fresh one.
            if (comp == null)
            {
                comp = obj.AddComponent<ActionRunner>();
                comp.DisposeOnFinish = true;
            }

            return comp;
        }

        public static ActionRunner GetActionRunner(
            this Component obj)
        {
            var comps = obj.GetComponents<ActionRunner>();
            ActionRunner comp = null;
            foreach (var candidate in comps.Where(e=>!e.Destroyed))
            {
                comp = candidate;
            }

            if (comp == null)
            {
                // Same lookup as the GameObject version, adding the component to the owning
                // GameObject.
                comp = obj.gameObject.AddComponent<ActionRunner>();
                comp.DisposeOnFinish = true;
            }

            return comp;
        }

        public static void AddAction(this GameObject obj, IAction action, bool compositeWithLastAction = false)
        {
            obj.GetActionRunner().AddAction(action, compositeWithLastAction);
        }

        public static void AddAction(this Component obj, IAction action, bool compositeWithLastAction = false)
        {
            obj.GetActionRunner().AddAction(action, compositeWithLastAction);
        }

        public static void AddAction(this GameObject obj, RunnableAction.DoAction action)
        {
            obj.AddAction(new RunnableAction(action));
        }

        public static void AddAction(this Component obj, RunnableAction.DoAction action)
        {
            obj.AddAction(new RunnableAction(action));
        }

        public static void AddWait(this GameObject obj, float duration)
        {
            obj.GetActionRunner().AddWait(duration);
        }

        public static void AddWait(this Component obj, float duration)
        {
            obj.GetActionRunner().AddWait(duration);
        }

        public static void AddBreakPoint(this GameObject obj)
        {
            obj.GetActionRunner().AddBreakPoint();
        }

        public static void AddBreakPoint(this Component obj)
        {
            obj.GetActionRunner().AddBreakPoint();
        }

    }
}
