/*
 * Holds store items, builds bundles for type "bundle" when no registered factory does, and serves
 * tag-filtered lists ordered by SortOrder.
 */
using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Config {
public class StoreItemDatabase : ItemDatabase<StoreItem> {
	public StoreItemDatabase(List<object> list, ConfigurationFile config) : base(list, config) {}

	private Dictionary<string, StoreItem[]> tagToItemList = new Dictionary<string, StoreItem[]>();

	public StoreItem[] GetItems(string tag) {
		StoreItem[] items = tagToItemList.Get(tag, (StoreItem[])null);
		// Results are cached per tag, including empty ones, and the same array is returned on
		// later calls.
		if (items == null) {
			List<StoreItem> tagged = new List<StoreItem>();
			foreach (StoreItem item in this.items.Values) {
				if (item.HasTag(tag)) {
					tagged.Add(item);
				}
			}
			tagged.Sort(new Sorter());
			items = tagged.ToArray();
			tagToItemList.Put(tag, items);
		}
		return items;
	}

	protected override StoreItem MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config) {
		var item = base.MakeItem(index, type, dict, config);
		if (item != null) return item;

		if (type == "bundle") {
			return new StoreItemBundle(config, dict, index);
		}

		// Other types yield null, so the base constructor logs and skips them.
		return null;
	}

	private class Sorter : IComparer<StoreItem> {
		public int Compare(StoreItem x, StoreItem y) {
			// Ascending: lower SortOrder comes first.
			return x.SortOrder - y.SortOrder;
		}
	}
}
}
