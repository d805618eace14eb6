using System;

namespace Rebar.Ui
{
	/// <summary>
	/// Action that completes when a given condition is met.
	/// </summary>
	public class WaitUntilConditionAction : IAction
	{
		private Func<Boolean> Condition;

		public WaitUntilConditionAction(Func<Boolean> condition)
		{
			Condition = condition;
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
			return;
		}

		public virtual bool Update(float dt)
		{
			return Condition();
		}

		public virtual void Rewind()
		{
		}
	}
}
