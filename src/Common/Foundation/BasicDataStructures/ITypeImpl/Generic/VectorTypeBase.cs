/*
 * Base for vector-valued types: a subclass supplies the count range, the element type per index,
 * and how values are built or changed. From these the base class builds a display name, from the
 * count range and the type at index 0. It reports no value list, no unit and no ordering. Equality
 * walks two vectors in step, comparing each position with the comparer of that index's element
 * type. Hash codes come from the sequence alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.AdapterToNonGeneric;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic
{
    /// <summary>
    /// Base class for an <see cref="IVectorType{T,TValue}"/>. The subclass only has to provide all
    /// abstract methods.
    /// </summary>
    /// <typeparam name="T">The type of the object for which an implementation of this
    /// <see cref="IType{T}"/> interface is needed.
    /// </typeparam>
    /// <typeparam name="TValue">The type of the element values of the vector.</typeparam>
    [ComVisible(false)]
    public abstract class VectorTypeBase<T, TValue> : OtherTypeBase<T, IEnumerable<TValue>>, IVectorType<T, TValue>
    {
        #region IVectorType<T,TValue> implementation
        #region IType<T,TValue> abstract members

        /// <inheritdoc />
        public abstract void CountRange(T obj, out int minCount, out int maxCount);

        /// <inheritdoc />
        public abstract IType<T, TValue> GetElementType(int index);

        /// <inheritdoc />
        public abstract bool SetElementValue(T obj, ref IEnumerable<TValue> v, TValue elem, int index);

        /// <inheritdoc />
        public abstract bool CreateValue(T obj, out IEnumerable<TValue> v, IEnumerable<TValue> elems);
        #endregion
        #endregion
        #region IAdaptableType<T> implementation

        /// <inheritdoc />
        public override IType Adapt(T entity = default(T))
        {
            // The adapter binds this generic type to one owner entity so it can be used through
            // the non-generic IType interface.
            return new VectorTypeAdapter<T, TValue>(this, entity);
        }

        #endregion
        #region ITypeBase<T,IEnumerable<TValue>> implementation

        /// <inheritdoc />
        public override string GetName(T obj, string staticEnv, string dynEnv)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Vector(");
            // The count range decides the prefix. Examples: min 3, max 3 gives "Vector(3;E)"; min
            // 1, max 5 gives "Vector(1:5;E)"; min 0, max Int32.MaxValue gives "Vector(E)", where E
            // is the element type name.
            CountRange(obj, out int minCount, out int maxCount);
            bool firstArgumentAdded = false;
            if (minCount != maxCount)
            {
                // The unbounded range from 0 to Int32.MaxValue is left out of the name.
                if (minCount != 0 || maxCount != Int32.MaxValue)
                {
                    sb.Append(minCount);
                    sb.Append(":");
                    sb.Append(maxCount);
                    firstArgumentAdded = true;
                }
            }
            else
            {
                sb.Append(minCount);
                firstArgumentAdded = true;
            }
            // A vector that can hold no element gets no element type name, e.g. min 0, max 0 gives
            // "Vector(0)". Only the type at index 0 is named.
            if (maxCount > 0)
            {
                IType<T, TValue> elemType = GetElementType(0);
                if (elemType != null)
                {
                    // The ";" is written only when a count was written before it, so the name
                    // never starts with a separator.
                    if (firstArgumentAdded)
                    {
                        sb.Append(";");
                    }
                    sb.Append(elemType.GetName(obj, staticEnv, dynEnv));
                }
            }
            sb.Append(")");
            return sb.ToString();
        }

        /// <inheritdoc />
        public override bool IsSmaller(T obj, IEnumerable<TValue> v1, IEnumerable<TValue> v2)
        {
            // Vectors are never ordered, so no value is smaller than another.
            return false;
        }

        /// <inheritdoc />
        public override IEnumerable<IEnumerable<TValue>> Values(T obj)
        {
            return null;
        }

        /// <inheritdoc />
        public override string Unit(T obj)
        {
            return null;
        }

        /// <inheritdoc />
        public override IEqualityComparer<IEnumerable<TValue>> EqualityComparer(
            T obj)
        {
            // The method group binds to the two-argument GetElementType(v, index) overload, so a
            // subclass that overrides it can choose element types per value. The comparer keeps
            // obj for requesting each element comparer.
            return new VectorEqualityComparer(obj, GetElementType);
        }
        #endregion
        #region Other public methods

        /// <inheritdoc cref="IVectorType{T, TValue}.GetElementType"/>
        public virtual IType<T, TValue> GetElementType(IEnumerable<TValue> v, int index)
        {
            // By default the element type depends only on the index, not on the vector value.
            return GetElementType(index);
        }
        #endregion

        /// <summary>Helper class that implements <see cref="IEqualityComparer{T}"/> for
        /// <see cref="IVectorType{T,TValue}"/>.
        /// </summary>
        private sealed class VectorEqualityComparer : IEqualityComparer<IEnumerable<TValue>>
        {
            private readonly T obj;
            private readonly Functor<IEnumerable<TValue>, int, IType<T, TValue>> getElementType;

            internal VectorEqualityComparer(
                T obj, Functor<IEnumerable<TValue>, int, IType<T, TValue>> getElementType)
            {
                this.obj = obj;
                this.getElementType = getElementType;
            }

            /// <inheritdoc />
            public bool Equals(IEnumerable<TValue> v1, IEnumerable<TValue> v2)
            {
                if (ReferenceEquals(v1, v2))
                {
                    return true;
                }

                if (v1 == null || v2 == null)
                {
                    return false;
                }
                
                // Both enumerators advance together and are disposed by the using blocks even on
                // early return.
                using (var e1 = v1.GetEnumerator())
                using (var e2 = v2.GetEnumerator())
                {
                    int index = 0;
                    while (e1.MoveNext())
                    {
                        // The element type is taken from v1 at the current index; a missing type
                        // or comparer makes the vectors unequal, whatever the elements are.
                        var elementType = getElementType(v1, index);
                        var equalityComparer = elementType?.EqualityComparer(obj);
                        if (equalityComparer == null)
                        {
                            return false;
                        }
                        // v2 ended first, so it is shorter than v1 and the vectors differ.
                        if (!e2.MoveNext())
                        {
                            return false;
                        }

                        // Both vectors must have the same element type or equal comparers at the
                        // same index, so two values with different element types at one position
                        // never compare equal.
                        var elementType2 = getElementType(v2, index);
                        var equalityComparer2 = elementType2?.EqualityComparer(obj);
                        if (!Equals(elementType, elementType2) && !Equals(equalityComparer, equalityComparer2))
                        {
                            return false;
                        }
                        // Elements are compared with the comparer from v1's element type.
                        if (!equalityComparer.Equals(e1.Current, e2.Current))
                        {
                            return false;
                        }
                        ++index;
                    }

                    // v1 ended but v2 still has an element. For example, [1,2] against [1,2,3]
                    // matches both positions and then fails here.
                    if (e2.MoveNext())
                    {
                        return false;
                    }
                }

                // Both sequences ended together with all positions equal; two empty vectors are
                // equal.
                return true;
            }

            /// <inheritdoc />
            public int GetHashCode(IEnumerable<TValue> objArg)
            {
                // The hash is computed from the sequence without the element types or obj, so it
                // does not use the per-index comparers.
                return CompareEnumerables.CalculateHashCode(objArg, null);
            }
        }
    }
}
