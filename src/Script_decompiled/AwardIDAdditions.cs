/*
 * Builds an award's basic and premium currency and its raputation from configuration values keyed
 * by the award ID. Each value is evaluated against variables taken from the save game.
 */
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;

public static class AwardIDAdditions
{
	public static AwardData GetAwardData(AwardID id, SaveGame saveGame)
	{
		var context = new EvaluatorVariables();
		saveGame.AddToContext(context);
		AwardData award = new AwardData();
		GetAwardData(id, context, ref award);
		return award;
	}

	public static void GetAwardData(AwardID id, EvaluatorVariables context, ref AwardData award)
	{
		// A null award is replaced, and the caller's reference then points to the new one. An
		// existing award gets the amounts added to it.
		if (award == null)
		{
			award = new AwardData();
		}
		var config = ConfigurationFile.Instance;
		string prefix = "Award." + id + ".";
		award.AddCurrency(CurrencyType.Basic, config.GetIntValue(prefix + "Basic", context));
		award.AddCurrency(CurrencyType.Premium, config.GetIntValue(prefix + "Premium", context));
		award.AddRaputation(config.GetIntValue(prefix + "Raputation", context));
	}
}
