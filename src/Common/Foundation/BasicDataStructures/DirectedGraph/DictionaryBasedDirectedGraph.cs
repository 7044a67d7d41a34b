using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.FundamentalTypes;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.DirectedGraph
{
	/// <summary>
	/// This directed graph is based on dictionaries and sets.
	/// </summary>
	[ComVisible(false)]
	public class DictionaryBasedDirectedGraph<N, E> : DirectedGraph.DirectedGraphBase<N, E>
	{
		#region Fields
		/// <summary>
		/// Comparer for the nodes.
		/// </summary>
		System.Collections.Generic.IEqualityComparer<N> nodeComparer;

		/// <summary>
		/// Comparer for the edges.
		/// </summary>
		System.Collections.Generic.IEqualityComparer<E> edgeComparer;

		/// <summary>
		/// Set of nodes.
		/// </summary>
		Set<N> nodeSet;

		/// <summary>
		/// Dictionary that maps nodes to their outgoing edges.
		/// </summary>
		ExtendedDictionary<N, Set<E>> outgoingEdges;

		/// <summary>
		/// Dictionary that maps nodes to their incoming edges.
		/// </summary>
		ExtendedDictionary<N, Set<E>> incomingEdges;

		/// <summary>
		/// Dictionary that maps edges to their origin and destination nodes.
		/// </summary>
		ExtendedDictionary<E, Pair<N, N>> edgeInfo;

		/// <summary>
		/// Set with nodes without predecessor.
		/// </summary>
		Set<N> noPredecessorSet;

		/// <summary>
		/// Set with nodes without successor.
		/// </summary>
		Set<N> noSuccessorSet;
		#endregion

		#region Help methods
		/// <summary>
		/// Missing keys get a new empty edge set from the default function; because the value is
		/// cached, the set that is returned is the same one stored, so adding to it changes the
		/// graph.
		/// </summary>
		private ExtendedDictionary<N, Set<E>> CreateEdgesDictionary
			(System.Collections.Generic.IEqualityComparer<N> nodeComparer,
			System.Collections.Generic.IEqualityComparer<E> edgeComparer)
		{
			ExtendedDictionary<N, Set<E>> resultDictionary =
				new ExtendedDictionary<N, Set<E>>(nodeComparer);
			resultDictionary.SetDefaultFunction(delegate(N node)
				{
					return new Set<E>(edgeComparer);
				});
			resultDictionary.CacheCaculatedValue = true;
			return resultDictionary;
		}
		#endregion

		#region Manipulation
		/// <summary>
		/// Add a node.
		/// </summary>
		public void AddNode(N node)
		{
            // A node goes into a boundary set only if it has no edges on that side yet; AddEdge later takes it out of them.
            this.nodeSet.Add(node);
            if (incomingEdges[node].Count == 0)
            {
                this.noPredecessorSet.Add(node);
            }
            if (outgoingEdges[node].Count == 0)
            {
                this.noSuccessorSet.Add(node);
            }
        }

		/// <summary>
		/// Add nodes.
		/// </summary>
		public void AddNodes(System.Collections.Generic.IEnumerable<N> nodes)
		{
            // Every node in the sequence is added as by AddNode.
            foreach (N node in nodes)
            {
                AddNode(node);
            }
        }

		/// <summary>
		/// Add an edge from origin to destination.
		/// </summary>
		public void AddEdge(E edge, N origin, N destination)
		{
			// Reusing an edge key overwrites its endpoints, but the edge stays in the old origin
			// and destination edge sets.
			this.edgeInfo[edge] = new Pair<N, N>(origin, destination);
			// The indexer creates the edge sets on demand, so the endpoints do not have to be
			// added as nodes first, and they are not put into nodeSet here.
			outgoingEdges[origin].Add(edge);
			incomingEdges[destination].Add(edge);
            // The destination now has a predecessor and the origin has a successor. The sets are
            // only shrunk here and never refilled, because edges are never removed.
            this.noPredecessorSet.Remove(destination);
            this.noSuccessorSet.Remove(origin);
        }
		#endregion

		#region Constructors
		/// <summary>
		/// Constructor.
		/// </summary>
		public DictionaryBasedDirectedGraph(System.Collections.Generic.IEqualityComparer<N> nodeComparer,
			System.Collections.Generic.IEqualityComparer<E> edgeComparer)
		{
			// A null comparer falls back to the default equality, so sets and dictionaries all use
			// the same comparer.
			if (nodeComparer == null)
			{
				nodeComparer = System.Collections.Generic.EqualityComparer<N>.Default;
			}
			if (edgeComparer == null)
			{
				edgeComparer = System.Collections.Generic.EqualityComparer<E>.Default;
			}

			this.nodeComparer = nodeComparer;
			this.edgeComparer = edgeComparer;
			nodeSet = new Set<N>(nodeComparer);
			outgoingEdges = CreateEdgesDictionary(nodeComparer, edgeComparer);
			incomingEdges = CreateEdgesDictionary(nodeComparer, edgeComparer);
			edgeInfo = new ExtendedDictionary<E, Pair<N, N>>(edgeComparer);
			noPredecessorSet = new Set<N>(nodeComparer);
			noSuccessorSet = new Set<N>(nodeComparer);
		}

		public override IReadSet<E> GetOutgoingEdges(N node)
		{
			// A node with no edges gets an empty set, which is cached, instead of throwing.
			return outgoingEdges[node];
		}

		public override IReadSet<E> GetIncomingEdges(N node)
		{
			return incomingEdges[node];
		}

		public override N GetOrigin(E edge)
		{
			// An unknown edge is handled by the ExtendedDictionary indexer, not by this class.
			return edgeInfo[edge].First;
		}

		public override N GetDestination(E edge)
		{
			return edgeInfo[edge].Second;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Returns the comparer for the edges.
		/// </summary>
		public override System.Collections.Generic.IEqualityComparer<E> EdgeEquality
		{
			get
			{
				return edgeComparer;
			}
		}

		/// <summary>
		/// Returns the comparer for the nodes.
		/// </summary>
		public override System.Collections.Generic.IEqualityComparer<N> NodeEquality
		{
			get
			{
				return nodeComparer;
			}
		}

		/// <summary>
		/// Returns the set of nodes.
		/// </summary>
		public override IReadSet<N> NodeSet
		{
			get
			{
				return nodeSet;
			}
		}

		/// <summary>
		/// Returns nodes without predecessor.
		/// </summary>
		public override IReadSet<N> NoPredecessorSet
		{
			get
			{
				return noPredecessorSet;
			}
		}

		/// <summary>
		/// Returns nodes without successor.
		/// </summary>
		public override IReadSet<N> NoSuccessorSet
		{
			get
			{
				return noSuccessorSet;
			}
		}
		#endregion
	}
}
