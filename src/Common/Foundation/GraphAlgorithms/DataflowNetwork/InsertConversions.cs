/*
 * Rewrites a dataflow network so that each connection between ports of incompatible types runs
 * through a conversion block supplied by the caller. RequiresConversion scans the top block's
 * ports with their inner successors and each contained block's ports with their outer successors;
 * if no pair mismatches, the input network is returned unchanged. Otherwise CalculateConversions
 * walks the same connections, links compatible successors directly and gives each distinct
 * incompatible destination type one conversion block, recording every link in shared successor and
 * predecessor maps. A functor-based network then answers queries from those maps and falls back to
 * the original network for ports without entries.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.DataflowNetwork;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.FundamentalTypes;
using System.Collections.Generic;

namespace torneTec.Common.Foundation.GraphAlgorithms.DataflowNetwork
{
    // insert conversions for connecting different types

    [System.Runtime.InteropServices.ComVisible(false)]
    public static class InsertConversions
    {
        public static bool RequiresConversion<P, T>(T sourceType, P successor, Functor<P, T> typeFunctor, Functor<T, T, bool> isCompatibleFunctor)
        {
            T destType = typeFunctor(successor);
            return !isCompatibleFunctor(sourceType, destType);
        }

        /// <summary>
        /// Only one level is inspected: the top block's ports toward its inside and its direct
        /// children's ports toward their outside; blocks nested deeper are not visited. The scan
        /// returns true at the first mismatching pair.
        /// </summary>
        public static bool RequiresConversion<B, P, T>(IDataflowNetwork<B, P> dF, Functor<P, T> typeFunctor, Functor<T, T, bool> isCompatibleFunctor)
        {
            B b = dF.TopBlock;

            foreach (P port in dF.GetPorts(b))
            {
                T type = typeFunctor(port);

                foreach (P successor in dF.GetInnerSuccessors(port))
                {
                    if (RequiresConversion(type, successor, typeFunctor, isCompatibleFunctor))
                    {
                        return true;
                    }
                }
            }

            foreach (B block in dF.GetContainedBlocks(b))
            {
                foreach (P port  in dF.GetPorts(block))
                {
                    T type = typeFunctor(port);

                    foreach (P successor in dF.GetOuterSuccessors(port))
                    {
                        if (RequiresConversion(type, successor, typeFunctor, isCompatibleFunctor))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public static IDataflowNetwork<B, P> GetWithConversions<B, P, T>(IDataflowNetwork<B, P> dF, Functor<P, T> typeFunctor, Functor<T, T, bool> isCompatibleFunctor, IEqualityComparer<T> typeEC, Functor<T, T, P, B> conversionCreator, Functor<B, IEnumerable<P>> conversionPortsFunctor)
        {
            // With no compatibility test given, two types are compatible only when typeEC calls
            // them equal, so any type difference needs a conversion.
            if (isCompatibleFunctor == null)
            {
                isCompatibleFunctor = (type1, type2) => typeEC.Equals(type1, type2);
            }

            // The early exit hands back the same instance, so callers can't rely on getting a new
            // network.
            if ( ! RequiresConversion(dF, typeFunctor, isCompatibleFunctor))
            {
                return dF;
            }

            IEqualityComparer<B> bEC = dF.BlockEqualityComparer;
            IEqualityComparer<P> pEC = dF.PortEqualityComparer;

            // determine newBlocks, newSuccessors, newPredessors, newTypes
            Set<B> newBlocks = new Set<B>(dF.BlockEqualityComparer);
            // The default function supplies an empty list for a port not yet seen, which lets
            // cnctSetter append without checking.
            ExtendedDictionary<P, IList<P>> newSuccessors = new ExtendedDictionary<P, IList<P>>(pEC, p => new List<P>(), true);
            ExtendedDictionary<P, IList<P>> newPredessors = new ExtendedDictionary<P, IList<P>>(pEC, p => new List<P>(), true);
            ExtendedDictionary<P, B> owningBlock = new ExtendedDictionary<P, B>(pEC);

            // Each connection is stored in both directions so successor and predecessor queries on
            // the new network agree.
            VoidFunctor<P, P> cnctSetter = (p1, p2) =>
            {
                newSuccessors[p1].Add(p2);
                newPredessors[p2].Add(p1);
            };

            B topBlock = dF.TopBlock;

            // Each block made by the caller's creator is remembered in newBlocks; PortsFunctor and
            // ContainedBlocksFunctor use that set to tell conversion blocks from original ones.
            Functor<T, T, P, B> recordingConversionCreator = (type1, type2, sourcePort) =>
            {
                B b = conversionCreator(type1, type2, sourcePort);
                newBlocks.Add(b);
                return b;
            };

            // These two loops visit the same connections as RequiresConversion, and every
            // successor is recorded again, including compatible ones, so the maps hold the
            // complete rewritten connections for each visited source port.
            foreach (P port in dF.GetPorts(topBlock))
            {
                CalculateConversions(port, dF.GetInnerSuccessors(port), s => typeFunctor(s), isCompatibleFunctor, typeEC, recordingConversionCreator, conversionPortsFunctor, cnctSetter);
            }

            foreach (B childBlock in dF.GetContainedBlocks(topBlock))
            {
                foreach (P port in dF.GetPorts(childBlock))
                {
                    CalculateConversions(port, dF.GetOuterSuccessors(port), s => typeFunctor(s), isCompatibleFunctor, typeEC, recordingConversionCreator, conversionPortsFunctor, cnctSetter);
                }
            }

            FunctorBasedDataflowNetwork<B, P> fDN = new FunctorBasedDataflowNetwork<B, P>();
            fDN.SetTopBlock(topBlock);
            fDN.SetBlockEqualityComparer(dF.BlockEqualityComparer);
            fDN.SetPortEqualityComparer(dF.PortEqualityComparer);

            // The maps are keyed by the ports conversionPortsFunctor returned while conversions
            // were calculated, so it must return ports equal under the port comparer on later
            // calls for those connections to be found.
            fDN.PortsFunctor = block => newBlocks.IsIn(block) ? conversionPortsFunctor(block) : dF.GetPorts(block);

            fDN.OwningBlockFunctor = (port) =>
            {
                B block;

                if (! owningBlock.TryGetValue(port, out block))
                {
                    return dF.GetOwningBlock(port);
                }

                return block;
            };

            // Only the top block has children: its original contained blocks followed by the
            // conversion blocks. Every other block reports none, so the result is one level deep,
            // matching ParentBlockFunctor below.
            fDN.ContainedBlocksFunctor = (block) =>
                bEC.Equals(block, topBlock)
                ? JoinEnumerables<B>.Create1(new IEnumerable<B>[] { dF.GetContainedBlocks(topBlock), newBlocks })
                : EmptyEnumerable<B>.Create();

            // Inner connections belong to top block ports only; a port with recorded predecessors
            // sees only the rewritten list, otherwise the original network answers.
            fDN.InnerPredecessorsFunctor = port =>
            {
                B block = fDN.GetOwningBlock(port);

                if (!bEC.Equals(block, topBlock))
                {
                    return EmptyEnumerable<P>.Create();
                }

                IList<P> preds;

                if (newPredessors.TryGetValue(port, out preds))
                {
                    return preds;
                }

                return dF.GetInnerPredecessors(port);
            };

            fDN.InnerSuccessorsFunctor = port =>
            {
                B block = fDN.GetOwningBlock(port);

                if (!bEC.Equals(block, topBlock))
                {
                    return EmptyEnumerable<P>.Create();
                }

                IList<P> succs;

                if (newSuccessors.TryGetValue(port, out succs))
                {
                    return succs;
                }

                return dF.GetInnerSuccessors(port);
            };

            // Outer queries concern child block ports, including conversion block ports, which
            // exist only in the recorded maps.
            fDN.OuterPredecessorsFunctor = port =>
            {
                var b = fDN.GetOwningBlock(port);

                if (bEC.Equals(b, topBlock))
                {
                    return EmptyEnumerable<P>.Create();
                }

                IList<P> preds;

                if (newPredessors.TryGetValue(port, out preds))
                {
                    return preds;
                }

                return dF.GetOuterPredecessors(port);
            };

            fDN.OuterSuccessorsFunctor = port =>
            {
                B block = fDN.GetOwningBlock(port);

                if (bEC.Equals(block, topBlock))
                {
                    return EmptyEnumerable<P>.Create();
                }

                IList<P> succs;

                if (newSuccessors.TryGetValue(port, out succs))
                {
                    return succs;
                }

                return dF.GetOuterSuccessors(port);
            };

            fDN.ParentBlockFunctor = b => topBlock;

            return fDN;
        }

        public static void CalculateConversions<B, P, T>(P port, IEnumerable<P> successors, Functor<P, T> typeFunctor, Functor<T, T, bool> isCompatibleFunctor, IEqualityComparer<T> eC, Functor<T, T, P, B> conversionCreator, Functor<B, IEnumerable<P>> conversionPortsFunctor, VoidFunctor<P, P> cnctSetter)
        {
            T srcType = typeFunctor(port);

            // the ports that are of same type, will be connected directly

            List<P> suitableSuccessors = new List<P>();

            // Incompatible successors are grouped by destination type using eC, while direct links
            // use isCompatibleFunctor. For example an int port with successors x:int, y:float and
            // z:float gets a direct link to x and a single int-to-float block whose output feeds
            // both y and z.
            ExtendedDictionary<T, IList<P>> targetTypes = new ExtendedDictionary<T, IList<P>>(eC, t => new List<P>(), true);

            foreach (P successor in successors)
            {
                T destType = typeFunctor(successor);

                if (isCompatibleFunctor(srcType, destType))
                {
                    suitableSuccessors.Add(successor);
                }
                else
                {
                    targetTypes[destType].Add(successor);
                }
            }

            // Direct links are recorded before conversion links, so a successor list names
            // compatible targets first.
            foreach (P succ in suitableSuccessors)
            {
                cnctSetter(port, succ);
            }

            foreach (T type in targetTypes.Keys)
            {
                // create conversion block
                B conversionBlock = conversionCreator(srcType, type, port);

                // get input port and set output succ
                IEnumerator<P> conversionPorts = conversionPortsFunctor(conversionBlock).GetEnumerator();

                // The first port of a conversion block is taken as its input and the second as its
                // output; any further ports are ignored, and fewer than two fails the assertion.
                Assertion.Verify("Foundation.GraphAlgorithm", conversionPorts.MoveNext(), "Conversion block has at least 1 port (input port)");
                P conversionInputPort = conversionPorts.Current;
                cnctSetter(port, conversionInputPort);

                // get output port and set output for suitable successors
                Assertion.Verify("Foundation.GraphAlgorithm", conversionPorts.MoveNext(), "Conversion block has at least 2 ports (output port)");
                P conversionOutputPort = conversionPorts.Current;

                foreach (P succ in targetTypes[type])
                {
                    cnctSetter(conversionOutputPort, succ);
                }
            }
        }
    }
}
