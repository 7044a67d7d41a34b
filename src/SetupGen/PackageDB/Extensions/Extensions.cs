using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Tornetec.SetupGen.PackageDB.Extensions
{
    /// <summary>
    /// Extension for get duplicates in enumeration or collection
    /// </summary>
    [ComVisible(false)]
    public static class Extensions
    {
        /// <summary>
        /// Gets the duplicates.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="selector">The selector.</param>
        /// <param name="comparer">The comparer.</param>
        /// <returns></returns>
        public static IEnumerable<TSource> GetDuplicates<TSource, TKey>(this IEnumerable<TSource> source, System.Func<TSource, TKey> selector, IEqualityComparer<TKey> comparer)
        {
            // A null comparer makes the set use the default comparer for TKey.
            var hash = new HashSet<TKey>(comparer);
            // HashSet.Add returns false for a key already seen, so the first occurrence is kept
            // out and every later one is returned. Keys a, b, a, c, a give the second and third a.
            // ToList runs the filter once; a lazy query would hit the filled set again on each
            // enumeration and return every item. An empty source gives an empty list.
            return source.Where(item => !hash.Add(selector(item))).ToList();
        }

        /// <summary>
        /// Gets the duplicates.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="comparer">The comparer.</param>
        /// <returns></returns>
        public static IEnumerable<TSource> GetDuplicates<TSource>(this IEnumerable<TSource> source, IEqualityComparer<TSource> comparer)
        {
            // The items themselves serve as keys.
            return source.GetDuplicates(x => x, comparer);
        }

        /// <summary>
        /// Gets the duplicates.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="selector">The selector.</param>
        /// <returns></returns>
        public static IEnumerable<TSource> GetDuplicates<TSource, TKey>(this IEnumerable<TSource> source, System.Func<TSource, TKey> selector)
        {
            // Keys are compared with the default comparer for TKey.
            return source.GetDuplicates(selector, null);
        }

        /// <summary>
        /// Gets the duplicates.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        public static IEnumerable<TSource> GetDuplicates<TSource>(this IEnumerable<TSource> source)
        {
            return source.GetDuplicates(x => x, null);
        }
    }
}
