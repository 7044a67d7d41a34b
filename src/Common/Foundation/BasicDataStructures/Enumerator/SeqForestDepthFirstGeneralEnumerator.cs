namespace torneTec.Common.Foundation.BasicDataStructures.Enumerator
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;

    using torneTec.Common.Foundation.BasicDataStructureInterfaces;
    using torneTec.Common.Foundation.BasicDataStructures.Containers;
    using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
    using torneTec.Common.Foundation.BasicDataStructures.Misc;

    /// <summary>
    /// Enumerator that generates output for a seq forest in the form of <see cref="SeqForestDepthFirstEnumerator{TSource}"/> 
    /// </summary>
    /// <typeparam name="T">The type of the value of the nodes.</typeparam>
    /// <typeparam name="R">The type of the result value.</typeparam>
    [ComVisible(false)]
    public class SeqForestDepthFirstGeneralEnumerator<T, R> : IEnumerator<R>
    {
        private readonly ISeqForest<T> forest;
        private readonly IEnumerable<IEnumerable<T>> nodes;
        private IEnumerator<IEnumerable<T>> nodeEnumerator;
        /// <summary>
        /// Each entry holds a path from a node up to its root, with the node at the head, and that
        /// node's child enumerator. The child enumerator is null until its children are first
        /// requested.
        /// </summary>
        private readonly Stack<System.Tuple<Containers.LinkedList<T>, IEnumerator<T>>> stack;
        private readonly Functor<Containers.LinkedList<T>, R> extractor;

        /// <summary>
        /// initializes this enumerator with a given forest
        /// If no nodes or a forest is given it will result in no enumerable sequence.
        /// </summary>
        /// <param name="forest">seq forest to be enumerated</param>
        /// <param name="extractor">Compose result from the node value sub-sequence.</param>
        /// <param name="nodes">optional list of nodes to choose the root nodes for the iteration. If it is null ForestRoots is used.</param>
        public SeqForestDepthFirstGeneralEnumerator(ISeqForest<T> forest, Functor<Containers.LinkedList<T>, R> extractor, IEnumerable<IEnumerable<T>> nodes)
        {
            this.extractor = extractor;
            if(forest != null && nodes == null)
            {
                // Default roots are the children of the empty path, each wrapped as a one-element
                // path.
                nodes = forest.Children(EmptyEnumerable<T>.Create()).Map(t => new OneValueEnumerable<T>(t));
            }
            this.nodes = nodes;
            this.forest = forest;
            this.stack = new Stack<System.Tuple<Containers.LinkedList<T>, IEnumerator<T>>>();
            // Reset creates the enumerator over the root paths, so construction starts the first
            // pass.
            this.Reset();
        }

        public void Dispose()
        {
            this.Current = default(R);
        }

        public bool MoveNext()
        {
            while(this.stack.Count > 0 || this.nodeEnumerator != null)
            {
                while(this.stack.Count > 0)
                {
                    // use already visited node, iterate its children and visit them next
                    System.Tuple<Containers.LinkedList<T>, IEnumerator<T>> tuple = this.stack.Pop();
                    IEnumerator<T> childEnumerator = tuple.Item2;
                    // Children are requested only once the node, already returned, is popped
                    // again.
                    if(childEnumerator == null)
                    {
                        IEnumerable<T> enumerator = this.forest.Children(tuple.Item1.GetEnumerable());
                        childEnumerator = enumerator.GetEnumerator();
                    }

                    // move to next child
                    if(childEnumerator.MoveNext())
                    {
                        // put back
                        this.stack.Push(System.Tuple.Create(tuple.Item1, childEnumerator));
                        // The child is prepended to the parent's path. The parent entry stays
                        // below it, so siblings resume after the child's subtree. Example: root r
                        // with children c1, c2 yields r, c1, c1's subtree, then c2.
                        Containers.LinkedList<T> next = new Containers.LinkedList<T>(childEnumerator.Current, tuple.Item1);
                        this.stack.Push(System.Tuple.Create(next, (IEnumerator<T>)null));
                        this.Current = this.extractor(next);
                        return true;
                    }
                }

                // stack depleted: scan next root node
                if(this.nodeEnumerator.MoveNext())
                {
                    Containers.LinkedList<T> firstNode = Containers.LinkedList<T>.Create(this.nodeEnumerator.Current);
                    this.stack.Push(System.Tuple.Create(firstNode, (IEnumerator<T>)null));
                    this.Current = this.extractor(firstNode);
                    return true;
                }
                // Null ends the outer loop once the roots are exhausted; later calls then return
                // false.
                this.nodeEnumerator = null;
            }
            return false;
        }

        public void Reset()
        {
            this.nodeEnumerator = this.nodes == null ? null : this.nodes.GetEnumerator();
            this.stack.Clear();
            this.Current = default(R);
        }

        public R Current { get; private set; }

        object IEnumerator.Current
        {
            get
            {
                return this.Current;
            }
        }
    }
}
