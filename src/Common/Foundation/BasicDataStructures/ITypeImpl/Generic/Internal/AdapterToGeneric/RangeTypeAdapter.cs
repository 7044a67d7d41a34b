namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.AdapterToGeneric
{
    using System;
    using torneTec.Common.Foundation.BasicDataStructureInterfaces;
    using GenericIType = torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType;

    /// <summary>
    /// Adapts a given type to be represented as range type. This class expects the given type to be a RangeType. The generic-only accessor functions to the type can be used afterwards (see: <see cref="IRangeType"/>).
    /// </summary>
    /// <typeparam name="T"> The type of the object, this type is adapting </typeparam>
    /// <typeparam name="TValue"> The type of the element value of this type </typeparam>
    internal sealed class RangeTypeAdapter<T, TValue>:
        OtherTypeAdapter<T, TValue>,
        GenericIType.IRangeType<T, TValue>
    {
        internal RangeTypeAdapter(IType adaptee)
          : base(adaptee)
        {
        }

        public TValue LowerBound(T obj)
        {
            // The obj argument is ignored: the bound comes from the adaptee's description, so
            // every object of this type has the same lower bound. The cast throws
            // InvalidCastException if the stored bound is not a TValue.
            return (TValue)this.adaptee.RangeTypeLowerBound;
        }

        public Boolean LowerBoundIncluded(T obj)
        {
            // Tells whether the lower bound itself belongs to the range. This is also answered
            // from the adaptee alone, not from obj.
            return this.adaptee.RangeTypeLowerBoundIncluded;
        }

        public TValue UpperBound(T obj)
        {
            // The upper bound also comes from the adaptee, with the same cast rule as the lower
            // bound.
            return (TValue)this.adaptee.RangeTypeUpperBound;
        }

        public Boolean UpperBoundIncluded(T obj)
        {
            return this.adaptee.RangeTypeUpperBoundIncluded;
        }


    } // class end
}
