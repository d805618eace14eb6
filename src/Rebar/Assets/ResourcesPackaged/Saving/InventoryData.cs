using System;
using System.Collections.Generic;
using Rebar.Util;
using Rebar.Config;
using System.Linq;
using System.Text;

namespace Rebar.Saving
{
	/// <summary>
	/// This class supports storing of game inventory.
	/// Inventory data is just a simple count of an InventoryItem, as referenced by
	/// its ID.
	/// </summary>
	public class InventoryData : ReflectionSerializable
	{
		[IgnoreNonTrivialValue]
		Dictionary<string, SecureValue> inventoryEarned = new Dictionary<string, SecureValue>();

		Dictionary<string, SecureValue> inventorySpent = new Dictionary<string, SecureValue>();

		[IgnoreNonTrivialValue]
		List<string> owned = new List<string>();

		[DoNotSerialize]
		HashSet<string> ownedSet;

		public static readonly Dictionary<string, SecureValue> DefaultItems;


		public InventoryData()
		{
			foreach(var kvp in DefaultItems)
			{
				// A default count above 1 becomes an earned count; a count of exactly 1 is
				// recorded as ownership instead.
				if ((int) kvp.Value > 1)
					inventoryEarned[kvp.Key] = kvp.Value;
				else
					owned.Add(kvp.Key);
			}

			// ownedSet mirrors owned for fast lookup. It is not serialized, so Deserialize
			// rebuilds it after the base class fills owned.
			ownedSet = new HashSet<string>(owned);
		}

		static InventoryData()
		{
			DefaultItems = new Dictionary<string, SecureValue>();
			var inventoryConfig = StaticConfigurationFile.StaticConfig.GetChildDictionary("Inventory");
			foreach(var entry in inventoryConfig.GetList<string>("DefaultItems"))
			{
				// Entries that are not dictionaries, have no id, or have a count of zero or less
				// are skipped. A missing count means 1.
				var dict = entry as Dictionary<string, object>;
				if (dict == null) continue;
				string id = dict.Get<string, string, object>("id");
				int count = dict.Get<int, string, object>("count", 1);
				if (id == null || count <= 0)
					continue;
				// Add throws if the same id appears twice in the configuration.
				DefaultItems.Add(id, (SecureValue) count);
			}
		}

		// Any cleanup of double-negatives or defaults or such should go here.
		public override void Deserialize(IDeserializer deserializer)
		{
			base.Deserialize(deserializer);
			ownedSet = new HashSet<string>(owned);
		}

		/// <summary>
		/// Gets the number of copies of the specified item that have been earned already in the game data.
		/// </summary>
		/// This number may not reflect copies given as part of the game configuration.
		/// <param name="id">The string identifying this type of item.</param>
		public int GetEarned(string id)
		{
			// Ids never earned read as 0.
			return (int)inventoryEarned.Get(id, (SecureValue)0);
		}

		/// <summary>
		/// Sets the number of copies of the specified item that have been earned already in the game data.
		/// </summary>
		/// This value is probably not displayed to the player, as it may not reflect copies given as part
		/// of the game configuration.  Use GetAmount() to retrieve the count.
		/// <param name="id">The string identifying this type of item.</param>
		/// <param name="amount">The number of copies earned for this item type in the game data.</param>
		/// <remarks>Note that this should not be less than the value as specified in the game configuration
		/// as "Included," or the item will appear to have been deducted from the player's holdings.</remarks>
		public void SetEarned(string id, int amount)
		{
			inventoryEarned[id] = (SecureValue)amount;
		}

		/// <summary>
		/// Gets the number of copies of the specified item that are spent in the game data
		/// </summary>
		/// <returns>The spent.</returns>
		/// <param name="id">The string identifying this type of item.</param>
		public int GetSpent(string id)
		{
			return (int)inventorySpent.Get(id, (SecureValue)0);
		}

		/// <summary>
		/// Sets the number of copies of the specified item that are spent in the game data.
		/// Must be at least zero and may not exceed the value added to the amount earned
		/// as a result of the game configuration.
		/// </summary>
		/// <param name="id">The string identifying this type of item.</param>
		/// <param name="amount">The number of copies spent by the player for the specified type.</param>
		public void SetSpent(string id, int amount)
		{
			inventorySpent[id] = (SecureValue)amount;
		}

		public bool GetOwned(string id)
		{
			return ownedSet.Contains(id);
		}

		public void SetOwned(string id, bool own)
		{
			// Changing only when the state differs keeps owned free of duplicates and in step with
			// ownedSet.
			if (own != ownedSet.Contains(id))
			{
				if (own)
				{
					owned.Add(id);
					ownedSet.Add(id);
				}
				else
				{
					owned.Remove(id);
					ownedSet.Remove(id);
				}
			}
		}

		public override bool HasNontrivialData()
		{
			if (base.HasNontrivialData())
				return true;
			// The comparison is against a fresh instance built from DefaultItems, so configured
			// defaults alone do not count as nontrivial data.
			var defaults = new InventoryData();
			return DiffersFrom(defaults);
		}

		private static void DictToString(StringBuilder builder, Dictionary<string, SecureValue> dict)
		{
			foreach(var itemID in dict.Keys)
			{
				var item = ConfigurationFile.Instance.Inventory.Get(itemID);
				// Ids missing from the configuration still print, tagged with their raw id.
				string name = item == null ? "Unknown Item (" + itemID + ")" : item.Name;
				builder.AppendFormat("{0}={1}, ", name, dict[itemID]);
			}
			// This drops the trailing ", " left by the last entry.
			if (dict.Count > 0)
				builder.Remove(builder.Length - 2, 2);
		}

		public override string ToString ()
		{
			var builder = new StringBuilder("[InventoryEarned: {");
			DictToString(builder, inventoryEarned);
			builder.Append("}, InventorySpent: {");
			DictToString(builder, inventorySpent);
			builder.Append("}, Owned: [");
			bool first = true;
			foreach(var inv in owned)
			{
				if (!first) builder.Append(", ");
				first = false;
				builder.Append(inv);
			}
			builder.Append("]]");
			return builder.ToString();
		}


	}
}
