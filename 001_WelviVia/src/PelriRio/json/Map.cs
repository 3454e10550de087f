using System.Collections.Generic;

namespace PelriRio.json
{
    /// <summary>
    /// Dictionary with the Put/Get pair of the code's Java-style maps: Put replaces, Get answers default when the key is missing.
    /// </summary>
    public class Map<K, V> : Dictionary<K, V>
    {
        public void Put(K key, V value)
        {
            this[key] = value;
        }

        public V Get(K key)
        {
            return TryGetValue(key, out V value) ? value : default;
        }
    }
}
