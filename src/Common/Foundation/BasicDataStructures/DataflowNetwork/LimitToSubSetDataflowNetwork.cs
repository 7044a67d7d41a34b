using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.DirectedGraph;

namespace torneTec.Common.Foundation.BasicDataStructures.DataflowNetwork
{
    /// <summary>
    /// Shows only blocks and ports passing the filters; TopBlock, parent and owning-block queries
    /// stay unfiltered.
    /// </summary>
    [ComVisible(false)]
    public class LimitToSubSetDataflowNetwork<B,P> : DecoratorDataflowNetwork<B,P>
    {
        Functor<B, bool> isBlockContained;
        Functor<P, bool> isPortContained;

        /// <summary>
        /// if the decorated network is mutated the users of this network 
        /// have to consider the usage of their filter functors, 
        /// so that the contract of the IDataflowNetwork interface is kept.
        /// I furthermore do not guarantee that the contract of the IDataflowNetwork interface is not broken by this
        /// </summary>
        /// <param name="isBlockContained">a functor that retruns a values for any block of any data-flow network; should describe a sub-set of blocks</param>
        /// <param name="isPortContained">a functor that retruns a values for any port of any data-flow network; should describe a sub-set of ports</param>
        public static IDataflowNetwork<B,P> Create(IDataflowNetwork<B, P> decorated, Functor<B, bool> isBlockContained, Functor<P, bool> isPortContained)
        {
            return new LimitToSubSetDataflowNetwork<B, P>(decorated, isBlockContained, isPortContained);
        }

        /// <summary>
        /// returns a limit to subset network, in which all ports, which should be contained must have a the owning block as defined by the <paramref name="isBlockContained"/> functor; (<code> this. isBlockContained(this.GetOwningBlock(port)) = true.</code>)
        /// </summary>
        /// <param name="isBlockContained">a functor that retruns a values for any block of any data-flow network; should describe a sub-set of blocks</param>
        /// <param name="isPortContained">a functor that retruns a values for any port of any data-flow network; should describe a sub-set of ports</param>
        public static IDataflowNetwork<B, P> CreateSafe(IDataflowNetwork<B, P> decorated, Functor<B, bool> isBlockContained, Functor<P, bool> isPortContained)
        {
            // A port is kept only if its owner block is also kept, so no visible port belongs to a
            // hidden block.
            Functor<P, bool> isSubSetPort = p => isPortContained(p) && isBlockContained(decorated.GetOwningBlock(p));
            return new LimitToSubSetDataflowNetwork<B, P>(decorated, isBlockContained, isSubSetPort);
        }

        private LimitToSubSetDataflowNetwork(IDataflowNetwork<B, P> baseNetwork, Functor<B, bool> isBlockContained, Functor<P, bool> isPortContained)
            : base(baseNetwork)
        {
            this.isBlockContained = isBlockContained;
            this.isPortContained = isPortContained;
        }

        /// <summary>
        /// Built from this wrapper so ports and children are filtered; the forwarded base would use
        /// the unfiltered network.
        /// </summary>
        public override IDirectedGraph<B, Pair<P, P>> GetConnectionGraph(B block)
        {
            return DataflowNetworkBase<B, P>.GetConnectionGraph(this, block);
        }

        public override IEnumerable<B> GetContainedBlocks(B parent)
        {
            // Filters only direct children; a hidden block's descendants can still be reached by
            // asking for them directly.
            return CompareEnumerables.Filter(Decorated.GetContainedBlocks(parent), isBlockContained);
        }

        public override IEnumerable<P> GetInnerPredecessors(P port)
        {
            return CompareEnumerables.Filter<P>(Decorated.GetInnerPredecessors(port), isPortContained);
        }

        public override IEnumerable<P> GetInnerSuccessors(P port)
        {
            return CompareEnumerables.Filter<P>(Decorated.GetInnerSuccessors(port), isPortContained);
        }

        public override IEnumerable<P> GetOuterPredecessors(P port)
        {
            return CompareEnumerables.Filter<P>(Decorated.GetOuterPredecessors(port), isPortContained);
        }

        public override IEnumerable<P> GetOuterSuccessors(P port)
        {
            return CompareEnumerables.Filter<P>(Decorated.GetOuterSuccessors(port), isPortContained);
        }

        public override IEnumerable<P> GetPorts(B block)
        {
            return CompareEnumerables.Filter<P>(Decorated.GetPorts(block), isPortContained);
        }

        /// <summary>
        /// Filters are reapplied around the re-rooted network so the subset survives the
        /// re-rooting.
        /// </summary>
        public override IDataflowNetwork<B, P> GetSubDataflowNetwork(B newTopBlock)
        {
            return new LimitToSubSetDataflowNetwork<B, P>(Decorated.GetSubDataflowNetwork(newTopBlock), isBlockContained, isPortContained);
        }
    }
}
