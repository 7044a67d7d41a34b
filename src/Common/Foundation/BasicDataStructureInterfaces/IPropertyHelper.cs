/*
 * Extension that finds the inverse of an IProperty, first through a globally registered functor
 * and otherwise by falling back to IRelationHelper with the property's getter function.
 */
using torneTec.Common.Foundation.FundamentalTypes;


namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class IPropertyHelper
    {
        public interface IGetInverseRelationFunctor
        {
            IRelation<T2, T1> Apply<T1, T2>(IProperty<T1, T2> relation);
        }

        /// <summary>
        /// Shared by all callers; null until SetGetInverseFunctor is called, and replaced by each
        /// later call.
        /// </summary>
        private static IGetInverseRelationFunctor s_GetInverseRelationFunctor = null;

        public static void SetGetInverseFunctor(IGetInverseRelationFunctor f)
        {
            s_GetInverseRelationFunctor = f;
        }
        
        /// <summary>
        /// Returns the inverse of this relation.
        /// </summary>
        public static IRelation<T2, T1> GetInverseRelation<T1, T2>(this IProperty<T1, T2> relation)
        {
            // Copied to a local so the null test and the call see the same functor even if it is
            // re-registered in between.
            IGetInverseRelationFunctor f = s_GetInverseRelationFunctor;
            if (f != null)
                return f.Apply(relation);
            IFunction<T1, T2> t = relation.GetterFunction;
            // Without a getter function there is nothing to invert, so the result is null.
            if (t == null)
                return null;
            // The getter function is passed on as an IRelation; IRelationHelper also returns null
            // unless its own functor has been registered.
            return IRelationHelper.GetInverseRelation<T1, T2>(t);
        }
    }
}
