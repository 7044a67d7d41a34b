namespace torneTec.Common.Foundation.BasicDataStructures.Enumerator
{
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using torneTec.Common.Foundation.BasicDataStructureInterfaces;
    using torneTec.Common.Foundation.BasicDataStructures.Containers;

    /// <summary>
    /// Enumeration of the nodes in a SeqForest in the depth first manner
    /// </summary>
    /// <typeparam name="TSource">The type of the value of the nodes of the seq forest</typeparam>
    [ComVisible(false)]
    public sealed class SeqForestDepthFirstEnumerator<TSource> : SeqForestDepthFirstGeneralEnumerator<TSource, TSource>
    {
        /// <summary>
        /// The head of the path is the node itself, so the result is the node's own value.
        /// </summary>
        private static TSource Extract(Containers.LinkedList<TSource> seq)
        {
            return seq.Payload;
        }

        /// <summary>
        /// initializes this enumerator with a given forest
        /// </summary>
        /// <param name="forest">seq forest to be enumerated</param>
        /// <param name="nodes">optional list of nodes to choose the root nodes for the iteration. If it is null ForestRoots is used.</param>
        public SeqForestDepthFirstEnumerator(ISeqForest<TSource> forest, IEnumerable<IEnumerable<TSource>> nodes)
            : base(forest, Extract, nodes)
        {
        }
    }
}
