namespace torneTec.Common.Foundation.BasicDataStructures.Enumerator
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using torneTec.Common.Foundation.BasicDataStructures.Containers;
    using torneTec.Common.Foundation.BasicDataStructures.Misc;

    /// <summary>
    /// This enumerator merges other enumerators. Every element joined by the JoinEnumerators is
    /// only enumerated once.
    /// </summary>
    /// <typeparam name="T">type of the elements of the enumerator</typeparam>
    [ComVisible(false)]
    public class MergeEnumerators<T> : DisposableBase, IEnumerator<T>
    {
        /// <summary>
        /// stores the elements returned by this enumerator
        /// </summary>
        private Set<T> m_ReturnedElements;

        /// <summary>
        /// joins the elements inside the enumerator
        /// </summary>
        private JoinEnumerators<T> m_JoinEnumerators;

        #region Add functions

        /// <summary>
        /// adds the given enumerator
        /// </summary>
        /// <param name="e">enumerator</param>
        public void AddEnumerator(IEnumerator<T> e)
        {
            this.m_JoinEnumerators.AddEnumerator(e);
        }

        /// <summary>
        /// adds the given enumerators
        /// </summary>
        /// <param name="eNs">eNs</param>
        public void AddEnumerators(IEnumerator<IEnumerator<T>> eNs)
        {
            this.m_JoinEnumerators.AddEnumerators(eNs);
        }

        /// <summary>
        /// Adds an enumerable
        /// </summary>
        /// <param name="eN">eN</param>
        public void AddEnumerable(IEnumerable<T> eN)
        {
            this.m_JoinEnumerators.AddEnumerable(eN);
        }

        /// <summary>
        /// Adds an enumerator
        /// </summary>
        /// <param name="eNs">eNs</param>
        public void AddEnumerables(IEnumerable<IEnumerable<T>> eNs)
        {
            this.m_JoinEnumerators.AddEnumerables(eNs);
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="MergeEnumerators&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="comparer">The comparer.</param>
        public MergeEnumerators(IEqualityComparer<T> comparer)
        {
            // The comparer alone decides which elements count as duplicates.
            this.m_ReturnedElements = new Set<T>(comparer);
            this.m_JoinEnumerators  = new JoinEnumerators<T>();
        }

        #region IEnumerator<T> Members

        /// <summary>
        /// Returns the current object in the enumeration
        /// </summary>
        public T Current
        {
            get
            {
                return this.m_JoinEnumerators.Current;
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public override void Dispose()
        {
            // this is a safeguard for calling a method several times
            JoinEnumerators<T> temp = this.m_JoinEnumerators;
            // Reading and nulling the field first makes repeated Dispose calls dispose the joiner
            // only once.
            if(temp != null) 
            {

                // if somebody else calls dispose, we won't do this again
                this.m_JoinEnumerators = null;

                // Dispose the owned enumerators
                temp.Dispose();
            }

            // dispose of base members
            base.Dispose();
        }
        
        /// <summary>
        /// Returns the current object in the enumeration
        /// </summary>
        object IEnumerator.Current
        {
            get
            {
                return this.m_JoinEnumerators.Current;
            }
        }

        /// <summary>
        /// Returns true if and only if there is another object in the enumeration
        /// (if <c>true</c> is returned, then <c>Current</c> will return a new object)
        /// </summary>
        public bool MoveNext()
        {
            // The first occurrence wins and later equal elements are skipped. Example: enumerators
            // over [1, 2] and [2, 3] yield 1, 2, 3.
            while(this.m_JoinEnumerators.MoveNext())
            {
                T o = this.m_JoinEnumerators.Current;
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
            // Clearing the set lets previously returned elements be returned again on the next
            // pass.
            this.m_JoinEnumerators.Reset();
        }

        #endregion
    }

}
