/*
 * Holds one prize tier parsed from a dictionary: display text, award data and a condition
 * expression that is parsed lazily on first access. A group without an expression gets "0".
 */
using System.Collections.Generic;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;

public class TeamPlayPrizeGroup {
	public string Display {
		get;
		private set;
	}
	
	public string RawCondition {
		get;
		private set;
	}
	
	private EvaluatorExpression condition;
	public EvaluatorExpression Condition {
		get {
			if (condition == null) {
				condition = ExpressionParser.ParseInfixToExpression(RawCondition);
			}
			return condition;
		}
	}
	
	public AwardData Prizes {
		get;
		private set;
	}
	
	public TeamPlayPrizeGroup(Dictionary<string, object> dictionary) {
		Display = dictionary.Get("placeDisplay", string.Empty);
		RawCondition = dictionary.Get("expression", "0");
		Prizes = AwardDataParser.Instance.ConstructFromDictionary(dictionary.GetChildDictionary("prizes"));
	}
}
