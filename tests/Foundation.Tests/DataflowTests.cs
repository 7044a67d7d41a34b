/*
 * Tests the dataflow network library on small string-keyed networks whose blocks, ports and links
 * are given as lambdas, with each port named block.port so that its owning block is the text
 * before the dot. Network builds a three-level hierarchy that both the consistency checker and the
 * hierarchy flattener read. The other tests build their own networks to cover unfolding block
 * types into instances, C++ function generation and a forest-based signal chain. Each network has
 * SetTopBlock called after its functors are assigned and before it is used. Collected connection
 * lists are sorted before comparison, so the order in which the algorithms report them doesn't
 * matter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.CodeWriter;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.DataflowNetwork;
using torneTec.Common.Foundation.BasicDataStructures.Forest;
using torneTec.Common.Foundation.BasicDataStructures.SignalChain;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GraphAlgorithms.DataflowNetwork;
using Xunit;

namespace Foundation.Tests
{
    public class DataflowTests
    {
        // Top block T (ports T.a in, T.y out) holds H (H.x, H.r), which holds leaf blocks A (A.x, A.r) and B (B.x, B.r):
        // T.a -> H.x -> A.x, A.r -> B.x, B.r -> H.r -> T.y
        static FunctorBasedDataflowNetwork<string, string> Network(bool brokenPredecessor = false)
        {
            // Maps a block to the blocks it directly contains. T holds only H, and H holds A and
            // B, so A and B are the leaves.
            var contained = new Dictionary<string, string[]> { { "T", new[] { "H" } }, { "H", new[] { "A", "B" } } };
            // Inner successors lead from a port into its own block: T.a goes inward to H.x, and
            // H.x goes inward to A.x.
            var innerSucc = new Dictionary<string, string[]> { { "T.a", new[] { "H.x" } }, { "H.x", new[] { "A.x" } } };
            // Outer successors leave the owning block: A.r goes to its sibling's B.x, B.r goes up
            // to the enclosing H.r, and H.r goes up to T.y.
            var outerSucc = new Dictionary<string, string[]> { { "A.r", new[] { "B.x" } }, { "B.r", new[] { "H.r" } }, { "H.r", new[] { "T.y" } } };
            // Predecessor maps mirror the successor maps in reverse. T.y and H.r are fed from
            // inside their own blocks, so they appear under inner predecessors.
            var innerPred = new Dictionary<string, string[]> { { "T.y", new[] { "H.r" } }, { "H.r", new[] { "B.r" } } };
            // With brokenPredecessor, B.x names T.a as its predecessor. T.a lists no such
            // successor, and A.r's successor B.x no longer names A.r, so CheckConsistency expects
            // exactly these two reports.
            var outerPred = new Dictionary<string, string[]> { { "H.x", new[] { "T.a" } }, { "A.x", new[] { "H.x" } }, { "B.x", new[] { brokenPredecessor ? "T.a" : "A.r" } } };
            // Turns a dictionary into a functor that returns the listed entries for a key and an
            // empty array for any other key, so a lookup of an unlisted port or block yields
            // nothing instead of throwing.
            System.Func<Dictionary<string, string[]>, Functor<string, IEnumerable<string>>> get = d => k => d.TryGetValue(k, out var v) ? v : new string[0];
            // ParentBlockFunctor searches the containment map for the block, so T, which no block
            // contains, gets null from FirstOrDefault.
            var dF = new FunctorBasedDataflowNetwork<string, string>
            {
                ContainedBlocksFunctor = get(contained),
                ParentBlockFunctor = b => contained.Where(p => p.Value.Contains(b)).Select(p => p.Key).FirstOrDefault(),
                PortsFunctor = b => b == "T" ? new[] { "T.a", "T.y" } : new[] { b + ".x", b + ".r" },
                OwningBlockFunctor = p => p.Split('.')[0],
                InnerSuccessorsFunctor = get(innerSucc),
                OuterSuccessorsFunctor = get(outerSucc),
                InnerPredecessorsFunctor = get(innerPred),
                OuterPredecessorsFunctor = get(outerPred)
            };
            dF.SetTopBlock("T");
            return dF;
        }

        /// <summary>
        /// Overrides both report hooks so that each reported connection is recorded as text such as
        /// "pred T.a&gt;B.x", prefixed by the side that lacks its counterpart.
        /// </summary>
        class Collect : CheckDataflowNetwork<string, string>
        {
            public List<string> Found = new List<string>();
            public override void ReportSuccessorHasNoMatchingPredecessor(IDataflowNetwork<string, string> dF, Pair<string, string> cnct) { Found.Add("succ " + cnct.First + ">" + cnct.Second); }
            public override void ReportPredecessorHasNoMatchingSuccessor(IDataflowNetwork<string, string> dF, Pair<string, string> cnct) { Found.Add("pred " + cnct.First + ">" + cnct.Second); }
        }

        [Fact]
        public void CheckConsistency()
        {
            var check = new Collect();
            // The consistent network must yield no reports at all.
            check.Check(Network());
            Assert.Empty(check.Found);
            // The same checker is reused; Found was still empty, so it now holds only the reports
            // for the broken network.
            check.Check(Network(true));
            // Sorted because the order in which the checker visits ports is not asserted.
            Assert.Equal(new[] { "pred T.a>B.x", "succ A.r>B.x" }, check.Found.OrderBy(s => s).ToArray());
        }

        [Fact]
        public void FlattensHierarchy()
        {
            var leafs = new List<string>();
            var cncts = new List<string>();
            // Flatten reports each leaf block through the first callback and each resolved
            // connection through the other four, marked here > for leaf to leaf, v for a top port
            // down to a leaf and ^ for a leaf up to a top port; the fourth, marked =, gets no call
            // in this network.
            FlattenHierarchy.Flatten(Network(), "T", b => leafs.Add(b), (p1, p2) => cncts.Add(p1 + ">" + p2),
                (p1, p2) => cncts.Add(p1 + "v" + p2), (p1, p2) => cncts.Add(p1 + "^" + p2), (p1, p2) => cncts.Add(p1 + "=" + p2));
            // Only A and B are reported, since H and T contain blocks.
            Assert.Equal(new[] { "A", "B" }, leafs);
            // Chains through H collapse into single connections: T.a reaches A.x via H.x, and B.r
            // reaches T.y via H.r, so no H port appears.
            Assert.Equal(new[] { "A.r>B.x", "B.r^T.y", "T.avA.x" }, cncts.OrderBy(s => s).ToArray());
        }

        [Fact]
        public void FlattenFollowsALinkPassingThroughABlock()
        {
            // T.a -> A.x, A.r -> P.x, P passes P.x -> P.r, P.r -> B.x, B.r -> T.y
            var dF = new FunctorBasedDataflowNetwork<string, string>
            {
                ContainedBlocksFunctor = b => b == "T" ? new[] { "A", "P", "B" } : new string[0],
                PortsFunctor = b => b == "T" ? new[] { "T.a", "T.y" } : new[] { b + ".x", b + ".r" },
                OwningBlockFunctor = p => p.Split('.')[0],
                InnerSuccessorsFunctor = p => p == "T.a" ? new[] { "A.x" } : p == "P.x" ? new[] { "P.r" } : new string[0],
                OuterSuccessorsFunctor = p => p == "A.r" ? new[] { "P.x" } : p == "P.r" ? new[] { "B.x" } : p == "B.r" ? new[] { "T.y" } : new string[0]
            };
            dF.SetTopBlock("T");
            var cncts = new List<string>();
            // The leaf callback is ignored here. No P port appears among the expected connections,
            // so the path from A.r is followed through P's own inner link P.x to P.r and on to
            // B.x, giving the same result as FlattensHierarchy.
            FlattenHierarchy.Flatten(dF, "T", b => { }, (p1, p2) => cncts.Add(p1 + ">" + p2),
                (p1, p2) => cncts.Add(p1 + "v" + p2), (p1, p2) => cncts.Add(p1 + "^" + p2), (p1, p2) => cncts.Add(p1 + "=" + p2));
            Assert.Equal(new[] { "A.r>B.x", "B.r^T.y", "T.avA.x" }, cncts.OrderBy(s => s).ToArray());
        }

        [Fact]
        public void UnfoldNetwork()
        {
            // Type Main holds two instances u1, u2 of type Unit, which passes in to out: in -> u1 -> u2 -> out.
            var main = new FunctorBasedDataflowNetwork<string, string>
            {
                ContainedBlocksFunctor = b => b == "Main" ? new[] { "u1", "u2" } : new string[0],
                PortsFunctor = b => b == "Main" ? new[] { "in", "out" } : new[] { b + ".in", b + ".out" },
                OwningBlockFunctor = p => p.Contains(".") ? p.Split('.')[0] : "Main",
                InnerSuccessorsFunctor = p => p == "in" ? new[] { "u1.in" } : new string[0],
                OuterSuccessorsFunctor = p => p == "u1.out" ? new[] { "u2.in" } : p == "u2.out" ? new[] { "out" } : new string[0]
            };
            // Main is a type network whose blocks u1 and u2 are instances; their ports carry the
            // instance name before the dot.
            main.SetTopBlock("Main");
            var unit = new FunctorBasedDataflowNetwork<string, string>
            {
                ContainedBlocksFunctor = b => new string[0],
                PortsFunctor = b => new[] { "in", "out" },
                OwningBlockFunctor = p => "Unit",
                InnerSuccessorsFunctor = p => p == "in" ? new[] { "out" } : new string[0],
                OuterSuccessorsFunctor = p => new string[0]
            };
            // Unit's network describes the type itself, with undotted ports and a single inner
            // link from in to out.
            unit.SetTopBlock("Unit");
            // TypeFunctor picks the type network of a block, Main for the root and Unit for every
            // other block. FromTypePortFunctor prefixes a type port with the instance name, and
            // ToTypePortFunctor takes the part after the dot, so u1.in maps to Unit's in and back.
            var unfolded = new UnfoldDataflowNetwork<string, string>("Main")
            {
                TypeFunctor = b => b == "Main" ? main : unit,
                FromTypePortFunctor = (p, b) => b + "." + p,
                ToTypePortFunctor = (p, type) => p.Split('.')[1]
            };
            Assert.Equal(2, unfolded.GetContainedBlocks(unfolded.TopBlock).Count());
            var path = new List<string>();
            // Starts at Main's first port, in, and follows the first successor of each port, inner
            // ones before outer ones, until a port has none.
            var port = unfolded.GetPorts(unfolded.TopBlock).First();
            while (port != null)
            {
                // A port of the unfolded network pairs an instance block, whose Payload is its
                // name, with the port name of its type; for example, u1 with in gives "u1.in".
                path.Add(port.First.Payload + "." + port.Second);
                // Inside a Unit instance the path crosses from in to out by Unit's inner link;
                // between instances it uses Main's outer successors, translated through the port
                // functors.
                port = unfolded.GetInnerSuccessors(port).Concat(unfolded.GetOuterSuccessors(port)).FirstOrDefault();
            }
            Assert.Equal(new[] { "Main.in", "u1.in", "u1.out", "u2.in", "u2.out", "Main.out" }, path);
        }

        [Fact]
        public void GenerateCppFunction()
        {
            // A flat network whose top block T has ports a and y and holds one block Inc with
            // ports x and r; a feeds x and r feeds y.
            var flat = new FunctorBasedDataflowNetwork<string, string>
            {
                ContainedBlocksFunctor = b => b == "T" ? new[] { "Inc" } : new string[0],
                ParentBlockFunctor = b => b == "Inc" ? "T" : null,
                PortsFunctor = b => b == "T" ? new[] { "a", "y" } : new[] { "x", "r" },
                OwningBlockFunctor = p => p == "a" || p == "y" ? "T" : "Inc",
                InnerSuccessorsFunctor = p => p == "a" ? new[] { "x" } : new string[0],
                OuterSuccessorsFunctor = p => p == "r" ? new[] { "y" } : new string[0],
                InnerPredecessorsFunctor = p => p == "y" ? new[] { "r" } : new string[0],
                OuterPredecessorsFunctor = p => p == "x" ? new[] { "a" } : new string[0]
            };
            flat.SetTopBlock("T");
            var code = new StringBuilder();
            var baseWriter = new FunctorBasedCodeWriter();
            // Every code phase is appended to one buffer, and every generated name gets the prefix
            // v_.
            baseWriter.SetDefaultCodeWriteFunctors((phase, c) => code.Append(c));
            baseWriter.UniqueNameFunctor = (name, ctx) => "v_" + name;
            // The predicate marks y and r as output ports, and the type functor gives x the type
            // float and every other port int. The block writer emits Inc's body as a write of r
            // from the read of x plus one.
            string signature = GenerateCode.GenerateCPPFunction<string, string>(baseWriter, flat, "T", p => p == "y" || p == "r",
                p => p == "x" ? "float" : "int", p => p,
                (cw, b) => cw.WriteCode(cw.GetWritePortCode("r", cw.GetReadPortCode("x") + " + 1")));
            // The output y becomes a pointer parameter and the input a becomes a value parameter;
            // the function name is left as the placeholder %Name%.
            Assert.Equal("void %Name%(int *y, int a)", signature);
            // Inc's output r gets a local int variable. Reading x yields its source a cast to x's
            // float type, and after the block the local is stored through the y pointer.
            Assert.Equal("\tint v_r;\n\tv_r = (float)a + 1;\n\t*y = v_r;\n", code.ToString());
        }

        [Fact]
        public void SignalChainColumnsAndEvents()
        {
            // The column forest has top nodes b1 and b2, which become the blocks of the chain's
            // single column.
            var column = new FunctorBasedForest<string>(() => new[] { "b1", "b2" });
            // The pin forest has no top nodes of its own and gives each block one child pin named
            // block.p; the same forest serves as both the left and the right pins.
            var pins = new FunctorBasedForest<string>(() => null) { ChildNodesFunctor = b => new[] { b + ".p" } };
            var chain = new ForestBasedSignalChain<string>();
            chain.AddColumn(column);
            chain.SetLeftRightPinForests(pins, pins);
            Assert.Equal(1, chain.NumberOfColumns);
            Assert.Equal(new[] { "b1", "b2" }, chain.BlocksOfColumn(0).ToArray());
            Assert.Equal("b2.p", chain.LeftPinsOfBlock("b2").TopNodes.Single());
            var changedColumns = new List<bool>();
            // Records, for each Changed event, whether the event marks column 0's block list as
            // changed.
            chain.Changed += (s, e) => changedColumns.Add(e.BlocksOfColumnChanged != null && e.BlocksOfColumnChanged.Apply(0));
            // Raising the column forest's event once reaches the chain as a single Changed event
            // that flags column 0.
            column.RaiseEvent(null);
            Assert.Equal(new[] { true }, changedColumns);
            // The cache wraps the chain and serves the same two blocks for column 0.
            var cache = new CacheSignalChain<string>(chain);
            Assert.Equal(2, cache.BlocksOfColumn(0).Count());
        }
    }
}
