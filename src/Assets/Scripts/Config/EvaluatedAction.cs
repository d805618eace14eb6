using Rebar;
using Rebar.Config;
using Rebar.Util;
using System.Collections.Generic;

public class EvaluatedAction : Item {
    public bool Enabled { get; protected set; }
	public readonly EvaluatorExpression Expression;

    public EvaluatedAction(Dictionary<string, object> dict, int sortOrder) : base(dict, sortOrder) {
		string expression = dict.Get("expression", string.Empty);

        Expression = ExpressionParser.ParseInfixToExpression(expression, true);
        Enabled = Expression != null &&
            (!Expression.IsConstant || NumberUtil.IsNonZero(Expression.GetValue()));
	}
    /// <summary>
    /// Tries to evaluate the expression
    /// </summary>
    /// <returns> If true, evaluated to true and executed the action</returns>
    public virtual bool EvaluateAction(SaveGame game, EvaluatorVariables context) {
        if (Enabled) {
            double result = Expression.GetValue(context);
            if (NumberUtil.IsNonZero(result)) {
                ActivateAction(game, context);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The action done if the expression evaluates to anything other than 0.
    /// </summary>
    protected virtual void ActivateAction(SaveGame saveGame, EvaluatorVariables context) {
    }

    public virtual void Unload() {
    }

}
