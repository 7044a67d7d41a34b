/*
 * Forwards every IDataflowNetwork call unchanged to a wrapped network, so subclasses can override
 * just the members they alter and inherit the rest. The sub-network and connection-graph calls are
 * forwarded too, so they are built from the wrapped network and do not see overrides made in a
 * subclass of this wrapper. A subclass that needs its own filtering there must override them, as
 * LimitToSubSetDataflowNetwork does for GetConnectionGraph.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.DataflowNetwork
{
    [ComVisible(false)]
    public class DecoratorDataflowNetwork<B,P> : IDataflowNetwork<B,P>
    {
        /// <summary>
        /// This is the network that receives all calls. It is read on every call, so replacing it
        /// through Decorated changes the answers of all later queries.
        /// </summary>
        private IDataflowNetwork<B, P> decorated;

        public IDataflowNetwork<B, P> Decorated
        {
            get { return decorated; }
            set { decorated = value; }
        }

        public DecoratorDataflowNetwork(IDataflowNetwork<B, P> decorated)
        {
            this.decorated = decorated;
        }

        #region IDataflowNetwork<B,P> Members

        public virtual B TopBlock
        {
            get { return decorated.TopBlock; }
        }

        public virtual bool IsTopBlock(B block)
        {
            return decorated.IsTopBlock(block);
        }

        public virtual IEnumerable<B> GetContainedBlocks(B parent)
        {
            return decorated.GetContainedBlocks(parent);
        }

        public virtual B GetParentBlock(B block)
        {
            return decorated.GetParentBlock(block);
        }

        public virtual IEqualityComparer<B> BlockEqualityComparer
        {
            get { return decorated.BlockEqualityComparer; }
        }

        public virtual IEnumerable<P> GetPorts(B block)
        {
            return decorated.GetPorts(block);
        }

        public virtual B GetOwningBlock(P p)
        {
            return decorated.GetOwningBlock(p);
        }

        public virtual IEqualityComparer<P> PortEqualityComparer
        {
            get { return decorated.PortEqualityComparer; }
        }

        public virtual IEnumerable<P> GetOuterSuccessors(P port)
        {
            return decorated.GetOuterSuccessors(port);
        }

        public virtual IEnumerable<P> GetInnerSuccessors(P port)
        {
            return decorated.GetInnerSuccessors(port);
        }

        public virtual IEnumerable<P> GetOuterPredecessors(P port)
        {
            return decorated.GetOuterPredecessors(port);
        }

        public virtual IEnumerable<P> GetInnerPredecessors(P port)
        {
            return decorated.GetInnerPredecessors(port);
        }

        /// <summary>
        /// The returned sub-network wraps the inner network, not this wrapper, so this wrapper's
        /// overrides are not carried into it.
        /// </summary>
        public virtual IDataflowNetwork<B,P> GetSubDataflowNetwork(B newTopBlock)
        {
            return decorated.GetSubDataflowNetwork(newTopBlock);
        }

        public virtual IDataflowNetwork<B,P> GetLimitedHierarchyDataflowNetwork(Functor<IDataflowNetwork<B, P>, B, bool> isLeafFunctor)
        {
            return decorated.GetLimitedHierarchyDataflowNetwork(isLeafFunctor);
        }

        public virtual IDataflowNetwork<B, P> GetSubSetDataflowNetwork(Functor<IDataflowNetwork<B, P>, B, bool> isBlockContained,
            Functor<IDataflowNetwork<B, P>, P, bool> isPortContained)
        {
            return decorated.GetSubSetDataflowNetwork(isBlockContained, isPortContained);
        }

        /// <summary>
        /// Returns the wrapped network's graph, whose edges come from that network's ports and
        /// neighbours rather than from this wrapper's overrides.
        /// </summary>
        public virtual IDirectedGraph<B, Pair<P, P>> GetConnectionGraph(B block)
        {
            return decorated.GetConnectionGraph(block);
        }
        #endregion
    }
}
