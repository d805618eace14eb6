/*
 * Defines a configured action that adds an amount to a named quest event in the save when its
 * expression is non-zero and the player is logged in. The amount is an expression evaluated at
 * activation time.
 */
using Rebar;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using System.Collections.Generic;

public class EvaluatedQuestEvent : EvaluatedAction {

    public readonly string EventID;
	public readonly EvaluatorExpression AmountExpression;
	
	public EvaluatedQuestEvent(Dictionary<string,object> dict, int sortOrder) : base(dict, sortOrder) {
        EventID = dict.Get("eventID", string.Empty);
        // If no amount is given, each activation adds 1.
        string amountExpression = dict.Get("amount", "1");
        AmountExpression = ExpressionParser.ParseInfixToExpression(amountExpression, true);
        
        // Only narrows the base decision, so an already-disabled event stays disabled.
        if (Enabled) {
            // A constant amount must be positive; variable amounts are checked only at activation.
            Enabled = !string.IsNullOrEmpty(EventID) && EventID[0] != '#'
                && AmountExpression != null && (!AmountExpression.IsConstant || AmountExpression.GetValue() > 0);
        }
    }

    protected override string GetDefaultID(Dictionary<string, object> dict) {
        return dict.Get<string, string, object>("eventID", null);
    }

    public override bool EvaluateAction(SaveGame game, EvaluatorVariables context) {
        return GameServices.IsLoggedIn() && base.EvaluateAction(game, context);
    }

    protected override void ActivateAction(SaveGame saveGame, EvaluatorVariables context) {
        double amountToAdd = AmountExpression.GetValue(context);
        // The cast truncates, so an amount of 1.9 adds 1.
        saveGame.Quests.IncrementEvent(EventID, (int)amountToAdd);
    }
}
