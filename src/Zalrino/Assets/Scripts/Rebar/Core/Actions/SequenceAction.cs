/*
 * Runs several actions one after another as a single action whose Duration is the sum of theirs.
 * The field current marks the first child that has not finished. Update gives each frame's time to
 * that child, Finish completes the remaining children, and Rewind resets every child and starts
 * again from the first.
 */
using UnityEngine;

namespace Rebar.Ui
{
    public class SequenceAction : DurationAction
    {
        private IAction[] actions;
        private int current;

        public SequenceAction(params IAction[] actions) : base(0)
        {
            this.actions = actions;
            foreach (IAction action in actions)
            {
                Duration += action.Duration;
            }
        }

        public override bool Update(float dt)
        {
            Elapsed = Mathf.Min(Elapsed + dt, Duration);
            while (current < actions.Length)
            {
                IAction action = actions[current];
                // This is read before the child's Update advances its Elapsed. When the child
                // finishes, the part of dt it did not need goes to the next child. For example, dt
                // 0.5 with 0.2 left on the current child leaves 0.3 for the next one.
                float remaining = Mathf.Max(action.Duration - action.Elapsed, 0f);
                if (!action.Update(dt))
                {
                    return false;
                }
                dt = Mathf.Max(dt - remaining, 0f);
                ++current;
            }
            return true;
        }

        public override void Finish()
        {
            for (; current < actions.Length; ++current)
            {
                actions[current].Finish();
            }
            Elapsed = Duration;
        }

        public override void Rewind()
        {
            base.Rewind();
            foreach (IAction action in actions)
            {
                action.Rewind();
            }
            current = 0;
        }
    }
}
