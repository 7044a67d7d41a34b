/*
 * xUnit tests for the forest views of the Foundation library, all built over FunctorBasedForest
 * sources whose top nodes and children come from delegates. They check depth-first and
 * breadth-first order, filtering, flattening, combining and folding views, a caching view, how a
 * change event passes through stacked views, and the levelled and path-keyed (sequence) forests.
 */
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Forest;
using torneTec.Common.Foundation.BasicDataStructures.LevelledForest;
using torneTec.Common.Foundation.BasicDataStructures.SeqForest;
using Xunit;

namespace Foundation.Tests
{
    public class ForestTests
    {
        // a -> b, c; b -> d
        internal static FunctorBasedForest<string> Tree(Dictionary<string, string[]> children = null)
        {
            // The lambda captures the dictionary itself. A node with no entry gets an empty array,
            // so every node outside it is a leaf.
            children = children ?? new Dictionary<string, string[]> { { "a", new[] { "b", "c" } }, { "b", new[] { "d" } } };
            return new FunctorBasedForest<string>(() => new[] { "a" })
            {
                ChildNodesFunctor = n => children.TryGetValue(n, out var c) ? c : new string[0]
            };
        }

        [Fact]
        public void TraverseDepthAndBreadthFirst()
        {
            var f = Tree();
            // Depth-first finishes b's subtree (d) before c, giving abdc. Breadth-first takes a
            // level at a time, giving abcd.
            Assert.Equal("abdc", string.Concat(ForestDepthFirstEnumerable.Create<string>(f, f.TopNodes)));
            Assert.Equal("abcd", string.Concat(ForestBreadthFirstEnumerable.Create<string>(f, f.TopNodes)));
            Assert.True(f.IsLeaf("c"));
            // A leaf's children may be null.
            f.ChildNodesFunctor = n => n == "a" ? new[] { "b", "c" } : n == "b" ? new[] { "d" } : null;
            // The order matches the first run, so null children count as none.
            Assert.Equal("abcd", string.Concat(ForestBreadthFirstEnumerable.Create<string>(f, f.TopNodes)));
        }

        [Fact]
        public void FilterFlattenFoldCombine()
        {
            var f = Tree();
            var filtered = new FilteredForest<string>(f, n => n != "b");
            // Removing b also hides its child d, leaving a and c.
            Assert.Equal("ac", string.Concat(ForestDepthFirstEnumerable.Create<string>(filtered, filtered.TopNodes)));
            // Flattening replaces each child by its descendants, down to the nodes the filter holds for.
            var flat = new FlattenedForest<string>(f, n => f.IsLeaf(n));
            // Of a's children, b is not a leaf and is replaced by its leaf d, while c is a leaf
            // and stays, giving "dc".
            Assert.Equal("dc", string.Concat(flat.Children("a")));
            var combined = new CombineForestsForest<string>();
            combined.AddForest(Tree());
            combined.AddForest(new FunctorBasedForest<string>(() => new[] { "x" }));
            // Top nodes follow the order in which the forests were added.
            Assert.Equal(new[] { "a", "x" }, combined.TopNodes.ToArray());
            var folded = new FoldForest<string, string>(new FunctorBasedForest<string>(() => new[] { "ab", "ac", "b" }), new FirstLetter(),
                eN => string.Join("+", eN), r => r.Split('+'));
            // "ab" and "ac" share a first letter, so they fold into one node joined as "ab+ac".
            // "b" stands alone. The last functor splits a folded node back into its parts.
            Assert.Equal(new[] { "ab+ac", "b" }, folded.TopNodes.ToArray());
        }

        class FirstLetter : IEqualityComparer<string>
        {
            /// <summary>
            /// Strings are equal when their first characters are. Hashing that character keeps
            /// equal strings in the same bucket.
            /// </summary>
            public bool Equals(string x, string y) { return x[0] == y[0]; }
            public int GetHashCode(string s) { return s[0]; }
        }

        [Fact]
        public void CacheForestAsksOnceAndForgetsOnChange()
        {
            int asked = 0;
            // Counts how often the source is asked for children, so the test can see whether the
            // cache answered instead.
            var source = new FunctorBasedForest<string>(() => new[] { "a" }) { ChildNodesFunctor = n => { asked++; return new[] { n + "1" }; } };
            var cache = new CacheForest<string>(source);
            int raised = 0;
            cache.Changed += (s, e) => raised++;
            Assert.Equal("a1", cache.Children("a").Single());
            Assert.Equal("a1", cache.Children("a").Single());
            // The second Children("a") came from the cache, so the source was asked only once.
            Assert.Equal(1, asked);
            source.RaiseEvent(null);
            // A change on the source is passed on once and clears the cache, so the next
            // Children("a") asks the source again and the count reaches 2.
            Assert.Equal(1, raised);
            cache.Children("a").ToArray();
            Assert.Equal(2, asked);
        }

        [Fact]
        public void ChangesPropagateOnceThroughViews()
        {
            var f = Tree();
            var filtered = new FilteredForest<string>(f, n => true);
            var combined = new CombineForestsForest<string>();
            combined.AddForest(filtered);
            int raised = 0;
            VoidFunctor<IForest<string>, ForestChangedEventArgs<string>> h = (s, e) => raised++;
            combined.Changed += h;
            f.RaiseEvent(null);
            // One change on the base forest reaches the outer view through the filter exactly
            // once. After the handler is removed, the count stays at 1.
            Assert.Equal(1, raised);
            combined.Changed -= h;
            f.RaiseEvent(null);
            Assert.Equal(1, raised);
        }

        [Fact]
        public void LevelledAndSeqForests()
        {
            var levelled = new TieredLevelledForest<string>();
            levelled.AddLevel(new FunctorBasedForest<string>(() => new[] { "1", "2" }));
            levelled.AddLevel(new FunctorBasedForest<string>(() => null) { ChildNodesFunctor = n => new[] { n + "a" } });
            Assert.Equal(new[] { "1", "2" }, levelled.TopNodes.ToArray());
            // A level-0 node gets its children from the next level's functor ("1" gives "1a"). At
            // the last level, "1a" has none, even though its functor would answer "1aa".
            Assert.Equal("1a", levelled.Children(0, "1").Single());
            Assert.Empty(levelled.Children(1, "1a"));
            ISeqForest<string> seq = SeqForestCreator.CreateForIForest(Tree());
            // A node is addressed by its path with the node first and the root last. The empty
            // path yields the top nodes, and [b, a] means b under a, whose child is d.
            Assert.Equal(new[] { "a" }, seq.Children(new string[0]).ToArray());
            Assert.Equal(new[] { "d" }, seq.Children(new[] { "b", "a" }).ToArray());
            Assert.True(seq.IsLeaf(new[] { "c", "a" }));
        }
    }
}
