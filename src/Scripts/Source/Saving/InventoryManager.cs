/*
 * Keeps a per-item count for a save by adding the transaction-derived inventory to locally stored
 * owned, earned and spent values. The count is transactions + (owned ? 1 : 0) + earned - spent.
 * Owned marks a single item awarded in game. Every spend, subtract, override and later award first
 * folds that flag into earned through ConvertOwnedToEarned, so the count is unchanged by the
 * switch. Initialize exposes the count and the spent and earned values to the evaluator through
 * the current save.
 */
namespace Rebar.Saving {
    using Rebar.Util;

    public class InventoryManager {
        public InventoryManager(ISaveGameBase saveGame) {
            this.transactions = saveGame.TransactionsBase;
            this.inventory = saveGame.GameDataBase.Inventory;
        }

        MergedTransactionDataBase transactions;
        InventoryData inventory;

        public int this[string id] {
            get {
                // Example: transactions 2, owned, earned 0, spent 1 gives 2 + 1 + 0 - 1 = 2.
                return this.transactions.GetInventory(id) + (inventory.GetOwned(id) ? 1 : 0) + inventory.GetEarned(id) - inventory.GetSpent(id);
            }
        }

        public bool OwnAny(string id) {
            // When not owned, this is true exactly when the indexer would be above zero.
            return inventory.GetOwned(id) || transactions.GetInventory(id) + inventory.GetEarned(id) > inventory.GetSpent(id);
        }

        public bool Spend(string id, int amount = 1) {
            ConvertOwnedToEarned(id);

            int current = this[id];
            // Returns false without touching spent, though any Owned flag has already been folded
            // into earned.
            if (current < amount) {
                // Not enough.
                return false;
            }

            inventory.SetSpent(id, inventory.GetSpent(id) + amount);


            return true;
        }

        /// <summary>
        /// Overwrites earned with 1; AwardInGame sets Owned only while earned is 0, so the count
        /// stays the same.
        /// </summary>
        void ConvertOwnedToEarned(string id) {
            if (inventory.GetOwned(id)) {
                inventory.SetOwned(id, false);
                inventory.SetEarned(id, 1);
            }
        }

        public void Subtract(string id, int amount) {
            ConvertOwnedToEarned(id);

            int current = this[id];
            // Clamps to what is held: current 3 and amount 5 adds 3 to spent, leaving a count of
            // 0.
            if (amount > current) {
                // Not enough.
                amount = current; // Spend whatever we have
            }

            this.inventory.SetSpent(id, this.inventory.GetSpent(id) + amount);
            
        }

        public void AwardInGame(string id, int amount=1) {
            // Only a single award to an item with no earned, owned or transaction count sets the
            // Owned flag. A second award converts it to earned 1 and then adds, giving earned 2.
            if (amount == 1 && inventory.GetEarned(id) == 0 && !inventory.GetOwned(id) && transactions.GetInventory(id) == 0) {
                // If it's a unique item and we don't yet own it, set its Owned value.
                inventory.SetOwned(id, true);                
            } else {
                ConvertOwnedToEarned(id);
                int newValue = amount + inventory.GetEarned(id);
                inventory.SetEarned(id, newValue);
            }
        }

        public void OverrideCurrentValue(string id, int amount) {
            ConvertOwnedToEarned(id);
            inventory.SetEarned(id, amount);
            // Setting spent to the transaction count cancels it in the indexer: amount 5 with
            // transactions 3 gives 3 + 0 + 5 - 3 = 5.
            inventory.SetSpent(id, transactions.GetInventory(id));
        }

        /// <summary>
        /// To be called on game load to add <code>@Inventory(idString)</code> and <code>@InventorySpent(idString)</code> to
        /// <code>EvaluatorFunctions</code>.
        /// </summary>
        public static void Initialize() {
            // Add an EvaluatorFunction so that we can get values without cast
            if (!EvaluatorFunctions.HasFunction("@Inventory")) {
                // Only @Inventory is checked, so the three functions are registered together once.
                EvaluatorFunctions.AddFunction("@Inventory", (c, id) => {
                    return c.GetSaveGame().Inventory[id];
                });

                EvaluatorFunctions.AddFunction("@InventorySpent", (c, id) => {
                    return c.GetSaveGame().GameDataBase.Inventory.GetSpent(id);
                });

                EvaluatorFunctions.AddFunction("@InventoryEarned", (c, id) => {
                    return c.GetSaveGame().GameDataBase.Inventory.GetEarned(id);
                });
            }
        }
    }
}
