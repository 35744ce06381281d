/*
 * Implements multi-key ordering. Each OrderedSequence stores one key selector, comparer and
 * direction, plus a link to the ordering it refines. Sorting is deferred until enumeration and
 * redone on every enumeration. It buffers the source into an array, builds a chain of sort
 * contexts from the primary key to the last one, and computes each level's keys once. It then
 * sorts an index array, so ties fall through to the next key and finally to original position,
 * keeping the result stable.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UniLinq
{
    internal abstract class OrderedEnumerable<TElement> : IOrderedEnumerable<TElement>
    {
        private IEnumerable<TElement> source;

        protected OrderedEnumerable(IEnumerable<TElement> source)
        {
            this.source = source;
        }

        public abstract SortContext<TElement> CreateContext(SortContext<TElement> current);

        protected abstract IEnumerable<TElement> Sort(IEnumerable<TElement> source);

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public virtual IEnumerator<TElement> GetEnumerator()
        {
            return Sort(source).GetEnumerator();
        }

        /// <summary>
        /// The new sequence shares the same source and keeps this ordering as parent, so its key
        /// only breaks ties left by the earlier keys.
        /// </summary>
        public IOrderedEnumerable<TElement> CreateOrderedEnumerable<TKey>(Func<TElement, TKey> selector, IComparer<TKey> comparer, bool descending)
        {
            return new OrderedSequence<TElement, TKey>(this, source, selector, comparer,
                descending ? SortDirection.Descending : SortDirection.Ascending);
        }
    }

    internal class OrderedSequence<TElement, TKey> : OrderedEnumerable<TElement>
    {
        private OrderedEnumerable<TElement> parent;
        private Func<TElement, TKey> selector;
        private IComparer<TKey> comparer;
        private SortDirection direction;

        internal OrderedSequence(IEnumerable<TElement> source, Func<TElement, TKey> key_selector, IComparer<TKey> comparer, SortDirection direction)
            : base(source)
        {
            selector = key_selector;
            // A null comparer falls back to the default comparer for the key type.
            this.comparer = comparer ?? Comparer<TKey>.Default;
            this.direction = direction;
        }

        internal OrderedSequence(OrderedEnumerable<TElement> parent, IEnumerable<TElement> source, Func<TElement, TKey> keySelector, IComparer<TKey> comparer, SortDirection direction)
            : this(source, keySelector, comparer, direction)
        {
            this.parent = parent;
        }

        public override IEnumerator<TElement> GetEnumerator()
        {
            return base.GetEnumerator();
        }

        /// <summary>
        /// Wraps current, a later key, as the child of this key's context, then lets the parent
        /// wrap the result. For OrderBy(a).ThenBy(b), b creates context(b) and a returns context(a,
        /// child b), so a is compared first.
        /// </summary>
        public override SortContext<TElement> CreateContext(SortContext<TElement> current)
        {
            SortContext<TElement> context = new SortSequenceContext<TElement, TKey>(selector, comparer, direction, current);

            if (parent != null)
            {
                return parent.CreateContext(context);
            }

            return context;
        }

        protected override IEnumerable<TElement> Sort(IEnumerable<TElement> source)
        {
            // Always starts from the last ordering in the chain, which asks each parent in turn to
            // build the full context.
            return QuickSort<TElement>.Sort(source, CreateContext(null));
        }
    }

    internal class QuickSort<TElement>
    {
        private TElement[] elements;
        private int[] indexes;
        private SortContext<TElement> context;

        private QuickSort(IEnumerable<TElement> source, SortContext<TElement> context)
        {
            // Buffers the whole source once, so a lazy source is read once per enumeration.
            List<TElement> list = new List<TElement>();
            foreach (TElement element in source)
            {
                list.Add(element);
            }

            elements = list.ToArray();
            indexes = CreateIndexes(elements.Length);
            this.context = context;
        }

        private static int[] CreateIndexes(int length)
        {
            int[] result = new int[length];
            for (int i = 0; i < length; i++)
            {
                result[i] = i;
            }

            return result;
        }

        private void PerformSort()
        {
            // With zero or one element the sort is skipped and no keys are computed.
            if (elements.Length <= 1)
            {
                return;
            }

            context.Initialize(elements);
            // Sorts positions rather than elements, with the context as comparer; the original
            // index tie-break gives a stable order even though Array.Sort is not stable.
            Array.Sort(indexes, context);
        }

        /// <summary>
        /// Being an iterator, this does nothing until the first MoveNext, then sorts everything
        /// before yielding the first element.
        /// </summary>
        public static IEnumerable<TElement> Sort(IEnumerable<TElement> source, SortContext<TElement> context)
        {
            QuickSort<TElement> sorter = new QuickSort<TElement>(source, context);
            sorter.PerformSort();

            for (int i = 0; i < sorter.elements.Length; i++)
            {
                yield return sorter.elements[sorter.indexes[i]];
            }
        }
    }

    internal abstract class SortContext<TElement> : IComparer<int>
    {
        protected SortDirection direction;
        protected SortContext<TElement> child_context;

        protected SortContext(SortDirection direction, SortContext<TElement> child_context)
        {
            this.direction = direction;
            this.child_context = child_context;
        }

        public abstract void Initialize(TElement[] elements);

        public abstract int Compare(int first_index, int second_index);
    }

    internal class SortSequenceContext<TElement, TKey> : SortContext<TElement>
    {
        private Func<TElement, TKey> selector;
        private IComparer<TKey> comparer;
        private TKey[] keys;

        public SortSequenceContext(Func<TElement, TKey> selector, IComparer<TKey> comparer, SortDirection direction, SortContext<TElement> child_context)
            : base(direction, child_context)
        {
            this.selector = selector;
            this.comparer = comparer;
        }

        /// <summary>
        /// Initializes the whole chain and calls each selector exactly once per element, caching
        /// keys by position.
        /// </summary>
        public override void Initialize(TElement[] elements)
        {
            if (child_context != null)
            {
                child_context.Initialize(elements);
            }

            keys = new TKey[elements.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                keys[i] = selector(elements[i]);
            }
        }

        public override int Compare(int first_index, int second_index)
        {
            int comparison = comparer.Compare(keys[first_index], keys[second_index]);

            // Equal keys go to the next key's context, whose result already carries its own
            // direction, so it is returned without negation here.
            if (comparison == 0)
            {
                if (child_context != null)
                {
                    return child_context.Compare(first_index, second_index);
                }

                // With no further key, original positions decide. For descending order with equal
                // keys at indexes 2 and 5, the value is 5 - 2 = 3, which the final negation turns
                // to -3, so index 2 still comes first.
                comparison = direction == SortDirection.Descending
                    ? second_index - first_index
                    : first_index - second_index;
            }

            // Descending order flips the sign of the key comparison.
            return direction == SortDirection.Descending ? -comparison : comparison;
        }
    }
}
