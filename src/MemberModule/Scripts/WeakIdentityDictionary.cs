/*
 * Maps keys to values by reference identity through ConditionalWeakTable, without keeping keys
 * alive. A value lives only as long as its key. Reading a null or missing key returns null,
 * removing a null key returns false, and setting replaces an existing entry.
 */
using System.Runtime.CompilerServices;

namespace Rebar.Util {
    public class WeakIdentityDictionary<K, V> where K : class where V : class {
        private readonly ConditionalWeakTable<K, V> table = new ConditionalWeakTable<K, V>();

        public V this[K key] {
            get {
                V value;
                if (key == null || !table.TryGetValue(key, out value)) {
                    return default(V);
                }
                return value;
            }
            set {
                table.AddOrUpdate(key, value);
            }
        }

        public bool Remove(K key) {
            return key != null && table.Remove(key);
        }
    }
}
