/*
 * Builds one Currency for each CurrencyType value for a save game. It passes BecomeCurrentGame and
 * ResignCurrentGame on to every one of them. The static Initialize registers an evaluator variable
 * named Currency.<Type> for each type. Each variable reads that type's balance from the save game
 * found in the evaluation context.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;
using Rebar.Analytics;


namespace Rebar.Saving
{
	public class CurrencyManager
	{

		public static void Initialize() {
			var enumValues = Enum.GetValues (typeof(CurrencyType)) as CurrencyType[];

			foreach (var constType in enumValues) {
				// Copied into a local inside the loop so that each getter closure captures its own
				// type.
				var type = constType;
				ContextVariableGetter getter = (ref EvaluatorVariables context) => {
					return SaveGameExtensions.GetSaveGame(context).Currency.GetCurrency(type).Balance;
				};
				EvaluatorVariables.Instance.SetVariable ("Currency." + constType, getter);
			}
		}

		public readonly Dictionary<CurrencyType, Currency> Currencies = new Dictionary<CurrencyType, Currency>();

		public CurrencyManager(ISaveGameBase saveGame)
		{
			var enumValues = Enum.GetValues(typeof(CurrencyType)) as CurrencyType[];
			foreach (var type in enumValues) {
				var currency = new Currency (type, saveGame);
				Currencies[type] = currency;
			}
		}

		public Currency Basic
		{
			get {
				return Currencies[CurrencyType.Basic];
			}
		}

		public Currency Premium
		{
			get {
				return Currencies[CurrencyType.Premium];
			}
		}

		public Currency GetCurrency(CurrencyType type) {
			return Currencies[type];
		}

		public void BecomeCurrentGame() {
			foreach (var cur in Currencies.Values) {
				cur.BecomeCurrentGame();
			}
		}

		public void ResignCurrentGame() {
			foreach (var cur in Currencies.Values) {
				cur.ResignCurrentGame();
			}
		}
	}
}
