namespace torneTec.Common.Foundation.BasicDataStructures.Enumerator
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using torneTec.Common.Foundation.BasicDataStructures.Misc;

    /// <summary>
    /// This enumerator wraps an untyped enumerator with its typed <see cref="IEnumerator{T}"/> representive
    /// </summary>
    /// <typeparam name="T">Type of the elements of the enumerator</typeparam>
    [ComVisible(false)]
    public class WrapTypelessEnumerator<T> : DisposableBase, IEnumerator<T>
    {
        private IEnumerator m_Enumerator;

        /// <summary>
        /// Creates a new WrapTypelessEnumerator with the given IEnumerator as input
        /// </summary>
        /// <param name="eN">eN</param>
        public WrapTypelessEnumerator(IEnumerator eN)
        {
            this.m_Enumerator = eN;
        }

        #region IEnumerator<T> Members

        /// <summary>
        /// Returns the current element 
        /// </summary>
        public T Current
        {
            get
            {
                // The cast throws InvalidCastException for elements that are not T, and
                // NullReferenceException for null when T is a value type.
                return (T)this.m_Enumerator.Current;
            }
        }

        /// <summary>
        /// Disposes the this instance
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if(this.m_Enumerator != null) 
            {
                // The untyped enumerator is only dropped; IEnumerator has no Dispose to call.
                this.m_Enumerator = null;
            }
        }

        object IEnumerator.Current
        {
            get 
            {
                return this.m_Enumerator.Current;
            }
        }

        /// <summary>
        /// Moves the underlying enumerator to its next element
        /// </summary>
        /// <returns>true if the underlying enumeration could be moved</returns>
        public bool MoveNext()
        {
            return this.m_Enumerator.MoveNext();
        }

        /// <summary>
        /// Resets the underlying enumeration
        /// </summary>
        public void Reset()
        {
            this.m_Enumerator.Reset();
        }

        #endregion


    }

}
