/*
 * Wraps a non-generic IType so it can be used as the generic OtherTypeBase<T, TValue>, ignoring
 * the per-entity argument T that every generic member receives. Each member forwards to the
 * wrapped type. Values that come back typed as object are checked with ITypeHelper.IsValue<TValue>
 * before being cast, and sequences are converted lazily with Cast<TValue>. Change notification
 * goes through ChangedWrapper: the constructor hands it the functors that attach and detach a
 * handler on the wrapped type's Changed event, and that handler re-raises each change as this
 * adapter's own event. Equality and hashing depend solely on the wrapped instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.Helper;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.AdapterToGeneric
{
    class OtherTypeAdapter<T, TValue> : OtherTypeBase<T, TValue>
    {
        /// <summary>
        /// The wrapped non-generic type. Every member delegates to it, and it is the only input to
        /// Equals and GetHashCode.
        /// </summary>
        protected readonly IType adaptee;

        internal OtherTypeAdapter(IType adaptee)
        {
            this.adaptee = adaptee;

            // The adaptee's Changed event is not subscribed here. Subscribing and unsubscribing
            // happen only when ChangedWrapper invokes these functors, and without them the
            // adaptee's changes would never reach listeners of this adapter.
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

        void AdapteeOnChanged(object sender, ITypeChangedEventArgs e)
        {
            // The adaptee's event arguments are dropped, so listeners receive this adapter as
            // sender and null as arguments.
            RaiseEvent(this, null);
        }

        /// <summary>
        /// The entity argument is ignored because the wrapped type does not vary by entity, so the
        /// same adaptee is returned for every input, including default(T).
        /// </summary>
        public override IType Adapt(T entity = default(T))
        {
            return adaptee;
        }

        public override IEnumerable<IType> SuperTypes(T obj)
        {
            return adaptee.SuperTypes;
        }

        public override IEqualityComparer<TValue> EqualityComparer(T obj)
        {
            // A new wrapper is created on each call, bridging the adaptee's object-based comparer
            // to TValue.
            return new EqualityComparerAdapterObject<TValue>(adaptee.EqualityComparer);
        }

        public override IReadSet<string> DefaultValueViewPointSet(T obj)
        {
            return adaptee.DefaultValueViewPointSet;
        }

        public override bool FromArbitraryValue(T obj, ref object v, string staticEnv, string dynEnv)
        {
            return adaptee.FromArbitraryValue(ref v, staticEnv, dynEnv);
        }

        /// <summary>
        /// Succeeds only if the adaptee succeeds and its result passes IsValue&lt;TValue&gt;. If
        /// the adaptee succeeds with a value of another type, this still returns false, with v set
        /// to default(TValue).
        /// </summary>
        public override bool FromValueContainer(T obj, object container, out TValue v)
        {
            object o;
            if (adaptee.FromValueContainer(container, out o) && ITypeHelper.IsValue<TValue>(o))
            {
                v = (TValue)o;
                return true;
            }
            v = default(TValue);
            return false;
        }

        public override string GetName(T obj, string staticEnv, string dynEnv)
        {
            return adaptee.GetName(staticEnv, dynEnv);
        }

        public override Regex GetStringRepresentationRegex(T obj, string staticEnv, string dynEnv)
        {
            return adaptee.GetStringRepresentationRegex(staticEnv, dynEnv);
        }

        public override bool HasInRangeNumberOfValues(T obj, long min, long max)
        {
            return adaptee.HasInRangeNumberOfValues(min, max);
        }

        public override int NumberOfValues(T obj)
        {
            return adaptee.NumberOfValues;
        }

        public override double RateFromValueContainer(T obj, object container)
        {
            return adaptee.RateFromValueContainer(container);
        }

        public override double RateIsValue(T obj, TValue v)
        {
            // v is boxed to object when passed, so the adaptee does the rating and no TValue check
            // happens here.
            return adaptee.RateIsValue(v);
        }

        public override Bool3 SupportsStringToValue(T obj)
        {
            return adaptee.SupportsStringToValue();
        }

        public override bool TryGetDefaultValue(T obj, string viewName, out TValue defaultValue)
        {
            object o;
            // Same rule as FromValueContainer: the adaptee's default must also be a TValue, or
            // false is returned with default(TValue).
            if (adaptee.TryGetDefaultValue(viewName, out o) && ITypeHelper.IsValue<TValue>(o))
            {
                defaultValue = (TValue)o;
                return true;
            }
            defaultValue = default(TValue);
            return false;
        }

        public override bool TryStringToValue(T obj, string s, out TValue v, string staticEnv, string dynEnv)
        {
            object o;
            // A string the adaptee parses into a non-TValue object is treated as a failed
            // conversion.
            if (adaptee.TryStringToValue(s, out o, staticEnv, dynEnv) && ITypeHelper.IsValue<TValue>(o))
            {
                v = (TValue)o;
                return true;
            }
            v = default(TValue);
            return false;
        }

        public override IEnumerable<Type> Types(T obj)
        {
            return adaptee.Types;
        }

        public override string Unit(T obj)
        {
            return adaptee.Unit;
        }

        public override IEnumerable<TValue> Values(T obj)
        {
            var val = adaptee.Values;
            // A null sequence from the adaptee stays null. Otherwise elements are cast lazily
            // during enumeration, so an element that is not a TValue throws InvalidCastException
            // only when it is reached.
            return val?.Cast<TValue>();
        }

        public override string ValueToString(T obj, TValue o, string staticEnv, string dynEnv)
        {
            return adaptee.ValueToString(o, staticEnv, dynEnv);
        }

        public override bool IsSmaller(T obj, TValue v1, TValue v2)
        {
            return adaptee.IsSmaller(v1,v2);
        }

        public override IEnumerable<TValue> NextBiggerValues(T obj, TValue v)
        {
            var val = adaptee.NextBiggerValues(v);
            return val?.Cast<TValue>();
        }

        public override IEnumerable<TValue> NextSmallerValues(T obj, TValue v)
        {
            var val = adaptee.NextSmallerValues(v);
            return val?.Cast<TValue>();
        }

        public override IEnumerable<TValue> MaximalValues(T obj)
        {
            var val = adaptee.MaximalValues;
            return val?.Cast<TValue>();
        }

        public override IEnumerable<TValue> MinimalValues(T obj)
        {
            var val = adaptee.MinimalValues;
            return val?.Cast<TValue>();
        }

        /// <summary>
        /// Two adapters are equal when their wrapped types are equal by object.Equals, which
        /// matches GetHashCode using the adaptee's hash.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as OtherTypeAdapter<T, TValue>;
            if (other == null)
                return false;
            return Equals(this.adaptee, other.adaptee);
        }

        public override int GetHashCode()
        {
            return adaptee.GetHashCode();
        }
    }
}
