/*
 * Base for evaluable expression nodes. Both convenience overloads call the by-ref GetValue, so a
 * node can replace a null context, but that replacement never reaches callers of these overloads.
 */
namespace Rebar.Util {
    public abstract class EvaluatorExpression {
        public abstract bool IsConstant { get; }

        public double GetValue() {
            EvaluatorVariables context = null;
            return GetValue(ref context);
        }

        public double GetValue(EvaluatorVariables context) {
            return GetValue(ref context);
        }

        public abstract double GetValue(ref EvaluatorVariables context);
    }
}
