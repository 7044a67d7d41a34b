/*
 * Gives a generic type whose behaviour is chosen per entity. On each call, the IProperty's
 * GetterFunction is applied to the given entity to obtain a non-generic IType, and the call is
 * forwarded to it. When the getter yields null, each member returns a fixed fallback: false for
 * boolean tests, 0.0 for ratings, -1 for NumberOfValues, Bool3.Unknown for string support,
 * String.Empty for names and ValueToString, and null for sequences, regex and unit. Change
 * notification listens to the property's Changed event through ChangedWrapper functors. Adapt
 * returns the dispatched IType itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType;
using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl;
using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.AdapterToNonGeneric;
using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.Helper;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.Advanced
{
    sealed class OtherTypeDispatcher<T, TValue> : OtherTypeBase<T, TValue>
    {
        /// <summary>
        /// Maps each entity to its IType. GetterFunction is applied again in every member call, so
        /// results follow the property's current value for that entity.
        /// </summary>
        readonly IProperty<T, IType> iTypeDispatcher;
          
        internal OtherTypeDispatcher(IProperty<T, IType> iTypeDispatcher) 
        {
            this.iTypeDispatcher = iTypeDispatcher;

            ChangedWrapper.ConnectFunctor = Connect;
            ChangedWrapper.UnConnectFunctor = Unconnect;
        }
    
        void Connect(object o)
        {
            iTypeDispatcher.Changed += TypeDispatcherOnChanged;
        }

        void Unconnect(object o)
        {
            iTypeDispatcher.Changed -= TypeDispatcherOnChanged;
        } 

        /// <summary>
        /// Only the property's own event is observed, for example when a different IType is
        /// assigned for some entity. Its arguments are dropped and the change is raised with null
        /// arguments.
        /// </summary>
        void TypeDispatcherOnChanged(object sender, PropertyChangedEventArgs<T, IType> e)
        {
            RaiseEvent(this, null);
        } 

        public override IEnumerable<IType> SuperTypes(T obj)
        {
            return iTypeDispatcher.GetterFunction.Apply(obj)?.SuperTypes;
        }

        public override IReadSet<string> DefaultValueViewPointSet(T obj)
        {
            return iTypeDispatcher.GetterFunction.Apply(obj)?.DefaultValueViewPointSet;
        }

        public override bool FromArbitraryValue(T obj, ref object v, string staticEnv, string dynEnv)
        {
            // The null-conditional call yields null when no type is found for obj, and ?? turns
            // that into false.
            return iTypeDispatcher.GetterFunction.Apply(obj)?.FromArbitraryValue(ref v, staticEnv, dynEnv) ?? false;
        }

        public override bool FromValueContainer(T obj, object container, out TValue v)
        {
            // o starts as null so it is definitely assigned even when the getter yields null and
            // FromValueContainer is never called.
            object o = null;
            var res = iTypeDispatcher.GetterFunction.Apply(obj)?.FromValueContainer(container, out o) ?? false;
            // The result is cast straight to TValue without an IsValue check, so a dispatched
            // value of another type throws InvalidCastException.
            v = res ? (TValue) o : default(TValue);
            return res;
        }

        public override string GetName(T obj, string staticEnv, string dynEnv)
        {
            // String.Empty, not null, is returned when no type exists for obj.
            return iTypeDispatcher.GetterFunction.Apply(obj)?.GetName(staticEnv, dynEnv) ?? String.Empty;
        }

        public override System.Text.RegularExpressions.Regex GetStringRepresentationRegex(T obj, string staticEnv, string dynEnv)
        {
            return iTypeDispatcher.GetterFunction.Apply(obj)?.GetStringRepresentationRegex(staticEnv, dynEnv);
        }

        public override bool HasInRangeNumberOfValues(T obj, long min, long max)
        {
            return iTypeDispatcher.GetterFunction.Apply(obj)?.HasInRangeNumberOfValues(min, max) ?? false;
        }

        public override int NumberOfValues(T obj)
        {
            // Returns -1 when the getter yields null, which keeps that case apart from a real
            // count of zero.
            return iTypeDispatcher.GetterFunction.Apply(obj)?.NumberOfValues ?? -1;
        }

        public override double RateFromValueContainer(T obj, object container)
        {
            return iTypeDispatcher.GetterFunction.Apply(obj)?.RateFromValueContainer(container) ?? 0.0;
        }

        public override double RateIsValue(T obj, TValue v)
        {
            return iTypeDispatcher.GetterFunction.Apply(obj)?.RateIsValue(v) ?? 0.0;
        }

        public override Bool3 SupportsStringToValue(T obj)
        {
            // Bool3.Unknown, rather than False, is reported when no type is found for the entity.
            return iTypeDispatcher.GetterFunction.Apply(obj)?.SupportsStringToValue() ?? Bool3.Unknown;
        }

        public override bool TryGetDefaultValue(T obj, string viewName, out TValue defaultValue)
        {
            object o;
            // The getter is applied once and its result kept, so the null check and the call use
            // the same IType.
            var adaptee = iTypeDispatcher.GetterFunction.Apply(obj);
            if (adaptee != null && adaptee.TryGetDefaultValue(viewName, out o))
            {
                // Cast without an IsValue check, as in FromValueContainer.
                defaultValue = (TValue) o;
                return true;
            }          
            defaultValue = default(TValue);
            return false; 
        }

        public override bool TryStringToValue(T obj, string s, out TValue v, string staticEnv, string dynEnv)
        {
            object o;
            var adaptee = iTypeDispatcher.GetterFunction.Apply(obj);
            if (adaptee != null && adaptee.TryStringToValue(s, out o, staticEnv, dynEnv))
            {
                v = (TValue) o;
                return true;
            }
            v = default(TValue);
            return false;
        }

        public override IEnumerable<Type> Types(T obj)
        {
            return iTypeDispatcher.GetterFunction.Apply(obj)?.Types;
        }

        public override string Unit(T obj)
        {
            return iTypeDispatcher.GetterFunction.Apply(obj)?.Unit;
        }

        public override IEnumerable<TValue> Values(T obj)
        {
            var adaptee = iTypeDispatcher.GetterFunction.Apply(obj);
            // Two null-conditionals return null both when no type is found and when the found type
            // has no Values. Otherwise elements are cast lazily to TValue.
            return adaptee?.Values?.Cast<TValue>();
        }

        public override string ValueToString(T obj, TValue o, string staticEnv, string dynEnv)
        {
            return iTypeDispatcher.GetterFunction.Apply(obj)?.ValueToString(o, staticEnv, dynEnv) ?? String.Empty;
        }

        public override bool IsSmaller(T obj, TValue v1, TValue v2)
        {
            return iTypeDispatcher.GetterFunction.Apply(obj)?.IsSmaller(v1,v2) ?? false;
        }

        public override IEnumerable<TValue> NextBiggerValues(T obj, TValue v)
        {
            var adaptee = iTypeDispatcher.GetterFunction.Apply(obj);
            // Null when no type is found or the type returns null; otherwise the neighbours are
            // cast lazily to TValue.
            return adaptee?.NextBiggerValues(v)?.Cast<TValue>();
        }

        public override IEnumerable<TValue> NextSmallerValues(T obj, TValue v)
        {
            var adaptee = iTypeDispatcher.GetterFunction.Apply(obj);
            return adaptee?.NextSmallerValues(v)?.Cast<TValue>();
        }

        public override IEnumerable<TValue> MaximalValues(T obj)
        {
            var adaptee = iTypeDispatcher.GetterFunction.Apply(obj);
            return adaptee?.MaximalValues?.Cast<TValue>();
        }

        public override IEnumerable<TValue> MinimalValues(T obj)
        {
            var adaptee = iTypeDispatcher.GetterFunction.Apply(obj);
            return adaptee?.MinimalValues?.Cast<TValue>();
        }

        public override IType Adapt(T entity = default(T))
        {
            // Returns the IType the property gives for the entity, which is null when the getter
            // yields null. Called with no argument, it dispatches on default(T).
            return iTypeDispatcher.GetterFunction.Apply(entity);
        }
    }
}
