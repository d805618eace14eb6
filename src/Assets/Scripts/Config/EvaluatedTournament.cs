/*
 * Defines a tournament action that computes a fixed-point score and passes it to the tournament
 * game found in the evaluation context. It runs only while Relevancy is non-zero. Score must be a
 * non-constant expression. Relevancy and sort fall back to constants 1 and 0 when they fail to
 * parse.
 */
using Rebar.Config;
using Rebar.Util;
using UnityEngine;
using System.Collections.Generic;

public class EvaluatedTournament : EvaluatedAction {
    public readonly EvaluatorExpression Score;
    public readonly EvaluatorExpression Relevancy;
    public readonly EvaluatorExpression FishOrder;
    public readonly int Decimals;

    /// <summary>
    /// Every tournament uses sort order 0.
    /// </summary>
    public EvaluatedTournament(Dictionary<string, object> dict) : base(dict, 0) {
        string expression = dict.Get("score", string.Empty);
        Score = ExpressionParser.ParseInfixToExpression(expression, true);
        if (Score == null) {
            Debug.LogWarning("No score provided for tournament " + ID + ". Disabling");
            Enabled = false;
        } else if (Score.IsConstant) {
            Debug.LogWarning("Constant score for tournament " + ID + ". Disabling.");
            Enabled = false;
        }

        string relevancy = dict.Get("relevancy", "1");
        Relevancy = ExpressionParser.ParseInfixToExpression(relevancy, true);
        if (Relevancy == null) {
            // A fallback to always relevant keeps Relevancy non-null for EvaluateAction.
            Relevancy = ExpressionParser.ParseInfixToExpression("1", false);
        }

        string sort = dict.Get("sort", "0");
        FishOrder = ExpressionParser.ParseInfixToExpression(sort, true);
        if (FishOrder == null) {
            FishOrder = ExpressionParser.ParseInfixToExpression("0", false);
        }

        // The number of decimal places is kept in the range 0 to 4; the default is 3.
        Decimals = Mathf.Clamp(dict.GetValueType<int>("decimals", 3), 0, 4);
    }

    protected override string GetDefaultID(Dictionary<string, object> dict) {
        return "tournament";
    }

    public override bool EvaluateAction(SaveGame game, EvaluatorVariables context) {
        // Returns true whenever the tournament is relevant, even if the base expression is zero
        // and no score is sent.
        if (Enabled && NumberUtil.IsNonZero(Relevancy.GetValue(context))) {
            base.EvaluateAction(game, context);
            return true;
        }
        return false;
    }

    protected override void ActivateAction(SaveGame saveGame, EvaluatorVariables context) {
        TournamentGame tournGame = TournamentGame.TournamentGameFromContext(context);
        // For example, a score of 12.3456 with Decimals 3 becomes 12345.6 and is truncated to
        // 12345.
        tournGame.TournamentScoreAvailable((long)(Score.GetValue(context) * Mathf.Pow(10, Decimals)));
    }
}
