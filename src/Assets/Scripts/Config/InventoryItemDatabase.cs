/*
 * Builds inventory items from config, letting the base database try each type first and using
 * "generic" as the fallback. It also answers queries for all items of a given type, sorted by
 * SortOrder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Util;

namespace Rebar.Config
{
	public class InventoryItemDatabase : ItemDatabase<InventoryItem>
	{
		public InventoryItemDatabase(List<object> list, ConfigurationFile config)
		: base(list, config)
		{
		}

		private Dictionary<Type, InventoryItem[]> typeToItemList = new Dictionary<Type, InventoryItem[]>();

		protected override InventoryItem MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
		{
			InventoryItem item = base.MakeItem(index, type, dict, config);
			if (item != null)
			{
				return item;
			}

			if (type == "generic")
			{
				return new InventoryItem(dict, index);
			}

			return null;
		}

		public T[] GetItems<T>() where T : InventoryItem
		{
			// The sorted array is cached per T and returned as is on later calls.
			T[] list = typeToItemList.Get(typeof(T), (T[])null);
			if (list == null)
			{
				list = items.Values.OfType<T>().OrderBy(i => i.SortOrder).ToArray();
				typeToItemList.Put(typeof(T), list);
			}
			return list;
		}

        public InventoryItem[] GetItems(Type type)
		{
			InventoryItem[] list = typeToItemList.Get(type, (InventoryItem[])null);
			if (list == null)
			{
				var result = items.Values.Where(i => type.IsAssignableFrom(i.GetType())).OrderBy(i => i.SortOrder).ToArray();
				// Creates an array whose element type is the requested type, so type must be
				// InventoryItem or a subclass for this cast to succeed.
				list = (InventoryItem[])Array.CreateInstance(type, result.Length);
				result.CopyTo(list, 0);
			}
			return list;
		}
	}
}
