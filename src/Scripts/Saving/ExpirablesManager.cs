using System;

using Rebar;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;

/// <summary>
/// Manages expiration data for inventory items that can expire (ExpirableItem class.) Combines the concept of expiration 
/// from in-game sources, and from data imported by transactions.
/// </summary>
namespace Rebar.Saving
{
	public class ExpirablesManager
	{
		/// <summary>
		/// The source of the inventory. The referenced SaveGame must correspond to the GameDataBase and TransactionDataBase used to construct the ExpirablesManager.
		/// </summary>
		ISaveGameBase SaveGame;
		
		MergedTransactionDataBase Transactions;
		ExpirableData Expirables;
		
		/// <summary>
		/// Constructor for ExpirablesManager. 
		/// </summary>
		/// <param name="saveGame">The SaveGame to take data from. It must correspond to the GameData and Transactions used.</param>
		public ExpirablesManager(ISaveGameBase saveGame)
		{
			// The databases are read once here; if the save game later swaps them, this manager
			// keeps the old ones.
			this.SaveGame = saveGame;
			this.Transactions = saveGame.TransactionsBase;
			this.Expirables = saveGame.GameDataBase.Expirables;
		}
		
		/// <summary>
		/// Gets the expiration date for an ExpirableItem from both game and transaction data. Returns the latest expiration date. This class
		/// is the best way to get the full expiration date of an expirable item.
		/// </summary>
		/// <param name="item">Item whose expiration date should be retrieved.</param>
		/// <returns>Expiration date of the item. DateTime.MinValue is returned for items that have an expiration date in the past. 
		/// Expiration dates are specified in the local time zone.</returns>
		public DateTime GetExpirationDate(ExpirableItem item)
		{
			DateTime transactionExpiration = Transactions.GetExpirationDate(item);
			DateTime inGameExpiration = Expirables.GetExpirationDate(item.ID);

			// Whichever source expires later wins.
			return transactionExpiration > inGameExpiration ? transactionExpiration : inGameExpiration;
		}

		/// <summary>
		/// Updates expirables with a new expiration date for a given expirable item.
		/// </summary>
		/// <param name="item">Item.</param>
		/// <param name="referenceDate">Reference date.</param>
		public void PurchaseInGame(ExpirableItem item, DateTime? referenceDate = null)
		{
			DateTime now = referenceDate == null ? GameTime.Now : (DateTime)referenceDate;

			// The current expiry combines both sources, so time already granted by transactions
			// also counts when deciding whether the item is still active.
			DateTime existingExpirationDate = GetExpirationDate(item);
			// While the item is still active, the new period starts at its current expiry instead
			// of now, so buying early does not lose remaining time.
			if (existingExpirationDate > now)
			{
				now = existingExpirationDate;
			}

			// Only in-game data is written; transaction data stays unchanged and still competes in
			// GetExpirationDate.
			Expirables.SetExpirationDate(item.ID, item.CalculateExpirationDate(now), SaveGame);
		}
	}
}
