/*
 * Describes each currency type from the static configuration's "Currency" section, and formats and
 * parses currency amounts. The constructor reads one type's entry and fills defaults where keys
 * are absent. GetConfiguration caches the result per type, and ParseCurrency reuses that cache
 * when it scans every type. ParseCurrency tries each type's ConfigSymbols as a prefix and passes
 * the rest of the input to ExpressionParser. ToString puts FormatSymbol in front of a full or
 * shortened amount.
 */
using System.Collections.Generic;
using System.Linq;
using Rebar.Config;
using Rebar.Util;

namespace Rebar.Saving
{
	public class CurrencyConfiguration
	{
		public readonly CurrencyType Type;
		public readonly SecureValue InitialValue;
		public readonly bool Tapjoy;
		public readonly string[] SourceEvents;
		public readonly string SpentEvent;
		public readonly string[] ConfigSymbols;
		public readonly string FormatSymbol;
		public readonly string Abbreviation;
		public readonly bool IsPrimarySauronCurrency;
		public readonly bool IsSecondarySauronCurrency;
		public readonly int SortOrder;
		public readonly Dictionary<string, int> EventCoalescingLimit;

		public CurrencyConfiguration(CurrencyType type)
		{
			Type = type;
			var currencyConfig = StaticConfigurationFile.StaticConfig.GetChildDictionary("Currency", Type.ToString());
			InitialValue = (SecureValue)currencyConfig.GetValueType<int>("InitialValue");
			Tapjoy = currencyConfig.GetValueType<bool>("Tapjoy");
			var events = currencyConfig.GetList<string>("SourceEvents");
			if (events != null)
				SourceEvents = events.Select(o => o.SafeToString()).ToArray();
			else
				SourceEvents = null;

			SpentEvent = currencyConfig.Get<string, string, object>("SpentEvent");
			ConfigSymbols = currencyConfig.GetList<string>("ConfigSymbols", ',').Select(s => s.ToString()).ToArray();
			FormatSymbol = currencyConfig.Get<string, string, object>("FormatSymbol", string.Empty);
			Abbreviation = currencyConfig.Get<string, string, object>("Abbreviation");
			// When no abbreviation is configured, Basic becomes "bas", Premium becomes "prm", and
			// any other type uses its own name.
			if (Abbreviation == null)
			{
				switch(Type.ToString())
				{
				case "Basic":     Abbreviation = "bas"; break;
				case "Premium":   Abbreviation = "prm"; break;
				default:          Abbreviation = Type.ToString(); break;
				}
			}
			// By default Premium is primary and Basic is secondary. A currency marked primary is
			// never also secondary, because the secondary read is skipped for it.
			IsPrimarySauronCurrency = currencyConfig.GetValueType<bool>("PrimaryCurrency", Type.ToString() == "Premium");
			IsSecondarySauronCurrency = !IsPrimarySauronCurrency && currencyConfig.GetValueType<bool>("SecondaryCurrency", Type.ToString() == "Basic");
			// The default order puts Premium at 1, Basic at 2, and every other type at its enum
			// value.
			SortOrder = currencyConfig.GetValueType<int>("SortOrder", Type.ToString() == "Premium" ? 1 : (Type.ToString() == "Basic" ? 2 : (int)Type));

			EventCoalescingLimit = new Dictionary<string, int>();
			var evtCoalLimits = currencyConfig.Get<Dictionary<string, object>, string, object>("EventCoalescingLimits");
			if (evtCoalLimits != null)
			{
				// Only entries whose value is a nested dictionary are kept, each mapped to its
				// "minChange" integer; other entries are ignored.
				foreach (var evt in evtCoalLimits)
					if (evt.Value is Dictionary<string, object>)
						EventCoalescingLimit[evt.Key] = (evt.Value as Dictionary<string, object>).Get<int, string, object>("minChange");
			}
		}

		public static bool ParseCurrency(string input, out CurrencyType type, out int amount)
		{
			EvaluatorFunc f;
			bool isConstant;
			if(ParseCurrency(input, out type, out f, out isConstant))
			{
				// The amount function is evaluated once with a null argument, and the result is
				// truncated to an int.
				amount = (int) f(null);
				return true;
			}
			amount = 0;
			return false;
		}

		public static bool ParseCurrency(string input, out CurrencyType type, out EvaluatorFunc amountFunc, out bool isConstant)
		{
			foreach (var t in (CurrencyType[])System.Enum.GetValues(typeof(CurrencyType)))
			{
				var conf = t.GetConfiguration();
				foreach (var sym in conf.ConfigSymbols)
				{
					// The first symbol, in enum order and then list order, that prefixes the input
					// and leaves a parsable remainder wins. If the remainder fails to parse, the
					// search goes on.
					if (input.StartsWith(sym))
					{
						amountFunc = ExpressionParser.ParseInfixToSecureFunction(input.Substring(sym.Length), out isConstant);
						if (amountFunc != null)
						{
							type = t;
							return true;
						}
					}
				}
			}
			// On failure the outputs are still set: Basic, no function, and isConstant true.
			type = CurrencyType.Basic;
			amountFunc = null;
			isConstant = true;
			return false;
		}
	}

	public static class CurrencyTypeExtensions
	{
		private static Dictionary<CurrencyType, CurrencyConfiguration> currencyConfigurations = new Dictionary<CurrencyType, CurrencyConfiguration>();

		public static CurrencyConfiguration GetConfiguration(this CurrencyType type)
		{
			CurrencyConfiguration conf;
			// Each type's configuration is built on first request and reused after that.
			if (!currencyConfigurations.TryGetValue(type, out conf))
			{
				currencyConfigurations[type] = conf = new CurrencyConfiguration (type);
			} 
			return conf;
		}

		public static string ToString(this CurrencyType type, float amount, bool shortStr=false)
		{
		    string message;
			// The short form applies only from 10000 up. For example, 12345 becomes 12.345, which
			// "N1" formats as "12.3", giving "12.3K".
			if (amount >= 10000 && shortStr)
			{
				string unit;
				string decimals;
				if (amount < 1000000f)
				{
					amount /= 1000;
					decimals = "N1";
					unit = "K";
				}
				else if (amount < 1000000000)
				{
					amount /= 1000000;
					unit = "M";
					// Millions and billions keep two decimals below 10 and one decimal from 10 up,
					// so 2500000 gives "2.50" before trimming.
					decimals = amount >= 10 ? "N1" : "N2";
				}
				else
				{
					amount /= 1000000000;
					unit = "B";
					decimals = amount >= 10 ? "N1" : "N2";
				}
				message =  amount.ToString(decimals);
				// Trailing zeros are removed, and so is the decimal point if nothing follows it:
				// "2.50" becomes "2.5" and "10.0" becomes "10".
				if (message.Contains("."))
					for (int idx = message.Length-1; idx >=0; idx--)
						if (message[idx] == '.')
						{
							message = message.Substring(0, idx);
							break;
						}
						else if (message[idx] != '0')
						{
							message = message.Substring(0, idx+1);
							break;
						}
				message = message + unit;
				
			}
			else
			{
				// Below 10000, or when shortStr is false, the whole amount is shown with group
				// separators and no decimals.
				message = amount.ToString("N0");
			}
			return GetConfiguration(type).FormatSymbol + message;
		}
	}
}
