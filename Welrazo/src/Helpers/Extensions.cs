/*
 * Generic extension helpers: slicing an array with default padding past its end, re-sorting an
 * observable collection in place, picking a random or middle element with a default on empty
 * input, and a full outer join of two sequences by key. Each method stands alone and none keeps
 * state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace Welrazo.Helpers
{
    public static class Extensions
    {
        public static TArray[] RecreateFromIndices<TArray>(this TArray[] source, int start, int end)
        {
            // end must not be less than start or the array size is negative; e.g. a 3-element
            // source with start 1, end 5 yields [s1, s2, default, default].
            var r = new TArray[end-start];

            for (int i = 0; i < r.Length; i++)
            {
                if (i < source.Length - start)
                {
                    r[i] = source[i + start];
                }
                else
                {
                    r[i] = default(TArray);
                }
            }

            return r;
        }

        public static void Sort<TSource, TKey>(this ObservableCollection<TSource> source, Func<TSource, TKey> keySelector)
        {
            // Sorting into a separate list before Clear keeps the sort from reading the emptied
            // collection.
            List<TSource> sortedList = source.OrderBy(keySelector).ToList();

            // Clear and each Add raise their own change notifications rather than a single one.
            source.Clear();
            foreach (var sortedItem in sortedList)
                source.Add(sortedItem);
        }

        public static T RandomOrDefault<T>(this IEnumerable<T> inputCollection)
        {
            if (!inputCollection.Any())
            {
                return default(T);
            }

            var rand = new Random();
            // The input is enumerated up to three times, by Any, ToList and Count.
            return inputCollection.ToList()[rand.Next(inputCollection.Count())];
        }

        public static T MiddleOrDefault<T>(this IEnumerable<T> inputCollection)
        {
            if (!inputCollection.Any())
            {
                return default(T);
            }

            var inputList = inputCollection.ToList();
            // For an even count this takes the upper middle: 4 items give index 2.
            return inputList[inputCollection.Count() / 2];            
        }

        public static IEnumerable<TResult> FullOuterJoin<TOuter, TInner, TKey, TResult>(
            this IEnumerable<TOuter> outer, IEnumerable<TInner> inner,
            Func<TOuter, TKey> selectKeyOuter, Func<TInner, TKey> selectKeyInner,
            Func<TOuter, TInner, TResult> projection,
            IEqualityComparer<TKey> comparer = null)
        {
            comparer = comparer ?? EqualityComparer<TKey>.Default;

            var outerLookup = outer.ToLookup(selectKeyOuter, comparer);
            var innerLookup = inner.ToLookup(selectKeyInner, comparer);

            var keys = new HashSet<TKey>(outerLookup.Select(p => p.Key), comparer);
            keys.UnionWith(innerLookup.Select(p => p.Key));

            // A key found on only one side pairs with default for the other side, and a key
            // repeated on both sides yields every pairing; the query runs lazily over the
            // already-built lookups.
            var join = from key in keys
                       from xa in outerLookup[key].DefaultIfEmpty()
                       from xb in innerLookup[key].DefaultIfEmpty()
                       select projection(xa, xb);

            return join;
        }
    }
}
