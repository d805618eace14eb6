/*
 * Wraps a parameterless VariableGetter as a VariableValue; the getter runs on every read, so
 * values such as clock time stay current.
 */
namespace Rebar.Util {
    public sealed class DelegateVariableValue : VariableValue {
        private readonly VariableGetter getter;

        public DelegateVariableValue(VariableGetter getter) {
            this.getter = getter;
        }

        public override double GetCurrentValue(ref EvaluatorVariables secondaryContext) {
            // The secondary context is not used.
            return getter();
        }

        public override string ToString() {
            return getter().ToString();
        }
    }
}
