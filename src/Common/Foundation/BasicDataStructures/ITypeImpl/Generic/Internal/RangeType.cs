/*
 * Restricts a non-generic base type to a value range whose bounds are computed per object by
 * optional functors. Most queries forward to the wrapped base type and cast the results to TValue.
 * RateIsValue combines the base type's rating with the bounds, and FromArbitraryValue accepts a
 * converted value only when that rating is positive. Units are kept consistent: the constructor
 * rejects a conflicting base unit, parsing strips the unit suffix, and formatting appends it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal
{
    internal sealed class RangeType<T, TValue> : RangeTypeBase<T, TValue> where TValue : System.IComparable<TValue>
    {
        private readonly torneTec.Common.Foundation.BasicDataStructureInterfaces.IType baseType;
        private readonly torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<T, TValue> lowerBoundFunc;
        private readonly torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<T, TValue> upperBoundFunc;
        private readonly bool lowerBoundIncluded;
        private readonly bool upperBoundIncluded;
        private readonly string unit;
        private readonly double dampingFactor;
        private readonly torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<T, string, torneTec.Common.Foundation.FundamentalTypes.Pair<bool, TValue>> tryGetDefaultValueFunc;
        internal RangeType(torneTec.Common.Foundation.BasicDataStructureInterfaces.IType baseType, torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<T, TValue> lowerBoundFunc, torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<T, TValue> upperBoundFunc, bool lowerBoundIncluded, bool upperBoundIncluded, string unit, double dampingFactor, torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<T, string, torneTec.Common.Foundation.FundamentalTypes.Pair<bool, TValue>> tryGetDefaultValueFunc) 
		{
            // A unit conflict is an error only when both units are non-empty, so either side may
            // leave its unit empty.
            if (false == string.IsNullOrEmpty(baseType.Unit) && false == string.IsNullOrEmpty(unit) && !Object.Equals(baseType.Unit, unit)) 
			{
                throw new System.ArgumentException("baseType.Unit does not match unit.");
            }
            // The wrapper is always created, so this.baseType is non-null after construction.
            this.baseType = new DecoratorType(baseType) 
			{
                ForwardEverything = true
            };
            this.lowerBoundFunc = lowerBoundFunc;
            this.upperBoundFunc = upperBoundFunc;
            this.lowerBoundIncluded = lowerBoundIncluded;
            this.upperBoundIncluded = upperBoundIncluded;
            this.unit = unit;
            this.dampingFactor = dampingFactor;
            this.tryGetDefaultValueFunc = tryGetDefaultValueFunc;
        }
        public override System.Collections.Generic.IEnumerable<torneTec.Common.Foundation.BasicDataStructureInterfaces.IType> SuperTypes(T obj) 
		{
            return null != this.baseType ? System.Linq.Enumerable.Repeat<torneTec.Common.Foundation.BasicDataStructureInterfaces.IType>(this.baseType, 1) : base.SuperTypes(obj);
        }
        /// <summary>
        /// The functor returns a pair of a found flag and a value. A null functor means the type
        /// has no default.
        /// </summary>
        public override bool TryGetDefaultValue(T obj, string viewName, out TValue defaultValue) 
		{
            if (this.tryGetDefaultValueFunc == null) 
			{
                defaultValue = default(TValue);
                return false;
            }
            torneTec.Common.Foundation.FundamentalTypes.Pair<bool, TValue> pair = this.tryGetDefaultValueFunc(obj, viewName);
            defaultValue = pair.Second;
            return pair.First;
        }
        public override bool FromArbitraryValue(T obj, ref object v, string staticEnv, string dynEnv) 
		{
            object converted = v;
            // With dampingFactor 0, an out-of-range value rates 0 and is rejected. With a positive
            // factor, such a value is still accepted whenever the base type rates it above 0.
            if (this.baseType.FromArbitraryValue(ref converted, staticEnv, dynEnv) && 0d < this.RateIsValue(obj, (TValue)converted)) 
			{
                v = converted;
                return true;
            }
            return false;
        }
        public override bool IsSmaller(T obj, TValue v1, TValue v2) 
		{
            return this.baseType.IsSmaller(v1, v2);
        }
        /// <summary>
        /// Ignores obj and asks the base type. A null result stays null, and the cast to TValue is
        /// applied lazily while the caller enumerates.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<TValue> NextBiggerValues(T obj, TValue v) 
		{
            System.Collections.Generic.IEnumerable<object> enumerable = this.baseType.NextBiggerValues(v);
            if (enumerable == null) 
			{
                return null;
            }
            return System.Linq.Enumerable.Cast<TValue>(enumerable);
        }
        public override System.Collections.Generic.IEnumerable<TValue> NextSmallerValues(T obj, TValue v) 
		{
            System.Collections.Generic.IEnumerable<object> enumerable = this.baseType.NextSmallerValues(v);
            if (enumerable == null) 
			{
                return null;
            }
            return System.Linq.Enumerable.Cast<TValue>(enumerable);
        }
        public override System.Collections.Generic.IEnumerable<TValue> MaximalValues(T obj) 
		{
            System.Collections.Generic.IEnumerable<object> maximalValues = this.baseType.MaximalValues;
            if (maximalValues == null) 
			{
                return null;
            }
            return System.Linq.Enumerable.Cast<TValue>(maximalValues);
        }
        public override System.Collections.Generic.IEnumerable<TValue> MinimalValues(T obj) 
		{
            System.Collections.Generic.IEnumerable<object> minimalValues = this.baseType.MinimalValues;
            if (minimalValues == null) 
			{
                return null;
            }
            return System.Linq.Enumerable.Cast<TValue>(minimalValues);
        }
        public override System.Collections.Generic.IEnumerable<TValue> Values(T obj) 
		{
            System.Collections.Generic.IEnumerable<object> values = this.baseType.Values;
            if (values == null) 
			{
                return null;
            }
            return System.Linq.Enumerable.Cast<TValue>(values);
        }
        /// <summary>
        /// Returns 1.0 when the base rating is above 0.2 and v lies within the bounds; otherwise it
        /// returns base rating × dampingFactor, or 0 if that factor is not positive. For an
        /// excluded lower bound, 1 is subtracted from CompareTo, so equality also counts as out of
        /// range. For an excluded upper bound, 1 is added. Example: bounds (0, 10], base rating 1.0
        /// and factor 0.5. For v = 0, 0 - 1 &lt; 0, so v is out of range and rates 0.5. For v = 10,
        /// 0 - 0 is not &gt; 0, so v rates 1.0.
        /// </summary>
        public override double RateIsValue(T obj, TValue v) 
		{
            return 0.2d >= this.baseType.RateIsValue(v) || 0 > v.CompareTo(this.LowerBound(obj)) - (!this.LowerBoundIncluded(obj) ? 1 : 0) || 0 < v.CompareTo(this.UpperBound(obj)) - (this.UpperBoundIncluded(obj) ? 0 : -1) ? (0.0 >= this.dampingFactor ? 0.0 : this.baseType.RateIsValue(v) * this.dampingFactor) : 1.0;
        }
        public override bool TryStringToValue(T obj, string s, out TValue v, string staticEnv, string dynEnv) 
		{
            string unit = this.Unit(obj);
            // The comparison is ordinal and nothing is trimmed. For unit "kg", "12kg" becomes "12"
            // and "12 kg" becomes "12 ". The base type parses the rest.
            if (!string.IsNullOrEmpty(unit) && s.EndsWith(unit, System.StringComparison.Ordinal)) 
			{
                s = s.Substring(0, s.Length - unit.Length);
            }
            object parsed;
            // Parsing checks only the base type and the TValue type, not the bounds.
            if (!this.baseType.TryStringToValue(s, out parsed, staticEnv, dynEnv) || !torneTec.Common.Foundation.BasicDataStructures.Misc.ITypeHelper.IsValue<TValue>(parsed)) 
			{
                v = default(TValue);
                return false;
            }
            v = (TValue)parsed;
            return true;
        }
        public override string ValueToString(T obj, TValue v, string staticEnv, string dynEnv) 
		{
            string text = this.baseType.ValueToString(v, staticEnv, dynEnv);
            // The "Edit" environment returns the bare base text, without the unit.
            if ("Edit" == staticEnv) 
			{
                return text;
            }
            // The unit is appended only when the base type has no unit of its own. Example: "12"
            // with unit "kg" becomes "12 kg".
            if (string.IsNullOrEmpty(this.baseType.Unit)) 
			{
                string unit = this.Unit(obj);
                if (!string.IsNullOrEmpty(unit)) 
				{
                    text = text + " " + unit;
                }
            }
            return text;
        }
        public override string Unit(T obj) 
		{
            return this.unit;
        }
        public override bool LowerBoundIncluded(T obj) 
		{
            return this.lowerBoundIncluded;
        }
        /// <summary>
        /// A null bound functor yields default(TValue), for example 0 for int.
        /// </summary>
        public override TValue UpperBound(T obj) 
		{
            return null == this.upperBoundFunc ? default(TValue) : this.upperBoundFunc(obj);
        }
        public override bool UpperBoundIncluded(T obj) 
		{
            return this.upperBoundIncluded;
        }
        public override TValue LowerBound(T obj) 
		{
            return null == this.lowerBoundFunc ? default(TValue) : this.lowerBoundFunc(obj);
        }
    }
}
