/*
 * Adds the set-type members to the transforming decorator. Every set operation passes the
 * transformed object to the target set type, and the collections v and elems go through unchanged.
 * ElementType applies the same transformation to the target's element type, so element-level
 * queries map objects the same way as set-level queries. Adapt produces a non-generic set view
 * over this decorator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.TransformatorDecorator
{
    internal sealed class SetTypeTransformatorDecorator<T, TTarget, TValue> : OtherTypeTransformatorDecorator<T, TTarget, System.Collections.Generic.IEnumerable<TValue>, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.ISetType<TTarget, TValue>>, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.ISetType<T, TValue>, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IType<T, System.Collections.Generic.IEnumerable<TValue>>, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IAdaptableType<T>, torneTec.Common.Foundation.BasicDataStructureInterfaces.IGenericEventSource<object, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.TypeChangedEventArgs<T>>
    {
        internal SetTypeTransformatorDecorator(torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.ISetType<TTarget, TValue> target, torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<T, TTarget> transformation) : base(target, transformation)
        {
        }

        /// <summary>
        /// The adapter wraps this decorator, so queries made through the adapter still apply the
        /// transformation.
        /// </summary>
        public override torneTec.Common.Foundation.BasicDataStructureInterfaces.IType Adapt(T entity = default(T))
        {
            return new torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.AdapterToNonGeneric.SetTypeAdapter<T, TValue>(this, entity);
        }

        /// <summary>
        /// Built on every read from the target's current element type, so a later change to the
        /// target's ElementType is reflected.
        /// </summary>
        public torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IType<T, TValue> ElementType
        {
            get
            {
                return ValueTypeHelperFoundation.Transform<T, TTarget, TValue>(this.target.ElementType, this.transformation);
            }
        }

        public bool IsOrderDependent(T obj)
        {
            return this.target.IsOrderDependent(this.transformation(obj));
        }

        public bool SupportsMultipleOccurrences(T obj)
        {
            return this.target.SupportsMultipleOccurrences(this.transformation(obj));
        }

        /// <summary>
        /// The result is whatever the target returns; this decorator does not copy or check it.
        /// </summary>
        public System.Collections.Generic.IEnumerable<TValue> AddElements(T obj, System.Collections.Generic.IEnumerable<TValue> v, System.Collections.Generic.IEnumerable<TValue> elems)
        {
            return this.target.AddElements(this.transformation(obj), v, elems);
        }

        public System.Collections.Generic.IEnumerable<TValue> RemoveElements(T obj, System.Collections.Generic.IEnumerable<TValue> v, System.Collections.Generic.IEnumerable<TValue> elems)
        {
            return this.target.RemoveElements(this.transformation(obj), v, elems);
        }

        public System.Collections.Generic.IEnumerable<TValue> AddRemoveElements(T obj, System.Collections.Generic.IEnumerable<TValue> v, System.Collections.Generic.IEnumerable<TValue> addElems, System.Collections.Generic.IEnumerable<TValue> removeElems)
        {
            return this.target.AddRemoveElements(this.transformation(obj), v, addElems, removeElems);
        }

        /// <summary>
        /// v is passed by reference, so the collection the target creates is handed straight back
        /// to the caller.
        /// </summary>
        public bool Create(T obj, ref System.Collections.Generic.IEnumerable<TValue> v, System.Collections.Generic.IEnumerable<TValue> elems)
        {
            return this.target.Create(this.transformation(obj), ref v, elems);
        }
    }
}
