namespace torneTec.Common.Foundation.BasicDataStructures.Enumerator
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using torneTec.Common.Foundation.BasicDataStructures.Misc;

    /// <summary>
    /// Joins a sequence of enumerables of the same type together, by starting with the first enumerator. This enumerator throws an exception of type <see cref="InvalidOperationException"/> if one tries to lead a <see cref="Reset"/>
    /// </summary>
    /// <typeparam name="T">type of the elements to iterate over</typeparam>
    [ComVisible(false)]
    public class JoinEnumerables<T> : DisposableBase, IEnumerator<T>
    {
        /// <summary>
        /// stored all enumerators over subsequenzes
        /// </summary>
        private IEnumerator<IEnumerable<T>> m_Enumerables;

        /// <summary>
        /// Stores the enumerator of the current enumerator, could be null in the case of an init
        /// </summary>
        private IEnumerator<T> m_CurrentEnumerator;

        /// <summary>
        /// Constructor to join enumerables, beginning with first enumerable in the enumerator eN
        /// </summary>
        /// <param name="enumerables">an enumeration of enumerable objects</param>
        public JoinEnumerables(IEnumerator<IEnumerable<T>> enumerables)
        {
            this.m_Enumerables = enumerables;
            // Null until the first MoveNext opens the first inner enumerable.
            this.m_CurrentEnumerator = null;
        }

        #region IEnumerator<T> Members

        /// <summary>
        /// Returns the current object in the enumeration
        /// </summary>
        public T Current
        {
            get
            {
                return this.m_CurrentEnumerator.Current;
            }
        }

        /// <summary>
        /// Returns the current object in the enumeration
        /// </summary>
        object IEnumerator.Current
        {
            get
            {
                return this.m_CurrentEnumerator.Current;
            }
        }

        /// <summary>
        /// Returns true if and only if there is another object in the enumeration
        /// (if <c>true</c> is returned, then <c>Current</c> will return a new object)
        /// </summary>
        public bool MoveNext()
        {
            // Loops past empty inner enumerables. Example: [1], [], [2, 3] yields 1, 2, 3.
            for(; ; ) 
            {

                if(this.m_CurrentEnumerator != null)
                {
                    if(this.m_CurrentEnumerator.MoveNext())
                    {
                        return true;
                    }
                }
                if(this.m_Enumerables.MoveNext() == false)
                {
                    return false;
                }
                // An inner enumerable's enumerator is only created when that enumerable is
                // reached.
                this.m_CurrentEnumerator = this.m_Enumerables.Current.GetEnumerator();
            }
        }

        /// <summary>
        /// Resets the enumerator to its initial position. This methode throws an exception of type <see cref="InvalidOperationException"/>.
        /// </summary>
        public void Reset()
        {
            // Reset is unsupported because the outer enumerator is consumed as the join proceeds.
            throw new InvalidOperationException("JoinEnumerables does not support Reset()");
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public override void Dispose()
        {
            // Disposes both the outer enumerator and the inner one in use.
            base.Dispose();
            if(this.m_Enumerables != null)
            {
                this.m_Enumerables.Dispose();
                this.m_Enumerables = null;
            }
            if(this.m_CurrentEnumerator != null)
            {
                this.m_CurrentEnumerator.Dispose();
                this.m_CurrentEnumerator = null;
            }            
        }

        #endregion


    }
}
