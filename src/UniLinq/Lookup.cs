/*
 * Provides the lookup type used for key-based grouping: a dictionary of groups built from prepared
 * lists, plus an optional separate group for null keys, which a Dictionary cannot hold.
 * Enumeration and result selection yield the null group first, then the dictionary groups in
 * dictionary order. Reading a missing key gives an empty sequence instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UniLinq
{
    /// <summary>
    /// Pairs a key with a sequence and enumerates that same sequence each time.
    /// </summary>
    internal class Grouping<K, T> : IGrouping<K, T>
    {
        private K key;
        private IEnumerable<T> group;

        public Grouping(K key, IEnumerable<T> group)
        {
            this.group = group;
            this.key = key;
        }

        public K Key
        {
            get { return key; }
            set { key = value; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return group.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return group.GetEnumerator();
        }
    }

    public class Lookup<TKey, TElement> : IEnumerable<IGrouping<TKey, TElement>>, ILookup<TKey, TElement>
    {
        private IGrouping<TKey, TElement> nullGrouping;
        private Dictionary<TKey, IGrouping<TKey, TElement>> groups;

        internal Lookup(Dictionary<TKey, List<TElement>> lookup, IEnumerable<TElement> nullKeyElements)
        {
            // Reuses the source dictionary's comparer, so indexing uses the same key equality as
            // the grouping did.
            groups = new Dictionary<TKey, IGrouping<TKey, TElement>>(lookup.Comparer);
            foreach (KeyValuePair<TKey, List<TElement>> entry in lookup)
            {
                groups.Add(entry.Key, new Grouping<TKey, TElement>(entry.Key, entry.Value));
            }

            if (nullKeyElements != null)
            {
                // The null group's key is default(TKey), which is null for reference types.
                nullGrouping = new Grouping<TKey, TElement>(default(TKey), nullKeyElements);
            }
        }

        public int Count
        {
            // The null group counts as one extra group.
            get { return nullGrouping != null ? groups.Count + 1 : groups.Count; }
        }

        public IEnumerable<TElement> this[TKey key]
        {
            get
            {
                // A null key matches only the null group and never reaches the dictionary, whose
                // lookup rejects null keys.
                if (key == null && nullGrouping != null)
                {
                    return nullGrouping;
                }

                IGrouping<TKey, TElement> grouping;
                if (key != null && groups.TryGetValue(key, out grouping))
                {
                    return grouping;
                }

                // Each miss returns a new empty array.
                return new TElement[0];
            }
        }

        public IEnumerable<TResult> ApplyResultSelector<TResult>(Func<TKey, IEnumerable<TElement>, TResult> resultSelector)
        {
            if (nullGrouping != null)
            {
                yield return resultSelector(nullGrouping.Key, nullGrouping);
            }

            foreach (IGrouping<TKey, TElement> group in groups.Values)
            {
                yield return resultSelector(group.Key, group);
            }
        }

        public bool Contains(TKey key)
        {
            return key == null ? nullGrouping != null : groups.ContainsKey(key);
        }

        public IEnumerator<IGrouping<TKey, TElement>> GetEnumerator()
        {
            if (nullGrouping != null)
            {
                yield return nullGrouping;
            }

            foreach (IGrouping<TKey, TElement> g in groups.Values)
            {
                yield return g;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
