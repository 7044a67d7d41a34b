namespace torneTec.Common.Foundation.BasicDataStructures.Enumerator
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using torneTec.Common.Foundation.BasicDataStructureInterfaces;
    using torneTec.Common.Foundation.BasicDataStructures.Misc;

    /// <summary>
    /// Type if enumerator that will apply a given function to its previous value.
    /// </summary>
    /// <typeparam name="T">Type of enumerated values.</typeparam>
    /// <seealso cref="torneTec.Common.Foundation.BasicDataStructures.Misc.DisposableBase" />
    /// <seealso cref="System.Collections.Generic.IEnumerator{T}" />
    [ComVisible(false)]
    public class SelfApplicationEnumerator<T> : DisposableBase, IEnumerator<T>
    {
        /// <summary>
        /// Whether the enumerator is still positioned before the first element
        /// </summary>
        private bool m_BeforeFirst;
        /// <summary>
        /// The first element that is enumerated
        /// </summary>
        private T m_First;
        /// <summary>
        /// The current element
        /// </summary>
        private T m_Current;
        /// <summary>
        /// Every further element is this functor applied to <see cref="m_Current"/>
        /// </summary>
        private Functor<T, T> m_NextFunctor;
        /// <summary>
        /// Number of iterations in total.
        /// </summary>
        private long m_NumberOfIterations;
        /// <summary>
        /// The remaining counter is decreased when the enumerator is iterated
        /// </summary>
        private long m_RemainingCounter;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelfApplicationEnumerator{T}" /> class.
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="f">The f.</param>
        /// <param name="count">The count.</param>
        public SelfApplicationEnumerator(T first, Functor<T, T> f, long count)
        {
            // count is the number of values produced. Example: count 3 yields first, f(first),
            // f(f(first)). With count 0 or less, the first MoveNext already returns false.
            this.m_BeforeFirst = true;
            this.m_First = first;
            this.m_Current = first;
            this.m_NextFunctor = f;
            this.m_NumberOfIterations = count;
            this.m_RemainingCounter = count;
        }

        #region IEnumerator<T> Members

        /// <summary>
        /// Gets the element in the collection at the current position of the enumerator.
        /// </summary>
        /// <value>
        /// The current.
        /// </value>
        public T Current
        {
            get
            {
                return this.m_Current;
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
                return this.m_Current;
            }
        }

        /// <summary>
        /// Moves the enumerator to the next element if possible.
        /// </summary>
        /// <returns>
        /// True if the enumerator has a next element.
        /// </returns>
        public bool MoveNext()
        {
            if(this.m_BeforeFirst)
            {
                this.m_BeforeFirst = false;
            }
            else
            {
                this.m_RemainingCounter--;
                if(this.m_RemainingCounter > 0)
                {
                    // f is not applied on the call that ends the enumeration, so Current keeps the
                    // last value produced.
                    this.m_Current = this.m_NextFunctor(this.m_Current);
                }
            }
            return(this.m_RemainingCounter > 0);
        }

        /// <summary>
        /// Resets the enumerator to its initial position.
        /// </summary>
        public void Reset()
        {
            this.m_BeforeFirst = true;
            // Restores the start state so the same sequence is produced again.
            this.m_Current = this.m_First;
            this.m_RemainingCounter = this.m_NumberOfIterations;
        }

        #endregion

        /// <summary>
        /// Releases all resources held.
        /// </summary>
        public override void Dispose()
        {
            // Clears the held values and the functor so they are no longer referenced.
            base.Dispose();
            this.m_First = default(T);
            this.m_Current = default(T);
            this.m_NextFunctor = null;
        }
    }
}
