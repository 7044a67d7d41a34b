/*
 * Presents a generic IType<T, TValue>, bound to one fixed entity, as a non-generic TypeBase. The
 * base OtherTypeAdapter stores the adaptee and the entity and passes the entity as the first
 * argument of every generic call. It casts incoming object values to TValue and boxes or
 * Cast<object>s outgoing ones. It also forwards the adaptee's Changed event through
 * ChangedWrapper. RangeTypeAdapter, SetTypeAdapter and VectorTypeAdapter add TypeBase's range, set
 * and vector members by the same forwarding, with set and vector values carried as
 * IEnumerable<TValue>. Where an element type is returned, the generic element type is cast to
 * IAdaptableType<T> and adapted to the same entity, so nested types stay bound to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.Helper;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.AdapterToNonGeneric
{
    /// <summary>
    /// The TAdaptee constraint lets subclasses call range, set or vector members on adaptee without
    /// casting it.
    /// </summary>
    class OtherTypeAdapter<T, TValue, TAdaptee> : TypeBase where TAdaptee : IType<T, TValue>
    {
        protected readonly TAdaptee adaptee;
        /// <summary>
        /// The entity that every forwarded call is made for. It may be default(T), which
        /// GetHashCode maps to a contribution of 0.
        /// </summary>
        protected readonly T entity;

        internal OtherTypeAdapter(TAdaptee adaptee, T entity)
        {
            this.adaptee = adaptee;
            this.entity = entity;

            // The adaptee's Changed event is attached and detached only through these functors
            // held by ChangedWrapper, not in the constructor.
            ChangedWrapper.ConnectFunctor = Connect;
            ChangedWrapper.UnConnectFunctor = Unconnect;
        }

        void Connect(object o)
        {
            adaptee.Changed += AdapteeOnChanged;
        }

        void Unconnect(object o)
        {
            adaptee.Changed -= AdapteeOnChanged;
        }

        void AdapteeOnChanged(object sender, TypeChangedEventArgs<T> e)
        {
            // The generic event arguments, including the entity they carry, are dropped, and the
            // change is raised with null arguments.
            RaiseEvent(null);
        }

        internal TAdaptee Adaptee
        {
            get { return adaptee; }
        }

        public override IEnumerable<IType> SuperTypes
        {
            get { return adaptee.SuperTypes(entity); }
        }

        /// <summary>
        /// Unlike IsValue, this and the following value-taking members cast their object arguments
        /// straight to TValue, so a value of another type throws InvalidCastException instead of
        /// being rejected.
        /// </summary>
        public override bool IsSmaller(object v1, object v2)
        {
            return adaptee.IsSmaller(entity, (TValue)v1, (TValue)v2);
        }

        public override IEnumerable<object> NextBiggerValues(object v)
        {
            return adaptee.NextBiggerValues(entity, (TValue)v).Cast<object>();
        }

        public override IEnumerable<object> NextSmallerValues(object v)
        {
            return adaptee.NextSmallerValues(entity, (TValue)v).Cast<object>();
        }

        public override string GetName(string staticEnv, string dynEnv)
        {
            return adaptee.GetName(this.entity, staticEnv, dynEnv);
        }

        /// <summary>
        /// A value counts only if it passes the TValue check and the adaptee rates it above 0.0. A
        /// rating of exactly 0.0 gives false, and a value of the wrong type never reaches the
        /// adaptee.
        /// </summary>
        public override bool IsValue(object v)
        {
            return ITypeHelper.IsValue<TValue>(v) && adaptee.RateIsValue(entity, (TValue)v) > 0.0;
        }

        public override double RateIsValue(object v)
        {
            // Returns 0.0 for a value of another type without calling the adaptee, so the cast
            // that follows the check cannot fail.
            return ITypeHelper.IsValue<TValue>(v) ? adaptee.RateIsValue(entity, (TValue)v) : 0.0;
        }

        public override bool FromArbitraryValue(ref object v, string staticEnv, string dynEnv)
        {
            return adaptee.FromArbitraryValue(entity, ref v, staticEnv, dynEnv);
        }

        public override bool FromValueContainer(object container, out object v)
        {
            TValue val;
            var res = adaptee.FromValueContainer(entity, container, out val);
            // On failure the out value is default(TValue) boxed. For a value type such as int that
            // is a boxed 0, not null.
            v = res ? val : default(TValue);
            return res;
        }

        public override double RateFromValueContainer(object container)
        {
            return adaptee.RateFromValueContainer(entity, container);
        }

        public override Bool3 SupportsStringToValue()
        {
            return adaptee.SupportsStringToValue(entity);
        }

        public override bool HasInRangeNumberOfValues(long min, long max)
        {
            return adaptee.HasInRangeNumberOfValues(entity, min, max);
        }

        public override Regex GetStringRepresentationRegex(string staticEnv, string dynEnv)
        {
            return adaptee.GetStringRepresentationRegex(entity, staticEnv, dynEnv);
        }

        public override bool TryStringToValue(string s, out object v)
        {
            // The short overload passes null for both environment strings.
            return this.TryStringToValue(s, out v, null, null);
        }

        public override bool TryStringToValue(string s, out object v, string staticEnv, string dynEnv)
        {
            TValue val;
            var res = adaptee.TryStringToValue(entity, s, out val, staticEnv, dynEnv);
            v = res ? val : default(TValue);
            return res;
        }

        public override string ValueToString(object o)
        {
            // Delegates with null environments. The three-argument overload casts o to TValue, so
            // a foreign value throws there.
            return this.ValueToString(o, null, null);
        }

        public override string ValueToString(object o, string staticEnv, string dynEnv)
        {
            return adaptee.ValueToString(entity, (TValue)o, staticEnv, dynEnv);
        }

        public override bool TryGetDefaultValue(string viewName, out object defaultValue)
        {
            TValue val;
            var res = adaptee.TryGetDefaultValue(entity, viewName, out val);
            defaultValue = res ? val : default(TValue);
            return res;
        }

        public override IEnumerable<object> MaximalValues
        {
            get { return adaptee.MaximalValues(entity).Cast<object>(); }
        }

        public override IEnumerable<object> MinimalValues
        {
            get { return adaptee.MinimalValues(entity).Cast<object>(); }
        }

        public override IEnumerable<Type> Types
        {
            get { return adaptee.Types(entity); }
        }

        public override IEnumerable<object> Values
        {
            get
            {
                var val = adaptee.Values(entity);
                return val?.Cast<object>();
            }
        }

        public override IEqualityComparer<object> EqualityComparer
        {
            get
            {
                // A new wrapper is made on each access, exposing the adaptee's TValue comparer for
                // this entity as IEqualityComparer<object>.
                return new EqualityComparerAdapter<TValue>(adaptee.EqualityComparer(entity));
            }
        }

        public override int NumberOfValues
        {
            get { return adaptee.NumberOfValues(entity); }
        }

        public override string Unit
        {
            get { return adaptee.Unit(entity); }
        }

        public override IReadSet<string> DefaultValueViewPointSet
        {
            get { return adaptee.DefaultValueViewPointSet(entity); }
        }

        public override bool Equals(object obj)
        {
            var other = obj as OtherTypeAdapter<T, TValue, TAdaptee>;
            if (other == null)
                return false;
            // Adapters are equal only when both the adaptee and the bound entity are equal. The
            // same generic type bound to two different entities gives two distinct non-generic
            // types.
            return Equals(this.adaptee, other.adaptee) && Equals(this.entity, other.entity);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = this.adaptee.GetHashCode();
                // The adaptee hash is combined with the entity hash by multiplying by 11 and
                // adding. For example, adaptee hash 5 and entity hash 3 give 58. unchecked lets
                // the product wrap on overflow instead of throwing, and a default entity
                // contributes 0 without its GetHashCode being called.
                hashCode = (hashCode * 11) + (Equals(this.entity, default(T)) ? 0 : this.entity.GetHashCode());
                return hashCode;
            }
        }
    }

    /// <summary>
    /// Reports IsRangeType as true and forwards the four bound members for the bound entity, boxing
    /// the bounds as object.
    /// </summary>
    sealed class RangeTypeAdapter<T, TValue> : OtherTypeAdapter<T, TValue, IRangeType<T, TValue>>
    {
        internal RangeTypeAdapter(IRangeType<T, TValue> adaptee, T entity) : base(adaptee, entity)
        { }

        public override bool IsRangeType
        {
            get { return true; }
        }

        public override object RangeTypeLowerBound
        {
            get { return this.adaptee.LowerBound(this.entity); }
        }

        public override bool RangeTypeUpperBoundIncluded
        {
            get { return this.adaptee.UpperBoundIncluded(this.entity); }
        }

        public override object RangeTypeUpperBound
        {
            get { return this.adaptee.UpperBound(this.entity); }
        }

        public override bool RangeTypeLowerBoundIncluded
        {
            get { return this.adaptee.LowerBoundIncluded(this.entity); }
        }
    }

    /// <summary>
    /// The base TValue here is the set value IEnumerable&lt;TValue&gt;, while ISetType's TValue is
    /// the element type. That makes every set value cast below a cast to a sequence of elements.
    /// </summary>
    sealed class SetTypeAdapter<T, TValue> : OtherTypeAdapter<T, IEnumerable<TValue>, ISetType<T, TValue>>
    {
        internal SetTypeAdapter(ISetType<T, TValue> adaptee, T entity) : base(adaptee, entity)
        {
        }

        public override bool IsSetType
        {
            get { return true; }
        }

        public override bool SetTypeElementIsInSet(object v, object elem)
        {
            // Membership uses LINQ Contains on the value, not the adaptee's EqualityComparer. That
            // means the sequence's own ICollection<TValue>.Contains if it has one, otherwise
            // EqualityComparer<TValue>.Default.
            return ((IEnumerable<TValue>)v).Contains((TValue)elem);
        }

        public override object SetTypeAddElements(object v, System.Collections.IList elems)
        {
            // The IList elements are cast lazily to TValue, and the returned set value is whatever
            // the adaptee's AddElements produces.
            return this.adaptee.AddElements(this.entity, (IEnumerable<TValue>)v, elems.Cast<TValue>());
        }

        public override object SetTypeRemoveElements(object v, System.Collections.IList elems)
        {
            return this.adaptee.RemoveElements(this.entity, (IEnumerable<TValue>)v, elems.Cast<TValue>());
        }

        public override object SetTypeAddRemoveElements(object v, System.Collections.IList addElems, System.Collections.IList removeElems)
        {
            return this.adaptee.AddRemoveElements(this.entity, (IEnumerable<TValue>)v, addElems.Cast<TValue>(), removeElems.Cast<TValue>());
        }

        public override bool SetTypeCreate(ref object v, System.Collections.IList elems)
        {
            // Uses as rather than a cast, so a v that is not an IEnumerable<TValue> reaches Create
            // as null instead of throwing.
            var vTmp = v as IEnumerable<TValue>;
            var res = this.adaptee.Create(this.entity, ref vTmp, elems.Cast<TValue>());
            if (res)
            {
                // v is overwritten only when Create succeeds, so on failure the caller keeps its
                // original value.
                v = vTmp;
            }
            return res;
        }

        public override IEnumerable<object> SetTypeElements(object v)
        {
            return ((IEnumerable<TValue>)v).Cast<object>();
        }

        public override bool SetTypeIsOrderDependent
        {
            get { return this.adaptee.IsOrderDependent(this.entity); }
        }

        public override bool SetTypeSupportsMultipleOccurrences
        {
            get { return this.adaptee.SupportsMultipleOccurrences(this.entity); }
        }

        public override IType SetTypeElementType
        {
            // The element type is adapted to the same entity. The cast throws InvalidCastException
            // if the adaptee's element type does not implement IAdaptableType<T>.
            get { return ((IAdaptableType<T>)this.adaptee.ElementType).Adapt(this.entity); }
        }
    }

    /// <summary>
    /// Reports IsVectorType as true and forwards count range, per-index element types and element
    /// updates for the bound entity. Vector values are read as IEnumerable&lt;TValue&gt;.
    /// </summary>
    sealed class VectorTypeAdapter<T, TValue> : OtherTypeAdapter<T, IEnumerable<TValue>, IVectorType<T, TValue>>
    {
        internal VectorTypeAdapter(IVectorType<T, TValue> adaptee, T entity) : base(adaptee, entity)
        {
        }

        public override bool IsVectorType
        {
            get { return true; }
        }

        public override void VectorTypeCountRange(out int minCount, out int maxCount)
        {
            this.adaptee.CountRange(this.entity, out minCount, out maxCount);
        }

        public override IType VectorTypeGetElementType(int index)
        {
            return ((IAdaptableType<T>)this.adaptee.GetElementType(index)).Adapt(this.entity);
        }

        public override IType VectorTypeGetElementType(object v, int index)    
        {
            return ((IAdaptableType<T>)this.adaptee.GetElementType((IEnumerable<TValue>)v, index)).Adapt(this.entity);
        }

        public override int VectorTypeGetCount(object v)
        {
            // Count and ElementAt come from LINQ, so a sequence without indexing is enumerated
            // from the start. ElementAt throws ArgumentOutOfRangeException for an index outside 0
            // to count-1.
            return ((IEnumerable<TValue>)v).Count();
        }

        public override object VectorTypeGetElementValue(object v, int index)
        {
            return ((IEnumerable<TValue>)v).ElementAt(index);
        }

        public override IEnumerable<object> VectorTypeGetElementValues(object v)
        {
            return ((IEnumerable<TValue>)v).Cast<object>();
        }

        public override bool VectorTypeSetElementValue(ref object v, object elem, int index)
        {
            // Unlike SetTypeCreate, v is cast directly, so a value of another type throws. v is
            // replaced only when SetElementValue succeeds.
            var vTmp = (IEnumerable<TValue>)v;
            var res = this.adaptee.SetElementValue(this.entity, ref vTmp, (TValue)elem, index);
            if (res)
            {
                v = vTmp;
            }
            return res;
        }

        public override bool VectorTypeCreateValue(out object v, IEnumerable<object> elems)
        {
            IEnumerable<TValue> vIn;
            var res = this.adaptee.CreateValue(this.entity, out vIn, elems.Cast<TValue>());
            // On failure v is set to null; the value here is a sequence, so default(TValue) would
            // also be null.
            v = res ? vIn : null;
            return res;
        }


    }
}
