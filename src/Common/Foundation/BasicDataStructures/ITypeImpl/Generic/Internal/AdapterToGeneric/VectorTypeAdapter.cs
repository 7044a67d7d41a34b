namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.AdapterToGeneric
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using torneTec.Common.Foundation.BasicDataStructureInterfaces;
    using GenericIType = torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType;

    /// <summary>
    /// Adapts a given type to be represented as vector type. This class expects the given type to be a VectorType. The generic-only accessor functions to the type can be used afterwards (see: <see cref="IVectorType"/>). In addition also generic accessor functions from an OtherType (<see cref="OtherTypeAdapter{T,TValue}"/>) are available.
    /// </summary>
    /// <typeparam name="T"> The type of the object, this type is adapting </typeparam>
    /// <typeparam name="TValue"> The type of the element value of this type </typeparam>
    internal sealed class VectorTypeAdapter<T, TValue>:
        // Normally: OtherTypeAdapter<T, IEnumerable<TValue>>, IVectorType<T, IEnumerable<TValue>, TValue>
        // But this is not generically usable. Therefore, we do not specialize for the TValue
        OtherTypeAdapter<T, IEnumerable<TValue>>,
        GenericIType.IVectorType<T, TValue>
    {
        internal VectorTypeAdapter(IType adaptee)
            : base(adaptee)
        {
        }

        public void CountRange(T obj, out Int32 minCount, out Int32 maxCount)
        {
            // The count range belongs to the type and is the same for every obj.
            this.adaptee.VectorTypeCountRange(out minCount, out maxCount);
        }

        public GenericIType.IType<T, TValue> GetElementType(Int32 index)
        {
            // This overload asks for the element type at a position without a value. The other
            // overload passes the value, for types whose element type depends on what the vector
            // holds.
            return this.adaptee.VectorTypeGetElementType(index).ToGeneric<T, TValue>();
        }

        public GenericIType.IType<T, TValue> GetElementType(IEnumerable<TValue> v, Int32 index)
        {
            // Boxing into Object is only needed to match the non-generic adaptee signature; the
            // same reference is passed on.
            Object objV = v;
            return this.adaptee.VectorTypeGetElementType(objV, index).ToGeneric<T, TValue>();
        }

        public Boolean SetElementValue(T obj, ref IEnumerable<TValue> v, TValue elem, Int32 index)
        {
            Object objV = v;
            // The adaptee may replace the value through ref, for example by returning a new vector
            // instead of changing it in place.
            Boolean b = this.adaptee.VectorTypeSetElementValue(ref objV, elem, index);
            // v is reassigned only on success, so a failed set leaves the caller's vector
            // untouched.
            if (b)
            {
                v = (System.Collections.Generic.IEnumerable<TValue>)objV;
            }
            return b;
        }

        public Boolean CreateValue(T obj, out IEnumerable<TValue> v, IEnumerable<TValue> elems)
        {
            Object objRetValue = null;
            Boolean success = adaptee.VectorTypeCreateValue(out objRetValue, elems.Cast<Object>());
            // Unlike SetTypeAdapter.Create, which leaves v unchanged on failure, this out
            // parameter is always assigned and is null on failure.
            v = success ? (IEnumerable<TValue>)objRetValue : null;
            return success;
        }

    } // class end
}
