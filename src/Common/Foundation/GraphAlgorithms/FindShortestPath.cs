using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;

namespace torneTec.Common.Foundation.GraphAlgorithms
{
  using torneTec.Common.Foundation.BasicDataStructures.Containers;

  /// <summary>
  /// This class provdes an algorithm for finding the coming from start nodes the shortest path to a destination node.
  /// It might also find the shortest path to a set of nodes.
  ///  
  /// If the algorithm has exection phases (Fill the value, apply algorithm on arguments..) PhasedAlgorithm may be used vor convenience
  /// </summary>
  /// <typeparam name="N">Type of Nodes</typeparam>
  /// <typeparam name="E">Type of Edges</typeparam>
  /// <typeparam name="L">Type of length</typeparam>
  [System.Runtime.InteropServices.ComVisible(false)]
  public class FindShortestPath<N, E, L>
  {
    /// <summary>
    /// Zero length, e.g. used for the path to the start node (used for smart initialization of the algorithm)
    /// </summary>
    public L ZeroLength { get; set; }

    /// <summary>
    /// Functor to get the length of an edge
    /// </summary>
    public Functor<E, L> EdgeLengthFunctor { get; set; }

    /// <summary>
    /// Functor to combine the length of an edge and the length of the shortest path from the node to the target.
    /// </summary>
    public Functor<L, L, L> CombineLengthsFunctor { get; set; }

    /// <summary>
    /// Functor to compare two length values
    /// </summary>
    public Functor<L, L, bool> IsGreaterFunctor { get; set; }

    /// <summary>
    /// Performs the function and finds one shortest path to one of the end nodes
    /// </summary>
    /// <param name="graph">A graph that contains nodes, edges and a neighboor functor</param>
    /// <param name="startNodes">Starting points of the search</param>
    /// <param name="endNodes">Ending points of the search</param>
    /// <param name="maxLength">Maximum value of length so that selection of 
    /// shortest path will give no result if there are no paths that are shorter than MaxValue</param>
    /// <returns>null: If there is no shortest path to any end node; the shortest
    /// path (Start node, End node, Min distance, Edge list otherwise)</returns>
    public Tuple<N, N, IEnumerable<E>, L> Apply(IDirectedGraph<N, E> graph,
      IEnumerable<N> startNodes, IReadSet<N> endNodes, L maxLength)
    {
      // Mark setas visited
      Set<N> visitedNodes = new Set<N>(graph.NodeEquality);

      // Remaining paths
      Heap<Tuple<N, N, L, LinkedList<E>>> temporaryPaths = 
        new Heap<Tuple<N, N, L, LinkedList<E>>>();

      // Comparing only the length in Item3 makes the heap yield the shortest pending path first,
      // so the first end node taken from it is reached by a shortest path, provided edge lengths
      // are non-negative.
      temporaryPaths.IsGreaterFunctor =
        (Tuple<N, N, L, LinkedList<E>> x1, Tuple<N, N, L, LinkedList<E>> x2) =>
      {
        return this.IsGreaterFunctor(x1.Item3, x2.Item3);
      };

      foreach (N startNode in startNodes)
      {
        if (endNodes.IsIn(startNode))
        {
          // A start node that is also an end node wins at once with zero length, without looking
          // at the other start nodes.
          return Tuple.Create<N, N, IEnumerable<E>, L>(startNode, startNode, EmptyEnumerable<E>.Create(), this.ZeroLength);
        }
        visitedNodes.Add(startNode);
        // Item1 is the origin start node, Item2 the current node; a null edge list stands for the
        // empty path.
        temporaryPaths.Add(Tuple.Create(startNode, startNode, this.ZeroLength, (LinkedList<E>)null));
      }

      // Iterate the algorithm until the shortest path is found
      while (!temporaryPaths.IsEmpty)
      {
        Tuple<N, N, L, LinkedList<E>> curPath;
        // Nodes are only marked visited when removed, so several paths to the same node may be
        // queued; only the shortest is expanded before the node counts as visited.
        temporaryPaths.Get(out curPath);

        // Path found?
        if (endNodes.IsIn(curPath.Item2))
        {
          // The edge list is built by prepending, so its order follows Prepend and GetEnumerable
          // of the list type.
          return Tuple.Create<N, N, IEnumerable<E>, L>(curPath.Item1, curPath.Item2, curPath.Item4.GetEnumerable(), curPath.Item3);
        }
        visitedNodes.Add(curPath.Item2);

        // Check all children and extend the path in case they are not visited
        foreach (E edge in graph.GetOutgoingEdges(curPath.Item2))
        {
          N nextNode = graph.GetDestination(edge);

          // Do the necessary stuff on the node
          if (!visitedNodes.IsIn(nextNode))
          {
            // Calculate the new path
            L edgeLength = this.EdgeLengthFunctor(edge);
            L newLength = this.CombineLengthsFunctor(curPath.Item3, edgeLength);

            // Insert the new temporary path if still valid
            if (!this.IsGreaterFunctor(newLength, maxLength))
            {
              temporaryPaths.Add(Tuple.Create<N, N, L, LinkedList<E>>(
                curPath.Item1, nextNode, newLength, curPath.Item4.Prepend(edge)));
            }
          }
        }
      }

      return null; // Nothing found at all
    }

    /// <summary>
    /// Performs the function an gives the shortest path of all paths to the function reportShortestPathInfo
    /// Start from each of the startNodes. Call reportShortestPathInfo for every
    /// </summary>
    /// <param name="reportShortestPathInfo">Functor called very node for each ending node with the shortest path tree on it.
    /// Ignored if null</param>
    /// <param name="graph">A graph that contains nodes, edges and a neighboor functor</param>
    /// <param name="startNodes">Starting points of the search</param>
    /// <param name="isBarrierNode">Returns for a node, if a node is barrier and the search should end there</param>
    /// <param name="doReportShortestPath">Shall the complete shortest path be reported</param>
    /// <returns>returns whether reportShortestPathInfo has been called for all nodes = no barrier found</returns>
    public bool Apply1(Functor<N, N, IEnumerable<E>, L, bool> reportShortestPathInfo, 
      IDirectedGraph<N, E> graph,
      IEnumerable<N> startNodes, Functor<N, bool> isBarrierNode, bool doReportShortestPath)
    {
      // Mark setas visited
      Set<N> visitedNodes = new Set<N>(graph.NodeEquality);

      // Remaining paths
      Heap<Tuple<N, N, L, LinkedList<E>>> temporaryPaths =
        new Heap<Tuple<N, N, L, LinkedList<E>>>();

      temporaryPaths.IsGreaterFunctor =
        (Tuple<N, N, L, LinkedList<E>> x1, Tuple<N, N, L, LinkedList<E>> x2) =>
      {
        return this.IsGreaterFunctor(x1.Item3, x2.Item3);
      };

      foreach (N startNode in startNodes)
      {
        foreach (E edge in graph.GetOutgoingEdges(startNode))
        {
          N destNode = graph.GetDestination(edge);

          // In this method Item1 is the current node and Item2 the origin start node, the reverse
          // of Apply. Start nodes are not marked visited, so they can be reported when reached
          // again from another start node.
          temporaryPaths.Add(Tuple.Create<N, N, L, LinkedList<E>>(
            destNode, startNode, this.EdgeLengthFunctor(edge), new LinkedList<E>(edge)));
        }
      }

      // Iterate the algorithm until the shortest path is found
      while (!temporaryPaths.IsEmpty)
      {
        Tuple<N, N, L, LinkedList<E>> curPath;
        temporaryPaths.Get(out curPath);
        N curDest = curPath.Item1;

        // Duplicate entries for a node already settled by a shorter path are dropped here.
        if (visitedNodes.IsIn(curDest))
        {
          continue;
        }

        // The first report for a node carries its shortest length; returning false from the report
        // aborts the whole search. A null report functor is skipped.
        if (reportShortestPathInfo != null && !reportShortestPathInfo(curDest, curPath.Item2, curPath.Item4.GetEnumerable(), curPath.Item3))
        {
          return false;
        }

        // A barrier node is reported but never marked visited or expanded, so it can be reported
        // again for each path that reaches it.
        if (isBarrierNode(curDest))
        {
          continue;
        }

        visitedNodes.Add(curDest);

        // Check all children and extend the path in case they are not visited
        foreach (E edge in graph.GetOutgoingEdges(curDest))
        {
          N nextNode = graph.GetDestination(edge);

          // Do the necessary stuff on the node
          if (!visitedNodes.IsIn(nextNode))
          {
            // Calculate the new path
            L edgeLength = this.EdgeLengthFunctor(edge);
            L newLength = this.CombineLengthsFunctor(curPath.Item3, edgeLength);

            temporaryPaths.Add(Tuple.Create<N, N, L, LinkedList<E>>(
                nextNode, curPath.Item2, newLength, curPath.Item4.Prepend(edge)));
          }
        }
      }
      return true;
    }
  }
}
