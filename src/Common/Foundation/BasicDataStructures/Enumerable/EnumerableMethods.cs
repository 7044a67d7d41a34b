namespace torneTec.Common.Foundation.BasicDataStructures.Enumerable;

#region Using Directives

using System.Collections;
using System.Runtime.InteropServices;

#endregion

/// <summary>
/// Utility methods to compare item of two sequences.
/// </summary>
[ComVisible(false)]
public static class EnumerableMethods
{
    /// <summary>
    /// Counts the enumerated items.
    /// <para />
    /// Note: Infinite sequences hang up the method. The caller has to provide a terminating mechanism.
    /// </summary>
    /// <param name="eN">Enumerable.</param>
    /// <returns>Number of items.</returns>
    public static long Count(IEnumerable eN)
    {
        // Enumerates the whole sequence to count it, so a one-shot sequence is consumed by this
        // call.
        return CompareEnumerables.Count(eN);
    }
}
