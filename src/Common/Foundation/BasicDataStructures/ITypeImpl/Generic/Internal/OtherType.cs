/*
 * Makes a non-generic IType act as a generic type for values of TValue. The constructor looks that
 * type up once by TValue and stores it in baseType, and each member then forwards to it, ignoring
 * the owner object obj. The value it returns is cast back to TValue. When the lookup yields null,
 * each member falls back to its own result: the base implementation, a fixed rating, false, or
 * null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType;
using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.Helper;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal
{
    internal class OtherType<T, TValue>: OtherTypeBase<T, TValue>
    {
        /// <summary>
        /// Set once in the constructor and possibly null, so every member checks it before
        /// forwarding.
        /// </summary>
        private readonly IType baseType;

        internal OtherType()
        {
            // The result of the lookup is stored, so later calls never repeat it and all members
            // of this instance share the same base type.
            baseType = ITypeServicePoint.TypeForType(typeof(TValue));
        }

        #region ITypeBase<T,T> implementation

        public override IEnumerable<IType> SuperTypes(T obj)
        {
            if (baseType == null)
            {
                return base.SuperTypes(obj);
            }
            else
            {
                // With a known base type, that type is the only supertype, as a sequence of one
                // element.
                return System.Linq.Enumerable.Repeat(baseType, 1);
            }
        }

        public override IEnumerable<TValue> Values(T obj)
        {
            // The result is null when there is no base type or it has no value list. Cast is lazy,
            // so each element is converted to TValue only as the caller enumerates it.
            return baseType?.Values?.Cast<TValue>();
        }

        public override double RateIsValue(T obj, TValue v)
        {
            if (baseType == null)
            {
                // Without a base type, every value gets a rating of 1.
                return 1;
            }
            else
            {
                return baseType.RateIsValue(v);
            }
        }

        public override bool TryStringToValue(T obj, string s, out TValue v, string staticEnv, string dynEnv)
        {
            if (baseType != null)
            {
                // The parsed object must also pass IsValue<TValue> before the cast at the next
                // line, otherwise this method reports failure even though parsing itself
                // succeeded.
                if (baseType.TryStringToValue(s, out object parsed, staticEnv, dynEnv) && parsed.IsValue<TValue>())
                {
                    v = (TValue)parsed;
                    return true;
                }
            }
            // Every failure path, including a missing base type, leaves v at default(TValue) so
            // the out parameter is always assigned.
            v = default(TValue);
            return false;
        }

        public override string ValueToString(T obj, TValue v, string staticEnv, string dynEnv)
        {
            return baseType?.ValueToString(v, staticEnv, dynEnv);
        }

        public override string Unit(T obj)
        {
            return baseType?.Unit;
        }
        public override IEqualityComparer<TValue> EqualityComparer(T obj)
        {
            if (baseType != null)
            {
                // The base type's comparer works on objects; the adapter exposes it as a comparer
                // for TValue.
                return new EqualityComparerAdapterObject<TValue>(baseType.EqualityComparer);
            }
            else
            {
                return base.EqualityComparer(obj);
            }
        }

        public override IReadSet<string> DefaultValueViewPointSet(T obj)
        {
            return baseType?.DefaultValueViewPointSet;
        }

        public override bool FromArbitraryValue(T obj, ref object v, string staticEnv, string dynEnv)
        {
            // v is passed by ref so the base type may replace it; without a base type v is left
            // untouched and false is returned.
            return baseType != null && baseType.FromArbitraryValue(ref v, staticEnv, dynEnv);
        }

        public override bool FromValueContainer(T obj, object container, out TValue v)
        {
            // Same pattern as TryStringToValue: conversion succeeds only if the base type converts
            // and the result passes IsValue<TValue>.
            if (baseType != null && baseType.FromValueContainer(container, out object o) && o.IsValue<TValue>())
            {
                v = (TValue)o;
                return true;
            }
            v = default(TValue);
            return false;
        }

        public override Regex GetStringRepresentationRegex(T obj, string staticEnv, string dynEnv)
        {
            return baseType?.GetStringRepresentationRegex(staticEnv, dynEnv);
        }

        public override double RateFromValueContainer(T obj, object container)
        {
            if (baseType != null)
            {
                return baseType.RateFromValueContainer(container);
            }
            else
            {
                // Without a base type, every container is rated 0.
                return 0;
            }
        }

        #endregion

        #region IReadOrderType implementation

        public override bool IsSmaller(T obj, TValue v1, TValue v2)
        {
            // Without a base type no value is smaller than another, so no ordering exists.
            return baseType != null && baseType.IsSmaller(v1, v2);
        }

        public override IEnumerable<TValue> NextBiggerValues(T obj, TValue v)
        {
            // Null when there is no base type or the base type returns null; elements are cast to
            // TValue lazily.
            return baseType?.NextBiggerValues(v)?.Cast<TValue>();
        }

        public override IEnumerable<TValue> NextSmallerValues(T obj, TValue v)
        {
            return baseType?.NextSmallerValues(v)?.Cast<TValue>();
        }

        public override IEnumerable<TValue> MaximalValues(T obj)
        {
            return baseType?.MaximalValues?.Cast<TValue>();
        }

        public override IEnumerable<TValue> MinimalValues(T obj)
        {
            return baseType?.MinimalValues?.Cast<TValue>();
        }

        #endregion

        #region IDefaultValueType implementation
        public override bool TryGetDefaultValue(T obj, string viewName, out TValue defaultValue)
        {
            if(baseType != null)
            {
                // Same pattern as TryStringToValue; on any failure defaultValue becomes
                // default(TValue).
                if (baseType.TryGetDefaultValue(viewName, out object defaultObjectValue) && defaultObjectValue.IsValue<TValue>())
                {
                    defaultValue = (TValue)defaultObjectValue;
                    return true;
                }
            }

            defaultValue = default(TValue);
            return false;
        }
        #endregion
    }
}
