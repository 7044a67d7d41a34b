/*
 * Adds the range-type members to the transforming decorator: each bound, and whether it is
 * included, is read from the target range type for the transformed object. Adapt produces a
 * non-generic view that stays tied to this decorator and a fixed entity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.TransformatorDecorator
{
    internal sealed class RangeTypeTransformatorDecorator<T, TTarget, TValue> : OtherTypeTransformatorDecorator<T, TTarget, TValue, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IRangeType<TTarget, TValue>>, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IRangeType<T, TValue>, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IType<T, TValue>, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IAdaptableType<T>, torneTec.Common.Foundation.BasicDataStructureInterfaces.IGenericEventSource<object, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.TypeChangedEventArgs<T>>
    {
        public RangeTypeTransformatorDecorator(torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IRangeType<TTarget, TValue> target, torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<T, TTarget> transformation)
            : base(target, transformation)
        {
        }

        /// <summary>
        /// The adapter wraps this decorator, not the target, so its answers still go through the
        /// transformation. The entity given here is the one the adapter uses.
        /// </summary>
        public override torneTec.Common.Foundation.BasicDataStructureInterfaces.IType Adapt(T entity = default(T))
        {
            return new torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.AdapterToNonGeneric.RangeTypeAdapter<T, TValue>(this, entity);
        }

        /// <summary>
        /// The bounds are computed freshly for each object, so two objects that map to different
        /// targets can have different ranges.
        /// </summary>
        public TValue LowerBound(T obj)
        {
            return this.target.LowerBound(this.transformation(obj));
        }

        public bool LowerBoundIncluded(T obj)
        {
            return this.target.LowerBoundIncluded(this.transformation(obj));
        }

        public TValue UpperBound(T obj)
        {
            return this.target.UpperBound(this.transformation(obj));
        }

        public bool UpperBoundIncluded(T obj)
        {
            return this.target.UpperBoundIncluded(this.transformation(obj));
        }
    }
}
