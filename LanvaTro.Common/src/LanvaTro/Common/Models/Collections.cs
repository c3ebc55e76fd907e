/*
 * Provides a dictionary-like type stored as a list of change-tracked pairs, so Json.NET serializes
 * it as a KeyValuePairs array and the computed views are skipped. Every lookup is a linear scan
 * that compares keys with Equals. IsDirty combines the base state, the dirty flag of each pair,
 * and a flag that adding, removing and clearing set. Changes to the list are made under a lock on
 * the list object.
 */
using LanvaTro.Common.ChangeTracking;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanvaTro.Common.Models
{
    public class LanvaTroDictionary<TKey, TValue> : PropertyChangedBase
    {
        /// <summary>
        /// Set by Add, Remove and Clear, even when Remove finds nothing. It is reset by
        /// ClearDirtyFlags and MarkCurrentValuesAsOriginalValues.
        /// </summary>
        bool _addOrRemoved;

        public List<SerializableKeyValuePair<TKey, TValue>> KeyValuePairs
        {
            // The lambda supplies the value the base-class get helper uses when no list has been
            // stored yet.
            get => get(() => new List<SerializableKeyValuePair<TKey, TValue>>());
            set => set(value);
        }

        public TValue this[TKey key]
        {
            get
            {
                var pair = KeyValuePairs.FirstOrDefault(x => x.Key.Equals(key));

                if (pair.IsNull())
                {
                    // A missing key throws a plain Exception here; TryGetValue is the non-throwing
                    // lookup.
                    throw new Exception($"Value does not exist for {key}");
                }

                return pair.Value;
            }
            set
            {
                lock (KeyValuePairs)
                {
                    // An existing key has its pair's Value changed in place, which leaves
                    // _addOrRemoved untouched and makes that pair dirty. A new key goes to Add;
                    // monitor locks are reentrant, so Add taking the same lock again does not
                    // block.
                    if (KeyValuePairs.Any(x => x.Key.Equals(key)))
                    {
                        KeyValuePairs.First(x => x.Key.Equals(key)).Value = value;

                        return;
                    }

                    Add(key, value);
                }
            }
        }

        public bool HasChanges { get; private set; }

        [JsonIgnore]
        public ICollection<TKey> Keys => KeyValuePairs.Select(x => x.Key).ToList();

        [JsonIgnore]
        public ICollection<TValue> Values => KeyValuePairs.Select(x => x.Value).ToList();

        [JsonIgnore]
        public int Count => KeyValuePairs.Count();

        [JsonIgnore]
        public bool IsReadOnly => false;

        /// <summary>
        /// Add does not check for an existing key, so duplicates can be appended. The indexer,
        /// TryGetValue and Remove then act on the first match only.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            lock (KeyValuePairs)
            {
                _addOrRemoved = true;
                KeyValuePairs.Add(new SerializableKeyValuePair<TKey, TValue>(key, value));
            }
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            lock (KeyValuePairs)
            {
                _addOrRemoved = true;
                KeyValuePairs.Add(new SerializableKeyValuePair<TKey, TValue>(item.Key, item.Value));
            }
        }

        public void Clear()
        {
            lock (KeyValuePairs)
            {
                _addOrRemoved = true;
                KeyValuePairs.Clear();
            }
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return KeyValuePairs.Any(x => x.Key.Equals(item.Key) && x.Value.Equals(item.Value));
        }

        public bool ContainsKey(TKey key)
        {
            return KeyValuePairs.Any(x => x.Key.Equals(key));
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // The enumerator yields copies of the pairs built at enumeration time, so it cannot be
            // used to modify the stored pairs.
            return KeyValuePairs.Select(x => new KeyValuePair<TKey, TValue>(x.Key, x.Value)).GetEnumerator();
        }

        public override PropertyChangedBase ClearDirtyFlags(params string[] inParams)
        {
            _addOrRemoved = false;
            // The inParams are passed to each pair as well, so the pairs' own dirty state is reset
            // along with this object's.
            KeyValuePairs.ForEach(x => x.ClearDirtyFlags(inParams));
            return base.ClearDirtyFlags(inParams);
        }

        public override PropertyChangedBase MarkCurrentValuesAsOriginalValues()
        {
            _addOrRemoved = false;
            return base.MarkCurrentValuesAsOriginalValues();
        }

        public override bool IsDirty
        {
            get
            {
                // For example, after ClearDirtyFlags, setting d["a"] on an existing key makes that
                // pair dirty, and calling Remove("x") for an absent key sets _addOrRemoved; either
                // way IsDirty becomes true.
                return base.IsDirty || KeyValuePairs.Any(x => x.IsDirty) || _addOrRemoved;
            }
        }

        public bool Remove(TKey key)
        {
            lock (KeyValuePairs)
            {
                _addOrRemoved = true;
                // FirstOrDefault yields null when no pair matches, so Remove returns false, but
                // the structural-change flag has already been set.
                return KeyValuePairs.Remove(KeyValuePairs.FirstOrDefault(x => x.Key.Equals(key)));
            }
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            lock (KeyValuePairs)
            {
                _addOrRemoved = true;
                return KeyValuePairs.Remove(KeyValuePairs.FirstOrDefault(x => x.Key.Equals(item.Key) && x.Value.Equals(item.Value)));
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            value = default;
            var pair = KeyValuePairs.FirstOrDefault(x => x.Key.Equals(key));

            if (pair.IsNull())
            {
                return false;
            }

            value = pair.Value;

            return true;
        }

        public static TDict CloneDictionary<TDict>(TDict source)
            where TDict : IDictionary<TKey, TValue>
        {
            // The runtime type must have a parameterless constructor. Entries are copied
            // shallowly, so reference-type values are shared with the source.
            var result = (TDict)Activator.CreateInstance(source.GetType());


            foreach (var item in source)
            {
                result.Add(new KeyValuePair<TKey, TValue>(item.Key, item.Value));
            }

            return result;
        }

        /// <summary>
        /// Comparison ignores order: {a:1, b:2} equals {b:2, a:1}. Different counts, a key missing
        /// from obj2, or a null argument give false. Values are compared with obj1's value passed
        /// to Equals on obj2's value.
        /// </summary>
        public static bool AreEqual(LanvaTroDictionary<TKey, TValue> obj1, LanvaTroDictionary<TKey, TValue> obj2)
        {
            if (obj1.IsNull() || obj2.IsNull() == true)
            {
                return false;
            }

            if (obj1.Count == obj2.Count && obj1.Keys.Intersect(obj2.Keys).Count() == obj1.Count)
            {
                foreach (var item in obj1)
                {
                    if (obj2[item.Key].Equals(item.Value) == false)
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }

            return true;
        }

    }

    /// <summary>
    /// Deriving from PropertyChangedBase gives each pair its own dirty tracking, which
    /// LanvaTroDictionary.IsDirty checks. Json.NET uses the parameterless constructor and then
    /// fills Key and Value through their setters.
    /// </summary>
    public class SerializableKeyValuePair<TKey, TValue> : PropertyChangedBase
    {
        [JsonConstructor]
        public SerializableKeyValuePair() { }

        public SerializableKeyValuePair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public TKey Key
        {
            get => get();
            set => set(value);
        }

        public TValue Value
        {
            get => get();
            set => set(value);
        }
    }
}
