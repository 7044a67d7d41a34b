/*
 * Adapts a comparison delegate to IComparer<T>, so sorting and ordered collections can use it.
 * Each Compare call hands x and y to the functor and returns its result unchanged.
 */
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes; 

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class FunctorBasedComparer<T> : IComparer<T>
    {
        private readonly Functor<T, T, int> comparerFunctor;

        public FunctorBasedComparer(Functor<T,T,int> comparerFunctor)
        {
            this.comparerFunctor = comparerFunctor;
        }
    #region IComparer<T> Members

        /// <summary>
        /// The sign rules are the functor's: negative when x comes first, zero when equal, positive
        /// otherwise.
        /// </summary>
        public int Compare(T x, T y)
        {
            return comparerFunctor(x, y);
        }

    #endregion
    }
}
