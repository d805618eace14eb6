/*
 * Delegate shapes for evaluating expressions and reading variables, with or without a context.
 */
namespace Rebar.Util {
    public delegate double EvaluatorFunc(EvaluatorVariables context);

    public delegate double VariableGetter();

    public delegate double ContextVariableGetter(ref EvaluatorVariables context);
}
