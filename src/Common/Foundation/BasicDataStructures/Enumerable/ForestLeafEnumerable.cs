namespace torneTec.Common.Foundation.BasicDataStructures.Enumerable;

#region Using Directives

using System.Collections.Generic;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

#endregion

/// <summary>
/// Utility class that enumerates all leafs in a forest.
/// </summary>
[ComVisible(false)]
public static class ForestLeafEnumerable
{
    /// <summary>
    /// Forest enumerable enumerating all leafs.
    /// </summary>
    /// <typeparam name="T">Type of node.</typeparam>
    /// <param name="forest">Forest.</param>
    /// <returns>Leaf enumerable.</returns>
    public static IEnumerable<T> Create<T>(IForest<T> forest)
    {
        // Starts from all top nodes; forest must be non-null here, since TopNodes is read before
        // any argument check.
        return Create(forest, forest.TopNodes);
    }

    /// <summary>
    /// Forest enumerable enumerating leafs.
    /// </summary>
    /// <typeparam name="T">Type of node.</typeparam>
    /// <param name="forest">Forest.</param>
    /// <param name="startNodes">Start nodes.</param>
    /// <returns>Leaf enumerable.</returns>
    public static IEnumerable<T> Create<T>(IForest<T> forest, params T[] startNodes)
    {
        // The cast selects the IEnumerable overload instead of recursing into this params
        // overload.
        return Create(forest, (IEnumerable<T>)startNodes);
    }

    /// <summary>
    /// Forest enumerable enumerating leafs.
    /// </summary>
    /// <typeparam name="T">Type of node.</typeparam>
    /// <param name="forest">Forest.</param>
    /// <param name="startNodes">Start nodes.</param>
    /// <returns>Leaf enumerable.</returns>
    public static IEnumerable<T> Create<T>(IForest<T> forest, IEnumerable<T> startNodes)
    {
        // Leaves are the depth-first nodes that the forest reports as leaves, so they come out in
        // depth-first order. The lambda captures forest and calls IsLeaf on every node each time
        // the sequence is enumerated.
        return new FilterEnumerable<T>(
            new ForestDepthFirstEnumerable<T>(forest, startNodes),
            t => forest.IsLeaf(t));
    }
}
