using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Forest;

namespace torneTec.Common.Foundation.GraphAlgorithms
{
  /// <summary>
  /// Helper class for  ordering nodes in a forest.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public static class OrderNodes
  {
    /// <summary>
    /// Order nodes in the way that a node always follows children
    /// Hint: Don't call this function direcly for acyclic graphs. It might become inefficient
    /// or even something worse when having roots with huge subtrees because there will be
    /// only two tiers in the returned orders, all root nodes first and all child nodes last.
    /// Use GetInTiers and and let the algorithms run in parallel if it is possible.
    /// </summary>
    /// <typeparam name="T">The type of the nodes</typeparam>
    /// <param name="steerer">The steerer to use for error display</param>
    /// <param name="f">A forest that contains nodes as specified by T</param>
    /// <param name="startNodes">Nodes where the ordering algorithm shall start from</param>
    /// <returns>The ordered nodes (first children, then parents)</returns>
    public static IEnumerable<T> OrderLinearly<T>(ISteerer steerer, IForest<T> f, IEnumerable<T> startNodes)
    {
      List<T> orderedNodes = new List<T>();
      // Guards against writing a node twice when it is reachable from several parents or start
      // nodes.
      Set<T> writtenNodes = new Set<T>();
      new DepthFirstSearch<T>()
      {
        // Leaves and post-visited inner nodes are appended after all their descendants, which
        // gives the children-first order.
        LeafVisit = (T n1, T n2) =>
        {
          if (writtenNodes.IsIn(n1))
          {
            return;
          }
          orderedNodes.Add(n1);
          writtenNodes.Add(n1);
        },

        PostVisit = (T n) =>
        {
          if (writtenNodes.IsIn(n))
          {
            return;
          }
          orderedNodes.Add(n);
          writtenNodes.Add(n);
        },

        LoopDetectedFunctor = (T n1, T n2, IReadSet<T> rS) => steerer.Error("Loop detected", n1, n2, rS)
      }.Apply(f, startNodes);

      return orderedNodes;
    }

    /// <summary>
    /// Order nodes in the way that a node always follows children. Nodes of the same tier are ordered
    /// according to the order specified in children
    /// </summary>
    /// <typeparam name="T">The type of the nodes</typeparam>
    /// <param name="steerer">The steerer to use for error display</param>
    /// <param name="children">functor returning child nodes for a node</param>
    /// <param name="startNodes">Nodes where the ordering algorithm shall start from</param>
    /// <returns>The tiers of nodes (from logical nodes to abstract root nodes)</returns>
    public static IEnumerable<IEnumerable<T>> GetInTiers<T>(ISteerer steerer, Functor<T, IEnumerable<T>> children, IEnumerable<T> startNodes)
    {
      // First put the tier information in an extended dictionary
      ExtendedDictionaryBiDir<T, int> tierDict = new ExtendedDictionaryBiDir<T, int>();
      // Stays -1 when there are no start nodes, so no tiers are yielded.
      int maxTier = -1;
      Set<T> writtenNodes = new Set<T>();
      new DepthFirstSearch<T>()
      {
        LeafVisit = (T n1, T n2) =>
        {
          if (writtenNodes.IsIn(n1))
          {
            return;
          }
          maxTier = Math.Max(maxTier, 0);
          tierDict[n1] = 0;
          writtenNodes.Add(n1);
        },

        PostVisit = (T n) =>
        {
          if (writtenNodes.IsIn(n))
          {
            return;
          }

          // A node's tier is one above its highest child. Example: children in tiers 0 and 2 give
          // tier 3. Children must already be in the dictionary, which post-order visiting
          // provides.
          int curTier = 0;
          foreach (T child in children(n))
          {
            curTier = Math.Max(curTier, tierDict[child]);
          }
          curTier++;
          tierDict[n] = curTier;
          
          maxTier = Math.Max(maxTier, curTier);
          writtenNodes.Add(n);
        },

        LoopDetectedFunctor = (T n1, T n2, IReadSet<T> rS) => steerer.Error("Loop detected", n1, n2, rS)
      }.Apply(new FunctorBasedForest<T>(null) { ChildNodesFunctor = children }, startNodes);

      for (int tier = 0; tier <= maxTier; tier++)
      {
        // The enumeration is lazy, so the search runs only when the result is first enumerated.
        yield return tierDict.GetRelatedBackward(tier);
      }
    }
  }
}
