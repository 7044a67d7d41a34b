using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;

namespace torneTec.Common.Foundation.GraphAlgorithms
{
  /// <summary>
  /// A helper class for expanding a simple graph by mapping the inherited value and create functction
  /// provided by functors to nodes and edges of the graph resulting in a tress
  /// </summary>
  /// <typeparam name="N">Type of nodes for the simple graph</typeparam>
  /// <typeparam name="E">Type of edges for the simple graph</typeparam>
  [System.Runtime.InteropServices.ComVisible(false)]
  public class ExpandGraph<N, E>: IVoidFunctor<IDirectedGraph<N, E>, IEnumerable<N>, object>
  {
    #region Private fields
    // Functors have to be passsed on again due to recursion
    private IEqualityComparer<Pair<N, object>> pairEqualityComparer = null;

    /// <summary>
    /// Functor to create a new node in the resulting tree
    /// </summary>
    private Functor<IDirectedGraph<N, E>, N, object, object> createExpandedNodeFunctor = null;

    /// <summary>
    /// Functor, getting an inherited value by accessing the value of the top node of the selected path
    /// </summary>
    /// <remarks>
    /// For instance, the value might be the matrix for the modeltree provided by treePathCacheAccessFunctor
    /// </remarks>
    private Functor<IDirectedGraph<N, E>, N, object, object> getInheritedValueFunctor = null;

    /// <summary>
    /// Functor to create a new (from two tree nodes and an edge an edge in the other tree)
    /// </summary>
    private VoidFunctor<IDirectedGraph<N, E>, E, object, object> createExpandedEdgeFunctor = null;
    #endregion
   
    #region Private helpers
    /// <summary>
    /// Expand a graph node step by step to a tree
    /// </summary>
    /// <param name="dG">A directed graph to traverse</param>
    /// <param name="node">The node in the graph to expand</param>
    /// <param name="inheritedValue">A value that is updated by iterating the graph
    /// by using the getInheritedValueFunctor</param>
    /// <param name="expandedNodesDict">A dictionary that contains all nodes that are expanded
    /// so that no expansion has to be repeated for all previouslny expanded nodes</param>
    /// <returns>Returns a node corresponding to the created node in the new graph corresponding
    /// to the node and its inheritedValue that has ben given to the method,</returns>
    object Expand(IDirectedGraph<N, E> dG, N node, object inheritedValue, 
      ExtendedDictionary<Pair<N, object>, object> expandedNodesDict)
    {
      // Key: a node with an inherited value
      // Value: The corresponding node in the new graph, optimization for complex graphs
      Pair<N, object> readKey = new Pair<N, object>(node, inheritedValue);
      // The cache is keyed on node and inherited value together, so a node reached twice with an
      // equal inherited value maps to one expanded node, while a different value yields a separate
      // copy.
      if(expandedNodesDict.ContainsKey(readKey))
      {
        return expandedNodesDict[readKey];
      }

      // Create the new node according to a functor
      object expandedNode = createExpandedNodeFunctor(dG, node, inheritedValue);
      
      // New inherited value, containing the inherited value according to the matrix
      object newInheritedValue = getInheritedValueFunctor(dG, node, inheritedValue);
      
      // Registering before recursing into children means a cycle that returns to this node with an
      // equal inherited value gets the already created node instead of recursing forever; a cycle
      // that keeps producing new values is not stopped here.
      expandedNodesDict[readKey] = expandedNode;

      foreach (E edge in dG.GetOutgoingEdges(node))
      {
        // Perform the recursive expansion for all children of the node
        N destination = dG.GetDestination(edge);
        // Every child receives the value derived from this node, not the value this node received,
        // so values accumulate along the path from the start node.
        object expandedDestination = this.Expand(dG, destination, newInheritedValue, expandedNodesDict);
        
        // In the new tree, create the edge corresponding to the one in the old graph
        createExpandedEdgeFunctor(dG, edge, expandedNode, expandedDestination);
      }

      // On a cache hit no edges are created again, so shared subgraphs are linked in rather than
      // duplicated.
      return expandedNode;
    }
    #endregion


    #region Public properties

    /// <summary>
    /// Sets the equality comparer for a node and an edge pair, to enhance the speed of execution
    /// </summary>
    /// <param name="eC">An equality comparer for a node and an edge pair, to enhance the speed</param>
    public void SetPairEqualityComparer(IEqualityComparer<Pair<N, object>> eC)
    {
      // Only read when Apply builds its dictionary, so changing it between runs affects later runs
      // only.
      this.pairEqualityComparer = eC;
    }

    /// <summary>
    /// Sets the equality comparer for a node and and edge pair, to enhance the speed of execution
    /// </summary>
    /// <param name="eCN">An equality comparer for the node type of a graph pair</param>
    /// <param name="eCIV">An equality comparer for the inherited value type</param>
    public void SetPairEqualityComparer(IEqualityComparer<N> eCN, IEqualityComparer<object> eCIV)
    {
      // With neither comparer given, the dictionary falls back to the default comparer of the pair
      // type.
      if ((eCN == null) && (eCIV == null))
      {
        this.SetPairEqualityComparer((IEqualityComparer<Pair<N, object>>)null);
        return; // no more performing in this case
      }

      // If only one eq comparer is null, use the default
      if(eCN == null)
      {
        eCN = EqualityComparer<N>.Default;
      }
      if (eCIV == null)
      {
        eCIV = EqualityComparer<object>.Default;
      }

      Functor<Pair<N, object>, Pair<N, object>, bool> areEqualFunctor = 
        new Functor<Pair<N, object>, Pair<N, object>, bool>
          ((Pair<N, object> p1, Pair<N, object> p2) =>
          {
            if (!eCN.Equals(p1.First, p2.First))
            {
              return false;
            }
            return eCIV.Equals(p1.Second, p2.Second);
          });

      Functor<Pair<N, object>, int> getHashCodeFunctor = 
        new Functor<Pair<N, object>, int>((Pair<N, object> p) =>
          {
            // Example: node hash 5 and value hash 2 give 5 + 11 * 2 = 27; the factor makes swapped
            // hashes differ. Overflow wraps in the default unchecked context.
            return eCN.GetHashCode(p.First) + 11 * eCIV.GetHashCode(p.Second);
          });
      this.SetPairEqualityComparer(
        new BasicDataStructures.Misc.FunctorBasedEqualityComparer<Pair<N, object>>(areEqualFunctor, getHashCodeFunctor));
    }
    #endregion

    /// <summary>
    /// Constructor, taking the functors for expanding the graph and returning the created tree nodes
    /// </summary>
    /// <param name="createExpandedNodeFunctor">Functor creating a new tree node for a now expanded graph node
    /// by taking the node and the inherited value provided as parameters</param>
    /// <param name="getInheritedValueFunctor">Functor, returning the inherited value of a graph node,
    /// which will be required for the next recursions step as a parameter</param>
    /// <param name="createExpandedEdgeFunctor">Functor, creating a tree edge from a graph edge 
    /// and the parent and destination node as parameters</param>
    public ExpandGraph(Functor<IDirectedGraph<N, E>, N, object, object> createExpandedNodeFunctor,
      Functor<IDirectedGraph<N, E>, N, object, object> getInheritedValueFunctor,
      VoidFunctor<IDirectedGraph<N, E>, E, object, object> createExpandedEdgeFunctor)
    {
      this.createExpandedNodeFunctor = createExpandedNodeFunctor;
      this.createExpandedEdgeFunctor = createExpandedEdgeFunctor;
      this.getInheritedValueFunctor = getInheritedValueFunctor;
    }

    /// <summary>
    /// Apply method to perform the generation of trees from a graph
    /// </summary>
    /// <param name="dG">The directed graph the expansion will be performed for</param>
    /// <param name="startNodes">The beginning nodes of the graph, new trees will be created for</param>
    /// <param name="inheritedValue">The value, returned by the getInheritedValueFunctor, updated 
    /// during all iterations</param>
    public void Apply(IDirectedGraph<N, E> dG, IEnumerable<N> startNodes, object inheritedValue)
    {
      // One cache per call, shared by all start nodes, so start nodes that reach common
      // descendants with equal values share their expanded subtrees.
      var expandedNodesDict = 
        new ExtendedDictionary<Pair<N, object>, object>(this.pairEqualityComparer, null, false, false);

      foreach (N node in startNodes)
      {
        this.Expand(dG, node, inheritedValue, expandedNodesDict);
      }
    }
  }
}
