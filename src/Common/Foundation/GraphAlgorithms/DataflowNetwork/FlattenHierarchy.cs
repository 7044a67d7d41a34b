/*
 * Flattens a nested dataflow network so that only leaf blocks remain, rewriting every link that
 * passes through intermediate block boundaries into a direct link between end ports. Flatten
 * recurses bottom-up: each child reports, through callbacks, which leaf ports its boundary ports
 * reach inward (down), which leaf ports reach its boundary outward (up), and which of its ports
 * link straight across it (cross). The parent joins these along its own links, emits finished
 * leaf-to-leaf links, and passes the still-open ones to its own caller the same way. GetFlattened
 * turns the callback stream into adjacency dictionaries and wraps them as a new network.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.DataflowNetwork;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.FundamentalTypes;


namespace torneTec.Common.Foundation.GraphAlgorithms.DataflowNetwork {

    [ComVisible(false)]
    public static class FlattenHierarchy {

        /// <summary>
        /// Returns true when block has no contained blocks and no inner links; such a block is
        /// passed to leafBlockFunctor and its ports stand for themselves.
        /// </summary>
        public static bool Flatten<B,P>(IDataflowNetwork<B,P> dF, B block, VoidFunctor<B> leafBlockFunctor, VoidFunctor<P,P> cnctFunctor, 
                VoidFunctor<P,P> downCnctFunctor, VoidFunctor<P,P> upCnctFunctor, VoidFunctor<P,P> crossCnctFunctor) {
            bool isLeaf = true;
            ExtendedDictionary<P,IList<P>> downCncts = new ExtendedDictionary<P,IList<P>>(dF.PortEqualityComparer);
            // An unseen port gets a fresh empty list, and caching keeps that list so later Add
            // calls on the same key accumulate in it.
            downCncts.SetDefaultFunction((port1) => {return new List<P>();});
            downCncts.CacheCaculatedValue = true;
            ExtendedDictionary<P,IList<P>> crossCncts = new ExtendedDictionary<P,IList<P>>(dF.PortEqualityComparer);
            crossCncts.SetDefaultFunction((port1) => {return new List<P>();});
            crossCncts.CacheCaculatedValue = true;
            List<Pair<P, P>> upCncts = new List<Pair<P,P>>();
            foreach (B cblock in dF.GetContainedBlocks(block)) {
                isLeaf = false;
                // The three lambdas capture this level's tables, so the child's down, up and cross
                // links land here instead of going to the caller's functors.
                if (Flatten(dF, cblock, leafBlockFunctor, cnctFunctor,
                        (port1,port2) => { downCncts[port1].Add(port2);},
                        (port1,port2) => { upCncts.Add(FTuple.Get<P,P>(port1,port2)); },
                        (port1,port2) => { crossCncts[port1].Add(port2);})) {
                    // A leaf child has no inner structure, so each of its ports is its own down
                    // and up end.
                    foreach (P port in dF.GetPorts(cblock)) {
                        downCncts[port].Add(port);
                        upCncts.Add(FTuple.Get<P,P>(port,port));
                    }
                }
            }
            IEqualityComparer<B> bEC = dF.BlockEqualityComparer;
            // An outer link that reaches a port of this block leaves the level and goes up. Any
            // other target is a sibling, whose reachable leaf ports join the link at this level;
            // a link passing straight through the sibling is followed on from its other port.
            for (int i = 0; i < upCncts.Count; i++) {
                P port = upCncts[i].First;
                foreach (P succ in dF.GetOuterSuccessors(upCncts[i].Second)) {
                    if (bEC.Equals(dF.GetOwningBlock(succ), block)) {
                        upCnctFunctor(port, succ);
                        continue;
                    }
                    foreach (P downCnct in downCncts[succ]) {
                        cnctFunctor(port, downCnct);
                    }
                    foreach (P cross in crossCncts[succ]) {
                        upCncts.Add(FTuple.Get<P,P>(port, cross));
                    }
                }
            }
            // An inner link that targets another port of this block passes straight across it. A
            // link into a child is expanded to the leaf ports it reaches, then handed upward as a
            // down link; a link passing straight through the child is followed on from its other
            // port in the loop below.
            List<Pair<P,P>> throughCncts = new List<Pair<P,P>>();
            foreach (P port in dF.GetPorts(block)) {
                foreach (P succ in dF.GetInnerSuccessors(port)) {
                    // Any inner link, even one straight across, makes the block a non-leaf.
                    isLeaf = false;
                    if (bEC.Equals(dF.GetOwningBlock(succ), block)) {
                        crossCnctFunctor(port, succ);
                        continue;
                    }
                    foreach (P downCnct in downCncts[succ]) {
                        downCnctFunctor(port, downCnct);
                    }
                    foreach (P cross in crossCncts[succ]) {
                        throughCncts.Add(FTuple.Get<P,P>(port, cross));
                    }
                }
            }
            // Like the up-link loop, but results start at a port of this block, so they are
            // reported as down or cross links rather than finished leaf links.
            for (int i = 0; i < throughCncts.Count; i++) {
                P port = throughCncts[i].First;
                foreach (P succ in dF.GetOuterSuccessors(throughCncts[i].Second)) {
                    if (bEC.Equals(dF.GetOwningBlock(succ), block)) {
                        crossCnctFunctor(port, succ);
                        continue;
                    }
                    foreach (P downCnct in downCncts[succ]) {
                        downCnctFunctor(port, downCnct);
                    }
                    foreach (P cross in crossCncts[succ]) {
                        throughCncts.Add(FTuple.Get<P,P>(port, cross));
                    }
                }
            }
            if (isLeaf)
                leafBlockFunctor(block);
            return isLeaf;
        }

        /// <summary>
        /// Builds the same self-filling port-to-list table that Flatten uses for its down and cross
        /// links.
        /// </summary>
        static ExtendedDictionary<P,IList<P>> CreateConnectedPortsDict<P>(IEqualityComparer<P> eC) {
            ExtendedDictionary<P,IList<P>> connectedPorts = new ExtendedDictionary<P, IList<P>>(eC);
            connectedPorts.SetDefaultFunction((p) => {return new List<P>();});
            connectedPorts.CacheCaculatedValue = true;
            return connectedPorts;
        }

        /// <summary>
        /// Flattens from the network's own top block.
        /// </summary>
        public static IDataflowNetwork<B,P> GetFlattened<B,P>(IDataflowNetwork<B,P> dF) {
            return GetFlattened<B,P>(dF, dF.TopBlock);
        }

        public static IDataflowNetwork<B,P> GetFlattened<B,P>(IDataflowNetwork<B,P> dF, B block) {
            List<B> blocks = new List<B>();
            IEqualityComparer<P> pEC = dF.PortEqualityComparer;
            ExtendedDictionary<P,IList<P>> outerSuccessors = CreateConnectedPortsDict<P>(pEC);
            ExtendedDictionary<P,IList<P>> outerPredecessors = CreateConnectedPortsDict<P>(pEC);
            ExtendedDictionary<P,IList<P>> innerSuccessors = CreateConnectedPortsDict<P>(pEC);
            ExtendedDictionary<P,IList<P>> innerPredecessors = CreateConnectedPortsDict<P>(pEC);
            // Each callback feeds both directions: leaf-to-leaf links become outer links at both
            // ends, links touching a port of block are inner on that side, and cross links are
            // inner on both.
            bool isLeaf = Flatten(dF, block, (b) => {blocks.Add(b);}, (p1,p2) => {outerSuccessors[p1].Add(p2); outerPredecessors[p2].Add(p1);},
                (p1,p2) => {innerSuccessors[p1].Add(p2); outerPredecessors[p2].Add(p1);},
                (p1,p2) => {outerSuccessors[p1].Add(p2); innerPredecessors[p2].Add(p1);}, 
                (p1,p2) => {innerSuccessors[p1].Add(p2); innerPredecessors[p2].Add(p1);});
            IEqualityComparer<B> bEC = dF.BlockEqualityComparer;
            // A leaf top block, or a hierarchy that yielded no leaf blocks, leaves nothing to
            // rewrite, so the original network is returned.
            if (isLeaf || blocks.Count == 0) {
                if (bEC.Equals(block, dF.TopBlock)) {
                    return dF;
                }
            }
            FunctorBasedDataflowNetwork<B,P> flatDF = new FunctorBasedDataflowNetwork<B, P>();
            flatDF.SetTopBlock(block);
            // Ports and port ownership are read from the original network; only the hierarchy and
            // the links are replaced.
            flatDF.PortsFunctor = (b) => {return dF.GetPorts(b);};
            flatDF.OwningBlockFunctor = (p) => {return dF.GetOwningBlock(p);};
            flatDF.SetBlockEqualityComparer(bEC);
            flatDF.SetPortEqualityComparer(pEC);
            if (!isLeaf) {
                IEnumerable<B> noBlocks = new EmptyEnumerable<B>();
                // Only block contains anything: exactly the collected leaf blocks, one level down.
                flatDF.ContainedBlocksFunctor = (b) => {return bEC.Equals(b, block) ? blocks : noBlocks;};
                flatDF.InnerPredecessorsFunctor = (p) => {return innerPredecessors[p];};
                flatDF.InnerSuccessorsFunctor = (p) => {return innerSuccessors[p];};
                flatDF.OuterPredecessorsFunctor = (p) => {return outerPredecessors[p];};
                flatDF.OuterSuccessorsFunctor = (p) => {return outerSuccessors[p];};
                // Every block, block itself included, reports block as its parent.
                flatDF.ParentBlockFunctor = (b) => {return block;};
            }
            return flatDF;
        }
    }
}
