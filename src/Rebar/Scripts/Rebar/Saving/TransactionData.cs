/*
 * Represents one award transaction: an identifier, an optional source label, a date and a list of
 * award entries. Every entry passes through GetEntryForTransaction with the owning save game.
 * Queries sum regular currency, trust-fund entries that pay out over time, inventory items and
 * expirables. WithdrawFromAll advances eligible trust funds and reports each amount gained through
 * SaveGame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Util;

namespace Rebar.Saving
{
    public class TransactionData : ReflectionSerializable, IEquatable<TransactionData>
    {
        public string Identifier;
        [OptionalAttribute]
        public string Source;
        TransactionAwardData contents;
        public DateTime TransactionDate;

        [DoNotSerializeAttribute]
        public ISaveGameBase SaveGame;

        private TransactionData()
        {
        }

        public TransactionData(ISaveGameBase saveGame, string identifier, DateTime transactionDate)
        {
            this.SaveGame = saveGame;
            this.Identifier = identifier;
            // The date is stored after rounding by PropertyList.NearestPListDateTime, and Equals
            // compares this stored value.
            this.TransactionDate = PropertyList.NearestPListDateTime(transactionDate);
        }

        /// <summary>
        /// Equal when identifier, stored date and award entries in order all match.
        /// </summary>
        bool IEquatable<TransactionData>.Equals(TransactionData other)
        {
            if (other == null) {
                return false;
            }
            if (Identifier != other.Identifier || TransactionDate != other.TransactionDate) {
                return false;
            }
            if (!Contents.SequenceEqual(other.Contents)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The setter converts each entry using the current SaveGame, so SaveGame should be set
        /// before assigning. The getter lazily creates an empty list.
        /// </summary>
        public AwardData Contents {
            set {
                contents = new TransactionAwardData(SaveGame, value);
            }
            get {
                if (contents == null) {
                    contents = new TransactionAwardData(SaveGame);
                }
                return contents;
            }
        }

        public class TransactionAwardData : AwardData
        {
            [DoNotSerializeAttribute]
            private ISaveGameBase SaveGame;

            private TransactionAwardData()
            {
            }

            public TransactionAwardData(ISaveGameBase saveGame)
            {
                this.SaveGame = saveGame;
            }

            public TransactionAwardData(ISaveGameBase saveGame, AwardData awardData)
            {
                this.SaveGame = saveGame;
                foreach (var entry in awardData) {
                    Add(entry.GetEntryForTransaction(saveGame));
                }
            }

            /// <summary>
            /// Every added entry is converted for this save game before it is stored.
            /// </summary>
            public override void Add(AwardEntry entry)
            {
                base.Add(entry.GetEntryForTransaction(this.SaveGame));
            }
        }

        public int GetInventory(string itemID)
        {
            var item =  Contents.GetInventory(itemID);
            if (item == null) {
                return 0;
            }
            return item.Amount;
        }

        public int GetCurrency(CurrencyType type)
        {
            var regularCurrency = 0;
            var currencyEntry = Contents.GetCurrency(type);
            if (currencyEntry != null) {
                regularCurrency = currencyEntry.Amount;
            }
            // Trust funds count only what has been withdrawn. For example, regular 100 plus a fund
            // with Amount 300 and Withdrawn 50 gives 150.
            var trustFundCurrency = Contents.OfType<AwardEntryTrustFund>().Where(e => e.Currency == type).Sum(e => e.Withdrawn);
            return regularCurrency + trustFundCurrency;
        }

        public bool HasTrustFund(CurrencyType? type = null)
        {
            var trustFundEntries = Contents.OfType<AwardEntryTrustFund>();
            if (type == null) {
                return trustFundEntries.Any();
            }
            return trustFundEntries.Any(e => e.Currency == type);
        }

        private IEnumerable<AwardEntryTrustFund> GetWithdrawableTrustFundEntries(DateTime now, CurrencyType? type)
        {
            // An entry is eligible only if its last withdrawal fell on an earlier calendar day
            // than now, which limits it to one withdrawal per day.
            var trustFundEntries = Contents.OfType<AwardEntryTrustFund>().Where(e => e.LastDateWithdrawn.Date < now.Date);
            if (type == null) {
                return trustFundEntries;
            }
            return trustFundEntries.Where(e => e.Currency == type);
        }

        public int GetWithdrawableCurrency(DateTime now, CurrencyType? type)
        {
            return GetWithdrawableTrustFundEntries(now, type).Sum(e => e.Withdrawable);
        }

        public int GetRemainingTrustFundCurrency(CurrencyType type)
        {
            // The unpaid part of each matching fund, Amount minus Withdrawn.
            return Contents.OfType<AwardEntryTrustFund>().Where(e => e.Currency == type).Sum(e => e.Amount - e.Withdrawn);
        }

        public bool HasExpirable(string itemID)
        {
            return Contents.OfType<AwardEntryExpirable>().Any(e => e.ExpirableItemID == itemID);
        }

        public Dictionary<string, SecureValue> GetInventoryEntries()
        {
            // ToDictionary throws an ArgumentException if two inventory entries share an ItemID.
            return Contents.OfType<AwardEntryInventory>().ToDictionary(e => e.ItemID, e => e.Amount);
        }

        public IEnumerable<string> GetExpirables()
        {
            return Contents.OfType<AwardEntryExpirable>().Select(e => e.ExpirableItemID);
        }

        /// <summary>
        /// For each eligible entry, the difference in Withdrawn before and after Withdraw is
        /// reported under Source, or "trust fund" when there is none. A report is made even when
        /// the difference is zero.
        /// </summary>
        public bool WithdrawFromAll(DateTime now)
        {
            var didWithdraw = false;
            foreach (var e in GetWithdrawableTrustFundEntries(now, null)) {
                var prevWithdrawn = e.Withdrawn;
                didWithdraw |= e.Withdraw(now);
                var withdrawn = (e.Withdrawn - prevWithdrawn);
                var source = this.Source ?? "trust fund";
                SaveGame.Currency.GetCurrency(e.Currency).CurrencyGained(source, Currency.CurrencySourceType.Withdrawn, withdrawn);
            }
            return didWithdraw;
        }

        public override void Serialize(ISerializer serializer)
        {
            base.Serialize(serializer);
        }

        public override string ToString()
        {
            var contentsString = string.Join(", ", Contents.Select(e => e.ToString()).ToArray());
            return string.Format("[TransactionData: Identifier={0}, Source={1}, Contents=[{2}] TransactionDate={3}]", Identifier, Source, contentsString, TransactionDate);
        }
    }
}
