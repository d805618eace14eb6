/*
 * A generic inventory item read from config, with optional custom data and a way to find a store
 * bundle that sells it. Store lookup uses the configured "storeItems" IDs in order of preference.
 * When none are configured, it fills that list on first use with every store bundle that includes
 * this item. GetStoreItem returns only an unlocked, non-hidden bundle, while
 * GetStoreItemIncludingUnavailable falls back to the first bundle that exists at all.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Saving;
using Rebar.Util;

namespace Rebar.Config
{
	public class InventoryItem : Item
	{
        public InventoryItem(Dictionary<string, object> dict, int sortOrder)
		: base(dict, sortOrder)
		{
			var preferredStoreItems = dict.GetList("storeItems");
            if (preferredStoreItems != null)
            {
                PreferredStoreItems = preferredStoreItems.Cast<string>().ToArray();
            }

			CustomData = dict.Get("customData", String.Empty);
        }

        /// <summary>
        /// If no StoreItems are automatically discovered based on this InventoryItem,
        /// you can use this field to specify the available ones in order of preference.
        /// </summary>
        public string[] PreferredStoreItems { get; private set; }

		public virtual bool UnlimitedUse { get { return false; } }

		public string CustomData { get; private set; }

		public virtual string AwardString { get { return Name; } }
		
		public StoreItem GetStoreItem(ISaveGameBase saveGame = null)
		{
			var storeDB = ConfigurationFile.Instance.Store;
            if (PreferredStoreItems == null)
            {
                // Filled once, and later calls reuse these IDs even if the array came out empty.
                PreferredStoreItems = storeDB.OfType<StoreItemBundle>().Where(item => item.IncludesItem(this)).Select(item => item.ID).ToArray();
            }
            foreach (var itemId in PreferredStoreItems)
            {
                var storeItem = storeDB.Get<StoreItemBundle>(itemId);
                if (storeItem != null && storeItem.GetUnlocked(saveGame) && !storeItem.GetHidden(saveGame))
                {
                    return storeItem;
                }
            }
            return null;
        }

		public StoreItem GetStoreItemIncludingUnavailable(ISaveGameBase saveGame = null)
		{
			var storeItem = GetStoreItem(saveGame);
			if (storeItem != null)
			{
				return storeItem;
			}

			// Allow showing unavailable or hidden items.
			var storeDB = ConfigurationFile.Instance.Store;
			// Relies on the GetStoreItem call above having filled PreferredStoreItems.
			foreach (var itemId in PreferredStoreItems)
			{
				var item = storeDB.Get<StoreItemBundle>(itemId);
				if (item != null)
				{
					return item;
				}
			}
			return null;
		}
	}
}
