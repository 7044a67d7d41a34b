namespace torneTec.Common.Foundation.BasicDataStructures.Enumerator
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using torneTec.Common.Foundation.BasicDataStructures.Containers;
    using torneTec.Common.Foundation.BasicDataStructures.Misc;

    /// <summary>
    /// This enumerator merges other enumerables. Every element joined by the JoinEnumerables is
    /// only enumerated once.
    /// </summary>
    /// <remarks>Typesupport:
    /// monomorph</remarks>
    /// <typeparam name="T">type of the elements of the enumerator</typeparam>
    [ComVisible(false)]
    public class MergeEnumerables<T> : DisposableBase, IEnumerator<T>
    {
        /// <summary>
        /// stores the elements returned by this enumerator
        /// </summary>
        private torneTec.Common.Foundation.BasicDataStructures.Containers.Set<T> m_ReturnedElements;

        /// <summary>
        /// Object used to merge the elements of the input enumerables
        /// </summary>
        private JoinEnumerables<T> m_JoinEnumerables;

        /// <summary>
        /// Initializes a new instance of the <see cref="MergeEnumerables&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="comparer">Comparer used to compare elements that could appear in more
        /// than one source enumeration. Should be implemented with hashing for best performance.</param>
        /// <param name="eNs">Enumeration of source enumerations.</param>
        public MergeEnumerables(IEqualityComparer<T> comparer, IEnumerator<IEnumerable<T>> eNs)
        {
            // The comparer alone decides which elements count as duplicates.
            this.m_ReturnedElements = new Set<T>(comparer);
            this.m_JoinEnumerables = new JoinEnumerables<T>(eNs);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MergeEnumerables&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="comparer">Comparer used to compare elements that could appear in more
        /// than one source enumeration. Should be implemented with hashing for best performance.</param>
        /// <param name="eNs">Enumeration of source enumerations.</param>
        public MergeEnumerables(IEqualityComparer<T> comparer, IEnumerable<IEnumerable<T>> eNs)
            : this(comparer, eNs.GetEnumerator())
        {
            // Intentionally left blank.
        }

        #region IEnumerator<T> Members

        /// <summary>
        /// Returns the current object in the enumeration
        /// </summary>
        public T Current
        {
            get { return this.m_JoinEnumerables.Current; }
        }

        /// <summary>
        /// Returns the current object in the enumeration
        /// </summary>
        object IEnumerator.Current
        {
            get
            {
                return this.m_JoinEnumerables.Current;
            }
        }

        /// <summary>
        /// Returns true if and only if there is another object in the enumeration
        /// (if <c>true</c> is returned, then <c>Current</c> will return a new object)
        /// </summary>
        public bool MoveNext()
        {
            // The first occurrence wins and later equal elements are skipped. Example: [1, 2], [2,
            // 3] yields 1, 2, 3. The set grows with every distinct element returned.
            while(this.m_JoinEnumerables.MoveNext())
            {
                T o = this.m_JoinEnumerables.Current;
                if(this.m_ReturnedElements.IsIn(o) == false)
                {
                    this.m_ReturnedElements.Add(o);
                    return(true);
                }
            }
            return(false);
        }

        /// <summary>
        /// Resets the enumerator to its initial position.
        /// </summary>
        public void Reset()
        {
            this.m_ReturnedElements.Clear();
            // JoinEnumerables.Reset always throws InvalidOperationException, so this call ends
            // with that exception after the set is cleared.
            this.m_JoinEnumerables.Reset();    
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public override void Dispose()
        {
            // Disposes the joiner, which disposes the source enumerators.
            this.m_JoinEnumerables.Dispose();
            base.Dispose();
        }

        #endregion
    }

}
