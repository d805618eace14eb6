/*
 * Defers building an action until it is first needed. The evaluator delegate is called on the
 * first Update or Finish, and every later call goes to the action it returned.
 */
namespace Rebar.Ui
{
    public class LazyAction : IAction
    {
        public delegate IAction ActionEvaluator();

        private ActionEvaluator evaluator;

        public LazyAction(ActionEvaluator evaluator)
        {
            this.evaluator = evaluator;
        }

        private IAction innerAction;

        #region IAction Members

        public float Duration
        {
            get
            {
                // Before evaluation, or when the evaluator returned null, Duration and Elapsed
                // both read as 0.
                return innerAction != null ? innerAction.Duration : 0;
            }
        }

        public float Elapsed
        {
            get
            {
                return innerAction != null ? innerAction.Elapsed : 0;
            }
        }

        public bool Update(float dt)
        {
            if (innerAction == null)
            {
                innerAction = evaluator();
            }
            // A null result from the evaluator counts as already done.
            return innerAction == null || innerAction.Update(dt);
        }

        public void Finish()
        {
            if (innerAction == null)
            {
                innerAction = evaluator();
            }
            if (innerAction != null)
            {
                innerAction.Finish();
            }
        }

        /// <summary>
        /// Will rewind one inner action and throw that one away.
        /// </summary>
        public void Rewind()
        {
            if (innerAction != null)
            {
                innerAction.Rewind();
                // Dropping the inner action makes the next Update or Finish call the evaluator
                // again and build a fresh action.
                innerAction = null;
            }
        }

        #endregion
    }
}
