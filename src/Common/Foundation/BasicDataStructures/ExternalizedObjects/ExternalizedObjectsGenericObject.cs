/*
 * Implements the property service for objects that themselves implement IGenericObject: each T is
 * cast to that interface and the call is delegated to the object itself. A null object gets a
 * fixed neutral answer instead: null for values and types, false for setters, Bool3.Unknown for
 * settability and an empty sequence for children. Equality comes from a nested comparer that asks
 * each object for an equality object under a given name and compares those objects, falling back
 * to ordinary equality for nulls. The service holds no state of its own; the comparer keeps a
 * reference to it only to reach its Convert method.
 */
using System;
using System.Collections.Generic;
using System.Text;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.ExternalizedObjects
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ExternalizedObjectsGenericObject<T> : ExternalizedObjectsBase<T>
    {
        /// <summary>
        /// A comparer keyed on a named equality object; it stores the name and the extra arguments
        /// given to GetEqualityComparer1 and uses them in every comparison and hash.
        /// </summary>
        private class EqualityComparer : IEqualityComparer<T>
        {
            private string equalName;
            private System.Collections.IList addArgs;
            private ExternalizedObjectsGenericObject<T> externalized;

            public EqualityComparer(ExternalizedObjectsGenericObject<T> externalized, string equalName, System.Collections.IList addArgs)
            {
                this.externalized = externalized;
                this.addArgs = addArgs;
                this.equalName = equalName;
            }
            #region IEqualityComparer<T> Members

            /// <summary>
            /// Two objects count as equal when their equality objects are equal. For example, if x
            /// and y both return the key 7 for equalName, Equals is true even though x and y are
            /// different instances.
            /// </summary>
            public bool Equals(T x, T y)
            {
                IGenericObject xGO = externalized.Convert(x);
                IGenericObject yGO = externalized.Convert(y);
                // This branch is reached when either side converts to null. A null x equals only a
                // null y, and a non-null x falls back to its own Equals, so a non-null x with a
                // null y gives x.Equals(null).
                if (xGO == null || yGO == null)
                {
                    if (x == null)
                    {
                        return y == null;
                    }
                    else
                    {
                        return x.Equals(y);
                    }
                }
                else
                {
                    object xObj = xGO.GetEqualityObject1(equalName, addArgs);
                    object yObj = yGO.GetEqualityObject1(equalName, addArgs);
                    // The equality objects are compared with object.Equals, which treats two nulls
                    // as equal and otherwise uses the objects' own Equals.
                    return object.Equals(xObj, yObj);
                }
            }
            /// <summary>
            /// Keeps hashing consistent with Equals, since the hash comes from the same equality
            /// object. A null input hashes to 11 and a null equality object hashes to 13, which
            /// matches Equals treating two null equality objects as equal.
            /// </summary>
            public int GetHashCode(T obj)
            {
                IGenericObject xGO = externalized.Convert(obj);
                if (xGO == null)
                {
                    if (obj == null)
                    {
                        return 11;
                    }
                    else
                    {
                        return obj.GetHashCode();
                    }
                }
                else
                {
                    object xObj = xGO.GetEqualityObject1(equalName, addArgs);
                    if (xObj == null)
                    {
                        return 13;
                    }
                    else
                    {
                        return xObj.GetHashCode();
                    }
                }
            }

            #endregion
        }
        #region Private methods
        /// <summary>
        /// A direct cast through object: null stays null, and a non-null T that does not implement
        /// IGenericObject throws InvalidCastException instead of reaching the null branches.
        /// </summary>
        private IGenericObject Convert(T t)
        {
            return (IGenericObject)(object)t;
        }
        #endregion

        #region Overrides of ExternalizedObjectsBase<T>

        public override object GetPropertyValue1(T obj, string propName, System.Collections.IList addArgs)
        {
            IGenericObject objG = Convert(obj);
            if (objG != null)
            {
                return objG.GetPropertyValue1(propName, addArgs);
            }
            else
            {
                return null;
            }
        }
        public override bool SetPropertyValue1(T obj, string propName, object value, System.Collections.IList addArgs)
        {
            IGenericObject objG = Convert(obj);
            if (objG != null)
            {
                return objG.SetPropertyValue1(propName, value, addArgs);
            }
            else
            {
                return false;
            }
        }
        public override IType GetPropertyType1(T obj, string propName, System.Collections.IList addArgs)
        {
            IGenericObject objG = Convert(obj);
            if (objG != null)
            {
                return objG.GetPropertyType1(propName, addArgs);
            }
            else
            {
                return null;
            }
        }
        public override bool SetPropertyType1(T obj, string propName, IType type, System.Collections.IList addArgs)
        {
            IGenericObject objG = Convert(obj);
            if (objG != null)
            {
                return objG.SetPropertyType1(propName, type, addArgs);
            }
            else
            {
                return false;
            }
        }
        public override Bool3 GetPropertyIsSettable1(T obj, string propName, System.Collections.IList addArgs)
        {
            IGenericObject objG = Convert(obj);
            if (objG != null)
            {
                return objG.GetPropertyIsSettable1(propName, addArgs);
            }
            else
            {
                // A null object reports Unknown rather than a yes or a no.
                return Bool3.Unknown;
            }
        }
        public override IEnumerable<T> GetChildren1(T obj, string hierName, System.Collections.IList addArgs)
        {
            IGenericObject objG = Convert(obj);
            if (objG != null)
            {
                // The object's sequence is returned only if it already is an IEnumerable<T>;
                // otherwise the as cast yields null, not an empty sequence.
                return objG.GetChildren1(hierName, addArgs) as IEnumerable<T>;
            }
            else
            {
                // A null object yields an empty sequence rather than null, so callers can
                // enumerate the result directly.
                return new EmptyEnumerable<T>();
            }
        }
        public override bool SetChildren1(T obj, string hierName, IEnumerable<T> children, System.Collections.IList addArgs)
        {
            IGenericObject objG = Convert(obj);
            if (objG != null)
            {
                // For a reference type T, covariance lets the as cast succeed; for a value type T
                // it yields null, and the object then receives that null.
                return objG.SetChildren1(hierName, children as IEnumerable<object>, addArgs);
            }
            else
            {
                return false;
            }
        }
        public override IEqualityComparer<T> GetEqualityComparer1(string equalName, System.Collections.IList addArgs)
        {
            // Each call builds a new comparer that holds equalName and the addArgs list by
            // reference, so later changes to the list passed in affect its comparisons and hashes.
            return new EqualityComparer(this, equalName, addArgs);
        }

        #endregion
    }
}
