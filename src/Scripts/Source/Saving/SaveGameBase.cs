using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Saving {
    public interface ISaveGameBase {
        GameDataBase GameDataBase { get; }
        MergedTransactionDataBase TransactionsBase { get; }
        PromoCodeRedeemer PromoCodesBase { get; }
        CurrencyManager Currency { get; }
        ExpirablesManager Expirables { get; }
        InventoryManager Inventory { get; }
        void BecomeCurrentGameBase();
        void ResignCurrentGameBase();
        IdentityData Identity { get; }
        void AddToContext(EvaluatorVariables context);
    }

    /// <summary>
    /// A type of SaveGame that manages and id, a set of Transactions, and user-defined subobjects.
    /// </summary>
    public class SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer> : ISaveGameBase where TMainData : MainDataBase<TGameData, TMergedTransactionData>where TGameData : GameDataBase where TMergedTransactionData : MergedTransactionDataBase where TPromoCodeRedeemer : PromoCodeRedeemer, new() {
        // Required member variables
        readonly IdentityData identity;
        TGameData gameData;
        TMergedTransactionData transactions;

        /// <summary>
        /// The last data we started with. Diffs are built from it, and we use it for some syncing things.
        /// </summary>
        internal TMainData LastSaveData = null;

        /// <summary>
        /// Create a new SaveGameBase.
        /// </summary>
        /// <param name="data">Game data, and the Transactions must not be null.</param>
        public SaveGameBase(TMainData data) {
            this.identity = data.IdentityData;
            this.gameData = data.GameData;
            this.transactions = data.TransactionData;

            PromoCodes = new TPromoCodeRedeemer();
            PromoCodes.SaveGame = this;
            this.Currency = new CurrencyManager(this);
            this.Expirables = new ExpirablesManager(this);
            this.Inventory = new InventoryManager(this);
        }

        /// <summary>
        /// Create a new SaveGameBase.
        /// </summary>
        public SaveGameBase(TGameData gameData, IdentityData identities, TMergedTransactionData transactions) {
            this.identity = identities;
            this.gameData = gameData;
            this.transactions = transactions;

            PromoCodes = new TPromoCodeRedeemer();
            PromoCodes.SaveGame = this;
            this.Currency = new CurrencyManager(this);
            this.Expirables = new ExpirablesManager(this);
            this.Inventory = new InventoryManager(this);
        }

        /// <summary>
        /// The identity information of this save game, including the identifier, the provider, and the name.
        /// </summary>
        public IdentityData Identity { get { return this.identity; } }

        /// <summary>
        /// The game data of this save game.
        /// </summary>
        public TGameData GameData { get { return this.gameData; } }
        public GameDataBase GameDataBase { get { return this.gameData; } }

        /// <summary>
        /// The set of transactions that have previously processed.
        /// </summary>
        public TMergedTransactionData Transactions { get { return this.transactions; } }
        public MergedTransactionDataBase TransactionsBase { get { return this.transactions; } }

        #region Abstract properties

        /// <summary>
        /// The object that redeems promo codes.
        /// </summary>
        public TPromoCodeRedeemer PromoCodes { get; private set; }
        public PromoCodeRedeemer PromoCodesBase { get { return PromoCodes; } }

        /// <summary>
        /// Manages all of our currencies.
        /// </summary>
        public CurrencyManager Currency { get; private set; }

        /// <summary>
        /// Manages Hype, Chronocoins, and other Decaying values and their expiration times.
        /// </summary>
        public ExpirablesManager Expirables { get; private set; }

        public InventoryManager Inventory { get; private set; }

        #endregion

        /// <summary>
        /// Merge another save in. Resolves any ID conflicts.
        /// </summary>
        /// <param name="other">The other save game to merge in.</param>
        public virtual void Merge(TMainData other) {
            if (string.IsNullOrEmpty(this.Identity.ID)) {
                this.Identity.ID = other.IdentityData.ID;
                this.Identity.IdentityName = other.IdentityData.IdentityName;
                this.Identity.Provider = other.IdentityData.Provider;
            }
            this.Transactions.Merge(other.TransactionData);
        }

        public virtual void Merge(SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer> other) {
            if (string.IsNullOrEmpty(this.Identity.ID)) {
                this.Identity.ID = other.Identity.ID;
                this.Identity.IdentityName = other.Identity.IdentityName;
                this.Identity.Provider = other.Identity.Provider;
            }
            this.Transactions.Merge(other.Transactions);
        }

        /// <summary>
        /// Returns whether or not the this save game has anything interesting in it.
        /// </summary>
        /// <returns><value>true</value> if anything interesting is in it, otherwise <value>false</value>.</returns>
        public virtual bool HasNontrivialData() {
            return this.Transactions.HasNontrivialData() || this.GameData.HasNontrivialData();
        }

        public virtual bool Validate() {
            return this.GameData.Validate() && this.Transactions.Validate();
        }

        public virtual void CollectDifferences(SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer> originalGame, List<Difference> differences, CollectDifferencesContext context) {
            context.SaveGame = this;
            this.GameData.CollectDifferences(originalGame.GameData, differences, "Game", context);
            Difference.AddNewIfDifferent(differences, "Identity", "ID", originalGame.Identity.ID, this.Identity.ID);
            Difference.AddNewIfDifferent(differences, "Identity", "IdentityName", originalGame.Identity.IdentityName, this.Identity.IdentityName);
            Difference.AddNewIfDifferent(differences, "Identity", "Provider", originalGame.Identity.Provider, this.Identity.Provider);
            this.Transactions.CollectDifferences(originalGame.Transactions, differences, "Transactions", context);
        }

        /// <summary>
        /// This function is called when this instance is becomes the current SaveGame. You should make sure to call the super implementation!
        /// </summary>
        public void BecomeCurrentGameBase() {
            Transactions.BecomeCurrentGame(this);
            PromoCodes.BecomeCurrentGame();
            this.Currency.BecomeCurrentGame();
            this.BecomeCurrentGame();
        }

        /// <summary>
        /// This function is called when this instance is no longer being used as the current SaveGame.
        /// You should make sure to call the super implementation!
        /// </summary>
        public void ResignCurrentGameBase() {
            PromoCodes.ResignCurrentGame();
            this.Currency.ResignCurrentGame();
            this.ResignCurrentGame();
        }

        public virtual void BecomeCurrentGame() {

        }

        public virtual void ResignCurrentGame() {

        }

        public void AddToContext(EvaluatorVariables context) {
            context.SetContextValue("SaveGame", this);
        }
    }
}
