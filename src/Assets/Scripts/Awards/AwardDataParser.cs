/*
 * Turns an award dictionary into AwardData: a count per currency under its configured
 * abbreviation, inventory and expirable item IDs, trust funds and an optional real item. A null
 * dictionary gives null. Instance is a settable static and the method is virtual, so the parser in
 * use can be swapped.
 */
using System.Collections.Generic;
using Rebar.Config;
using Rebar.Util;

namespace Rebar.Saving
{
    public class AwardDataParser
    {
        public static AwardDataParser Instance { get; set; }

        public virtual AwardData ConstructFromDictionary(Dictionary<string, object> awardsObj)
        {
            if (awardsObj == null)
                return null;

            var data = new AwardData();
            // Every currency type is added, with 0 when its abbreviation is absent.
            foreach (var type in (CurrencyType[])System.Enum.GetValues(typeof(CurrencyType)))
            {
                data.AddCurrency(type, awardsObj.GetValueType<int>(type.GetConfiguration().Abbreviation, 0));
            }

            var expirables = ConfigurationFile.Instance != null ? ConfigurationFile.Instance.Expirables : null;
            // "inv" items listed as expirables in the loaded configuration become expirables, and
            // their amounts are dropped; without a configuration, every item stays inventory.
            foreach (var entry in ReadIDs(awardsObj, "inv"))
            {
                if (expirables != null && expirables.Get(entry.Key) != null)
                    data.AddExpirable(entry.Key);
                else
                    data.AddInventory(entry.Key, entry.Value);
            }
            // "exp" items are always expirables; amounts are ignored.
            foreach (var entry in ReadIDs(awardsObj, "exp"))
            {
                data.AddExpirable(entry.Key);
            }

            var trustFunds = awardsObj.GetList("tf");
            if (trustFunds != null)
            {
                foreach (var obj in trustFunds)
                {
                    var dict = obj as Dictionary<string, object>;
                    if (dict == null)
                        continue;
                    CurrencyType currency;
                    // Trust funds with an unknown currency abbreviation are skipped; missing "amt"
                    // and "pay" default to 0.
                    if (ParseAbbreviation(dict.Get("typ", string.Empty), out currency))
                        data.AddTrustFund(currency, dict.GetValueType<int>("amt", 0), dict.GetValueType<int>("pay", 0));
                }
            }

            var real = awardsObj.Get("real", (Dictionary<string, object>)null);
            if (real != null)
                data.AddRealItem(real.Get("id", (string)null), real.Get("name", (string)null), real.Get("verificationCode", (string)null));

            return data;
        }

        /// <summary>
        /// Accepts list items as dictionaries or strings: {id:"bait", amt:3} gives ("bait", 3), "
        /// rod " gives ("rod", 1), and blank strings and other types are skipped. A dictionary
        /// without "id" still adds an empty ID, with amount 1 when "amt" is missing.
        /// </summary>
        private static List<KeyValuePair<string, int>> ReadIDs(Dictionary<string, object> awardsObj, string key)
        {
            var result = new List<KeyValuePair<string, int>>();
            var list = awardsObj.GetList(key, ',');
            if (list == null)
                return result;
            foreach (var obj in list)
            {
                if (obj is Dictionary<string, object>)
                {
                    var dict = (Dictionary<string, object>)obj;
                    result.Add(new KeyValuePair<string, int>(dict.Get("id", string.Empty), dict.GetValueType<int>("amt", 1)));
                }
                else if (obj is string && ((string)obj).Trim().Length > 0)
                {
                    result.Add(new KeyValuePair<string, int>(((string)obj).Trim(), 1));
                }
            }
            return result;
        }

        /// <summary>
        /// Linear search over all currencies; on a miss the out value is Basic and the result
        /// false.
        /// </summary>
        private static bool ParseAbbreviation(string abbreviation, out CurrencyType type)
        {
            foreach (var t in (CurrencyType[])System.Enum.GetValues(typeof(CurrencyType)))
            {
                if (t.GetConfiguration().Abbreviation == abbreviation)
                {
                    type = t;
                    return true;
                }
            }
            type = CurrencyType.Basic;
            return false;
        }
    }
}
