/*
 * An action that calls the given delegate when the base class runs it. The duration, zero by
 * default, goes to the base, and a null delegate does nothing.
 */
namespace Rebar.Ui
{
    public class RunnableAction : AbstractRunnableAction
    {
        public delegate void DoAction();

        private DoAction action;

        public RunnableAction(DoAction action, float duration = 0f) : base(duration)
        {
            this.action = action;
        }

        protected override void Run()
        {
            if (action != null)
            {
                action();
            }
        }
    }
}
