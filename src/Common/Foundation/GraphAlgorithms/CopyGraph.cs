/*
 * Copies a graph in two passes: copyNode receives each node with setNodeCopy to record its copy,
 * then copyEdge receives each edge with getNodeCopy to look up the copied endpoints.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Forest;

namespace torneTec.Common.Foundation.GraphAlgorithms
{
    /// <summary>
    /// Algorithm to copy a graph.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class CopyGraph
    {
        public static void Copy<N, E>(
            IEnumerable<N> nodes, IEnumerable<E> edges,
            VoidFunctor<N, VoidFunctor<N, N>> copyNode, VoidFunctor<N, N> setNodeCopy, Functor<N, N> getNodeCopy,
            VoidFunctor<E, Functor<N, N>> copyEdge)
        {
            foreach (var node in nodes)
            {
                copyNode(node, setNodeCopy);
            }
            // Runs after the node pass, so copies recorded through setNodeCopy can be looked up by
            // copyEdge.
            foreach (var edge in edges)
            {
                copyEdge(edge, getNodeCopy);
            }
        }
    }
}
