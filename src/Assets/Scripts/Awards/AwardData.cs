/*
 * Models a bundle of awards (currencies, inventory items, real-world prizes, trust funds and
 * expirable items) that can be checked, applied to a save game, merged, shown as text and written
 * out. AwardData keeps a list of AwardEntry subclasses, and its Add merges a new entry into an
 * existing one with the same Key when that entry's Combine accepts it. ApplyAwards asks every
 * entry's IsValid before calling Apply on any of them, so one invalid entry blocks the whole
 * bundle. ToDictionary and AddToContext pass a shared target to each entry in turn. A static
 * constructor makes the abstract base deserializable by choosing the subclass from the keys in the
 * stored dictionary.
 */
using Rebar.Config;
using Rebar.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rebar.Saving
{
    public abstract class AwardEntry : ReflectionSerializable
    {
        /// <summary>
        /// Wraps whatever deserializer was registered for AwardEntry before this runs: a non-null
        /// result from it wins, and only otherwise is the subclass picked here. Each key tested is
        /// the name of a field declared by one subclass, and the first match wins. A dictionary
        /// with none of these keys yields null.
        /// </summary>
        static AwardEntry()
        {
            var oldDeserializer = ReflectionSerialization.GetDeserializer<AwardEntry>();
            ReflectionSerialization.SetDeserializer<AwardEntry>(obj => {
                var newResult = oldDeserializer?.Invoke(obj);
                if (newResult != null) return newResult;

                // The cast assumes the stored value is a string-keyed dictionary; any other shape
                // throws InvalidCastException.
                var dict = (IDictionary<string, object>)obj;
                ReflectionSerializable serializable = null;
                if (dict.ContainsKey("Withdrawn"))
                    serializable = new AwardEntryTrustFund();
                else if (dict.ContainsKey("ExpirableItemID"))
                    serializable = new AwardEntryExpirable();
                else if (dict.ContainsKey("ItemID"))
                    serializable = new AwardEntryInventory();
                else if (dict.ContainsKey("VerificationCode"))
                    serializable = new AwardEntryRealItem();
                else if (dict.ContainsKey("Type"))
                    serializable = new AwardEntryCurrency();
                if (serializable != null)
                {
                    // The instance comes from the subclass's internal constructor, with a
                    // placeholder key and an amount of 1, and its fields are then filled from the
                    // dictionary.
                    ReflectionSerialization.Deserialize(serializable, new ReflectionDeserializer(dict));
                    return serializable;
                }
                return null;
            });            
        }
        
        public string Key { get; private set; }
        public SecureValue Amount { get; private set; }

        /// <summary>
        /// Rejecting amounts of zero or less means every entry built here holds at least 1. The key
        /// is what AwardData compares to decide which entries may be merged, removed or found by
        /// Contains.
        /// </summary>
        public AwardEntry(string key, int amount)
        {
            if (amount <= 0) throw new ArgumentException("Amount for award must be at least 1, but was " + amount, "amount");
            Amount = amount;
            Key = key;
        }

        /// <summary>
        /// Return the award entry that should be used for record keeping.  This could be the award 
        /// entry itself or a transaction derived from the award entry (maybe for trust funds?).
        /// </summary>
        /// <param name="saveGame"></param>
        /// <returns></returns>
        public virtual AwardEntry GetEntryForTransaction(ISaveGameBase saveGame)
        {
            return this;
        }

        public virtual void AddToContext(Util.EvaluatorVariables context)
        {
            // The variable is named after the key, for example "Award.Currency." followed by the
            // currency type's name.
            context.SetVariable(Key, (int)Amount);
        }

        public virtual string QuantityDisplay
        {
            get
            {
                return Amount.ToString();
            }
        }

        /// <summary>
        /// Apply this award to the given game state.
        /// </summary>
        /// <param name="saveGame"></param>
        public abstract void Apply(ISaveGameBase saveGame, string source);

        /// <summary>
        /// For things that can't actually be awarded,
        /// return false.  (think maxed-out currency)
        /// </summary>
        /// <param name="saveGame"></param>
        /// <returns></returns>
        public virtual bool IsValid(ISaveGameBase saveGame)
        {
            return true;
        }

        /// <summary>
        /// AwardData sorts display strings by this value. Real prizes use -1, currencies 100 plus
        /// their configured sort order, and inventory 200; the base and expirables use 0.
        /// </summary>
        public virtual int DisplayOrder { get { return 0; } }

        /// <summary>
        /// Return a string to display for this item.  Return null to
        /// hide it from the display.
        /// </summary>
        /// <returns></returns>
        public abstract string GetDisplayString();

        /// <summary>
        /// Add values to the dictionary for the round result.
        /// 
        /// Note that subclasses should be sure to set their keys to the appropriate
        /// values here, since the round result needs values in a specific format.
        /// </summary>
        /// <param name="dict"></param>
        public abstract void AddToDictionary(Dictionary<string, object> dict);

        /// <summary>
        /// Returns a merged entry, or null when the two can't be merged. AwardData.Add replaces the
        /// stored entry only on a non-null result.
        /// </summary>
        public abstract AwardEntry Combine(AwardEntry other);
    }

    public class AwardEntryCurrency : AwardEntry
    {
        /// <summary>
        /// The field name "Type" is also the key that sends deserialization to this class.
        /// </summary>
        public CurrencyType Type;
        
        // For deserialization.
        internal AwardEntryCurrency() : base("Award.Currency.<Unset>", 1) {}

        /// <summary>
        /// The type name is part of the key, so two currency entries of the same type share a key
        /// and merge in AwardData.Add. The IsDefined check rejects integers cast to the enum that
        /// match no member.
        /// </summary>
        public AwardEntryCurrency(CurrencyType type, int amount)
            : base("Award.Currency." + type, amount)
        {
            if (!Enum.IsDefined(typeof(CurrencyType), type))
                throw new ArgumentException("Invalid award type " + type, "type");
            this.Type = type;
        }

        public override void Apply(ISaveGameBase saveGame, string source)
        {
            // The source string is passed on to the currency's own award call.
            saveGame.Currency.GetCurrency(Type).AwardInGame(Amount, source);
        }

        public override string GetDisplayString()
        {
            return Type.ToString(Amount, false);
        }

        public override void AddToDictionary(Dictionary<string, object> dict)
        {
            // The amount is stored under the currency's configured abbreviation, so each entry
            // writes a single top-level key.
            dict[Type.GetConfiguration().Abbreviation] = (int)Amount;
        }

        public override AwardEntry Combine(AwardEntry other)
        {
            if (other is AwardEntryCurrency)
            {
                var that = (AwardEntryCurrency)other;
                // Only the same currency type merges, into a new entry with the summed amount: 30
                // and 20 give a single entry of 50.
                if (that.Type == this.Type)
                    return new AwardEntryCurrency(Type, Amount + other.Amount);
            }
            return null;
        }

        public override bool IsValid(ISaveGameBase saveGame)
        {
            // A maxed-out currency makes this entry invalid, and AwardData.ApplyAwards then
            // applies nothing at all.
            return !saveGame.Currency.GetCurrency(Type).MaxedOut;
        }

        public override int DisplayOrder
        {
            // Currencies sort after real prizes (-1), and before inventory (200) as long as the
            // configured SortOrder is below 100.
            get { return 100 + Type.GetConfiguration().SortOrder; }
        }
    }

    public class AwardEntryRealItem : AwardEntry
    {
        public readonly string ID;
        public readonly string Name;
        public readonly string VerificationCode;

        // For deserialization.
        internal AwardEntryRealItem() : base("Award.RealPrize.<Unset>", 1) { }

        /// <summary>
        /// The amount is fixed at 1 and the key is built from the name, not the id. Two prizes with
        /// the same name share a key, but since Combine returns null, Add stores both as separate
        /// entries.
        /// </summary>
        public AwardEntryRealItem(string id, string name, string verificationCode)
            : base("Award.RealPrize." + name, 1)
        {
            this.ID = id;
            this.Name = name;
            this.VerificationCode = verificationCode;
        }

        /// <summary>
        /// The save game is left unchanged; the prize reaches the round result only through
        /// AddToDictionary under "real".
        /// </summary>
        public override void Apply(ISaveGameBase saveGame, string source)
        {
            // Do nothing.
        }

        public override string GetDisplayString()
        {
            return Name;
        }

        public override void AddToContext(Util.EvaluatorVariables context)
        {
            // A fixed variable name set to 1 is used instead of the per-name key, so any number of
            // real prizes sets the same variable.
            context.SetVariable("Award.RealPrize", 1);
        }

        public override void AddToDictionary(Dictionary<string, object> dict)
        {
            // Each call assigns "real" outright, replacing any value a previous real item wrote
            // into the same dictionary.
            dict["real"] = new Dictionary<string, object>
            {
                { "id", ID },
                { "name", Name },
                { "verificationCode", VerificationCode }
            };
        }

        public override AwardEntry Combine(AwardEntry other)
        {
            return null;
        }

        public override int DisplayOrder
        {
            get { return -1; }
        }
    }

    public class AwardEntryInventory : AwardEntry
    {
        /// <summary>
        /// The field name "ItemID" is the key that sends deserialization to this class.
        /// </summary>
        public string ItemID;

        // For deserialization.
        internal AwardEntryInventory() : base("Award.Inventory.<Unset>", 1) { }

        public AwardEntryInventory(string inventoryItem, int amount)
            : base("Award.Inventory." + inventoryItem, amount)
        {
            this.ItemID = inventoryItem;
        }

        public override void Apply(ISaveGameBase saveGame, string source)
        {
            saveGame.Inventory.AwardInGame(ItemID, Amount);
        }

        public override string GetDisplayString()
        {
            var item = ConfigurationFile.Instance.Inventory.Get(ItemID);
            var display = item.AwardString;
            // An empty or null AwardString hides the entry, because AwardData drops null display
            // strings. Otherwise an AwardString "X" with Amount 3 gives "X x3".
            if (string.IsNullOrEmpty(display)) return null;
            return display + " x" + Amount;
        }

        public override void AddToContext(Util.EvaluatorVariables context)
        {
            // This name equals the key built by the constructor, "Award.Inventory." plus the item
            // id.
            context.SetVariable("Award.Inventory." + ItemID, (int)Amount);
        }

        public override void AddToDictionary(Dictionary<string, object> dict)
        {
            var list = dict.GetList("inv");
            // The "inv" list is created on first use and shared with expirable entries, which
            // write to the same list.
            if (list == null)
                dict["inv"] = list = new List<object>();
            // A single item is written as its bare id, and larger amounts as an id/amount pair;
            // Amount 3 gives { "id": ItemID, "amt": 3 }.
            if (Amount == 1)
                list.Add(ItemID);
            else
                list.Add(new Dictionary<string, object>
                    {
                        { "id", ItemID },
                        { "amt", (int)Amount }
                    });
        }

        public override AwardEntry Combine(AwardEntry other)
        {
            var that = other as AwardEntryInventory;
            if (that == null || that.ItemID != this.ItemID)
                return null;
            // Same-id entries merge into a new entry with the summed amount, for example 2 and 5
            // give 7.
            return new AwardEntryInventory(this.ItemID, Amount + other.Amount);
        }

        public override int DisplayOrder
        {
            get { return 200; }
        }
    }

    public class AwardEntryTrustFund : AwardEntry
    {
        public CurrencyType Currency;
        public SecureValue AmountPerDay;
        /// <summary>
        /// Running total of what has been paid out so far. The field name "Withdrawn" is also the
        /// key that sends deserialization to this class.
        /// </summary>
        public SecureValue Withdrawn = 0;
        public DateTime LastDateWithdrawn;
        
        // For deserialization.
        internal AwardEntryTrustFund() : base("Award.TrustFund.<Unset>", 1) { }

        /// <summary>
        /// Amount holds the total. The key includes both the currency and the daily rate, so funds
        /// in the same currency with different daily rates stay separate entries.
        /// </summary>
        public AwardEntryTrustFund(CurrencyType currency, int totalAmount, int amountPerDay)
            : base("Award.TrustFund." + currency + "." + amountPerDay, totalAmount)
        {
            if (amountPerDay <= 0) throw new ArgumentException("amountPerDay must be greater than 0", "amountPerDay");
            this.Currency = currency;
            AmountPerDay = amountPerDay;
        }

        public AwardEntryTrustFund(CurrencyType currency, int totalAmount, int amountPerDay, int withdrawn, DateTime lastDateWithdrawn)
            : this(currency, totalAmount, amountPerDay)
        {
            Withdrawn = withdrawn;
            LastDateWithdrawn = lastDateWithdrawn;
        }

        /// <summary>
        /// Nothing is paid on Apply; the money comes out one day at a time through Withdraw.
        /// </summary>
        public override void Apply(ISaveGameBase saveGame, string source)
        {
            // Do nothing.
        }

        public override AwardEntry GetEntryForTransaction(ISaveGameBase saveGame)
        {
            // A separate instance carrying the current totals and withdrawal state, so later
            // Withdraw calls on this entry don't change the recorded one.
            return new AwardEntryTrustFund(Currency, Amount, AmountPerDay, Withdrawn, LastDateWithdrawn);
        }

        public override string GetDisplayString()
        {
            // The day count uses integer division: 100 at 30 per day shows "over 3 days", even
            // though paying it out takes four withdrawals of 30, 30, 30 and 10.
            return Currency.ToString(Amount, true) + " over " + (Amount / AmountPerDay) + " days";
        }

        public override void AddToDictionary(Dictionary<string, object> dict)
        {
            var list = dict.GetList("tf");
            var trust = new Dictionary<string, object>
            {
                { "typ", Currency.GetConfiguration().Abbreviation },
                { "amt", (int)Amount },
                { "pay", (int)AmountPerDay }
            };
            if (list == null)
                dict["tf"] = list = new List<object>();
            list.Add(trust);
        }

        public override AwardEntry Combine(AwardEntry other)
        {
            var that = other as AwardEntryTrustFund;
            if (that == null || that.Currency != this.Currency || that.AmountPerDay != this.AmountPerDay)
                return null;
            // The merged fund sums the totals, while Withdrawn and LastDateWithdrawn start from
            // their defaults rather than from either entry.
            return new AwardEntryTrustFund(this.Currency, Amount + that.Amount, AmountPerDay);
        }

        /// <summary>
        /// Withdraw a single day's worth of funds.
        /// </summary>
        /// <returns>False if no further withdrawal should be possible.</returns>
        public bool Withdraw(DateTime now)
        {
            // Ignore current time of day
            var today = now.Date;
            // Allows at most one withdrawal per calendar date, and only while funds remain. An
            // unset LastDateWithdrawn is DateTime's minimum value, so the first call passes the
            // date test.
            if (this.LastDateWithdrawn.Date < today && Amount > Withdrawn)
            {
                // The last payment is capped at what remains: total 100, 30 per day and 90 already
                // withdrawn sets Withdrawn to 100. That call still returns true, and the next one
                // fails the Amount > Withdrawn test.
                if (Withdrawn + AmountPerDay > Amount)
                {
                    Withdrawn = Amount;
                }
                else
                {
                    Withdrawn += AmountPerDay;
                }
                // Only the date part is stored, so the next withdrawal opens at midnight of the
                // following day.
                LastDateWithdrawn = now.Date;
                return true;
            }
            return false;
        }

        public DateTime NextWithdrawalDate
        {
            get { return LastDateWithdrawn.AddDays(1).Date; }
        }

        public int Withdrawable
        {
            // Shows what the next successful Withdraw would add, without checking the date. With
            // total 100 and 30 per day this gives 30, then 10 once 90 is withdrawn, then 0 once
            // all 100 are out.
            get { return (Withdrawn + AmountPerDay > Amount) ? (Amount - Withdrawn) : (int)AmountPerDay; }
        }
    }

    public class AwardEntryExpirable : AwardEntry
    {
        /// <summary>
        /// The field name "ExpirableItemID" is the key that sends deserialization to this class.
        /// </summary>
        public string ExpirableItemID;

        // For deserialization.
        internal AwardEntryExpirable() : base("Award.Expirable.<Unset>", 1) { }

        public AwardEntryExpirable(string expirableItem)
            : base("Award.Expirable." + expirableItem, 1)
        {
            this.ExpirableItemID = expirableItem;
        }

        public override void Apply(ISaveGameBase saveGame, string source)
        {
            var item = ConfigurationFile.Instance.Expirables.Get(ExpirableItemID);
            // The configured item is passed to PurchaseInGame once; Amount plays no part here.
            saveGame.Expirables.PurchaseInGame(item);
        }

        public override string GetDisplayString()
        {
            var item = ConfigurationFile.Instance.Expirables.Get(ExpirableItemID);
            var display = item.Name;
            if (string.IsNullOrEmpty(display)) return null;
            return display + " x" + Amount;
        }

        public override void AddToContext(Util.EvaluatorVariables context)
        {
            // The variable uses the inventory prefix rather than this entry's own
            // "Award.Expirable." key, so it shares its name with what an inventory entry of the
            // same id would set.
            context.SetVariable("Award.Inventory." + ExpirableItemID, (int)Amount);
        }

        public override void AddToDictionary(Dictionary<string, object> dict)
        {
            var list = dict.GetList("inv");
            if (list == null)
                dict["inv"] = list = new List<object>();
            if (Amount == 1)
                list.Add(ExpirableItemID);
            else
                list.Add(new Dictionary<string, object>
                    {
                        { "id", ExpirableItemID },
                        { "amt", (int)Amount }
                    });
        }

        public override AwardEntry Combine(AwardEntry other)
        {
            var that = other as AwardEntryExpirable;
            if (that == null || that.ExpirableItemID != this.ExpirableItemID)
                return null;
            // Merging with the same id returns this entry unchanged, so adding one expirable twice
            // keeps a single entry of amount 1.
            return this;
        }

        /// <summary>
        /// Formats a DurationItem's length and gives an empty string for other items or unknown
        /// ids. For example, 45 seconds gives "45 sec", 5 minutes gives "5 min", 5:07 gives "5:7"
        /// (seconds aren't zero-padded), 2 hours gives "2 hr", and 26 hours 30 minutes gives
        /// "26:30".
        /// </summary>
        public override string QuantityDisplay
        {
            get
            {
                var item = ConfigurationFile.Instance.Expirables.Get(ExpirableItemID);
                if (item != null)
                {
                    if (item is DurationItem)
                    {
                        TimeSpan span = TimeSpan.FromTicks(((DurationItem)item).Duration.Ticks);
                        if (span.TotalSeconds < 60d)
                        {
                            return span.Seconds.ToString() + " sec";
                        }
                        else if (span.TotalMinutes < 60d)
                        {
                            if (span.Seconds == 0)
                            {
                                return span.Minutes.ToString() + " min";
                            }
                            else
                            {
                                return span.Minutes.ToString() + ":" + span.Seconds.ToString();
                            }
                        }
                        else
                        {
                            // TotalHours is truncated, so spans over a day keep counting hours,
                            // and any leftover seconds are dropped.
                            int hours = (int)span.TotalHours;
                            if (span.Minutes == 0)
                            {
                                return hours.ToString() + " hr";
                            }
                            else
                            {
                                return hours.ToString() + ":" + span.Minutes.ToString();
                            }
                        }
                    }
                    return string.Empty;
                }
                return string.Empty;
            }
        }
    }

    public class AwardData : ReflectionSerializable, IEnumerable, ICollection<AwardEntry>
    {
        /// <summary>
        /// Entries whose Combine succeeds never share a key here, because Add merges them. Entries
        /// whose Combine refuses, such as same-named real prizes, can share one.
        /// </summary>
        private List<AwardEntry> Entries;

        public AwardData()
        {
            Entries = new List<AwardEntry>();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Entries.GetEnumerator();
        }

        IEnumerator<AwardEntry> IEnumerable<AwardEntry>.GetEnumerator()
        {
            return Entries.GetEnumerator();
        }

        /// <summary>
        /// Non-positive amounts are skipped silently rather than reaching the entry constructor,
        /// which would throw. The same instance is returned so calls can be chained.
        /// </summary>
        public AwardData AddCurrency(CurrencyType type, int amount)
        {
            if (amount > 0)
                Add(new AwardEntryCurrency(type, amount));
            return this;
        }

        public AwardData AddInventory(string itemID, int amount)
        {
            if (amount > 0)
                Add(new AwardEntryInventory(itemID, amount));
            return this;
        }

        /// <summary>
        /// No amount is taken; a repeated id collapses into the existing entry through Combine.
        /// </summary>
        public AwardData AddExpirable(string itemID)
        {
            Add(new AwardEntryExpirable(itemID));
            return this;
        }

        /// <summary>
        /// Unlike the currency and inventory helpers, bad totals or rates throw instead of being
        /// skipped.
        /// </summary>
        public AwardData AddTrustFund(CurrencyType currency, int amount, int paidPerDay)
        {
            if (amount <= 0) throw new ArgumentException("Trust fund must have a positive total", "total");
            
            if (paidPerDay <= 0) throw new ArgumentException("Trust fund must have a positive per day withdrawal limit", "perDayWithdrawal");
            
            Add(new AwardEntryTrustFund(currency, amount, paidPerDay));
            return this;
        }
        
        public AwardData AddRealItem(string id, string name, string verificationCode)
        {
            // Prizes with an empty id or name are skipped; the verification code may be null or
            // empty.
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(name))
                Add(new AwardEntryRealItem(id, name, verificationCode));
            return this;
        }

        public AwardEntryCurrency GetCurrency(CurrencyType type)
        {
            // Add merges same-type currencies, so this normally finds the only one of that type,
            // or null.
            return this.OfType<AwardEntryCurrency>().FirstOrDefault(e => e.Type == type);
        }

        public AwardEntryInventory GetInventory(string id)
        {
            return this.OfType<AwardEntryInventory>().FirstOrDefault(e => e.ItemID == id);
        }

        public IEnumerable<AwardEntryInventory> GetInventory()
        {
            return this.OfType<AwardEntryInventory>();
        }

        public AwardEntryExpirable GetExpirable(string id)
        {
            return this.OfType<AwardEntryExpirable>().FirstOrDefault(e => e.ExpirableItemID == id);
        }

        public bool ApplyAwards(ISaveGameBase saveGame, string source)
        {
            // Everything is checked before anything is applied, so an invalid bundle leaves the
            // save game untouched and returns false.
            if (!IsValid(saveGame)) return false;
            foreach (var entry in Entries)
                entry.Apply(saveGame, source);
            return true;
        }

        public bool IsValid(ISaveGameBase saveGame)
        {
            foreach (var entry in Entries)
                if (!entry.IsValid(saveGame)) return false;
            return true;
        }

        /// <summary>
        /// Sorting by DisplayOrder with ties broken by type name keeps entries of one kind
        /// together. Null display strings are dropped after sorting, so hidden entries leave no
        /// gap.
        /// </summary>
        private string[] GetOrderedDisplayableEntries()
        {
            return this
                .OrderBy(e => e.DisplayOrder)
                .ThenBy(e => e.GetType().ToString())
                .Select(e => e.GetDisplayString())
                .Where(e => e != null)
                .ToArray();
        }

        public string GetDisplayString(bool includeNothing = false)
        {
            var displayStrings = GetOrderedDisplayableEntries();
            var count = displayStrings.Length;
            switch (count)
            {
                case 0:
                    // With nothing to show, the result is "Nothing" only when asked for; otherwise
                    // it is an empty string.
                    return includeNothing ? "Nothing" : string.Empty;
                case 1:
                    return displayStrings[0];
                case 2:
                    return displayStrings[0] + " and " + displayStrings[1];
                default:
                    // Three or more items get an Oxford-comma list: A, B and C become "A, B, and
                    // C".
                    return string.Join(", ", displayStrings.Take(count - 1).ToArray()) + ", and " + displayStrings[count - 1];
            }
        }

        public string GetList(string separator = " ", bool includeNothing = false)
        {
            var displayStrings = GetOrderedDisplayableEntries();
            // Unlike GetDisplayString, the items are simply joined with the separator and no "and"
            // is added.
            if (displayStrings.Length == 0) return includeNothing ? "Nothing" : string.Empty;
            return string.Join(separator, displayStrings);
        }

        public void AddToContext(Util.EvaluatorVariables context)
        {
            foreach (var entry in Entries)
                entry.AddToContext(context);
        }

        #region ICollection implementation

        public virtual void Add(AwardEntry entry)
        {
            // Null entries and those with amounts of zero or less are ignored. Otherwise the list
            // is scanned for the first same-key entry whose Combine accepts the new one, and it is
            // replaced by the merged result. If there is none, the entry is appended.
            if (entry == null || entry.Amount <= 0) return;
            for (int i = 0; i < Entries.Count; ++i)
            {
                if (Entries[i].Key == entry.Key)
                {
                    // Combine is called on the stored entry with the new one as its argument, so
                    // for expirables the stored instance is the one kept.
                    var combined = Entries[i].Combine(entry);
                    if (combined == null) continue;
                    Entries[i] = combined;
                    return;
                }
            }
            Entries.Add(entry);
        }

        public void Clear()
        {
            Entries.Clear();
        }

        public int Count
        {
            get { return Entries.Count; }
        }

        public AwardEntry this[int index]
        {
            get { return Entries[index]; }
        }

        public bool Contains(AwardEntry entry)
        {
            // Matching is by Key alone, not by reference or amount.
            return Entries.Any(e => e.Key == entry.Key);
        }

        public void CopyTo(AwardEntry[] array, int index)
        {
            Entries.CopyTo(array, index);
        }

        public bool Remove(AwardEntry entry)
        {
            // Only the first entry with the same key is removed, even when several share it.
            var match = Entries.FindIndex(e => e.Key == entry.Key);
            if (match >= 0)
            {
                Entries.RemoveAt(match);
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        #endregion

        /// <summary>
        /// Each entry adds its own keys: currencies under their abbreviations, inventory and
        /// expirables into "inv", trust funds into "tf", and the real prize under "real".
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object>();
            foreach (var entry in Entries)
                entry.AddToDictionary(dict);
            return dict;
        }
    }
}
