/*
 * Walks a dataflow network's block hierarchy recursively from a given block and reports
 * inconsistencies through virtual hooks that do nothing by default, so a subclass decides what a
 * finding means. At each level it checks that contained blocks name this block as parent and that
 * its ports name it as owner. It then gathers every connection seen from the children's outer side
 * and from this block's inner side into a successor set and a predecessor set, and reports any
 * pair found in only one of them. Check also reports a network that does not recognize its own top
 * block.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;


namespace torneTec.Common.Foundation.GraphAlgorithms.DataflowNetwork {

    /// <summary>
    /// Functor class that checks an IDataflowNetwork<B,P> for inconsistencies and reports any found issue via Report* methods
    /// </summary>
    [ComVisible(false)]
    public class CheckDataflowNetwork<B,P> {
        /// <summary>
        /// Each Report hook is empty, so an instance of this class itself checks silently and only
        /// overrides make findings visible.
        /// </summary>
        public virtual void ReportIncorrectParentBlock(IDataflowNetwork<B,P> dF, B cBlock, B block) {}

        public virtual void ReportIncorrectOwningBlock(IDataflowNetwork<B,P> dF, P port, B block) {}

        public virtual void ReportSuccessorHasNoMatchingPredecessor(IDataflowNetwork<B,P> dF, Pair<P,P> cnct) {}

        public virtual void ReportPredecessorHasNoMatchingSuccessor(IDataflowNetwork<B,P> dF, Pair<P,P> cnct) {}
        
        public virtual void ReportTopBlockNotRecognized(IDataflowNetwork<B,P> dF) {}

        /// <summary>
        /// The block walk runs first, so any hierarchy reports come before the top-block report.
        /// </summary>
        public void Check(IDataflowNetwork<B,P> dF) {
            CheckBlock(dF, dF.TopBlock);
            if (! dF.IsTopBlock(dF.TopBlock)) {
                ReportTopBlockNotRecognized(dF);
            }
        }

        public void CheckBlock(IDataflowNetwork<B,P> dF, B block) {
            IEqualityComparer<B> bEC = dF.BlockEqualityComparer;
            IEqualityComparer<P> pEC = dF.PortEqualityComparer;
            // Pairs are compared through the network's port comparer, so the same link found from
            // both ends matches even when the port objects differ.
            Set<Pair<P,P>> successors = new Set<Pair<P,P>>(Pair<P,P>.GetExtendedEqualityComparer(pEC,pEC));
            Set<Pair<P,P>> predecessors = new Set<Pair<P,P>>(Pair<P,P>.GetExtendedEqualityComparer(pEC,pEC));
            foreach (B cBlock in dF.GetContainedBlocks(block)) {
                if (!bEC.Equals(dF.GetParentBlock(cBlock), block)) {
                    ReportIncorrectParentBlock(dF, cBlock, block);
                }
                // Recursion happens before this level's links are collected, so reports for deeper
                // blocks come first.
                CheckBlock(dF, cBlock);
                foreach (P port in dF.GetPorts(cBlock)) {
                    foreach (P succ in dF.GetOuterSuccessors(port)) {
                        successors.Add(FTuple.Get<P,P>(port, succ));
                    }
                    foreach (P pred in dF.GetOuterPredecessors(port)) {
                        // Predecessor links are stored as (source, target) like successors, so
                        // both sets use one orientation and can be checked against each other.
                        predecessors.Add(FTuple.Get<P,P>(pred, port));
                    }
                }
            }
            foreach (P port in dF.GetPorts(block)) {
                if (!bEC.Equals(dF.GetOwningBlock(port), block)) {
                    ReportIncorrectOwningBlock(dF, port, block);
                }
                foreach (P succ in dF.GetInnerSuccessors(port)) {
                    successors.Add(FTuple.Get<P,P>(port, succ));
                }
                foreach (P pred in dF.GetInnerPredecessors(port)) {
                    predecessors.Add(FTuple.Get<P,P>(pred, port));
                }
            }
            // A link listed as a successor but never as a predecessor: one side knows the link and
            // the other does not.
            foreach(Pair<P,P> cnct in successors) {
                if (! predecessors.IsIn(cnct)) {
                    ReportSuccessorHasNoMatchingPredecessor(dF, cnct);
                }
            }
            foreach(Pair<P,P> cnct in predecessors) {
                if (! successors.IsIn(cnct)) {
                    ReportPredecessorHasNoMatchingSuccessor(dF, cnct);
                }
            }
        }
    }
}
