/*
 * Wraps another IType and answers nearly every type query by passing it straight to the wrapped
 * instance, so a subclass can replace one behaviour and inherit the rest. Three flags decide
 * whether GetName, HasInRangeNumberOfValues and the environment-aware ValueToString go to the
 * wrapped type or to the TypeBase implementation. The setters for Types, Values, NumberOfValues
 * and SuperTypes reject writes, so through the wrapper these are read-only views of the wrapped
 * type. Each override reads the flags when it is invoked, so changing a flag takes effect on the
 * next call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;


namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "SuppressMessage is ignored by torneTec XAD converter")]
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DecoratorType : TypeBase
	{
		/// <summary>
		/// Set once in the constructor and never replaced. Each forwarding member reads it on every
		/// call, so later changes inside the wrapped object show through the wrapper.
		/// </summary>
		private readonly IType decorated;

        /// <summary>
        /// When true, HasInRangeNumberOfValues asks the wrapped type. ForwardEverything has no
        /// effect on that method.
        /// </summary>
        bool forwardHasInRangeNumberOfValues = false;
        /// <summary>
        /// When true, the three-argument ValueToString forwards even if ForwardEverything is false.
        /// The one-argument overload forwards whatever this flag holds.
        /// </summary>
        bool forwardValueToString = false;
        /// <summary>
        /// Read only by GetName and the three-argument ValueToString. All other members forward
        /// regardless of its value.
        /// </summary>
        bool forwardEverything = false;

        public bool ForwardEverything
        {
            get { return forwardEverything; }
            set { forwardEverything = value; }
        }

        public bool ForwardHasInRangeNumberOfValues
        {
            get { return forwardHasInRangeNumberOfValues; }
            set { forwardHasInRangeNumberOfValues = value; }
        }

        public bool ForwardValueToString
        {
            get { return forwardValueToString; }
            set { forwardValueToString = value; }
        }

		/// <summary>
		/// Every forwarding member except RateIsValue dereferences the wrapped type directly, so in
		/// practice the argument must not be null.
		/// </summary>
		public DecoratorType(IType decorated)
		{
			this.decorated = decorated;
		}

        public IType Decorated
        {
            get { return decorated; }
        }

		#region ITypeBase Members

		public override bool IsSmaller(object v1, object v2)
		{
			return decorated.IsSmaller(v1, v2);
		}

		public override IEnumerable<object> NextBiggerValues(object v)
		{
			return decorated.NextBiggerValues(v);
		}

		public override IEnumerable<object> NextSmallerValues(object v)
		{
			return decorated.NextSmallerValues(v);
		}

        public override IEnumerable<object> MaximalValues
        {
            get { return decorated.MaximalValues; }
        }

        public override IEnumerable<object> MinimalValues
        {
            get { return decorated.MinimalValues; }
        }
        #endregion

        #region IChannelType Members
        /// <summary>
        /// By default the name comes from TypeBase, not from the wrapped type. With
        /// ForwardEverything false, a decorator around a named type reports whatever TypeBase
        /// computes for the decorator itself.
        /// </summary>
        public override string GetName(string staticEnv, string dynEnv)
        {
            if (forwardEverything)
            {
                return decorated.GetName(staticEnv, dynEnv);
            }
            return base.GetName(staticEnv, dynEnv);
        }


        public override bool IsValue(object v)
        {
            return decorated.IsValue(v);
        }

        public override double RateIsValue(object v)
        {
            // With no wrapped type, the rating falls back to TypeBase instead of dereferencing
            // null.
            if (decorated == null)
            {
                return base.RateIsValue(v);
            }
            return decorated.RateIsValue(v);
        }

        public override IEnumerable<Type> Types
        {
            get
            {
                return decorated.Types;
            }
            set
            {
                // Types describes the wrapped type and cannot be reassigned through the wrapper.
                // Values, NumberOfValues and SuperTypes behave the same way.
                throw new NotSupportedException();
            }
        }

        public override IEnumerable<object> Values
        {
            get
            {
                return decorated.Values;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override IEnumerable<object> GetValues(int maxNumber)
        {
            return decorated.GetValues(maxNumber);
        }

        /// <summary>
        /// Only ForwardHasInRangeNumberOfValues turns on forwarding here. For example, with
        /// ForwardEverything true but this flag false, the count check still uses TypeBase.
        /// </summary>
        public override bool HasInRangeNumberOfValues(long min, long max)
        {
            if (forwardHasInRangeNumberOfValues)
            {
                return decorated.HasInRangeNumberOfValues(min, max);
            }
            return base.HasInRangeNumberOfValues(min, max);
        }

        public override IEqualityComparer<object> EqualityComparer
        {
            get
            {
                return decorated.EqualityComparer;
            }
        }

        #endregion

        #region IChannelType Members

        public override bool FromArbitraryValue(ref object v)
        {
            return decorated.FromArbitraryValue(ref v);
        }

        public override bool FromArbitraryValue(ref object v, string staticEnv, string dynEnv)
        {
            return decorated.FromArbitraryValue(ref v, staticEnv, dynEnv);
        }

        public override bool FromValueContainer(object container, out object v)
        {
            return decorated.FromValueContainer(container, out v);
        }

        public override double RateFromValueContainer(object container)
        {
            return decorated.RateFromValueContainer(container);
        }

        public override int NumberOfValues
        {
            get
            {
                return decorated.NumberOfValues;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        #endregion

        #region IType Members

        public override Bool3 SupportsStringToValue()
        {
            return decorated.SupportsStringToValue();
        }

        public override Regex GetStringRepresentationRegex(string staticEnv, string dynEnv)
        {
            return decorated.GetStringRepresentationRegex(staticEnv, dynEnv);
        }

        public override object StringToValue(string s)
        {
            return decorated.StringToValue(s);
        }

        public override bool TryStringToValue(string s, out object v)
        {
            return decorated.TryStringToValue(s, out v);
        }

        public override bool TryStringToValue(string s, out object v, string staticEnv, string dynEnv)
        {
            return decorated.TryStringToValue(s, out v, staticEnv, dynEnv);
        }

        /// <summary>
        /// This overload always forwards, unlike the environment-aware overload below, which
        /// consults the flags.
        /// </summary>
        public override string ValueToString(object o)
        {
            return decorated.ValueToString(o);
        }

        /// <summary>
        /// Forwards when either ForwardEverything or ForwardValueToString is set. With both false,
        /// TypeBase does the conversion.
        /// </summary>
        public override string ValueToString(object o, string staticEnv, string dynEnv)
        {
            if (forwardEverything || forwardValueToString)
            {
                return decorated.ValueToString(o, staticEnv, dynEnv);
            }
            return base.ValueToString(o, staticEnv, dynEnv);
        }

        public override string Unit
        {
            get
            {
                return decorated.Unit;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public override IEnumerable<IType> SuperTypes
        {
            get
            {
                return decorated.SuperTypes;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The vector-type members from here on forward unchanged. A decorator around a vector type
        /// therefore behaves as that vector type for element access, counting and creation.
        /// </summary>
        public override bool IsVectorType
        {
            get
            {
                return decorated.IsVectorType;
            }
        }

        public override void VectorTypeCountRange(out int minCount, out int maxCount)
        {
            decorated.VectorTypeCountRange(out minCount, out maxCount);
        }

        public override IType VectorTypeGetElementType(int index)
        {
            return decorated.VectorTypeGetElementType(index);
        }

        public override IType VectorTypeGetElementType(object v, int index)
        {
            return decorated.VectorTypeGetElementType(v, index);
        }

        public override int VectorTypeGetCount(object v)
        {
            return decorated.VectorTypeGetCount(v);
        }

        public override object VectorTypeGetElementValue(object v, int index)
        {
            return decorated.VectorTypeGetElementValue(v, index);
        }

        public override IEnumerable<object> VectorTypeGetElementValues(object v)
        {
            return decorated.VectorTypeGetElementValues(v);
        }

        public override bool VectorTypeSetElementValue(ref object v, object elem, int index)
        {
            return decorated.VectorTypeSetElementValue(ref v, elem, index);
        }

        public override bool VectorTypeCreateValue(out object v, IEnumerable<object> elems)
        {
            return decorated.VectorTypeCreateValue(out v, elems);
        }

        /// <summary>
        /// Range bounds and their inclusion flags come straight from the wrapped type.
        /// </summary>
        public override bool IsRangeType
        {
            get
            {
                return decorated.IsRangeType;
            }
        }

        public override object RangeTypeLowerBound
        {
            get { return decorated.RangeTypeLowerBound; }
        }

        public override bool RangeTypeUpperBoundIncluded
        {
            get { return decorated.RangeTypeUpperBoundIncluded; }
        }

        public override object RangeTypeUpperBound
        {
            get { return decorated.RangeTypeUpperBound; }
        }

        public override bool RangeTypeLowerBoundIncluded
        {
            get { return decorated.RangeTypeLowerBoundIncluded; }
        }

        /// <summary>
        /// Set-type queries and operations forward unchanged. The set objects they return are
        /// whatever the wrapped type produces.
        /// </summary>
        public override bool IsSetType
        {
            get { return decorated.IsSetType; }
        }

        public override bool SetTypeIsOrderDependent
        {
            get { return decorated.SetTypeIsOrderDependent; }
        }

        public override bool SetTypeSupportsMultipleOccurrences
        {
            get { return decorated.SetTypeSupportsMultipleOccurrences; }
        }

        public override IType SetTypeElementType
        {
            get { return decorated.SetTypeElementType; }
        }

        public override bool SetTypeCreate(ref object v, System.Collections.IList elems)
        {
            return decorated.SetTypeCreate(ref v, elems);
        }

        public override bool SetTypeElementIsInSet(object v, object elem)
        {
            return decorated.SetTypeElementIsInSet(v, elem);
        }

        public override object SetTypeAddElements(object v, System.Collections.IList elems)
        {
            return decorated.SetTypeAddElements(v, elems);
        }

        public override object SetTypeRemoveElements(object v, System.Collections.IList elems)
        {
            return decorated.SetTypeRemoveElements(v, elems);
        }

        public override IEnumerable<object> SetTypeElements(object v)
        {
            return decorated.SetTypeElements(v);
        }

        #endregion

        #region IType Members


        /// <summary>
        /// DefineDefaultValuesType overrides this to supply defaults from a functor instead of from
        /// the wrapped type.
        /// </summary>
        public override bool TryGetDefaultValue(string viewName, out object defaultValue)
        {
            return decorated.TryGetDefaultValue(viewName, out defaultValue);
        }

        public override IReadSet<string> DefaultValueViewPointSet
        {
            get { return decorated.DefaultValueViewPointSet; }
        }

        #endregion
    }
}
