/*
 * Defines the value type behind every evaluator variable: a subclass computes a double on demand
 * and may receive a secondary EvaluatorVariables context by reference. Private subclasses cover
 * fixed numbers, parsed equations and text that failed to parse. Implicit conversions from double,
 * string and EvaluatorExpression choose among them, so a literal or an equation string can be
 * assigned wherever a VariableValue is expected.
 */
using System;

namespace Rebar.Util {
    public abstract class VariableValue {
        /// <summary>
        /// Evaluates with no secondary context; the implicit conversion to double relies on this.
        /// </summary>
        public double CurrentValue {
            get {
                EvaluatorVariables dummy = null;
                return GetCurrentValue(ref dummy);
            }
        }

        public abstract double GetCurrentValue(ref EvaluatorVariables secondaryContext);

        public static VariableValue ParseEquation(string equation) {
            return EquationVariableValue.Parse(equation);
        }

        private sealed class ConstantVariableValue : VariableValue {
            private readonly double value;

            public ConstantVariableValue(double d) {
                value = d;
            }

            public override double GetCurrentValue(ref EvaluatorVariables secondaryContext) {
                return value;
            }

            public override string ToString() {
                return value.ToString();
            }
        }

        private sealed class EquationVariableValue : VariableValue {
            private readonly EvaluatorExpression expression;
            private readonly string sourceEquation;

            public EquationVariableValue(EvaluatorExpression expression, string sourceEquation) {
                if (expression == null) {
                    throw new ArgumentNullException("expression");
                }

                this.expression = expression;
                this.sourceEquation = sourceEquation;
            }

            /// <summary>
            /// A null parse result becomes an InvalidVariableValue. An expression that the parser
            /// reports as constant is evaluated once and kept as a ConstantVariableValue, so only
            /// non-constant equations are re-evaluated on each read.
            /// </summary>
            public static VariableValue Parse(string equation) {
                EvaluatorExpression expression = ExpressionParser.ParseInfixToExpression(equation, false);

                if (expression == null) {
                    return new InvalidVariableValue(equation);
                }

                if (expression.IsConstant) {
                    return new ConstantVariableValue(expression.GetValue(null));
                }

                return new EquationVariableValue(expression, equation);
            }

            public override double GetCurrentValue(ref EvaluatorVariables secondaryContext) {
                return expression.GetValue(ref secondaryContext);
            }

            /// <summary>
            /// Shows the source text next to a freshly evaluated value, so calling ToString runs
            /// the expression.
            /// </summary>
            public override string ToString() {
                return String.Format("\"{0}\"; {1}", sourceEquation, CurrentValue);
            }
        }

        private sealed class InvalidVariableValue : VariableValue {
            private readonly string invalidData;

            public InvalidVariableValue(string invalidData) {
                this.invalidData = invalidData;
            }

            /// <summary>
            /// Logs a warning on every read and yields 0 instead of throwing.
            /// </summary>
            public override double GetCurrentValue(ref EvaluatorVariables secondaryContext) {
                Log.W("Invalid variable value: " + invalidData);
                return 0.0;
            }

            public override string ToString() {
                return "Invalid: " + invalidData;
            }
        }

        /// <summary>
        /// A null VariableValue throws NullReferenceException here.
        /// </summary>
        public static implicit operator double(VariableValue value) {
            return value.CurrentValue;
        }

        public static implicit operator VariableValue(double d) {
            return new ConstantVariableValue(d);
        }

        public static implicit operator VariableValue(string equation) {
            return EquationVariableValue.Parse(equation);
        }

        /// <summary>
        /// Skips the constant folding that Parse does; a null expression throws
        /// ArgumentNullException from the constructor.
        /// </summary>
        public static implicit operator VariableValue(EvaluatorExpression expression) {
            return new EquationVariableValue(expression, "<no source>");
        }
    }
}
