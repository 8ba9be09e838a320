/*
 * Predicate searches over a dictionary's key-value pairs: FindKey stops at the first match in
 * enumeration order, and FindKeys collects every match.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Telranex
{
    public static class DictionaryExt
    {
        public static bool FindKey<Key, Value>(this Dictionary<Key, Value> dictionary, System.Predicate<KeyValuePair<Key, Value>> match, out Key key)
        {
            foreach (var item in dictionary)
            {
                if (match(item))
                {
                    key = item.Key;
                    return true;
                }
            }
            // No match returns false with key set to default, which is null for reference types.
            key = default;
            return false;
        }
        public static bool FindKeys<Key, Value>(this Dictionary<Key, Value> dictionary, System.Predicate<KeyValuePair<Key, Value>> match, out List<Key> keys)
        {
            // keys is always a new list, empty when nothing matches, so it is never null.
            keys = new List<Key>();

            foreach (var item in dictionary)
            {
                if (match(item))
                {
                    keys.Add(item.Key);
                }
            }
            return keys.Count > 0;
        }
    }
}
