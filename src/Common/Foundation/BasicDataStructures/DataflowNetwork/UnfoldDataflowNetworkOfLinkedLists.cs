/*
 * Specialises the generic unfold network so each unfolded block is a linked list whose payload is
 * the newest block and whose tail is the chain of parent blocks, and each unfolded port is a pair
 * of such a list and a port. The constructor wires the functors that build, read and step back
 * through these lists, then builds matching equality comparers for blocks and ports.
 */
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructures;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.DataflowNetwork
{
    // Inside the namespace, so LinkedList means the Containers one rather than System's.
    using torneTec.Common.Foundation.BasicDataStructures.Containers;

    [System.Runtime.InteropServices.ComVisible(false)]
    public class UnfoldDataflowNetwork<BF,PF> : UnfoldDataflowNetwork<BF,PF,LinkedList<BF>,Pair<LinkedList<BF>,PF>>
    {
        /// <summary>
        /// Uses the default equality comparers for both block and port types.
        /// </summary>
        public UnfoldDataflowNetwork(BF topBlock)
            : this(topBlock, EqualityComparer<BF>.Default, EqualityComparer<PF>.Default)
        {
        }
        public UnfoldDataflowNetwork(BF topBlock, IEqualityComparer<BF> bEC, IEqualityComparer<PF> pEC)
            : base()
        {
            this.SetTopBlock(new LinkedList<BF>(topBlock));
            // Unfolding puts bf in front of parent: unfolding B under top A, then C, gives the
            // list C, B, A.
            this.CreateUnfoldedBlockFunctor = new Functor<LinkedList<BF>, BF, LinkedList<BF>>((LinkedList<BF> parent, BF bf) => { return new LinkedList<BF>(bf, parent); });
            this.LastBlockFunctor = new Functor<LinkedList<BF>, BF>((LinkedList<BF> bu) => { return bu.Payload; });
            // Stepping to the parent drops the newest block by taking the tail.
            this.ParentUnfoldedBlockFunctor = new Functor<LinkedList<BF>, LinkedList<BF>>((LinkedList<BF> bu) => { return bu.Tail; });
            this.CreateUnfoldedPortFunctor = new Functor<LinkedList<BF>, PF, Pair<LinkedList<BF>, PF>>((LinkedList<BF> bu, PF pf) => { return FTuple.Get<LinkedList<BF>, PF>(bu, pf); });
            // An unfolded port is already the pair, so splitting it into parts returns it
            // unchanged.
            this.UnfoldedPortPartsFunctor = new Functor<Pair<LinkedList<BF>, PF>, Pair<LinkedList<BF>, PF>>((Pair<LinkedList<BF>, PF> pu) => { return pu; });
            IEqualityComparer<LinkedList<BF>> bEC2 = LinkedList<BF>.GetExtendedEqualityComparer(bEC);
            this.SetUnfoldedBlockEqualityComparer(bEC2);

            // Reuses the list comparer built from bEC, so ports compare their blocks the same way
            // blocks compare to each other.
            IEqualityComparer<Pair<LinkedList<BF>, PF>> puEC = Pair<LinkedList<BF>, PF>.GetExtendedEqualityComparer(bEC2, pEC);
            this.SetUnfoldedPortEqualityComparer(puEC);
        }
        /// <summary>
        /// A list with no tail has no parent chain, so it counts as the top block.
        /// </summary>
        public override bool IsTopBlock(LinkedList<BF> block)
        {
            return block.Tail == null;
        }
    }
}
