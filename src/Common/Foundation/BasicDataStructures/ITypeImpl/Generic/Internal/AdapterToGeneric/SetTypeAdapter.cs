namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.AdapterToGeneric
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using torneTec.Common.Foundation.BasicDataStructureInterfaces;
    using GenericIType = torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType;

    /// <summary>
    /// Adapts a given type to be represented as set type. This class expects the given type to be a SetType. The generic-only accessor functions to the type can be used afterwards (see: <see cref="ISetType"/>). In addition also generic accessor functions from an OtherType (<see cref="OtherTypeAdapter{T,TValue}"/>) are available.
    /// </summary>
    /// <typeparam name="T"> The type of the object, this type is adapting </typeparam>
    /// <typeparam name="TValue"> The type of the element value of this type </typeparam>
    internal sealed class SetTypeAdapter<T, TValue>:
        // Normally: OtherTypeAdapter<T, IEnumerable<TValue>>, ISetType<T, IEnumerable<TValue>, TValue>
        // But this is not generically usable. Therefore, we do not specialize for the TValue
        OtherTypeAdapter<T, IEnumerable<TValue>>,
        GenericIType.ISetType<T, TValue>
    {
        internal SetTypeAdapter(IType adaptee)
            : base(adaptee)
        {
        }

        public GenericIType.IType<T, TValue> ElementType
        {
            // The element type is adapted again for each get, so callers receive a new generic
            // wrapper each time rather than a cached instance.
            get { return this.adaptee.SetTypeElementType.ToGeneric<T, TValue>(); }
        }


        public Boolean IsOrderDependent(T obj)
        {
            // This is a flag of the type, not of the value; obj is not consulted.
            return this.adaptee.SetTypeIsOrderDependent;
        }

        public Boolean SupportsMultipleOccurrences(T obj)
        {
            return this.adaptee.SetTypeSupportsMultipleOccurrences;
        }

        public IEnumerable<TValue> AddElements(T obj, IEnumerable<TValue> v, IEnumerable<TValue> elems)
        {
            // The elements are copied into a list before the adaptee sees them, so a lazy sequence
            // is enumerated exactly once, at this call. The result is cast back and throws if the
            // adaptee returns a non-enumerable value.
            return (IEnumerable<TValue>)this.adaptee.SetTypeAddElements(v, elems.ToList());
        }

        public IEnumerable<TValue> RemoveElements(T obj, IEnumerable<TValue> v, IEnumerable<TValue> elems)
        {
            return (IEnumerable<TValue>)this.adaptee.SetTypeRemoveElements(v, elems.ToList());
        }

        public IEnumerable<TValue> AddRemoveElements(T obj, IEnumerable<TValue> v, IEnumerable<TValue> addElems, IEnumerable<TValue> removeElems)
        {
            // Both sequences are materialized before the call, addElems first and then
            // removeElems. This means each is enumerated once even if the adaptee reads it several
            // times.
            return (IEnumerable<TValue>)this.adaptee.SetTypeAddRemoveElements(v, addElems.ToList(), removeElems.ToList());
        }

        public Boolean Create(T obj, ref IEnumerable<TValue> v, IEnumerable<TValue> elems)
        {
            // The adaptee writes the new value into this local through ref, which lets v keep its
            // typed signature.
            Object retVal = null;
            Boolean success = adaptee.SetTypeCreate(ref retVal, elems.ToList());
            // On failure v is left exactly as the caller passed it, so any previous value
            // survives.
            if (success)
            {
                v = (IEnumerable<TValue>)retVal;
            }
            return success;
        }

    } // class end
}
