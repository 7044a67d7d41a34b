#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using JetBrains.Annotations;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.Enumerator
{
    /// <summary>
    /// Breadth first enumerator for an <see cref="IForest{T}"/>
    /// </summary>
    /// <typeparam name="T">Type of the elements of the forest</typeparam>
    /// <remarks>See <see cref="IForest{T}"/> and "http://en.wikipedia.org/wiki/Breadth-first_search"</remarks>
    [ComVisible(false)]
    public class ForestBreadthFirstEnumerator<T> : DisposableBase, IEnumerator<T>
    {
        /// <summary>
        /// Skips nodes already returned only when a comparer was given; without one, shared nodes
        /// are returned again.
        /// </summary>
        private readonly ForestEnumerationHelper<T> enumerationHelper;
        private IEnumerable<T> top;
        private Func<T, IEnumerable<T>> getChildren;

        /// <summary>
        /// Initializes a new instance of the <see cref="ForestBreadthFirstEnumerator{T}"/> class.
        /// </summary>
        /// <param name="forest">The forest.</param>
        /// <param name="comparer">The comparer.</param>
        /// <exception cref="System.ArgumentNullException">forest</exception>
        public ForestBreadthFirstEnumerator(IForest<T> forest, IEqualityComparer<T> comparer = null)
            : this(forest, forest.TopNodes, comparer)
        {
        }

        /// <summary>
        /// Each entry enumerates one set of siblings. The head is the enumerator whose Current is
        /// the node returned last.
        /// </summary>
        private readonly CustomQueue<IEnumerator<T>> queue = new CustomQueue<IEnumerator<T>>();

        /// <summary>
        /// True until the first MoveNext, and again after Reset. The enumerator over the start
        /// nodes is created lazily, on each pass.
        /// </summary>
        private bool reset = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="ForestBreadthFirstEnumerator{T}"/> class.
        /// If start nodes were given, they have to contain only nodes of the forest.
        /// </summary>
        /// <param name="forest">The forest.</param>
        /// <param name="startNodes">The start nodes could be different from the top nodes of the forest, if this parameter isn't used the top nodes of the forest are in use.</param>
        /// <param name="comparer">The comparer.</param>
        /// <exception cref="System.ArgumentNullException">forest</exception>
        public ForestBreadthFirstEnumerator([NotNull] IForest<T> forest, [CanBeNull] IEnumerable<T> startNodes, [CanBeNull] IEqualityComparer<T> comparer = null)
        {
            if (forest == null)
            {
                throw new ArgumentNullException("forest");
            }

            // Null start nodes give an empty enumeration instead of an exception.
            this.top = startNodes ?? System.Linq.Enumerable.Empty<T>();
            this.getChildren = forest.Children;
            this.enumerationHelper = new ForestEnumerationHelper<T>(comparer);
        }

        /// <summary>
        /// Moves the next.
        /// </summary>
        /// <returns></returns>
        public bool MoveNext()
        {
            if (this.reset)
            {
                this.queue.Enqueue(this.top.GetEnumerator());
                this.reset = false;
            }

            while (!this.queue.IsEmpty)
            {
                var enumerator = this.queue.Head;

                // Advancing the head and queuing its node's children behind all earlier siblings
                // gives breadth-first order. Example: roots A, B, where A has child a1, yields A,
                // B, a1.
                if (this.enumerationHelper.MoveNext(enumerator))
                {
                    var children = this.getChildren(enumerator.Current);

                    if (children != null)
                    {
                        this.queue.Enqueue(children.GetEnumerator());
                    }

                    return true;
                }

                // An exhausted head is disposed and removed; the loop continues with the next
                // queued sibling set.
                this.queue.Dequeue().Dispose();
            }

            return false;
        }

        /// <summary>
        /// Gets the current.
        /// </summary>
        /// <value>
        /// The current.
        /// </value>
        public T Current
        {
            get
            {
                return this.CurrentEnumerator.Current;
            }
        }

        private IEnumerator<T> CurrentEnumerator
        {
            get
            {
                // Before the first MoveNext and after the end, Current comes from an empty
                // enumerator instead of dereferencing a null head.
                return this.queue.IsEmpty
                    ? System.Linq.Enumerable.Empty<T>().GetEnumerator()
                    : this.queue.Head;
            }
        }

        /// <summary>
        /// Gets the current.
        /// </summary>
        /// <value>
        /// The current.
        /// </value>
        object IEnumerator.Current
        {
            get
            {
                return this.Current;
            }
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            // dispose all enumerators inside the queue
            while (!this.queue.IsEmpty)
            {
                this.queue.Dequeue().Dispose();
            }

            // Clears the set of processed nodes so that a new pass returns every node again.
            this.enumerationHelper.Reset();
            this.reset = true;
        }

        /// <summary>
        /// Allows an <see cref="T:System.Object"/> to attempt to free resources and perform other cleanup operations before the <see cref="T:System.Object"/> is reclaimed by garbage collection.
        /// </summary>
        public override void Dispose()
        {
            this.top = null;
            this.getChildren = null;
            // Keeps a later MoveNext from creating an enumerator over the top nodes, which are now
            // null.
            this.reset = false;

            // dispose all enumerators inside the queue
            while (!this.queue.IsEmpty)
            {
                this.queue.Dequeue().Dispose();
            }
            
            this.enumerationHelper.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Singly linked FIFO: items are added at tail and removed at head. The queue is empty
        /// exactly when head is null.
        /// </summary>
        private sealed class CustomQueue<TQueue>
        {
            private Element<TQueue> head;
            private Element<TQueue> tail;

            public void Enqueue(TQueue value)
            {
                var node = new Element<TQueue>(value);

                if (this.tail != null)
                {
                    this.tail.Next = node;
                }

                this.tail = node;
                
                // Covers enqueueing into an empty queue. The stale tail left behind by the last
                // Dequeue only gets a Next link that is never reached.
                if (this.head == null)
                {
                    this.head = this.tail;
                }
            }

            public TQueue Dequeue()
            {
                if (this.IsEmpty)
                {
                    throw new InvalidOperationException("Queue is empty.");
                }

                var node = this.head;
                this.head = this.head.Next;

                return node.Value;
            }

            public TQueue Head
            {
                get
                {
                    // An empty queue yields default instead of throwing.
                    return this.head != null
                        ? this.head.Value
                        : default(TQueue);
                }
            }

            public bool IsEmpty
            {
                get
                {
                    return this.head == null;
                }
            }

            private sealed class Element<TElement>
            {
                public Element(TElement value)
                {
                    this.Value = value;
                }

                public Element<TElement> Next
                {
                    get;
                    set;
                }

                public TElement Value
                {
                    get;
                }
            }
        }
    }
}
