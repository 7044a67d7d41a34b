/*
 * Cuts a dataflow network's hierarchy off at blocks that a predicate marks as leaves. Such a block
 * reports no contained blocks, and its ports report no inner predecessors or successors, while
 * outer connections and all other queries are forwarded unchanged. The predicate is called with
 * the wrapped network, not with this wrapper.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;

namespace torneTec.Common.Foundation.BasicDataStructures.DataflowNetwork
{
    [ComVisible(false)]
    public class LimitHierarchyDataflowNetwork<B, P> : DecoratorDataflowNetwork<B, P>
    {
        Functor<IDataflowNetwork<B, P>, B, bool> isLeafFunctor;

        public LimitHierarchyDataflowNetwork(IDataflowNetwork<B,P> decorated, Functor<IDataflowNetwork<B,P>, B,bool> isLeafFunctor)
            : base(decorated)
        {
            this.isLeafFunctor = isLeafFunctor;
        }

        /// <summary>
        /// returns no children if <paramref name="parent"/> is a leaf.
        /// </summary>
        public override IEnumerable<B> GetContainedBlocks(B parent)
        {
            if (isLeafFunctor(Decorated, parent))
            {
                return new EmptyEnumerable<B>();
            }
            return base.GetContainedBlocks(parent);
        }

        /// <summary>
        /// returns no predecessors, if the owning block of <paramref name="port"/> is a leaf.
        /// </summary>
        public override IEnumerable<P> GetInnerPredecessors(P port)
        {
            // Leaf status is decided for the port's owner, as found in the wrapped network.
            B owner = Decorated.GetOwningBlock(port);
            if (isLeafFunctor(Decorated, owner))
            {
                return new EmptyEnumerable<P>();
            }
            return base.GetInnerPredecessors(port);
        }

        /// <summary>
        /// returns no successors, if the owning block of <paramref name="port"/> is a leaf.
        /// </summary>
        public override IEnumerable<P> GetInnerSuccessors(P port)
        {
            B owner = Decorated.GetOwningBlock(port);
            if (isLeafFunctor(Decorated, owner))
            {
                return new EmptyEnumerable<P>();
            }
            return Decorated.GetInnerSuccessors(port);
        }

        public override IDataflowNetwork<B, P> GetLimitedHierarchyDataflowNetwork(Functor<IDataflowNetwork<B, P>, B, bool> isLeafFunctor)
        {
            // Combines both predicates with OR and wraps the same inner network instead of this
            // one, so repeated limiting keeps a single wrapper. For example, if this instance
            // treats A as a leaf and the new predicate treats B as one, the result treats both A
            // and B as leaves.
            Functor<IDataflowNetwork<B, P>, B, bool> toAdd = (IDataflowNetwork<B,P> dFN, B b) => 
                isLeafFunctor(dFN, b) || this.isLeafFunctor(dFN, b);
            return new LimitHierarchyDataflowNetwork<B, P>(Decorated, toAdd);
        }
    }
}
