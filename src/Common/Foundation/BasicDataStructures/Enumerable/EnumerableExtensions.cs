namespace torneTec.Common.Foundation.BasicDataStructures.Enumerable;

#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

#endregion

/// <summary>
/// Extension methods for IEnumerable.
/// </summary>
[ComVisible(false)]
public static class EnumerableExtensions
{
    /// <summary>
    /// Ensure the enumerable passed in is an ICollection or IReadOnlyCollection.
    /// </summary>
    /// <typeparam name="TSource">The collection element type.</typeparam>
    /// <param name="source">The collection that will be checked for ICollection or IReadOnlyCollection.</param>
    /// <returns>
    /// If the source passed in is an ICollection or IReadOnlyCollection then it is returned unaltered, otherwise it is instantiated as a List.
    /// </returns>
    public static IReadOnlyCollection<TSource> ToReadOnlyCollection<TSource>(this IEnumerable<TSource> source)
    {
        // Null is rejected up front; the later cast and ToList would otherwise give a less
        // specific failure.
        if (source == null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        // An existing read-only collection is returned as is, without copying, so later changes to
        // it stay visible; any other sequence is enumerated once into a new list.
        return (source as IReadOnlyCollection<TSource>) ?? source.ToList();
    }
}
