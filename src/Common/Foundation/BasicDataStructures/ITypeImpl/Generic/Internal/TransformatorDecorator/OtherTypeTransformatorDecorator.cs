/*
 * Exposes a type for objects of type T by mapping each object to a TTarget with a transformation
 * functor and delegating to a target type. Each query override calls the transformation afresh and
 * passes the result, together with the other arguments unchanged, to the matching target method.
 * Change notification goes through ChangedWrapper: its connect and unconnect functors attach this
 * object to the target's Changed event, and each target change is re-raised as a change of this
 * type. Subclasses reuse target and transformation to forward the members of their richer
 * interfaces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.TransformatorDecorator
{
    internal class OtherTypeTransformatorDecorator<T, TTarget, TValue, TForward> : torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.OtherTypeBase<T, TValue> where TForward : torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IType<TTarget, TValue>
    {
        /// <summary>
        /// The type that answers every query. TForward lets subclasses reach members of a more
        /// specific interface without casting.
        /// </summary>
        protected readonly TForward target;

        /// <summary>
        /// Maps the caller's object to the object the target expects. It runs on every call, so a
        /// result that changes over time is picked up each time.
        /// </summary>
        protected readonly torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<T, TTarget> transformation;

        internal OtherTypeTransformatorDecorator(TForward target, torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<T, TTarget> transformation)
        {
            this.target = target;
            this.transformation = transformation;
            // ChangedWrapper invokes these functors to attach to and detach from the target's
            // Changed event.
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

        /// <summary>
        /// The target's arguments are typed for TTarget and cannot be passed on as arguments for T,
        /// so the event is re-raised with the original sender and null arguments.
        /// </summary>
        private void TargetOnChanged(object sender, torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.TypeChangedEventArgs<TTarget> e)
        {
            this.RaiseEvent(sender, null);
        }

        /// <summary>
        /// Super types come from the target for the transformed object, with no wrapping.
        /// </summary>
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

        /// <summary>
        /// v is passed by reference, so the target's conversion replaces the caller's value
        /// directly.
        /// </summary>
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

        /// <summary>
        /// The min and max limits are passed through unchanged.
        /// </summary>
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

        /// <summary>
        /// Parsing and formatting follow the target's rules, including its handling of staticEnv
        /// and dynEnv.
        /// </summary>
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

        /// <summary>
        /// Ordering and the neighbour and extreme value queries below depend on the target alone.
        /// The values themselves are not transformed; only obj is.
        /// </summary>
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
