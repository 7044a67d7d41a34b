using torneTec.Common.Foundation.FundamentalTypes;


namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// This static class contains some extension methods for the IRelation interface.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
	public static class IRelationHelper
	{
        /// <summary>
        /// Strategy interface for the inverse of a relation, set from outside.
        /// </summary>
        public interface IGetInverseRelationFunctor
        {
			IRelation<T2, T1> Apply<T1, T2>(IRelation<T1, T2> relation);
        }

        /// <summary>
        /// Stays null until SetGetInverseRelationFunctor is called; until then every inverse lookup
        /// returns null.
        /// </summary>
        private static IGetInverseRelationFunctor s_GetInverseRelationFunctor = null;

        public static void SetGetInverseRelationFunctor(IGetInverseRelationFunctor f)
        {
            s_GetInverseRelationFunctor = f;
        }
        
        /// <summary>
        /// Returns the inverse of this relation.
        /// </summary>
        /// <remarks>Valid only when the underlying SetGetInverseRelationFunctor has functional implementation.</remarks>
        public static IRelation<T2, T1> GetInverseRelation<T1, T2>(this IRelation<T1, T2> relation)
        {
            // Copied to a local so that a concurrent change cannot cause a null call.
            IGetInverseRelationFunctor f = s_GetInverseRelationFunctor;
            if (f == null)
                return null;
            return f.Apply(relation);
        }
	}
}
