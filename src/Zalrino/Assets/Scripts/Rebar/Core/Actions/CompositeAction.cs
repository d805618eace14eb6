/*
 * Runs several actions in parallel. Each Update advances every still-running child by the same
 * time step and drops the children that report completion, and the composite reports done once
 * none remain. Its Duration is the longest child duration, kept current as And adds children.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Ui
{
    public class CompositeAction : DurationAction
    {
        /// <summary>
        /// Running children fill the first activeActionCount slots. actionCount counts every child
        /// ever added, finished ones included.
        /// </summary>
        private IAction[] actions;
        private int actionCount;
        private int activeActionCount;

        public CompositeAction(ICollection<IAction> actionsList) : base(0)
        {
            actions = new IAction[actionsList.Count];
            activeActionCount = 0;
            foreach (IAction action in actionsList)
            {
                actions[activeActionCount++] = action;
            }
            actionCount = activeActionCount;
            
            SetDuration();
        }

        public CompositeAction(params IAction[] actions) : base(0)
        {
            // Keeps the passed array itself rather than a copy, until And needs to grow it.
            this.actions = actions;
            activeActionCount = actions.Length;
            actionCount = activeActionCount;
            
            SetDuration();
        }

        public int Count
        {
            get { return actionCount; }
        }

        private void SetDuration()
        {
            Duration = 0;
            for (int i = 0; i < activeActionCount; ++i)
            {
                float actionDuration = actions[i].Duration;
                if (Duration < actionDuration)
                {
                    Duration = actionDuration;
                }
            }
        }

        public override bool Update(float dt)
        {
            Elapsed += dt;
            // Moves unfinished children to the front, keeping their order. Example: with a0, a1
            // and a2 where only a1 finishes, the array becomes a0, a2, a2 and activeActionCount
            // drops from 3 to 2.
            int j = 0;
            for (int i = 0; i < activeActionCount; ++i)
            {
                IAction action = actions[i];
                bool isDone = action.Update(dt);
                actions[j] = action;
                if (!isDone)
                {
                    ++j;
                }
            }
            activeActionCount = j;
            return activeActionCount == 0;
        }

        public override void Finish()
        {
            base.Finish();
            // Only children that have not yet finished are told to finish.
            for (int i = 0; i < activeActionCount; ++i)
            {
                actions[i].Finish();
            }

            activeActionCount = 0;
        }

        public override void Rewind()
        {
            throw new NotSupportedException();
        }
        
        public CompositeAction And(IAction with)
        {
            // Adding a child after the composite has started only logs a message; the child is
            // still added.
            if (Elapsed > 0)
            {
                Debug.Log("Adding an action to a CompositeAction that has already started. This is bad juju.");
            }

            if (with == null)
            {
                return this;
            }
            
            // The array grows by doubling, starting at 2 when empty: 0, 2, 4, 8.
            if (activeActionCount == actions.Length)
            {
                IAction[] temp = new IAction[Math.Max(actions.Length, 1) * 2];
                Array.Copy(actions, temp, actions.Length);
                actions = temp;
            }
            actions[activeActionCount++] = with;
            ++actionCount;

            float duration = with.Duration;
            if (duration > Duration)
            {
                Duration = duration;
            }
            return this;
        }
    }
}
