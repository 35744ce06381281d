// Stand-in for UniLinq's Enumerable: the query operators the game calls. Ordering builds src's OrderedSequence;
// the rest hands on to System.Linq.
using System;
using System.Collections.Generic;

namespace UniLinq
{
    /// <summary>
    /// Only a subset of UniLinq's operators exists here, with no ThenByDescending among them. Every
    /// unordered operator hands its arguments to System.Linq unchanged, so null checks, deferred
    /// execution and exceptions are System.Linq's.
    /// </summary>
    public static class Enumerable
    {
        public static bool Any<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.Any(source);
        }

        public static bool Any<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            return System.Linq.Enumerable.Any(source, predicate);
        }

        public static int Count<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.Count(source);
        }

        public static int Count<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            return System.Linq.Enumerable.Count(source, predicate);
        }

        public static TSource FirstOrDefault<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            return System.Linq.Enumerable.FirstOrDefault(source, predicate);
        }

        public static IEnumerable<TResult> Select<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector)
        {
            return System.Linq.Enumerable.Select(source, selector);
        }

        public static IEnumerable<TResult> SelectMany<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, IEnumerable<TResult>> selector)
        {
            return System.Linq.Enumerable.SelectMany(source, selector);
        }

        public static IEnumerable<TSource> Where<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            return System.Linq.Enumerable.Where(source, predicate);
        }

        public static TSource[] ToArray<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.ToArray(source);
        }

        public static List<TSource> ToList<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.ToList(source);
        }

        public static IOrderedEnumerable<TSource> OrderBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            return new OrderedSequence<TSource, TKey>(source, keySelector, null, SortDirection.Ascending);
        }

        public static IOrderedEnumerable<TSource> OrderByDescending<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            return new OrderedSequence<TSource, TKey>(source, keySelector, null, SortDirection.Descending);
        }

        public static IOrderedEnumerable<TSource> ThenBy<TSource, TKey>(this IOrderedEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            return source.CreateOrderedEnumerable(keySelector, null, false);
        }
    }
}
