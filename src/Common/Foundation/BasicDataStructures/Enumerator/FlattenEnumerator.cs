namespace torneTec.Common.Foundation.BasicDataStructures.Enumerator
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using torneTec.Common.Foundation.BasicDataStructureInterfaces;
    using torneTec.Common.Foundation.BasicDataStructures.Misc;

    /// <summary>
    /// Allows to flatten a hierarchy, a <see cref="IEnumerator{T}"/> for a hierarchy can be created by combination with <see cref="HierarchyEnumerator{T}"/>
    /// </summary>
    /// <typeparam name="T">type of the elements</typeparam>
    [ComVisible(false)]
    public class FlattenEnumerator<T> : DisposableBase, IEnumerator<T>
    {
        /// <summary>
        /// The flattened enumerator returns a hierarchy, this one iterates over it
        /// </summary>
        private IEnumerator<T> m_Flattened;

        /// <summary>
        /// Returns for any element of the hierarchy an enumerator for its children
        /// </summary>
        private Functor<T, IEnumerator<T>> m_HierarchyFunctor;

        /// <summary>
        /// Enumerator for children of the current <see cref="m_Flattened"/> element
        /// </summary>
        private IEnumerator<T> m_ChildEnumerator;

        /// <summary>
        /// Constructor of the flatten enumerator
        /// </summary>
        /// <param name="flatten">enumerator of the flattened hierarchy, it works similar to BreadthFirst and DepthFirst of IHierarchy, you can use HierarchyEnumerator</param>
        /// <param name="hierarchy">returns for a given element the children of the current element</param>
        public FlattenEnumerator(IEnumerator<T> flatten, Functor<T, IEnumerator<T>> hierarchy)
        {
            // The constructor takes a reference-counted share of both arguments through
            // DisposableBase, so the caller can keep using its own handles alongside this
            // enumerator.
            DisposableBase.ReplaceAndReferenceCount<IEnumerator<T>>(ref this.m_Flattened, flatten);
            DisposableBase.ReplaceAndReferenceCount<Functor<T, IEnumerator<T>>>(ref this.m_HierarchyFunctor, hierarchy);
        }

        /// <summary>
        /// Disposes all resources
        /// </summary>
        public override void Dispose()
        {
            // Replacing with null releases the shares taken in the constructor. After this,
            // MoveNext, Reset and Current can no longer be used.
            DisposableBase.ReplaceAndReferenceCount<IEnumerator<T>>(ref this.m_Flattened, null);
            DisposableBase.ReplaceAndReferenceCount<Functor<T, IEnumerator<T>>>(ref this.m_HierarchyFunctor, null);
            base.Dispose();
        }

        #region IEnumerator Member

        /// <summary>
        /// Returns the current element
        /// </summary>
        public T Current
        {
            get
            {
                // While a child enumerator is active, the element comes from it. Otherwise it
                // comes from the flattened element itself, which is only the case when the functor
                // returned null for that element.
                if (this.m_ChildEnumerator != null)
                {
                    return this.m_ChildEnumerator.Current;
                }
                else
                {
                    return this.m_Flattened.Current;
                }
            }
        }

        /// <summary>
        /// Returns the current element
        /// </summary>
        object IEnumerator.Current
        {
            get 
            {
                if (this.m_ChildEnumerator != null)
                {
                    return this.m_ChildEnumerator.Current;
                }
                else
                {
                    return this.m_Flattened.Current;
                }
            }
        }

        /// <summary>
        /// Moves the next if possible
        /// </summary>
        /// <returns></returns>
        public bool MoveNext()
        {
            // The loop handles elements whose child enumerator is empty: they yield nothing, so it
            // moves on to the next flattened element. Example: flattened A, B, C, where A has no
            // child enumerator (null), B has an empty one and C yields x, y. The result is A, x,
            // y.
            do
            {
                // childs of the current element are left?
                if (this.m_ChildEnumerator != null)
                {
                    if (this.m_ChildEnumerator.MoveNext())
                    {
                        return true;
                    }
                    else
                    {
                        // The exhausted child enumerator is dropped, not disposed, so that Current
                        // falls back to m_Flattened.
                        this.m_ChildEnumerator = null;
                    }
                }

                // there exists one other element in the flattened enumeration
                if (this.m_Flattened.MoveNext() == false) 
                {
                    return false;
                }
                else 
                {
                    // create new enumerator for the children
                    this.m_ChildEnumerator = this.m_HierarchyFunctor.Invoke(this.m_Flattened.Current);

                    // A null result means the element itself is returned, with Current read from
                    // m_Flattened.
                    if (this.m_ChildEnumerator == null)
                    {
                        // this element has no children
                        return true;
                    }
                    else
                    {
                        // start iteration over child enumerator
                        if (this.m_ChildEnumerator.MoveNext() == true)
                        {
                            // child enumerator is not empty, so iterate over it
                            return true;
                        }
                    }
                }
            }
            while (true);
        }

        /// <summary>
        /// Reset the iterator
        /// </summary>
        public void Reset()
        {
            // The child enumerator is cleared first so Current cannot read a child from the
            // previous pass.
            this.m_ChildEnumerator = null;
            this.m_Flattened.Reset();
        }

        #endregion
    }
}
