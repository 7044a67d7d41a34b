using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using System.Linq;
using System.Management;
using System.Security.Permissions;
using Microsoft.Win32;
using System.IO.Compression;
using torneTec.SM.Interfaces;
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
            // A mismatch is rejected only when both units are set. If either side is null or
            // empty, the other unit wins without a check.
            if (false == string.IsNullOrEmpty(baseType.Unit) && false == string.IsNullOrEmpty(unit) && !Object.Equals(baseType.Unit, unit)) 
			{
                throw new System.ArgumentException("baseType.Unit does not match unit.");
            }
            // The base is always wrapped, so baseType is never null after construction. SuperTypes
            // therefore always yields exactly this wrapper.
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
        public override bool TryGetDefaultValue(T obj, string viewName, out TValue defaultValue) 
		{
            // Without a default functor, there is never a default and the out value is
            // default(TValue).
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
            object obj2 = v;
            // The value is accepted only when the range rates it above zero. A damped out-of-range
            // value therefore still counts as convertible if its damped rating is positive. The
            // caller's v is replaced only on success and stays untouched otherwise.
            if (this.baseType.FromArbitraryValue(ref obj2, staticEnv, dynEnv) && 0d < this.RateIsValue(obj, (TValue)((object)obj2))) 
			{
                v = obj2;
                return true;
            }
            return false;
        }
        public override bool IsSmaller(T obj, TValue v1, TValue v2) 
		{
            return this.baseType.IsSmaller(v1, v2);
        }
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
        public override double RateIsValue(T obj, TValue v) 
		{
            // A value is rated 1.0 only when the base type rates it above 0.2 and it lies within
            // both bounds. Otherwise the result is the base rating times dampingFactor, or 0.0
            // when dampingFactor is zero or negative. The subtractions turn an excluded bound into
            // a strict test. With bounds [0, 10) and upper excluded, v = 10 gives CompareTo 0,
            // then 0 + 1 = 1 > 0, so it is out of range. v = 0 with lower included gives 0 - 0 =
            // 0, which is not below 0, so it is in range.
            return 0.2d >= this.baseType.RateIsValue(v) || 0 > v.CompareTo(this.LowerBound(obj)) - (!this.LowerBoundIncluded(obj) ? 1 : 0) || 0 < v.CompareTo(this.UpperBound(obj)) - (this.UpperBoundIncluded(obj) ? 0 : -1) ? (0.0 >= this.dampingFactor ? 0.0 : this.baseType.RateIsValue(v) * this.dampingFactor) : 1.0;
        }
        public override bool TryStringToValue(T obj, string s, out TValue v, string staticEnv, string dynEnv) 
		{
            // The unit suffix is cut by ordinal comparison with no trimming. For unit "mm", "5 mm"
            // reaches the base type as "5 ", so the base parser must tolerate the trailing space.
            string text = this.Unit(obj);
            if (!string.IsNullOrEmpty(text) && s.EndsWith(text, System.StringComparison.Ordinal)) 
			{
                s = s.Substring(0, s.Length - text.Length);
            }
            object obj2;
            if (!this.baseType.TryStringToValue(s, out obj2, staticEnv, dynEnv) || !torneTec.Common.Foundation.BasicDataStructures.Misc.ITypeHelper.IsValue<TValue>(obj2)) 
			{
                v = default(TValue);
                return false;
            }
            v = (TValue)((object)obj2);
            return true;
        }
        public override string ValueToString(T obj, TValue v, string staticEnv, string dynEnv) 
		{
            string text = this.baseType.ValueToString(v, staticEnv, dynEnv);
            // In "Edit" the unit is left off, so edited text parses back without relying on suffix
            // stripping.
            if ("Edit" == staticEnv) 
			{
                return text;
            }
            // The unit is appended only when the base type has none, so a unit is never written
            // twice.
            if (string.IsNullOrEmpty(this.baseType.Unit)) 
			{
                string text2 = this.Unit(obj);
                if (!string.IsNullOrEmpty(text2)) 
				{
                    text = text + " " + text2;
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
        public override TValue UpperBound(T obj) 
		{
            // With no functor, the bound is default(TValue), for example 0 for int. That value
            // then takes part in the comparisons in RateIsValue.
            return null == this.upperBoundFunc ? default(TValue) : this.upperBoundFunc(obj);
        }
        public override bool UpperBoundIncluded(T obj) 
		{
            return this.upperBoundIncluded;
        }
        public override TValue LowerBound(T obj) 
		{
            // With no functor, the bound is default(TValue), for example 0 for int. That value
            // then takes part in the comparisons in RateIsValue.
            return null == this.lowerBoundFunc ? default(TValue) : this.lowerBoundFunc(obj);
        }
    }
}
namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal
{
    internal sealed class SetType<T, TValue> : SetTypeBase<T, TValue>
    {
        internal SetType(torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IType<T, TValue> elementType)
        {
            this.ElementType = elementType;
        }

        public override bool FromArbitraryValue(T obj, ref object o, string staticEnv, string dynEnv)
        {
            // If the value is not already a set, it is tried as a single element and wrapped into
            // a one-element HashSet. The element conversion runs with an empty static environment,
            // not the caller's.
            if (!base.FromArbitraryValue(obj, ref o, staticEnv, dynEnv))
            {
                object obj2 = o;
                if (!this.ElementType.FromArbitraryValue(obj, ref obj2, string.Empty, null))
                {
                    return false;
                }
                o = new System.Collections.Generic.HashSet<TValue>
                {
                    (TValue)((object)obj2)
                };
            }
            return true;
        }

        public override double RateIsValue(T obj, System.Collections.Generic.IEnumerable<TValue> v)
        {
            // This is all-or-nothing. Every element must rate above 0.8 for a 1.0, otherwise the
            // result is 0.0. An empty set rates 1.0.
            return System.Linq.Enumerable.All<TValue>(v, (TValue e) => 0.8d < this.ElementType.RateIsValue(obj, e)) ? 1.0d : 0.0d;
        }

        public override bool TryStringToValue(T obj, string s, out System.Collections.Generic.IEnumerable<TValue> v, string staticEnv, string dynEnv)
        {
            v = System.Linq.Enumerable.Empty<TValue>();
            // Null, empty or whitespace-only text is a successful parse into the empty set.
            if (string.IsNullOrWhiteSpace(s))
            {
                return true;
            }
            // Every character of the trimmed separator splits on its own. Blank pieces are
            // dropped, and each piece is trimmed and converted in the "Edit" environment.
            System.Collections.Generic.IEnumerable<TValue> enumerable = System.Linq.Enumerable.ToList<TValue>(System.Linq.Enumerable.Select<string, TValue>(System.Linq.Enumerable.Where<string>(s.Split(torneTec.Common.Foundation.BasicDataStructureInterfaces.ITypeServicePoint.SetToStringSeparator.Trim().ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries), (string x) => !string.IsNullOrWhiteSpace(x)), delegate(string x)
            {
                object obj2 = x.Trim();
                if (!this.ElementType.FromArbitraryValue(obj, ref obj2, "Edit", null))
                {
                    // A failed element is marked as default(TValue).
                    return default(TValue);
                }
                return (TValue)((object)obj2);
            }));
            // Any element equal to default(TValue) makes the whole parse fail, whether it failed
            // to convert or was parsed to that value. v then stays empty.
            bool flag = !System.Linq.Enumerable.Contains<TValue>(enumerable, default(TValue));
            if (flag)
            {
                v = enumerable;
            }
            return flag;
        }

        public override string ValueToString(T obj, System.Collections.Generic.IEnumerable<TValue> v, string staticEnv, string dynEnv)
        {
            return torneTec.Common.Foundation.BasicDataStructures.Enumerable.CompareEnumerables.ToString(v, (object x) => this.ElementType.ValueToString(obj, (TValue)((object)x), staticEnv, dynEnv), torneTec.Common.Foundation.BasicDataStructureInterfaces.ITypeServicePoint.SetToStringSeparator);
        }

        public override System.Collections.Generic.IEnumerable<System.Type> Types(T obj)
        {
            yield return typeof(System.Collections.Generic.HashSet<TValue>);
        }

        public override torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IType<T, TValue> ElementType
        {
            get;
        }

        public override System.Collections.Generic.IEnumerable<TValue> AddRemoveElements(T obj, System.Collections.Generic.IEnumerable<TValue> v, System.Collections.Generic.IEnumerable<TValue> addElems, System.Collections.Generic.IEnumerable<TValue> removeElems)
        {
            // The copy keeps the input untouched. Additions run before removals, so an element in
            // both lists ends up absent.
            System.Collections.Generic.HashSet<TValue> hashSet = new System.Collections.Generic.HashSet<TValue>(v);
            foreach (TValue current in addElems)
            {
                hashSet.Add(current);
            }
            foreach (TValue current2 in removeElems)
            {
                hashSet.Remove(current2);
            }
            return hashSet;
        }

        public override bool Create(T obj, ref System.Collections.Generic.IEnumerable<TValue> v, System.Collections.Generic.IEnumerable<TValue> elems)
        {
            v = new System.Collections.Generic.HashSet<TValue>(elems);
            return true;
        }

        public override bool IsOrderDependent(T obj)
        {
            return false;
        }

        public override bool SupportsMultipleOccurrences(T obj)
        {
            return false;
        }
    }
}
namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal
{
    internal sealed class VectorType<T, TValue> : VectorTypeBase<T, TValue>
    {
        private readonly torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IType<T, TValue> elementType;

        private readonly torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<T, int> countFunctor;

        public VectorType(torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IType<T, TValue> elementType, torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<T, int> countFunctor)
        {
            this.elementType = elementType;
            this.countFunctor = countFunctor;
        }

        /// <summary>
        /// The element count must equal the functor's count exactly. Scanning stops with 0.0 as
        /// soon as it exceeds the count. Otherwise the result is the lowest element rating, so with
        /// ratings 1.0, 0.5 and 0.9 for count 3 it gives 0.5. With count 0, an empty vector rates
        /// 1.0.
        /// </summary>
        public override double RateIsValue(T obj, System.Collections.Generic.IEnumerable<TValue> v)
        {
            int num = this.countFunctor(obj);
            double num2 = 1.0;
            int num3 = 0;
            foreach (TValue current in v)
            {
                num3++;
                if (num3 > num)
                {
                    return 0.0;
                }
                double num4 = this.elementType.RateIsValue(obj, current);
                if (num4 < num2)
                {
                    num2 = num4;
                }
            }
            if (num3 == num)
            {
                return num2;
            }
            return 0.0;
        }

        public override bool TryStringToValue(T obj, string s, out System.Collections.Generic.IEnumerable<TValue> v, string staticEnv, string dynEnv)
        {
            System.Collections.Generic.IEnumerable<string> enumerable = torneTec.Common.Foundation.BasicDataStructureInterfaces.ITypeServicePoint.SplitStringToVector(s);
            int num;
            int num2;
            this.CountRange(obj, out num, out num2);
            // The count is checked before any element is parsed, so a wrong-length input fails
            // without converting anything. On failure v is null, not empty.
            if (!torneTec.Common.Foundation.BasicDataStructures.Enumerable.CompareEnumerables.HasInRangeCountValues<string>(enumerable, (long)num, (long)num2))
            {
                v = null;
                return false;
            }
            System.Collections.Generic.IList<TValue> list = new System.Collections.Generic.List<TValue>(num2);
            foreach (string current in enumerable)
            {
                TValue item;
                // The first element that does not parse fails the whole vector. Items already
                // parsed are discarded.
                if (!this.elementType.TryStringToValue(obj, current, out item, staticEnv, dynEnv))
                {
                    v = null;
                    return false;
                }
                list.Add(item);
            }
            v = list;
            return true;
        }

        public override string ValueToString(T obj, System.Collections.Generic.IEnumerable<TValue> v, string staticEnv, string dynEnv)
        {
            return this.ValueToStringBuilder(obj, v, staticEnv, dynEnv);
        }

        private string ValueToStringBuilder(T obj, System.Collections.Generic.IEnumerable<TValue> o, string staticEnv, string dynEnv)
        {
            string vectorToStringSeparator = torneTec.Common.Foundation.BasicDataStructureInterfaces.ITypeServicePoint.VectorToStringSeparator;
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            bool flag = true;
            // Every position uses the element type of index 0, which matches GetElementType
            // returning one type for all indexes.
            torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IType<T, TValue> elementType = this.GetElementType(0);
            foreach (TValue current in o)
            {
                if (flag)
                {
                    flag = false;
                }
                else
                {
                    // The separator goes only between elements, so an empty vector formats as an
                    // empty string.
                    stringBuilder.Append(vectorToStringSeparator);
                }
                stringBuilder.Append(elementType.ValueToString(obj, current, staticEnv, dynEnv));
            }
            return stringBuilder.ToString();
        }

        public override System.Collections.Generic.IEnumerable<System.Type> Types(T obj)
        {
            yield return typeof(System.Collections.Generic.List<TValue>);
        }

        public override void CountRange(T obj, out int minCount, out int maxCount)
        {
            // Minimum and maximum are the same, so a vector always has a fixed length.
            int num = this.countFunctor(obj);
            minCount = num;
            maxCount = num;
        }

        public override torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IType<T, TValue> GetElementType(int index)
        {
            return this.elementType;
        }

        /// <summary>
        /// The cast requires v to be a List&lt;TValue&gt;, as produced by CreateValue and
        /// TryStringToValue. The index must lie within the current length.
        /// </summary>
        public override bool SetElementValue(T obj, ref System.Collections.Generic.IEnumerable<TValue> v, TValue elem, int index)
        {
            ((System.Collections.Generic.List<TValue>)v)[index] = elem;
            return true;
        }

        public override bool CreateValue(T obj, out System.Collections.Generic.IEnumerable<TValue> v, System.Collections.Generic.IEnumerable<TValue> elems)
        {
            v = System.Linq.Enumerable.ToList<TValue>(elems);
            return true;
        }
    }
}
namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.TransformatorDecorator
{
    /// <summary>
    /// This class forwards every request to target after mapping the owning object through
    /// transformation. The mapping runs again on each call, and nothing is cached.
    /// </summary>
    internal class OtherTypeTransformatorDecorator<T, TTarget, TValue, TForward> : torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.OtherTypeBase<T, TValue> where TForward : torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IType<TTarget, TValue>
    {
        protected readonly TForward target;

        protected readonly torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<T, TTarget> transformation;

        internal OtherTypeTransformatorDecorator(TForward target, torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<T, TTarget> transformation)
        {
            this.target = target;
            this.transformation = transformation;
            // The target's Changed event is subscribed only while this decorator's own event has
            // subscribers. The subscription is made and removed through these functors.
            this.ChangedWrapper.ConnectFunctor = new torneTec.Common.Foundation.BasicDataStructureInterfaces.VoidFunctor<object>(this.Connect);
            this.ChangedWrapper.UnConnectFunctor = new torneTec.Common.Foundation.BasicDataStructureInterfaces.VoidFunctor<object>(this.Unconnect);
        }

        private void Connect(object o)
        {
            this.target.Changed += this.TargetOnChanged;
        }

        private void Unconnect(object o)
        {
            this.target.Changed -= this.TargetOnChanged;
        }

        private void TargetOnChanged(object t1, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.TypeChangedEventArgs<TTarget> t2)
        {
            // The target's event arguments are typed on TTarget and cannot be passed on. Listeners
            // therefore receive null arguments and only learn that something changed.
            this.RaiseEvent(t1, null);
        }

        public override System.Collections.Generic.IEnumerable<torneTec.Common.Foundation.BasicDataStructureInterfaces.IType> SuperTypes(T obj)
        {
            return this.target.SuperTypes(this.transformation(obj));
        }

        public override System.Collections.Generic.IEqualityComparer<TValue> EqualityComparer(T obj)
        {
            return this.target.EqualityComparer(this.transformation(obj));
        }

        public override torneTec.Common.Foundation.BasicDataStructureInterfaces.IReadSet<string> DefaultValueViewPointSet(T obj)
        {
            return this.target.DefaultValueViewPointSet(this.transformation(obj));
        }

        public override bool FromArbitraryValue(T obj, ref object v, string staticEnv, string dynEnv)
        {
            return this.target.FromArbitraryValue(this.transformation(obj), ref v, staticEnv, dynEnv);
        }

        public override bool FromValueContainer(T obj, object container, out TValue v)
        {
            return this.target.FromValueContainer(this.transformation(obj), container, out v);
        }

        public override string GetName(T obj, string staticEnv, string dynEnv)
        {
            return this.target.GetName(this.transformation(obj), staticEnv, dynEnv);
        }

        public override System.Text.RegularExpressions.Regex GetStringRepresentationRegex(T obj, string staticEnv, string dynEnv)
        {
            return this.target.GetStringRepresentationRegex(this.transformation(obj), staticEnv, dynEnv);
        }

        public override bool HasInRangeNumberOfValues(T obj, long min, long max)
        {
            return this.target.HasInRangeNumberOfValues(this.transformation(obj), min, max);
        }

        public override int NumberOfValues(T obj)
        {
            return this.target.NumberOfValues(this.transformation(obj));
        }

        public override double RateFromValueContainer(T obj, object container)
        {
            return this.target.RateFromValueContainer(this.transformation(obj), container);
        }

        public override double RateIsValue(T obj, TValue v)
        {
            return this.target.RateIsValue(this.transformation(obj), v);
        }

        public override torneTec.Common.Foundation.FundamentalTypes.Bool3 SupportsStringToValue(T obj)
        {
            return this.target.SupportsStringToValue(this.transformation(obj));
        }

        public override bool TryGetDefaultValue(T obj, string viewName, out TValue defaultValue)
        {
            return this.target.TryGetDefaultValue(this.transformation(obj), viewName, out defaultValue);
        }

        public override bool TryStringToValue(T obj, string s, out TValue v, string staticEnv, string dynEnv)
        {
            return this.target.TryStringToValue(this.transformation(obj), s, out v, staticEnv, dynEnv);
        }

        public override System.Collections.Generic.IEnumerable<System.Type> Types(T obj)
        {
            return this.target.Types(this.transformation(obj));
        }

        public override string Unit(T obj)
        {
            return this.target.Unit(this.transformation(obj));
        }

        public override System.Collections.Generic.IEnumerable<TValue> Values(T obj)
        {
            return this.target.Values(this.transformation(obj));
        }

        public override string ValueToString(T obj, TValue o, string staticEnv, string dynEnv)
        {
            return this.target.ValueToString(this.transformation(obj), o, staticEnv, dynEnv);
        }

        public override bool IsSmaller(T obj, TValue v1, TValue v2)
        {
            return this.target.IsSmaller(this.transformation(obj), v1, v2);
        }

        public override System.Collections.Generic.IEnumerable<TValue> NextBiggerValues(T obj, TValue v)
        {
            return this.target.NextBiggerValues(this.transformation(obj), v);
        }

        public override System.Collections.Generic.IEnumerable<TValue> NextSmallerValues(T obj, TValue v)
        {
            return this.target.NextSmallerValues(this.transformation(obj), v);
        }

        public override System.Collections.Generic.IEnumerable<TValue> MaximalValues(T obj)
        {
            return this.target.MaximalValues(this.transformation(obj));
        }

        public override System.Collections.Generic.IEnumerable<TValue> MinimalValues(T obj)
        {
            return this.target.MinimalValues(this.transformation(obj));
        }


    }
}
namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.TransformatorDecorator
{
    internal sealed class RangeTypeTransformatorDecorator<T, TTarget, TValue> : OtherTypeTransformatorDecorator<T, TTarget, TValue, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IRangeType<TTarget, TValue>>, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IRangeType<T, TValue>, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IType<T, TValue>, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IAdaptableType<T>, torneTec.Common.Foundation.BasicDataStructureInterfaces.IGenericEventSource<object, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.TypeChangedEventArgs<T>>
    {
        public RangeTypeTransformatorDecorator(torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IRangeType<TTarget, TValue> target, torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<T, TTarget> transformation)
            : base(target, transformation)
        {
        }

        public override torneTec.Common.Foundation.BasicDataStructureInterfaces.IType Adapt(T entity = default(T))
        {
            // The adapter binds this decorator to the given entity for non-generic use.
            return new torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.AdapterToNonGeneric.RangeTypeAdapter<T, TValue>(this, entity);
        }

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
namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.TransformatorDecorator
{
    internal sealed class SetTypeTransformatorDecorator<T, TTarget, TValue> : OtherTypeTransformatorDecorator<T, TTarget, System.Collections.Generic.IEnumerable<TValue>, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.ISetType<TTarget, TValue>>, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.ISetType<T, TValue>, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IType<T, System.Collections.Generic.IEnumerable<TValue>>, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IAdaptableType<T>, torneTec.Common.Foundation.BasicDataStructureInterfaces.IGenericEventSource<object, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.TypeChangedEventArgs<T>>
    {
        internal SetTypeTransformatorDecorator(torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.ISetType<TTarget, TValue> target, torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<T, TTarget> transformation) : base(target, transformation)
        {
        }

        public override torneTec.Common.Foundation.BasicDataStructureInterfaces.IType Adapt(T entity = default(T))
        {
            return new torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.AdapterToNonGeneric.SetTypeAdapter<T, TValue>(this, entity);
        }

        public torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IType<T, TValue> ElementType
        {
            get
            {
                // The element type is itself wrapped with the same transformation, so callers can
                // pass the outer owning object to it.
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

        public bool Create(T obj, ref System.Collections.Generic.IEnumerable<TValue> v, System.Collections.Generic.IEnumerable<TValue> elems)
        {
            return this.target.Create(this.transformation(obj), ref v, elems);
        }
    }
}
