/*
 * Keeps a save's list of currency and item transactions, a list of unclaimed ones, and per-device
 * offer totals, and answers balance queries by summing over the transactions. Sums are cached in
 * KnownBalances and expiry dates in KnownExpirationDates. AddTransaction updates cached entries in
 * place, while withdrawals, Merge and SetTapjoyTotal drop the affected keys so the next query
 * recomputes them. BecomeCurrentGame must run before adding, claiming or withdrawing, because
 * those paths report gains through SaveGame. Merge combines two copies of this data by transaction
 * identifier and by taking the larger per-device figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Config;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Saving
{
    [SerializationInclusionStrategyAttribute(InclusionStrategyLevel.All, InclusionStrategyLevel.All, IncludeProperties = InclusionStrategyLevel.None, IncludeFields = InclusionStrategyLevel.None)]
    public class MergedTransactionDataBase : ReflectionSerializable
    {
        [SerializeAttribute]
        private List<TransactionData> Transactions = new List<TransactionData>();

        [SerializeAttribute]
        private List<TransactionData> UnclaimedTransactions = new List<TransactionData>();

        [SerializeAttribute]
        private Dictionary<string, TapjoyData> TapjoyBalances = new Dictionary<string, TapjoyData>();
        /// <summary>
        /// Key under which the summed offer total is cached in KnownBalances, alongside currency
        /// type names and item IDs.
        /// </summary>
        private const string TapjoyBalanceID = "TapjoyBalance";
        /// <summary>
        /// Cached sums, not marked for serialization; filled lazily by the getters below and
        /// patched or invalidated by the mutating methods.
        /// </summary>
        private Dictionary<string, SecureValue> knownBalances;
        private Dictionary<string, DateTime> knownExpirationDates;
        /// <summary>
        /// Assigned only by BecomeCurrentGame; used when reporting purchased or promo-code gains.
        /// </summary>
        private ISaveGameBase SaveGame;

        public MergedTransactionDataBase()
        {
        }

        /// <summary>
        /// Created on first access and afterwards only cleared, never set back to null.
        /// </summary>
        private Dictionary<string, SecureValue> KnownBalances
        {
            get
            {
                if (knownBalances == null) {
                    knownBalances = new Dictionary<string, SecureValue>();
                }

                return knownBalances;
            }
        }

        private Dictionary<string, DateTime> KnownExpirationDates
        {
            get
            {
                if (knownExpirationDates == null) {
                    knownExpirationDates = new Dictionary<string, DateTime>();
                }

                return knownExpirationDates;
            }
        }

        /// <summary>
        /// Appends the other side's transactions whose Identifier is not already present, so a
        /// transaction held by both sides is kept once. Unclaimed transactions are not merged.
        /// </summary>
        public void Merge(MergedTransactionDataBase currencyData)
        {
            var myIDs = new HashSet<string>(Transactions.Select(tx => tx.Identifier));
            foreach (var transaction in currencyData.Transactions) {
                if (!myIDs.Contains(transaction.Identifier)) {
                    myIDs.Add(transaction.Identifier);
                    Transactions.Add(transaction);
                }
            }
            foreach (var key in currencyData.TapjoyBalances.Keys) {
                if (TapjoyBalances.ContainsKey(key)) {
                    var existingBalance = TapjoyBalances[key];
                    var otherBalance = currencyData.TapjoyBalances[key];
                    // Each field takes the larger value on its own, so a merged entry can pair
                    // Earned from one side with ZeroValue from the other. TapjoyData is a class,
                    // so changing existingBalance updates the stored entry directly.
                    existingBalance.Earned = Mathf.Max(existingBalance.Earned, otherBalance.Earned);
                    existingBalance.ZeroValue = Mathf.Max(existingBalance.ZeroValue, otherBalance.ZeroValue);
                } else {
                    TapjoyBalances[key] = currencyData.TapjoyBalances[key];
                }
            }
            // Currency, item and offer sums may all have changed, so every cached balance is
            // dropped.
            KnownBalances.Clear();
        }

        public int GetTapjoyMergedCurrency()
        {
            SecureValue tapjoyBalance;
            if (!KnownBalances.TryGetValue(TapjoyBalanceID, out tapjoyBalance)) {
                // Sums Earned across all devices. For example, devices with Earned 30 and 20 give
                // 50.
                KnownBalances[TapjoyBalanceID] = tapjoyBalance = (SecureValue)TapjoyBalances.Values.Sum(tj => tj.Earned);
            }
            return tapjoyBalance;
        }

        public int GetInventory(string itemID)
        {
            SecureValue balance;
            if (!KnownBalances.TryGetValue(itemID, out balance)) {
                // Cached per item ID. AddTransaction adds new amounts to an entry once it is
                // cached, so it stays current without a rescan.
                KnownBalances[itemID] = balance = (SecureValue)Transactions.Sum(tx => tx.GetInventory(itemID));
            }
            return balance;
        }

        public int GetCurrency(CurrencyType type)
        {
            SecureValue currencyBalance;
            // Keyed by the enum name. WithdrawAll and WithdrawForTransaction remove these same
            // names from the cache.
            if (!KnownBalances.TryGetValue(type.ToString(), out currencyBalance)) {
                KnownBalances[type.ToString()] = currencyBalance = (SecureValue)Transactions.Sum(tx => tx.GetCurrency(type));
            }
            return currencyBalance;
        }

        /// <summary>
        /// A null type counts transactions with any withdrawable currency.
        /// </summary>
        public int CountTransactionsWithWithdrawableCurrency(DateTime now, CurrencyType? type = null)
        {
            return Transactions.Count(tx => tx.GetWithdrawableCurrency(now, type) > 0);
        }

        public bool WithdrawAll(DateTime now)
        {
            bool didWithdraw = false;
            foreach (var tx in Transactions) {
                if (tx.WithdrawFromAll(now)) {
                    didWithdraw = true;
                }
            }

            // TransactionData.GetCurrency includes amounts already withdrawn from trust funds, so
            // a withdrawal changes every currency sum. Item and offer caches stay valid.
            if (didWithdraw) {
                // Update known currency
                foreach (var typeName in Enum.GetNames(typeof(CurrencyType))) {
                    KnownBalances.Remove(typeName);
                }
            }

            return didWithdraw;
        }

        public int GetWithdrawableCurrency(DateTime now, CurrencyType type)
        {
            return Transactions.Sum(tx => tx.GetWithdrawableCurrency(now, type));
        }

        public int GetTotalRemainingTrustFundBalance(CurrencyType type)
        {
            return Transactions.Sum(tx => tx.GetRemainingTrustFundCurrency(type));
        }

        public DateTime GetExpirationDate(ExpirableItem item)
        {
            DateTime expirationDate;
            if (!KnownExpirationDates.TryGetValue(item.ID, out expirationDate)) {
                // Dates of transactions holding the item, converted to UTC and sorted ascending.
                var sortedTransactionDates = Transactions.Where(tx => tx.HasExpirable(item.ID)).Select(tx => tx.TransactionDate.ToUniversalTime()).OrderBy(t => t);
                var lastExpirationDate = DateTime.MinValue;
                foreach (var date in sortedTransactionDates) {
                    // A purchase made before the running expiry is extended from that expiry
                    // rather than from its own date. For example, if the first purchase expires
                    // after the second purchase's date, the second result is computed from the
                    // first expiry.
                    if (date < lastExpirationDate) {
                        lastExpirationDate = item.CalculateExpirationDate(lastExpirationDate);
                    } else {
                        lastExpirationDate = item.CalculateExpirationDate(date);
                    }
                }
                // Stays DateTime.MinValue when no transaction holds the item. The value is cached
                // until AddTransaction or ClearTransactions drops it.
                KnownExpirationDates[item.ID] = expirationDate = lastExpirationDate;
            }

            return expirationDate;
        }

        public int Count { get { return Transactions.Count; } }

        public void AddTransaction(TransactionData txData)
        {
            // An identifier found in either the claimed or the unclaimed list is ignored, so
            // replaying the same transaction adds nothing.
            if (TransactionExists(txData.Identifier)) {
                return;
            }

            Transactions.Add(txData);

            foreach (var inventoryItem in txData.GetInventoryEntries()) {
                // Only keys already cached are patched. Uncached ones are summed from the full
                // list on their next query, which would double-count if they were added here too.
                if (KnownBalances.ContainsKey(inventoryItem.Key)) {
                    KnownBalances[inventoryItem.Key] += inventoryItem.Value;
                }
            }

            foreach (var expirable in txData.GetExpirables()) {
                // The expiry depends on all purchase dates, so it is recomputed on the next query
                // rather than patched.
                KnownExpirationDates.Remove(expirable);
            }

            foreach (CurrencyType type in Enum.GetValues(typeof(CurrencyType))) {
                // Patches each currency's cached sum and, for a transaction with a Source, reports
                // the amount as purchased.
                AddCurrencyToKnownBalances(txData.TransactionDate, txData, type);
            }

            // A sourced transaction keeps its Source only while some trust fund entry still has
            // something withdrawable. DateTime.MaxValue makes every entry not last withdrawn on
            // the maximum date eligible.
            if (txData.Source != null) {
                if (txData.GetWithdrawableCurrency(DateTime.MaxValue, null) == 0) {
                    txData.Source = null;
                }
            }
        }

        /// <summary>
        /// The cached sum is patched only for positive amounts already cached. The purchase report
        /// goes through SaveGame even when the amount is zero, so SaveGame must be set.
        /// </summary>
        private void AddCurrencyToKnownBalances(DateTime now, TransactionData txData, CurrencyType type)
        {
            var key = type.ToString();
            int amount = txData.GetCurrency(type);
            if (amount > 0) {
                if (KnownBalances.ContainsKey(key)) {
                    KnownBalances[key] += amount;
                }
            }

            if (!string.IsNullOrEmpty(txData.Source)) {
                SaveGame.Currency.GetCurrency(type).CurrencyGained(txData.Source, Currency.CurrencySourceType.Purchased, amount);
            }
        }

        public void AddUnclaimedTransaction(TransactionData txData)
        {
            // Rejects identifiers present in either list, so a claimed transaction cannot come
            // back as unclaimed.
            if (TransactionExists(txData.Identifier)) {
                return;
            }

            UnclaimedTransactions.Add(txData);
        }

        public void ClaimTransaction(TransactionData tx)
        {
            if (UnclaimedTransactions.Remove(tx)) {
                var source = tx.Source ?? "promo code";
                // Source is cleared before AddTransaction so the gain is not reported as
                // purchased. Instead, the before-and-after difference per currency is reported
                // under the original source, or "promo code" if there was none. For example, a
                // currency at 100 before and 150 after reports 50.
                tx.Source = null;
                var prevCurrencyValues = new Dictionary<CurrencyType, int>();
                foreach (CurrencyType type in Enum.GetValues(typeof(CurrencyType))) {
                    // Reading each currency here also caches it, so AddTransaction patches the
                    // entry and the second read reflects the claim.
                    prevCurrencyValues[type] = GetCurrency(type);
                }
                AddTransaction(tx);
                foreach (CurrencyType type in Enum.GetValues(typeof(CurrencyType))) {
                    var diff = GetCurrency(type) - prevCurrencyValues[type];
                    if (diff > 0) {
                        SaveGame.Currency.GetCurrency(type).CurrencyGained(source, Currency.CurrencySourceType.EarnedFromPromoCode, diff);
                    }
                }
            }
        }

        public List<TransactionData> GetUnclaimedTransactions()
        {
            // Returns the stored list itself, so changes made by the caller alter this object's
            // state.
            return UnclaimedTransactions;
        }

        public void WithdrawForTransaction(TransactionData tx, DateTime now)
        {
            // Withdraws from one transaction only, with the same invalidation of currency sums as
            // WithdrawAll.
            if (tx.WithdrawFromAll(now)) {
                // Update known currency
                foreach (var typeName in Enum.GetNames(typeof(CurrencyType))) {
                    KnownBalances.Remove(typeName);
                }
            }
        }

        public List<TransactionData> GetTransactionsWithWithdrawableCurrency(DateTime now, CurrencyType? currency = null)
        {
            return (from tx in Transactions
                    where tx.GetWithdrawableCurrency(now, currency) > 0
                    select tx).ToList();
        }

        public bool TransactionExists(string id)
        {
            // Linear scans of both lists.
            if (Transactions.Any(tx => tx.Identifier == id)) {
                return true;
            }
            if (UnclaimedTransactions.Any(tx => tx.Identifier == id)) {
                return true;
            }
            return false;
        }

        public void ClearTransactions(SaveGame saveGame)
        {
            KnownBalances.Clear();
            KnownExpirationDates.Clear();
            UnclaimedTransactions.Clear();
            // The copy lets the loop still visit the removed transactions after the stored list is
            // emptied, so each expirable they held is refreshed against the cleared state. Offer
            // balances are left untouched.
            var transactionsCopy = new List<TransactionData>(Transactions);
            Transactions.Clear();
            foreach (var transaction in transactionsCopy) {
                foreach (var expirableName in transaction.GetExpirables()) {
                    // Names with no configured expirable are skipped.
                    var expirableItem = ConfigurationFile.Instance.Expirables.Get(expirableName);
                    if (expirableItem != null) {
                        expirableItem.UpdateExpirationDate(saveGame);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the reported total as a baseline the first time a device is seen and returns 0.
        /// Later, larger totals add the difference to Earned. For example, a first call with 50
        /// stores ZeroValue 50 and Earned 0, and a second call with 80 returns 30 and stores Earned
        /// 30 and ZeroValue 80. Totals at or below the baseline change nothing and return 0.
        /// </summary>
        public int SetTapjoyTotal(int newTotalAmountAwardedForOffers)
        {
            var deviceID = SystemInfo.deviceUniqueIdentifier;
            TapjoyData tapjoyData;
            int newAwardedOnThisDevice = 0;
            if (!TapjoyBalances.TryGetValue(deviceID, out tapjoyData)) {
                tapjoyData = new TapjoyData();
                tapjoyData.ZeroValue = newTotalAmountAwardedForOffers;
            } else if (tapjoyData.ZeroValue < newTotalAmountAwardedForOffers) {
                newAwardedOnThisDevice = newTotalAmountAwardedForOffers - tapjoyData.ZeroValue;
                tapjoyData.Earned += newAwardedOnThisDevice;
                tapjoyData.ZeroValue = newTotalAmountAwardedForOffers;
            }
            TapjoyBalances[deviceID] = tapjoyData;
            // Drops the cached offer sum so GetTapjoyMergedCurrency recomputes it.
            KnownBalances.Remove(TapjoyBalanceID);
            return newAwardedOnThisDevice;
        }

        public void BecomeCurrentGame(ISaveGameBase saveGame)
        {
            // Propagates the save game to every transaction, claimed and unclaimed, since their
            // withdrawal and contents code reports through it.
            SaveGame = saveGame;
            foreach (var transaction in Transactions) {
                transaction.SaveGame = saveGame;
            }
            foreach (var transaction in UnclaimedTransactions) {
                transaction.SaveGame = saveGame;
            }
        }

        public override string ToString()
        {
            var transactionData = "{" + string.Join(", ", Transactions.Select(e => e.ToString()).ToArray()) + "}";
            var unclaimedTransactionData = "{" + string.Join(", ", UnclaimedTransactions.Select(e => e.ToString()).ToArray()) + "}";
            return string.Format("[MergedTransactionData: Transactions={0}, TapjoyBalances={1}, UnclaimedTransactions={2}]", transactionData, TapjoyBalances, unclaimedTransactionData);
        }

        /// <summary>
        /// Per-device offer record: ZeroValue is the last total reported by the device, and Earned
        /// is the growth accumulated since the first report. Equality and hash compare both fields
        /// by value.
        /// </summary>
        public class TapjoyData : ReflectionSerializable, IEquatable<TapjoyData>
        {
            public SecureValue ZeroValue = 0;
            public SecureValue Earned = 0;

            public TapjoyData()
            {
            }

            bool IEquatable<TapjoyData>.Equals(TapjoyData other)
            {
                if (other == null)
                    return false;
                return other.ZeroValue == ZeroValue && other.Earned == Earned;
            }

            public override bool Equals(object other)
            {
                return (this as IEquatable<TapjoyData>).Equals(other as TapjoyData);
            }

            public override int GetHashCode()
            {
                return ZeroValue.GetHashCode() ^ Earned.GetHashCode();
            }

            public override string ToString()
            {
                return string.Format("[TapjoyData: ZeroValue={0}, Earned={1}]", ZeroValue, Earned);
            }
        }
    }
}
