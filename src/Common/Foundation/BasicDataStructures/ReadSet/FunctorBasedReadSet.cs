#region Using directives

using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.ReadSet
{
    /// <summary>
    /// ReadSet whose Count, enumeration and membership are each delegated to a callback; the
    /// callbacks are assumed to agree and are not checked.
    /// </summary>
    [ComVisible(false)]
    public class FunctorBasedReadSet<T> : BasicReadSet<T>
    {
        #region Member variables
        /// <summary>
        /// Provides the number of elements in the ReadSet.
        /// </summary>
        Functor<long> m_CountFunctor;
        /// <summary>
        /// Provides the elements of the ReadSet.
        /// </summary>
        Functor<IEnumerator<T>> m_ElementsFunctor;
        /// <summary>
        /// Indicates whether an element is an element of the ReadSet or not.
        /// </summary>
        Functor<T, bool> m_IsInFunctor;
        #endregion

        public FunctorBasedReadSet(Functor<long> countFunctor, Functor<IEnumerator<T>> elementsFunctor, Functor<T, bool> isInFunctor)
        {
            m_CountFunctor = countFunctor;
            m_ElementsFunctor = elementsFunctor;
            m_IsInFunctor = isInFunctor;
        }

        #region IReadSet implementation

        public override long Count
        {
            // Called on every access; IsEmpty calls it as well.
            get { return m_CountFunctor(); }
        }

        public override bool IsIn(T t)
        {
            return m_IsInFunctor(t);
        }

        #endregion

        public override bool IsIn(ref T t)
        {
            return IsIn(t);
        }


        #region IEnumerable implementation

        /// <summary>
        /// Uses the ElementsFunctor to provide an IEnumerator of the ReadSet.
        /// </summary>
        public override IEnumerator<T> GetEnumerator()
        {
            // Each call gets a fresh enumerator from the callback.
            return m_ElementsFunctor();
        }

        #endregion
    }
}
