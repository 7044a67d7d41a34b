using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Visitor;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.PriorityQueue;

namespace torneTec.Common.Foundation.GraphAlgorithms
{
  /// <summary>
  /// Helper class for finding nodes in a forest. Note: Indeed the implementation
  /// of the graph should not matter because finding can be performed on directed and undirected trees,
  /// directed and undirected graphs, directed and undirected forests (trees, graphs). However,
  /// for now Forest is choosen for safety: In fact on undirected graphs in common graph libraries
  /// we have no child nodes but neigher nodes. This logically not differnt from having parent nodes
  /// in a tree (in most cases there is just one parent node). However, importing the data so that
  /// parentship is possible might be a bit cumbersome.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public static class FindNodes
  {
    /// <summary>
    /// Find in a whole forest
    /// </summary>
    /// <typeparam name="T">The type of nodes of the forest</typeparam>
    /// <param name="f">The forest, to traverse</param>
    /// <param name="startNodes">The start nodes for the search</param>
    /// <param name="visitor">A visitor that will be called for each node</param>
    /// <param name="checkFunctor">Returns false, if the node is not of interest</param>
    /// <returns>false if traversation was cancelled by the visitor, e.g. 
    /// due to not more interest; true else</returns>
    public static bool Find<T>(IForest<T> f, IEnumerable<T> startNodes, IVisitor<T> visitor, Functor<T, bool> checkFunctor)
    {
      // Just call the function including max visits
      return FindNodes.Find(f, startNodes, visitor, checkFunctor, null);
    }

    /// <summary>
    /// Find in a whole forest
    /// </summary>
    /// <typeparam name="T">The type of nodes of the forest</typeparam>
    /// <param name="f">The forest, to traverse</param>
    /// <param name="startNodes">The start nodes for the search</param>
    /// <param name="visitor">A visitor that will be called for each node</param>
    /// <param name="checkFunctor">Returns false, if the node is not of interest</param>
    /// <param name="hintFunctor">Gives a hint about the node, may be used as elevate 
    /// functor for a stacked priority queue.
    /// For instance to traverse transparent nodes first</param>
    /// <returns>false if traversation was cancelled by the visitor, e.g. 
    /// due to not more interest; true else</returns>
    public static bool Find<T>(IForest<T> f, IEnumerable<T> startNodes, IVisitor<T> visitor, Functor<T, bool> checkFunctor, Functor<T, bool> hintFunctor)
    {
      // Just call the function including max visits, which defaults to a very high value,
      // which should be enough for most cases (Achtung, could be niot enough for forests that
      // have a very large plenty of child nodes
      return FindNodes.Find(f, startNodes, visitor, checkFunctor, hintFunctor, null, long.MaxValue);
    }

    /// <summary>
    /// Find in a whole forest
    /// </summary>
    /// <typeparam name="T">The type of nodes of the forest</typeparam>
    /// <param name="f">The forest, to traverse</param>
    /// <param name="startNodes">The start nodes for the search</param>
    /// <param name="visitor">A visitor that will be called for each node</param>
    /// <param name="checkFunctor">Returns false, if the node is not of interest</param>
    /// <param name="hintFunctor">Gives a hint about the node, may be used as elevate 
    /// functor for a stacked priority queue.
    /// For instance to traverse transparent nodes first</param>
    /// <param name="eC">The equality comparer used internally by the graph implementation</param>
    /// <param name="maxVisits">Max number of visits, before finding is canceled</param>
    /// <returns>false if traversation was cancelled by the visitor, e.g. 
    /// due to not more interest; true else</returns>
    public static bool Find<T>(IForest<T> f, IEnumerable<T> startNodes, IVisitor<T> visitor, Functor<T, bool> checkFunctor, Functor<T, bool> hintFunctor,
      IEqualityComparer<T> eC, long maxVisits)
    {
      // Reaching the visit limit ends the search early even though no visitor cancelled it.
      BreadthFirstSearch<T> bFS = new BreadthFirstSearch<T>();
      bFS.MaxVisits = maxVisits;

      // Check for a circular dependency in node referencing (in order to prevent an endless loop)
      Set<T> visitedSet = new Set<T>(eC);
      // Returning true skips a node already seen, so a node reachable along several paths or
      // through a cycle is only handled once. The set starts empty on every call.
      bFS.IgnoreFunctor = (T t) =>
        {
          if (visitedSet.IsIn(t))
          {
            return true;
          }
          visitedSet.Add(t);
          return false;
        };

      // Set check functor as the visit functor if a check functor is provided, otherwise the visitor
      if (checkFunctor != null)
      {
        // Nodes that fail the check are skipped but the search continues, so their children can
        // still match.
        bFS.VisitFunctor = (T t) =>
        {
          if (!checkFunctor(t))
          {
            return true; // Do not visit this node
          }
          return visitor.Visit(t);
        };
      }
      else
      {
        bFS.VisitFunctor = visitor.Visit;
      }

      // Use a priority queue for transparent children combined with a stacked priority queue, if a hintFunctor 
      // is available
      if(hintFunctor != null)
      {
        // A new queue is created per call; without a hint functor the search keeps its own default
        // order.
        StackedPriorityQueue<T> pQ = new StackedPriorityQueue<T>();
        pQ.ElevateFunctor = hintFunctor;
        bFS.PriorityQueue = pQ;
      }

      return bFS.Apply(f, startNodes);
    }

    /// <summary>
    /// Find in a whole forest
    /// Just take the fist occurrence found
    /// </summary>
    /// <typeparam name="T">The type of nodes of the forest</typeparam>
    /// <param name="v">The node, that has been found (default(T) if nothing found)</param>
    /// <param name="f">The forest, to traverse</param>
    /// <param name="startNodes">The start nodes for the search</param>
    /// <param name="checkFunctor">Returns false, if the node is not of interest</param>
    /// <returns>true if a node has been found, else false</returns>
    public static bool FindOne<T>(out T v, IForest<T> f, IEnumerable<T> startNodes, Functor<T, bool> checkFunctor)
    {
      // The limit of one element makes the visitor report that it wants no more, which ends the
      // search after the first match.
      CollectAllVisitor<T> collectAllVisitor = new CollectAllVisitor<T>();
      collectAllVisitor.MaxElements = 1;
      FindNodes.Find(f, startNodes, collectAllVisitor, checkFunctor);
      bool result = (collectAllVisitor.Elements.Count > 0);
      if (!result)
      {
        // An out parameter must be assigned on every path, hence the default value when nothing
        // was found.
        v = default(T);
        return result;
      }
      v = collectAllVisitor.Elements[0];
      return result;
    }
  }
}
