/*
 * xUnit tests for the Foundation graph algorithms and related structures: depth-first and
 * breadth-first search with loop detection, shortest paths with caller-supplied length arithmetic,
 * undo on a directed graph, an index relation fed by property change events, linear ordering and
 * tiers, comparing and copying graphs, expanding a graph into a forest, and mapping elements to
 * resources. Graph() builds a small weighted graph in which the direct edge a-c is longer than the
 * detour through b, so path tests can tell which route was taken. Forest() builds a forest from a
 * child dictionary, which is how cycles and shared children are given to the searches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.BackForthManipulator;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.DirectedGraph;
using torneTec.Common.Foundation.BasicDataStructures.Forest;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.BasicDataStructures.Relation;
using torneTec.Common.Foundation.BasicDataStructures.Steerer;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GraphAlgorithms;
using Xunit;

namespace Foundation.Tests
{
    public class GraphTests
    {
        // a->b (1), a->c (5), b->c (1), c->d (1)
        static DictionaryBasedDirectedGraph<string, string> Graph()
        {
            var g = new DictionaryBasedDirectedGraph<string, string>(null, null);
            g.AddNodes(new[] { "a", "b", "c", "d" });
            // Each edge name holds its origin, destination and length, such as "ac5" for a to c of
            // length 5.
            g.AddEdge("ab1", "a", "b"); g.AddEdge("ac5", "a", "c"); g.AddEdge("bc1", "b", "c"); g.AddEdge("cd1", "c", "d");
            return g;
        }

        static FunctorBasedForest<string> Forest(Dictionary<string, string[]> children)
        {
            // Nodes without an entry have no children. The single top node is always "a".
            return new FunctorBasedForest<string>(() => new[] { "a" }) { ChildNodesFunctor = n => children.TryGetValue(n, out var c) ? c : new string[0] };
        }

        [Fact]
        public void DepthFirstSearchDetectsLoops()
        {
            var loops = new List<string>();
            var visited = new List<string>();
            var dfs = new DepthFirstSearch<string> { PostVisit = n => visited.Add(n), LeafVisit = (n, p) => visited.Add(n), LoopDetected = (n1, n2) => loops.Add(n1 + ">" + n2) };
            dfs.Apply(Forest(new Dictionary<string, string[]> { { "a", new[] { "b" } }, { "b", new[] { "c" } }, { "c", new[] { "a" } } }));
            // The cycle a, b, c closes when c leads back to a, and this is reported once as c>a.
            Assert.Equal(new[] { "c>a" }, loops);
            loops.Clear();
            dfs.Apply(Forest(new Dictionary<string, string[]> { { "a", new[] { "b", "c" } }, { "b", new[] { "c" } } }));
            // c is reached from both a and b, but that does not close a cycle, so a shared
            // descendant must not be reported as a loop.
            Assert.Empty(loops);
            var noSteer = new SimpleSteerer();
            var errors = new List<string>();
            noSteer.ErrorFunctor = (s, name, args) => errors.Add(name);
            OrderNodes.OrderLinearly(noSteer, Forest(new Dictionary<string, string[]> { { "a", new[] { "a" } } }), new[] { "a" });
            // A node that is its own child makes OrderLinearly report "Loop detected" through the
            // steerer's error functor.
            Assert.Equal(new[] { "Loop detected" }, errors);
        }

        [Fact]
        public void BreadthFirstAndGraphNodeForest()
        {
            var g = Graph();
            var order = new List<string>();
            // IgnoreFunctor skips nodes already recorded, so c, reached from both a and b, is
            // visited once, giving abcd. Only a has no incoming edge.
            new BreadthFirstSearch<string> { VisitFunctor = n => { order.Add(n); return true; }, IgnoreFunctor = order.Contains }.Apply(g.NodeForest, new[] { "a" });
            Assert.Equal("abcd", string.Concat(order));
            Assert.Equal(new[] { "a" }, g.NoPredecessorSet.ToArray());
        }

        [Fact]
        public void BreadthFirstStartsAfreshAfterAnEarlyStop()
        {
            var order = new List<string>();
            var bfs = new BreadthFirstSearch<string> { VisitFunctor = n => { order.Add(n); return true; }, MaxVisits = 1 };
            bfs.Apply(Graph().NodeForest, new[] { "a", "b" });
            bfs.Apply(Graph().NodeForest, new[] { "d" });
            // MaxVisits stops the first run after a, before b. The second run must start with a
            // fresh count and visit d, giving "ad".
            Assert.Equal("ad", string.Concat(order));
        }

        // Edge length is the number at the end of the edge name.
        static FindShortestPath<string, string, int> Finder()
        {
            // Lengths are plain ints: "ab1".Substring(2) is "1", paths add their edge lengths, and
            // the shortest path is the one that is not greater.
            return new FindShortestPath<string, string, int>
            {
                ZeroLength = 0,
                EdgeLengthFunctor = e => int.Parse(e.Substring(2)),
                CombineLengthsFunctor = (l1, l2) => l1 + l2,
                IsGreaterFunctor = (l1, l2) => l1 > l2
            };
        }

        [Fact]
        public void ShortestPath()
        {
            var end = new Set<string>(); end.Add("d");
            var path = Finder().Apply(Graph(), new[] { "a" }, end, 100);
            Assert.Equal("a", path.Item1);
            Assert.Equal("d", path.Item2);
            Assert.Equal(new[] { "ab1", "bc1", "cd1" }, path.Item3.OrderBy(e => e).ToArray());
            // a-b-c-d costs 1+1+1 = 3, which beats a-c-d at 5+1 = 6, so the result is start a, end
            // d, the three unit edges and length 3. The edges are sorted because their order is
            // not fixed.
            Assert.Equal(3, path.Item4);
        }

        [Fact]
        public void GraphUndoAllShortestPathsAndIndexRelation()
        {
            var g = new SimpleDirectedGraph<string>();
            g.AddNode("a"); g.AddNode("b");
            g.BeginTransaction(true);
            g.AddArc("a", "b");
            g.EndTransaction().Undo();
            // Undoing the recorded AddArc leaves neither node with a successor.
            Assert.Equal(new[] { "a", "b" }, g.NoSuccessorSet.OrderBy(s => s).ToArray());
            g.AddArc("a", "b");
            g.RemoveArc("a", "b");
            Assert.Equal(new[] { "a", "b" }, g.NoPredecessorSet.OrderBy(s => s).ToArray());
            Assert.Equal(new[] { "a", "b" }, g.NoSuccessorSet.OrderBy(s => s).ToArray());
            g.AddArc("a", "b");
            g.BeginTransaction(true);
            g.RemoveArc("a", "b");
            g.EndTransaction().Undo();
            // Undoing the recorded RemoveArc brings back the arc a to b.
            Assert.Equal(new[] { "b" }, g.GetSuccessors("a").ToArray());
            g.AddArc("b", "c");
            g.RemoveNode("b");
            // c was never added as a node. Removing b takes its arcs in both directions with it,
            // so a has no successors and c no predecessors.
            Assert.Empty(g.GetSuccessors("a"));
            Assert.Empty(g.GetPredecessors("c"));

            var reported = new Dictionary<string, string>();
            // The callback records, for each node reached from a, the edges of its path. b is
            // reached by ab1 alone, and d by the length-3 route rather than through ac5.
            Finder().Apply1((n, start, edges, length) => { reported[n] = string.Join(",", edges.OrderBy(e => e)); return true; }, Graph(), new[] { "a" }, n => false, true);
            Assert.Equal("ab1", reported["b"]);
            Assert.Equal("ab1,bc1,cd1", reported["d"]);
            // Without a callback, Apply1 is still expected to return true here.
            Assert.True(Finder().Apply1(null, Graph(), new[] { "a" }, n => false, true));

            // The index relates a value to the items mapping to it; "p" moves from null to "x".
            var values = new Dictionary<string, string> { { "p", null } };
            // The getter reads the current dictionary value, and PreSetFunctor supplies the keys
            // the index covers.
            var prop = new SimpleProperty<string, string> { GetterFunction = new SimpleFunction<string, string>(k => values[k]) { PreSetFunctor = () => values.Keys } };
            IRelation<string, string> index = IndexRelation<string, string>.Create(prop, null, null);
            // Before the change, the null value relates to "p".
            Assert.Equal(new[] { "p" }, index.GetRelatedForward(null).ToArray());
            values["p"] = "x";
            var changed = new ExtendedDictionaryBiDir<string, bool>();
            changed["p"] = true;
            var args = new SimplePropertyChangedEventArgs<string, string>();
            args.SetChanged(changed);
            // The event args name "p" as changed, so the index reads p again and moves it from
            // null to "x".
            prop.RaiseEvent(args);
            Assert.Equal(new[] { "p" }, index.GetRelatedForward("x").ToArray());
            Assert.Empty(index.GetRelatedForward(null));
        }

        [Fact]
        public void LinearOrderAndTiers()
        {
            var children = new Dictionary<string, string[]> { { "a", new[] { "b", "c" } }, { "b", new[] { "c" } } };
            var steerer = new SimpleSteerer();
            // Children come before their parents: c, then b, then a. c appears once although two
            // nodes lead to it.
            Assert.Equal("cba", string.Concat(OrderNodes.OrderLinearly(steerer, Forest(children), new[] { "a" })));
            var tiers = OrderNodes.GetInTiers<string>(steerer, n => children.TryGetValue(n, out var c) ? c : new string[0], new[] { "a" })
                .Select(t => string.Concat(t.OrderBy(s => s))).ToArray();
            // c has no children and forms the first tier. b depends only on c, and a on both, so
            // each forms the next tier.
            Assert.Equal(new[] { "c", "b", "a" }, tiers);
        }

        [Fact]
        public void CompareAndCopy()
        {
            var log = new List<string>();
            CompareGraphs.Compare(new[] { "a", "b", "c" }, new[] { "a", "c", "d" }, null,
                (i1, t1, i2, t2) => log.Add("=" + t1), (i, t) => log.Add("-" + t), (i, t) => log.Add("+" + t));
            // a and c appear in both inputs (=), b only in the first (-), and d only in the second
            // (+). The log is sorted because the call order is not fixed.
            Assert.Equal(new[] { "+d", "-b", "=a", "=c" }, log.OrderBy(s => s, StringComparer.Ordinal).ToArray());
            var g = Graph();
            var copy = new DictionaryBasedDirectedGraph<string, string>(null, null);
            var map = new Dictionary<string, string>();
            // Each node is copied as its uppercase name, and the set and get functors store and
            // read that pairing through the map. Each edge is then added between the copies of its
            // origin and destination, so ab1 ends at B.
            CopyGraph.Copy<string, string>(g.NodeSet, new[] { "ab1", "ac5", "bc1", "cd1" }, (n, set) => { copy.AddNode(n.ToUpper()); set(n, n.ToUpper()); }, (n, c) => map[n] = c, n => map[n],
                (e, get) => copy.AddEdge(e, get(g.GetOrigin(e)), get(g.GetDestination(e))));
            Assert.Equal("B", copy.GetDestination("ab1"));
            Assert.Equal(4, copy.NodeSet.Count);
        }

        [Fact]
        public void ExpandGraphIntoForest()
        {
            var edges = new List<string>();
            // The inherited value is the path, so c (reached over a and over a.b) is expanded twice, d too.
            var expand = new ExpandGraph<string, string>((g, n, v) => v + n, (g, n, v) => v + n + ".", (g, e, from, to) => edges.Add(from + "-" + to));
            // Trace: a gets "" + "a" and passes "a." on. b becomes "a.b" and c becomes "a.c". From
            // "a.b.", c becomes "a.b.c", and d is made once under each c, giving five edges.
            expand.Apply(Graph(), new[] { "a" }, "");
            Assert.Equal(new[] { "a-a.b", "a-a.c", "a.b-a.b.c", "a.b.c-a.b.c.d", "a.c-a.c.d" }, edges.OrderBy(s => s, StringComparer.Ordinal).ToArray());
        }

        [Fact]
        public void MapElementsToResources()
        {
            // Two elements onto free resources 1..3; the search stops at the first complete mapping.
            var found = new List<string>();
            var manipulator = new SimpleBackForthManipulator<string, string>((res, change) =>
            {
                // A state of two characters assigns both elements, so only complete mappings are
                // recorded.
                if ((res + change).Length == 2) found.Add(res + change);
                return res + change;
            });
            // Reverting a step restores the state from before it.
            manipulator.SetRevertFunctor((derived, prev, change) => prev);
            bool go = new MapToResources<string, string>().Apply<string>(new[] { "x", "y" }, 0, "",
                (res, elem) => new[] { "1", "2", "3" }.Where(r => !res.Contains(r)), manipulator);
            Assert.False(go);
            // Only "12" was recorded, so no other pair such as 13 or 21 was tried. Apply returns
            // false after that stop.
            Assert.Equal(new[] { "12" }, found);
        }
    }
}
