using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Saving;
using Rebar.Util;

namespace Rebar.Config
{
	public abstract class ExpirableItem : Item
	{
		public const string ExpirableItemExpirationDateChangedNotification = "ExpirableItemExpirationDateChanged";
		public const string ExpirableItemIDKey = "item";
		public const string ExpirationDateKey = "expiration";

		public bool AccurateTimeRequired;

		// Tells when the item will expire if it stays in the active state continuously
		// starting at a given DateTime.
		public abstract DateTime CalculateExpirationDate(DateTime startDate);

		public ExpirableItem(Dictionary<string, object> dict, int sortOrder)
		: base(dict, sortOrder)
		{
			var preferredStoreItems = dict.GetList("storeItems");
			if (preferredStoreItems != null)
			{
				PreferredStoreItems = preferredStoreItems.Cast<string>().ToArray();
			}
			AccurateTimeRequired = dict.GetValueType<bool>("accuracyRequired", false);
		}

        /// <summary>
        /// If no StoreItems are automatically discovered based on this Item,
        /// you can use this field to specify the available ones in order of preference.
		/// Otherwise this will be filled automatically the first time GetStoreItem is called.
        /// </summary>
        public string[] PreferredStoreItems { get; private set; }

		public virtual void UpdateExpirationDate(ISaveGameBase saveGame)
		{
			NotificationCenter.DefaultCenter.PostNotification(
				ExpirableItemExpirationDateChangedNotification,
				this,
				new Dictionary<string, object>() {
					{ ExpirableItemIDKey, ID },
					{ ExpirationDateKey, saveGame.Expirables.GetExpirationDate(this) }
				}
			);

		}

		public bool IsActive(ISaveGameBase saveGame)
		{
			if (AccurateTimeRequired && !TimeUtil.HasServerTime)
			{
				return false;
			}

			return !IsExpired(saveGame);
		}

		public bool IsExpired(ISaveGameBase saveGame)
		{
			return saveGame.Expirables.GetExpirationDate(this) <= GameTime.Now;
		}

        public StoreItem GetStoreItem()
        {
			var storeDB = ConfigurationFile.Instance.Store;
            if (PreferredStoreItems == null)
            {
                PreferredStoreItems = storeDB.OfType<StoreItemBundle>().Where(item => item.IncludesExpirable(this)).Select(item => item.ID).ToArray();
            }
            foreach (var itemId in PreferredStoreItems)
            {
                var storeItem = storeDB.Get<StoreItemBundle>(itemId);
                if (storeItem != null && storeItem.GetUnlocked(null) && !storeItem.GetHidden(null))
                {
                    return storeItem;
                }
            }
            return null;
        }
	}
}
