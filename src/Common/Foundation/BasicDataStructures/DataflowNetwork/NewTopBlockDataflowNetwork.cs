/*
 * Presents a wrapped dataflow network as if a given block were its top block; only TopBlock and
 * IsTopBlock change, and every other query is forwarded.
 */
using System;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.DataflowNetwork
{
    [ComVisible(false)]
    public class NewTopBlockDataflowNetwork<B,P> : DecoratorDataflowNetwork<B,P>
    {
        B newTopBlock;

        public NewTopBlockDataflowNetwork(IDataflowNetwork<B,P> dF, B newTopBlock):base(dF)
        {
            this.newTopBlock = newTopBlock;
        }
        public override B TopBlock
        {
            get
            {
                return newTopBlock;
            }
        }

        public override bool IsTopBlock(B block)
        {
            return BlockEqualityComparer.Equals(block,newTopBlock); // catching comparisons to null is done by BlockEqualityComparer
        }

        /// <summary>
        /// Wraps the inner network directly, so a new top block replaces this one instead of
        /// stacking wrappers.
        /// </summary>
        public override IDataflowNetwork<B, P> GetSubDataflowNetwork(B newTopBlock)
        {
            return new NewTopBlockDataflowNetwork<B, P>(Decorated, newTopBlock);
        }
    }
}
