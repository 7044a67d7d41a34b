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
    /// Depth first enumerator for an <see cref="IForest{T}"/>
    /// </summary>
    /// <typeparam name="T">Type of the elements of the forest</typeparam>
    /// <remarks>See <see cref="IForest{T}"/>, "http://en.wikipedia.org/wiki/Depth-first_search" and <see cref="ForestBreadthFirstEnumerator{T}"/></remarks>
    [ComVisible(false)]
    public class ForestDepthFirstEnumerator<T> : DisposableBase, IEnumerator<T>
    {
        private readonly ForestEnumerationHelper<T> enumerationHelper;
        private IEnumerable<T> top;
        private Func<T, IEnumerable<T>> getChildren;

        /// <summary>
        /// Initializes a new instance of the <see cref="ForestDepthFirstEnumerator{T}"/> class.
        /// </summary>
        /// <param name="forest">The forest.</param>
        /// <param name="comparer">The comparer.</param>
        /// <exception cref="System.ArgumentNullException">forest</exception>
        public ForestDepthFirstEnumerator(IForest<T> forest, IEqualityComparer<T> comparer = null)
            : this(forest, forest.TopNodes, comparer)
        {
        }

        /// <summary>
        /// One enumerator per depth level. The top enumerator's Current is the node returned last.
        /// </summary>
        private readonly CustomStack<IEnumerator<T>> stack = new CustomStack<IEnumerator<T>>();

        /// <summary>
        /// True until the first MoveNext, and again after Reset. The roots are pushed lazily.
        /// </summary>
        private bool reset = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="ForestDepthFirstEnumerator{T}"/> class.
        /// If start nodes were given, they have to contain only nodes of the forest.
        /// </summary>
        /// <param name="forest">The forest.</param>
        /// <param name="startNodes">The start nodes could be different from the top nodes of the forest, if this parameter isn't used the top nodes of the forest are in use.</param>
        /// <param name="comparer">The comparer.</param>
        /// <exception cref="System.ArgumentNullException">forest</exception>
        public ForestDepthFirstEnumerator([NotNull] IForest<T> forest, [CanBeNull] IEnumerable<T> startNodes, [CanBeNull] IEqualityComparer<T> comparer = null)
        {
            if (forest == null)
            {
                throw new ArgumentNullException("forest");
            }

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
                // The first call pushes the start nodes and advances to the first one.
                this.reset = false;
                this.stack.Push(this.top.GetEnumerator());
                return this.InternalMoveNext();
            }

            // the stack is empty when the top-most element couldn't be moved
            if (this.stack.IsEmpty)
            {
                return false;
            }
            
            // the first action doesn't need a special check because it is implemented here 
            var children = this.getChildren(this.Current);

            // if the current element has children then add a new enumerator to the stack
            if (children != null)
            {
                var enumerator = children.GetEnumerator();

                // An empty child enumerator (or one holding only processed nodes) is disposed at
                // once and never pushed.
                if(this.enumerationHelper.MoveNext(enumerator))
                {
                    this.stack.Push(enumerator);

                    return true;
                }

                enumerator.Dispose();
            }

            // With no new children to visit, the next sibling on the same level is tried.
            if (this.InternalMoveNext())
            {
                return true;
            }

            // this part need a while-loop, because the current element of the current enumerator could have children
            while (!this.stack.IsEmpty && !this.InternalMoveNext())
            {
                this.stack.Pop().Dispose();
            }

            // when no enumerators are left on the stack, the iteration is done
            return !this.stack.IsEmpty;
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

        private IEnumerator<T> CurrentEnumerator
        {
            get
            {
                // Yields null when the stack is empty, so Current must only be read after MoveNext
                // returned true.
                return this.stack.Peek;
            }
        }

        private bool InternalMoveNext()
        {
            var enumerator = this.CurrentEnumerator;

            return this.enumerationHelper.MoveNext(enumerator);
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            // dispose all enumerators inside the stack
            while (!this.stack.IsEmpty)
            {
                this.stack.Pop().Dispose();
            }

            // Clears the processed nodes so that the next pass visits all nodes again.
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
            // Keeps a later MoveNext from pushing an enumerator over the top nodes, which are now
            // null.
            this.reset = false;

            // dispose all enumerators inside the stack
            while (!this.stack.IsEmpty)
            {
                this.stack.Pop().Dispose();
            }

            this.enumerationHelper.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Singly linked LIFO. Push prepends a new head, so Pop and Peek are constant time.
        /// </summary>
        private sealed class CustomStack<TStack>
        {
            private Element<TStack> head;

            public void Push(TStack value)
            {
                this.head = new Element<TStack>(value, this.head);
            }

            public TStack Pop()
            {
                if (this.IsEmpty)
                {
                    throw new InvalidOperationException("Stack is empty.");
                }

                var value = this.head.Value;
                this.head = this.head.Next;

                return value;
            }

            public TStack Peek
            {
                get
                {
                    return this.head != null
                        ? this.head.Value 
                        : default(TStack);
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
                public Element(TElement value, Element<TElement> next)
                {
                    this.Value = value;
                    this.Next = next;
                }

                public Element<TElement> Next
                {
                    get;
                }

                public TElement Value
                {
                    get;
                }
            }
        }
    }
}
