/*
 * Compares values only by reference identity, ignoring any Equals override, for use in hashed
 * collections. The hash builds on the runtime identity hash, so it agrees with that rule, and null
 * hashes to 11.
 */
#region Using

using System.Runtime.InteropServices;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    [ComVisible(false)]
    public class ReferenceEqualityComparer<T> : System.Collections.Generic.IEqualityComparer<T>
    {
        /// <returns>return true if both objects references the same object</returns>
        public bool Equals (T x, T y)
        {
            return ReferenceEquals(x, y);
        }

        public int GetHashCode (T obj)
        {
            if (ReferenceEquals(obj, null)) 
                return 11;
            return 13*System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj) + obj.GetType().GetHashCode();
        }
    }
}
