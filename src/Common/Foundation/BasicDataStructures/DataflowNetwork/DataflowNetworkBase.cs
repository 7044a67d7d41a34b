/*
 * Supplies default implementations of the dataflow network interface and builds, for any network,
 * a directed graph of the connections among the blocks directly inside one block. The static
 * GetConnectionGraph uses only interface calls, so wrappers can pass themselves in. Its edge
 * queries run through delegates that call back into the network on each request. The sub-network
 * methods return wrappers that forward their queries to this instance.
 */
using System;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.DirectedGraph;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.DataflowNetwork
{
    [ComVisible(false)]
    public class DataflowNetworkBase<B, P> : IDataflowNetwork<B, P>
    {
        /// <summary>
        /// Collects block's connections as (own port, other port) pairs from the neighbours that f
        /// gives for each of its ports, skipping any port owned by parent. Example: inside parent
        /// X, if port a1 of A has outer successors b1 on B and x1 on X, the result is {(a1, b1)}.
        /// </summary>
        private static IReadSet<Pair<P,P>> GetConnections(IDataflowNetwork<B,P> dFN, B block, B parent, Functor<P, IEnumerable<P>> f)
        {
            Set<Pair<P, P>> toReturn = new Set<Pair<P, P>>();
            foreach (P p in dFN.GetPorts(block))
            {
                foreach (P q in f(p))
                {
                    if (! dFN.BlockEqualityComparer.Equals(dFN.GetOwningBlock(q),parent))
                    {
                        toReturn.Add(FTuple.Get(p, q));
                    }

                }
            }
            return toReturn;
        }

        /// <summary>
        /// Works like GetConnections but stores (other port, own port), so in incoming edges First
        /// is still the sending port and Second the receiving one.
        /// </summary>
        private static IReadSet<Pair<P, P>> GetReverseConnections(IDataflowNetwork<B, P> dFN, B block, B parent, Functor<P, IEnumerable<P>> f)
        {
            Set<Pair<P, P>> toReturn = new Set<Pair<P, P>>();
            foreach (P p in dFN.GetPorts(block))
            {
                foreach (P q in f(p))
                {
                    if (! dFN.BlockEqualityComparer.Equals(dFN.GetOwningBlock(q), parent))
                    {
                        toReturn.Add(FTuple.Get(q, p));
                    }
                }
            }
            return toReturn;
        }
        
        public static IDirectedGraph<B, Pair<P, P>> GetConnectionGraph(IDataflowNetwork<B, P> dFN, B block)
        {
            FunctorBasedDirectedGraph<B, Pair<P, P>> toReturn = new FunctorBasedDirectedGraph<B, Pair<P, P>>();

            IEqualityComparer<P> iEC = dFN.PortEqualityComparer;

            // The edge comparer is built from the port comparer for both components, and nodes use
            // the block comparer.
            toReturn.SetEdgeEqualityComparer(Pair<P, P>.GetExtendedEqualityComparer(iEC, iEC));
            toReturn.SetNodeEqualityComparer(dFN.BlockEqualityComparer);

            // An edge runs from the owner of its first port to the owner of its second, and both
            // edge functors yield pairs in that order.
            toReturn.SetGetDestinationFunctor(cnct => dFN.GetOwningBlock(cnct.Second));
            toReturn.SetGetOriginFunctor(cnct => dFN.GetOwningBlock(cnct.First));

            toReturn.SetGetIncomingEdgesFunctor(delegate(B b)
                    {
                        return GetReverseConnections(dFN, b, block, delegate(P p) { return dFN.GetOuterPredecessors(p); });
                    }
                );
            toReturn.SetGetOutgoingEdgesFunctor(delegate(B b)
            {
                return GetConnections(dFN, b, block, delegate(P p) 
                {  return dFN.GetOuterSuccessors(p); });
            }
                );
            
            // Nodes are the blocks directly contained in block, collected when the graph is built,
            // while edges are computed per query.
            Set<B> nodes = new Set<B>();
            nodes.Add(dFN.GetContainedBlocks(block));
            toReturn.SetNodeSet(nodes);
            return toReturn;
        }

        #region IDataflowNetwork<B,P> Members

        public virtual B TopBlock
        {
            get 
            {
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Uses Object.Equals, not BlockEqualityComparer; NewTopBlockDataflowNetwork overrides this
        /// to use the comparer.
        /// </summary>
        public virtual bool IsTopBlock(B block)
        {
            return Object.Equals(block, TopBlock);
        }

        public virtual IEnumerable<B> GetContainedBlocks(B parent)
        {
            throw new System.NotImplementedException();
        }

        public virtual B GetParentBlock(B block)
        {
            throw new System.NotImplementedException();
        }

        public virtual IEnumerable<P> GetPorts(B block)
        {
            throw new System.NotImplementedException();
        }

        public virtual IEqualityComparer<B> BlockEqualityComparer
        {
            get { return EqualityComparer<B>.Default; }
        }

        public virtual B GetOwningBlock(P p)
        {
            throw new System.NotImplementedException();
        }

        public virtual IEqualityComparer<P> PortEqualityComparer
        {
            get { return EqualityComparer<P>.Default; }
        }

        public virtual IEnumerable<P> GetOuterSuccessors(P port)
        {
            throw new System.NotImplementedException();
        }

        public virtual IEnumerable<P> GetInnerSuccessors(P port)
        {
            throw new System.NotImplementedException();
        }

        public virtual IEnumerable<P> GetOuterPredecessors(P port)
        {
            throw new System.NotImplementedException();
        }

        public virtual IEnumerable<P> GetInnerPredecessors(P port)
        {
            throw new System.NotImplementedException();
        }

        #region sub networks
        public virtual IDataflowNetwork<B, P> GetSubDataflowNetwork(B newTopBlock)
        {
            return new NewTopBlockDataflowNetwork<B, P>(this, newTopBlock);
        }

        public virtual IDataflowNetwork<B, P> GetLimitedHierarchyDataflowNetwork(Functor<IDataflowNetwork<B, P>, B, bool> isLeafFunctor)
        {
            return new LimitHierarchyDataflowNetwork<B, P>(this, isLeafFunctor);
        }

        /// <summary>
        /// The lambdas bind the network argument of both predicates to this instance. Create is
        /// used, so a port is kept by isPortContained alone, whatever its owning block.
        /// </summary>
        public virtual IDataflowNetwork<B, P> GetSubSetDataflowNetwork(Functor<IDataflowNetwork<B, P>, B, bool> isBlockContained,
            Functor<IDataflowNetwork<B, P>, P, bool> isPortContained)
        {
            return LimitToSubSetDataflowNetwork<B, P>.Create(this,
                b1 => isBlockContained(this, b1),
                p1 => isPortContained(this, p1));
        }
        #endregion

        /// <summary>
        /// Passes this, so the graph is built through this instance's possibly overridden port and
        /// neighbour methods.
        /// </summary>
        public virtual IDirectedGraph<B, Pair<P, P>> GetConnectionGraph(B block)
        {
            return GetConnectionGraph(this, block);
        }

        #endregion
    }
}
