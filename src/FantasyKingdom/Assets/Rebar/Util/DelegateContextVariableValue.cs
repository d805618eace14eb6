/*
 * Wraps a ContextVariableGetter as a VariableValue, handing the caller's secondary context to it
 * by reference on each evaluation.
 */
namespace Rebar.Util {
    public sealed class DelegateContextVariableValue : VariableValue {
        private readonly ContextVariableGetter getter;

        public DelegateContextVariableValue(ContextVariableGetter getter) {
            this.getter = getter;
        }

        public override double GetCurrentValue(ref EvaluatorVariables secondaryContext) {
            return getter(ref secondaryContext);
        }

        public override string ToString() {
            // ToString has no context to pass, so the getter must cope with a null context here.
            EvaluatorVariables context = null;
            return getter(ref context).ToString();
        }
    }
}
