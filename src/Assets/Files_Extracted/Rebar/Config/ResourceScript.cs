/*
 * Keeps Unity objects by slot index in a serialized array.
 */
using UnityEngine;
using Rebar.Util;

namespace Rebar.Config {
public class ResourceScript : MonoBehaviour {
	[SerializeField]
	private Object[] storage = null;

	protected T FetchItem<T>(int index) where T : Object {
		if (storage == null || index >= storage.Length) return null;
		return storage[index] as T;
	}

	protected void StoreItem(int index, Object value) {
		if (storage == null) {
			storage = new Object[index + 1];
		}
		if (index >= storage.Length) {
			// Grows to exactly index + 1: storing slot 3 into a length-1 array gives length 4.
			System.Array.Resize(ref storage, index + 1);
		}
		storage[index] = value;
	}
}
}
