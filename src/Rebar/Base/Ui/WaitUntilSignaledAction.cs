/*
 * Holds an action sequence until Finish is called. Finish can also fire an animator trigger and a
 * callback.
 */
using UnityEngine;

namespace Rebar.Ui
{
	public class WaitUntilSignaledAction : IAction
	{
		public delegate void OnSkipSignal();

		private Animator myAnimator;
		private OnSkipSignal signal;
		private string triggerName;

		public bool Signaled;

		public WaitUntilSignaledAction(Animator animator = null, OnSkipSignal skipSignal = null, string skipTrigger = "Skip")
		{
			myAnimator = animator;
			signal = skipSignal;
			triggerName = skipTrigger;
		}

		public float Duration
		{
			get { return 0f; }
		}

		public float Elapsed
		{
			get { return 0f; }
		}

		public virtual void Finish()
		{
			if (myAnimator != null)
			{
				myAnimator.SetTrigger(triggerName);
			}
			Signaled = true;
			if (signal != null)
			{
				signal();
			}
		}

		public virtual bool Update(float dt)
		{
			// Reading the flag also clears it, so each Finish lets exactly one Update report
			// completion. Rewind clears a signal that no Update has used yet.
			var ret = Signaled;
			Signaled = false;
			return ret;
		}

		public virtual void Rewind()
		{
			Signaled = false;
		}
	}
}
