/*
 * Adapts two delegates, one deciding equality and one computing hash codes, to
 * IEqualityComparer<T> so dictionaries and sets can use them; each call forwards to the matching
 * functor.
 */
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using System.Runtime.InteropServices; 

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class FunctorBasedEqualityComparer<T> : IEqualityComparer<T>
    {
        private Functor<T, T, bool> equalsFunctor;
        private Functor<T, int> hashCodeFunctor;

        public FunctorBasedEqualityComparer(Functor<T, T, bool> equalsFunctor, Functor<T, int> hashCodeFunctor)
        {
            this.equalsFunctor = equalsFunctor;
            this.hashCodeFunctor = hashCodeFunctor;
        }
        #region IEqualityComparer<T> Members

        public bool Equals(T x, T y)
        {
            return equalsFunctor(x,y);
        }
        /// <summary>
        /// Hash-based collections need equal items to hash alike, so hashCodeFunctor must return
        /// the same value for any two items that equalsFunctor treats as equal, or lookups miss.
        /// </summary>
        public int GetHashCode(T obj)
        {
            return hashCodeFunctor(obj);
        }

        #endregion
    }
}
