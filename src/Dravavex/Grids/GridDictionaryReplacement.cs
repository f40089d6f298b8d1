/*
 * A serializable key and value pair, both of reference type, stored in lists in place of a
 * dictionary.
 */
using UnityEngine;

namespace Dravavex.Grids
{
    [System.Serializable]
    public class GridDictionaryReplacement<T,V> where T: class where V: class
    {
        [SerializeField]
        public T Key;
        [SerializeField]
        public V Value;

        public GridDictionaryReplacement(T key, V value)
        {
            Key = key;
            Value = value;
        }
    }
}
