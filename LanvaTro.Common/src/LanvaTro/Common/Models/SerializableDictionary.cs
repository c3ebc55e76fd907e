/*
 * Exposes LanvaTroDictionary as an IDictionary, building each KeyValuePair from its KeyValuePairs
 * entries.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LanvaTro.Common.Models
{
    public class SerializableDictionary<TKey,TValue> : LanvaTroDictionary<TKey,TValue>, IDictionary<TKey,TValue>
    {
        IEnumerator IEnumerable.GetEnumerator()
        {
            return KeyValuePairs.Select(x => new KeyValuePair<TKey, TValue>(x.Key, x.Value)).GetEnumerator();
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            // Copies the pairs into a list first; List.CopyTo throws if the array lacks room from
            // arrayIndex onward.
            this.ToList().CopyTo(array, arrayIndex);
        }
    }
}
