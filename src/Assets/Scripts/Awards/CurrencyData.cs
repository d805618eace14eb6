/*
 * Keeps separate running totals of what has been earned and spent for each currency, and the
 * balance is always their difference. The constructor seeds the earned totals from each currency's
 * configured initial value. Currencies without an entry read as zero.
 */
using Rebar.Util;
using System;
using System.Collections.Generic;

namespace Rebar.Saving
{
    public class CurrencyData : ReflectionSerializable
    {
        [IgnoreNonTrivialValue]
        private Dictionary<CurrencyType, SecureValue> Earned = new Dictionary<CurrencyType, SecureValue>();
        private Dictionary<CurrencyType, SecureValue> Spent = new Dictionary<CurrencyType, SecureValue>();

        public CurrencyData()
        {
            foreach (CurrencyType type in Enum.GetValues(typeof(CurrencyType)))
                Earned[type] = type.GetConfiguration().InitialValue;
        }

        /// <summary>
        /// For example, an initial value of 100, earning 50 and spending 30 gives 150 - 30 = 120.
        /// </summary>
        public int GetBalance(CurrencyType type)
        {
            return GetEarned(type) - GetSpent(type);
        }

        /// <summary>
        /// Only raises the spent total. The earned total is left unchanged, and no balance check is
        /// made, so the balance can fall below zero.
        /// </summary>
        public void Spend(CurrencyType type, int amount)
        {
            SetSpent(type, GetSpent(type) + amount);
        }

        public void Earn(CurrencyType type, int amount)
        {
            SetEarned(type, GetEarned(type) + amount);
        }

        public int GetSpent(CurrencyType type)
        {
            SecureValue value;
            // A currency that has never been spent reads as 0 rather than throwing.
            return Spent.TryGetValue(type, out value) ? (int)value : 0;
        }

        public void SetSpent(CurrencyType type, int amount)
        {
            // Replaces the stored total rather than adding to it, and the int is converted to
            // SecureValue on assignment.
            Spent[type] = amount;
        }

        public int GetEarned(CurrencyType type)
        {
            SecureValue value;
            return Earned.TryGetValue(type, out value) ? (int)value : 0;
        }

        public void SetEarned(CurrencyType type, int amount)
        {
            Earned[type] = amount;
        }

        public override bool HasNontrivialData()
        {
            return base.HasNontrivialData();
        }
    }
}
