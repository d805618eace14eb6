/*
 * Builds an ID-keyed lookup of items from a list of definition dictionaries, turning each one into
 * an item through an overridable MakeItem that by default tries registered factories in turn.
 * AddItemFactory must run before a database is constructed for its factories to take part.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Config {
public abstract class ItemDatabase<T> : IEnumerable<T> where T : Item  {
	protected Dictionary<string, T> items = new Dictionary<string, T>();

	public delegate T ItemFactory(int index, string type, Dictionary<string, object> dict, ConfigurationFile config);
	/// <summary>
	/// Static fields of a generic class are separate per closed type, so each item type has its own
	/// factory list.
	/// </summary>
	private static List<ItemFactory> ItemFactories = new List<ItemFactory>();

	public ItemDatabase(IEnumerable<object> itemDefinitions, ConfigurationFile config) {
		if (itemDefinitions == null) {
			Debug.LogWarning("No item data in configuration file for " + typeof(T).Name + ". Game may not work properly if it requires this type of items.");
			return;
		}
		items = new Dictionary<string, T>();
		int newItemIndex = 0;
		foreach (object obj in itemDefinitions) {
			Dictionary<string, object> dict = obj as Dictionary<string, object>;
			if (dict != null) {
				string type = dict.Get("type", (string)null);
				T newItem = null;
				try {
					newItem = MakeItem(newItemIndex, type, dict, config);
				} catch (Exception e) {
					Debug.LogWarning("Failed to make item: " + e);
					continue;
				}
				if (newItem == null) {
					Debug.Log("Failed to make item: " + dict.Get("name", "<No name>") + " (" + dict.Get("id", "<No ID>") + ") of type " + dict.Get("type", "<No Type>"));
					continue;
				}
				string itemID = newItem.ID;
				T oldItem;
				if (items.TryGetValue(itemID, out oldItem)) {
					Debug.LogError("ID " + itemID + " is being reused. " + oldItem.Name + " is being replaced by " + newItem.Name);
				}
				// Later duplicates win: the earlier item is overwritten after the error is logged.
				items[itemID] = newItem;
				// Only stored items advance the index, so three definitions where the second fails
				// give indices 0 and 1.
				newItemIndex++;
			}
		}
	}

	IEnumerator IEnumerable.GetEnumerator() {
		return items.Values.GetEnumerator();
	}

	public T Get(string id) {
		if (id == null) {
			return null;
		}
		return items.Get(id, (T)null);
	}
	public TResult Get<TResult>(string id) where TResult : T {
		// Yields null when the item is missing or is not a TResult.
		return Get(id) as TResult;
	}

	public IEnumerator<T> GetEnumerator() {
		return items.Values.GetEnumerator();
	}

	public int Count {
		get { return items.Count; }
	}

	public virtual void Unload() {
	}

	public static void AddItemFactory(ItemFactory factory) {
		ItemFactories.Add(factory);
	}
	protected virtual T MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config) {
		// Factories run in registration order and the first non-null result wins.
		foreach (ItemFactory factory in ItemFactories) {
			T item = factory(index, type, dict, config);
			if (item != null) {
				return item;
			}
		}
		return null;
	}
}
}
