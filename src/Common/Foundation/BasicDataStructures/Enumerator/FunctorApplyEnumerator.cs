namespace torneTec.Common.Foundation.BasicDataStructures.Enumerator
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using torneTec.Common.Foundation.BasicDataStructureInterfaces; 
    using torneTec.Common.Foundation.BasicDataStructures.Misc;

    /// <summary>
    /// Enumerator wich applies the given functor to the results of the base enumerator.
    /// </summary>
    /// <typeparam name="T">input type</typeparam>
    /// <typeparam name="R">output type</typeparam>
    [ComVisible(false)]
    public class FunctorApplyEnumerator<T, R> : DisposableBase, IEnumerator<R>
    {
        /// <summary>
        /// The functor
        /// </summary>
        private Functor<T, R> m_Functor;

        /// <summary>
        /// The base enumerator
        /// </summary>
        private IEnumerator<T> m_BaseEnumerator;

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctorApplyEnumerator&lt;T,R&gt;"/> class.
        /// </summary>
        /// <param name="f">The functor.</param>
        /// <param name="bE">The base enumerator.</param>
        public FunctorApplyEnumerator(Functor<T, R> f, IEnumerator<T> bE)
        {
            this.m_Functor = f;
            this.m_BaseEnumerator = bE;
        }

        #region IEnumerator<R> Members

        /// <summary>
        /// Gets the current element of the enumeration.
        /// </summary>
        public R Current
        {
            // The functor is applied on every read of Current and the result is not cached;
            // reading twice calls it twice.
            get { return this.m_Functor(this.m_BaseEnumerator.Current); }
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
                // Must stay consistent with the typed Current above.
                return this.m_Functor.Invoke(this.m_BaseEnumerator.Current);
            }
        }

        /// <summary>
        /// Moves to the next element of the underlying enumeration.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the iteration could be moved to the next element.
        /// </returns>
        public bool MoveNext()
        {
            return this.m_BaseEnumerator.MoveNext();
        }

        /// <summary>
        /// Resets the underlying enumeration.
        /// </summary>
        public void Reset()
        {
            this.m_BaseEnumerator.Reset();
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public override void Dispose()
        {
            // The base enumerator is owned by this decorator and disposed with it. The functor is
            // only released.
            base.Dispose();

            this.m_Functor = null;

            // don't use the base enumerator anymore
            if (this.m_BaseEnumerator != null)
            {
                // dispose leafs of our decorator pattern
                this.m_BaseEnumerator.Dispose();
            }

            // forget the base enumerator in this decorator
            this.m_BaseEnumerator = null;
        }

        #endregion
    }

}
