/*
 * Builds a dataflow network entirely from caller-supplied delegates: each query method calls the
 * delegate stored for it, and each delegate can be replaced at any time through its property or
 * setter. The constructor runs the setters with null, so every sequence-returning delegate starts
 * as one yielding an empty sequence and both comparers start as the types' default equality. The
 * top-block, parent-block and owning-block delegates get no such default and are null until
 * assigned, so those queries need them set first.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;

namespace torneTec.Common.Foundation.BasicDataStructures.DataflowNetwork
{
    [ComVisible(false)]
    public class FunctorBasedDataflowNetwork<B, P> : DataflowNetworkBase<B, P>
    {
        private Functor<B> topBlockFunctor;

        public Functor<B> TopBlockFunctor
        {
            get { return topBlockFunctor; }
            set { topBlockFunctor = value; }
        }


        /// <summary>
        /// Wraps a fixed value in a delegate that returns it. For example, after SetTopBlock(b),
        /// TopBlock yields b until TopBlockFunctor is replaced.
        /// </summary>
        public void SetTopBlock(B topBlock)
        {
            TopBlockFunctor = delegate() { return topBlock; };
        }

        private Functor<B, IEnumerable<B>> containedBlocksFunctor;

        public Functor<B, IEnumerable<B>> ContainedBlocksFunctor
        {
            get { return containedBlocksFunctor; }
            // Assigning null installs a delegate returning an empty sequence, so
            // GetContainedBlocks never needs a null check; the port and neighbour properties below
            // follow the same rule.
            set
            {
                if (value == null)
                {
                    value = delegate(B block)
                    {
                        return new EmptyEnumerable<B>();
                    };
                }
                containedBlocksFunctor = value;
            }
        }
        
        private Functor<B, B> parentBlockFunctor;

        public Functor<B, B> ParentBlockFunctor
        {
            get { return parentBlockFunctor; }
            set { parentBlockFunctor = value; }
        }
        
        private Functor<B, IEnumerable<P>> portsFunctor;

        public Functor<B, IEnumerable<P>> PortsFunctor
        {
            get { return portsFunctor; }
            set
            {
                if (value == null)
                {
                    value = delegate(B b) { return new EmptyEnumerable<P>(); };
                }
                portsFunctor = value;
            }
        }

        private IEqualityComparer<B> blockEqualityComparer;

        /// <summary>
        /// A null argument falls back to the default comparer for B. This method is the only way to
        /// set the comparer returned by BlockEqualityComparer.
        /// </summary>
        public void SetBlockEqualityComparer(IEqualityComparer<B> eC)
        {
            if (eC == null)
            { 
                eC = EqualityComparer<B>.Default;
            }
            blockEqualityComparer = eC;
        }

        private Functor<P, B> owningBlockFunctor;

        public Functor<P, B> OwningBlockFunctor
        {
            get { return owningBlockFunctor; }
            set { owningBlockFunctor = value; }
        }
        
        private IEqualityComparer<P> portEqualityComparer;

        /// <summary>
        /// A null argument falls back to EqualityComparer&lt;P&gt;.Default, as for blocks.
        /// </summary>
        public void SetPortEqualityComparer(IEqualityComparer<P> eC)
        {
            if (eC == null)
            {
                eC = EqualityComparer<P>.Default; 
            }
            portEqualityComparer = eC;
        }
        
        private Functor<P, IEnumerable<P>> outerSuccessorsFunctor;

        public Functor<P, IEnumerable<P>> OuterSuccessorsFunctor
        {
            get { return outerSuccessorsFunctor; }
            set
            {
                if (value == null)
                {
                    value = delegate(P p)
                    {
                        return new EmptyEnumerable<P>();
                    };
                }
                outerSuccessorsFunctor = value;
            }
        }

        private Functor<P, IEnumerable<P>> outerPredecessorsFunctor;

        public Functor<P, IEnumerable<P>> OuterPredecessorsFunctor
        {
            get { return outerPredecessorsFunctor; }
            set
            {
                if (value == null)
                {
                    value = delegate(P p)
                    {
                        return new EmptyEnumerable<P>();
                    };
                }
                outerPredecessorsFunctor = value;
            }
        }

        private Functor<P, IEnumerable<P>> innerSuccessorsFunctor;

        public Functor<P, IEnumerable<P>> InnerSuccessorsFunctor
        {
            get { return innerSuccessorsFunctor; }
            set
            {
                if (value == null)
                {
                    value = delegate(P p)
                    {
                        return new EmptyEnumerable<P>();
                    };
                }
                innerSuccessorsFunctor = value;
            }
        }

        private Functor<P, IEnumerable<P>> innerPredecessorsFunctor;

        public Functor<P, IEnumerable<P>> InnerPredecessorsFunctor
        {
            get { return innerPredecessorsFunctor; }
            set
            {
                if (value == null)
                {
                    value = delegate(P p)
                    {
                        return new EmptyEnumerable<P>();
                    };
                }
                innerPredecessorsFunctor = value;
            }
        }
        
        /// <summary>
        /// Goes through the setters rather than the fields, so that their null handling installs
        /// the empty-sequence delegates and default comparers.
        /// </summary>
        public FunctorBasedDataflowNetwork()
            : base()
        {
            this.ContainedBlocksFunctor = null;
            this.PortsFunctor = null;
            this.OuterPredecessorsFunctor = null;
            this.OuterSuccessorsFunctor = null;
            this.InnerPredecessorsFunctor = null;
            this.InnerSuccessorsFunctor = null;
            this.SetBlockEqualityComparer(null);
            this.SetPortEqualityComparer(null);
        }

        #region IDataflowNetwork<B,P> Members

        public override B TopBlock
        {
            // Invokes the delegate on each read, so a delegate that computes its value may return
            // a different block each time.
            get { return topBlockFunctor(); }
        }

        /// <summary>
        /// Uses the base Object.Equals test against TopBlock, which calls topBlockFunctor once per
        /// check.
        /// </summary>
        public override bool IsTopBlock(B block)
        {
            return base.IsTopBlock(block);
        }

        public override IEnumerable<B> GetContainedBlocks(B parent)
        {
            return containedBlocksFunctor(parent);
        }

        public override B GetParentBlock(B block)
        {
            return parentBlockFunctor(block);
        }

        public override IEnumerable<P> GetPorts(B block)
        {
            return portsFunctor(block);
        }

        /// <summary>
        /// Returns the comparer set by SetBlockEqualityComparer. GetConnectionGraph in the base
        /// class uses it for the node equality of the graph.
        /// </summary>
        public override IEqualityComparer<B> BlockEqualityComparer
        {
            get { return blockEqualityComparer; }
        }

        /// <summary>
        /// Calls the delegate directly, so OwningBlockFunctor must be assigned before this or
        /// GetConnectionGraph, which calls it for each port pair, is used.
        /// </summary>
        public override B GetOwningBlock(P p)
        {
            return owningBlockFunctor(p);
        }

        public override IEqualityComparer<P> PortEqualityComparer
        {
            get { return portEqualityComparer; }
        }

        /// <summary>
        /// Each neighbour query returns whatever the matching delegate yields, and an empty
        /// sequence while no delegate has been assigned.
        /// </summary>
        public override IEnumerable<P> GetOuterSuccessors(P port)
        {
            return outerSuccessorsFunctor(port);
        }

        public override IEnumerable<P> GetInnerSuccessors(P port)
        {
            return innerSuccessorsFunctor(port);
        }

        public override IEnumerable<P> GetOuterPredecessors(P port)
        {
            return outerPredecessorsFunctor(port);
        }

        public override IEnumerable<P> GetInnerPredecessors(P port)
        {
            return innerPredecessorsFunctor(port);
        }
        #endregion
    }
}
