using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public static class ITypeHelper
	{

		/// <summary>
		/// Initializes the engine to work.
		/// </summary>
		public static void Initialize()
		{
			// Standard types are registered before the factory functors are installed on the
			// service point.
			SimpleType.RegisterStandardTypes();
			ITypeServicePoint.RestrictTypeFunctor = CreateRestrictedType;
			ITypeServicePoint.RestrictTypeRatedFunctor = CreateRestrictedTypeRated;
			ITypeServicePoint.RestrictRangeTypeFunctor = CreateRestrictedRangeType;
			ITypeServicePoint.RestrictIntervallTypeFunctor = CreateGetIntervalType;
			ITypeServicePoint.RoleBasedDispatcherGenerator = new RoleBasedDispatcherGenerator();
			ITypeServicePoint.GetWithDefaultValuesFunctor = (decorated, defaultValueFunctor) => new DefineDefaultValuesType(decorated, defaultValueFunctor);
		}

		/// <summary>
		/// Creates an restricted version of the baseType.
		/// </summary>
		/// <param name="baseType">Base type that is to be restricted.</param>
		/// <param name="value">Only those values of baseType that are in this set are values of the restricted type.</param>
		/// <param name="isValueFunctor">Only values that satisfy this predicate are values of the restricted type.</param>
		/// <returns>A restricted type with the defined values.</returns>
		public static IType CreateRestrictedType(IType baseType, IEnumerable<object> value, Functor<object, bool> isValueFunctor)
		{
			return new RestrictedType(baseType, value, isValueFunctor, null);
		}

		/// <summary>
		/// Creates an rated restricted version of the baseType.
		/// </summary>
		/// <param name="baseType">Base type that is to be restricted.</param>
		/// <param name="value">Only those values of baseType that are in this set are values of the restricted type.</param>
		/// <param name="rateIsValueFunctor">Only values that return a value greater then 0 to this functor are values of the restricted type.</param>
		/// <returns>A restricted type with the defined values.</returns>
		public static IType CreateRestrictedTypeRated(IType baseType, IEnumerable<object> value, Functor<object, double> rateIsValueFunctor)
		{
			return new RestrictedType(baseType, value, null, rateIsValueFunctor);
		}

		/// <summary>
		/// Creates a restricted version of the  baseType.
		/// </summary>
		/// <param name="baseType">Base type which is to be restricted</param>
		/// <param name="min">All values from the restricted type are greater equal the min value.</param>
		/// <param name="includeMin">Specifies whether the min value should be included in the type.</param>
		/// <param name="max">All values from the restricted type are smaller equal the max value.</param>
		/// <param name="includeMax">Specifies whether the max value should be included in the type.</param>
		/// <returns>A new type which only represents a range from min to max of the baseType.</returns>
		public static IType CreateRestrictedRangeType(IType baseType, object min, bool includeMin, object max,
			bool includeMax)
		{
			return new RestrictedRangeType(baseType, min, includeMin, max, includeMax);
		}

		/// <summary>
		/// Creates an type which combines two values of a base type to an appropriate interval value..
		/// </summary>
		/// <param name="baseType">the base type from which the values are taken an to which all calculations are delegated.</param>
		/// <param name="isValue">Functor to test if a certain value is an element of the interval type</param>
		/// <param name="fromArbitraryValue">Functor that tries to convert an arbitrary object into the generic interval type. The functor results in an pair which first component is true if the conversion was possible and the second contains the converted interval.</param>
		/// <param name="takeApart">Functor that takes an interval value and splits it into the two values and two bool values of the interval.</param>
		/// <param name="putTogether">Functor that puts an interval together. The first and second arguments taken are the two values of the interval.</param>
		/// <param name="eC">eC defines the comparison tests needed for Equals and GetHashCode. If eC is null the EqualityComparer of the baseType is used instead.</param>
		/// <returns>A new type representing the interval type.</returns>
		public static IType CreateGetIntervalType(IType baseType, Functor<object, bool> isValue, Functor<object, Pair<bool, object>> fromArbitraryValue, Functor<object, Quadruple<object, bool, object, bool>> takeApart, 
			Functor<object, object, object> putTogether, IEqualityComparer<object> eC)
		{
			var result = new SimpleType();
			// Without a supplied comparer, equality and hashing are built from takeApart, so
			// takeApart must accept every value this type compares.
			if (eC == null)
			{
				var bEq = baseType.EqualityComparer;
				var fEq = new Functor<object, object, bool>(
					(eq1, t2) =>
					{
						Quadruple<Object, bool, object, bool> tP1 = takeApart(eq1);
						Quadruple<Object, bool, object, bool> tP2 = takeApart(t2);
						// Two intervals are equal only when both inclusion flags match and both
						// bounds are equal under the base type's comparer.
						return
							tP1.Second == tP2.Second && tP1.Fourth == tP2.Fourth &&
							bEq.Equals(tP1.First, tP2.First) && bEq.Equals(tP1.Third, tP2.Third);
					});
				var fHashCode = new Functor<object, int>(obj =>
				{
					Quadruple<Object, bool, object, bool> tP = takeApart(obj);
					// Multipliers 3, 5 and 7 keep the four parts from cancelling out, e.g.
					// swapping the two bounds changes the hash because the first bound is weighted
					// 1 and the second 5.
					return bEq.GetHashCode(tP.First) + 3* tP.Second.GetHashCode()+ 5*bEq.GetHashCode(tP.Third)+7*tP.Fourth.GetHashCode();
				});
				eC = new FunctorBasedEqualityComparer<object>(fEq, fHashCode);
			}
			result.SetEqualityComparer(eC);
			result.IsValueFunctor = isValue;
			result.FromArbitraryValueFunctor = fromArbitraryValue;
			// The pattern accepts either bracket on each side, so "[a; b]", "]a; b[" and mixed
			// forms all parse; the brackets themselves are not passed on, so inclusion flags are
			// not recovered from the text.
			var valueRegEx = new Regex(@"^[\[\]](.*);(.*)[\[\]]$");
			result.StringToValueFunctor = s =>
			{
				string i1 = string.Empty;
				string i2 = string.Empty;
				if (!string.IsNullOrEmpty(s))
				{

					Match match = valueRegEx.Match(s);
					if (match.Success)
					{
						i1 = match.Groups[1].Value.Trim();
						i2 = match.Groups[2].Value.Trim();
					}
				}
				
				// A null, empty or non-matching string still reaches the base type as two empty
				// strings, so how that input is handled depends on how baseType converts an empty
				// string.
				var v1 = baseType.StringToValue(i1);
				var v2 = baseType.StringToValue(i2);
				return putTogether(v1, v2);
			};
			result.ValueToStringFunctor = obj =>
			{
				if (obj == null)
				{
					return string.Empty;
				}
				Quadruple<Object,bool, object ,bool> qu = takeApart(obj);
				var bld = new StringBuilder();
				// An included bound is written with an inward bracket, e.g. lower included and
				// upper excluded gives "[1; 5[".
				if (qu.Second)
				{
					bld.Append("[");
				}
				else
				{
					bld.Append("]");
				}
				bld.Append(baseType.ValueToString(qu.First));
				bld.Append("; ");
				bld.Append(baseType.ValueToString(qu.Third));
				if (qu.Fourth)
				{
					bld.Append("]");
				}
				else
				{
					bld.Append("[");
				}
				return bld.ToString();
			};
			return result;
		}

		/// <summary>
		/// Creates an rating type of the given type, 
		/// </summary>
		/// <param name="type">Type which values are rated by the given functor.</param>
		/// <param name="rateIsValueFunctor">Functor used to rate the values of the type</param>
		/// <returns>Either the underlying type <paramref name="type"/> if the rate functor is null, or a derived type which values are rated.</returns>
		public static IType CreateRateIsValueType(IType type, Functor<object, double> rateIsValueFunctor)
		{
			if(rateIsValueFunctor==null)
				return type;
			return new RateIsValueType(type, rateIsValueFunctor);
		}

		/// <summary>
		/// Creates a prioritized type where the first given type as highest priority for its values and so on. All given types are proper subtypes of the resulting type.
		/// </summary>
		/// <param name="type">Underlying type for the resulting prioritized type</param>
		/// <param name="rateTypes">Types defining the priorities of their values. </param>
		/// <returns>A type prioritizing its values.</returns>
		public static IType CreateRateIsValueType0(IType type, params IType[] rateTypes)
		{
			return CreateRateIsValueType1(type, rateTypes);
		}

		/// <summary>
		/// Creates a prioritized type where the first given type as highest priority for its values and so on. All given types are proper subtypes of the resulting type.
		/// </summary>
		/// <param name="type">Underlying type for the resulting prioritized type</param>
		/// <param name="rateTypes">Types defining the priorities of their values. </param>
		/// <returns>A type prioritizing its values.</returns>
		public static IType CreateRateIsValueType1(IType type, IEnumerable<IType> rateTypes)
		{
			if (rateTypes == null)
				return type;
			// Null entries are dropped before counting, so a list of only nulls yields the
			// unchanged type.
			var typeList = new List<IType>(rateTypes.Where(rType => rType != null));
			if (typeList.Count == 0 || type == null)
				return type;

			typeList.Add(type);
			// The base type is appended last, so with two rate types step is 1/3 and values score
			// 1, 2/3 or 1/3 by the first list entry they belong to.
			var step = 1d / typeList.Count;
			var priorityType = new Functor<object, double>(v =>
			{
				int i = 0;
				foreach (var t in typeList)
				{
					if (t.IsValue(v))
					{
						return 1 - i * step;
					}
					i++;
				}
				// A value outside every listed type, including the base type, rates 0 and so is
				// not a value of the result.
				return 0d;
			});
			return CreateRateIsValueType(type, priorityType);
		}

		#region Utils

		/// <summary>
		/// Returns true, if the type <param name="t"> may be null</param>
		/// </summary>
		public static bool IsNullable(Type t)
		{
			// Reference types and Nullable<T> can hold null; other value types cannot.
			if (t.IsValueType && Nullable.GetUnderlyingType(t) == null)
				return false;
			return true;
		}
		
		/// <summary>
		/// Checks assignability from <paramref name="value"/> to T.
		/// </summary>
		/// <param name="value">The value to check.</param>
		/// <typeparam name="T">The type to check the value for.</typeparam>
		/// <returns>True, if value is of type T or of type T? with v==null</returns>
		public static bool IsValue<T>(this object value)
		{
			if (value is T)
				return true;
			// A null value counts as a T only when T can hold null.
			if ((null == value) && IsNullable(typeof(T)))
				return true;
			return false;
		}

		#endregion

		#region Auxiliary classes

		public class RestrictedType : DecoratorType
		{
			internal RestrictedType(IType decorated, IEnumerable<object> values,
				Functor<object, bool> isValueFunctor, Functor<object, double> rateIsValueFunctor)
				: base(decorated)
			{
				this.values = values;
				if (rateIsValueFunctor != null)
				{
					this.f_rateIsValue = rateIsValueFunctor;
				}
				else if (isValueFunctor != null)
				{
					// A boolean predicate is turned into a 1 or 0 rating so IsValue and Values can
					// treat both constructors alike.
					this.f_rateIsValue = v => (isValueFunctor(v)) ? 1.0 : 0.0;
				}
				ForwardValueToString = true;
			}

			protected RestrictedType(IType decorated, IEnumerable<object> values,
				Functor<object, bool> isValueFunctor)
				: this(decorated, values, isValueFunctor, null)
			{
			}

			protected RestrictedType(IType decorated, IEnumerable<object> values,
				Functor<object, double> rateIsValueFunctor)
				: this(decorated, values, null, rateIsValueFunctor)
			{
			}

			public override int NumberOfValues
			{
				get
				{
					if (null == this.values)
					{
						return base.NumberOfValues;
					}
					// Counts the given set each time it is read, without filtering it through the
					// rating.
					return this.values.Count();
				}
				set
				{
					base.NumberOfValues = value;
				}
			}

			public override bool IsValue(object v)
			{
				return (RateIsValue( v) > 0.0);
			}

			public override double RateIsValue(object v)
			{
				if (f_rateIsValue != null)
				{
					// The rating functor only rates values already accepted by the decorated type
					// and, if a set was given, contained in it.
					if (Decorated.RateIsValue(v) <= 0.0 || (this.values != null && this.values.Contains(v) == false))
						return 0.0;
					return f_rateIsValue(v);
				}

				// Without a rating functor, a value must first be accepted by the decorated type
				// and then, if a set was given, belong to it.
				var d = Decorated.RateIsValue(v);
				if (d <= 0.0)
				{
					return 0.0;
				}
				if (this.values != null)
				{
					// Set membership uses the enumerable's Contains, not the decorated type's
					// equality comparer.
					if (this.values.Contains(v) == false)
						return 0.0;
					return 1.0;
				}
				return d;

			}

			public override bool FromArbitraryValue(ref object v)
			{
				if (base.FromArbitraryValue(ref v) == false)
					return false;
				return IsValue(v);
			}

			public override bool FromArbitraryValue(ref object v, string staticEnv, string dynEnv)
			{
				if (base.FromArbitraryValue(ref v, staticEnv, dynEnv) == false)
					return false;
				return IsValue(v);
			}

			public override bool IsRangeType
			{
				get
				{
					if (this.values != null)
					{
						return false;
					}
					return base.IsRangeType;
				}
			}

			public override IEnumerable<object> Values
			{
				get
				{
					if (null != this.values)
					{
						return values;
					}
					IEnumerable<object> e = Decorated.Values;
					if (e != null)
					{
						if (f_rateIsValue != null)
						{
							return e.Where(v => f_rateIsValue(v) > 0.0);
						}
					}
					return e;
				}
			}

			public override IType SetTypeElementType
			{
				get
				{
					return this.setTypeElementTypeClosure 
						?? (this.setTypeElementTypeClosure = new RestrictedType(Decorated.SetTypeElementType, this.Values, f_rateIsValue));
				}
			}

			public override IEnumerable<IType> SuperTypes
			{
				get
				{
					return new[] {Decorated};
				}
			}

			#region IEqualityComparer<object> Members
			public override bool Equals(object obj)
			{
				if (ReferenceEquals(this, obj))
					return true;
				var otherType = obj as RestrictedType;
				if (otherType == null)
					return false;
				if(Equals(Decorated, otherType.Decorated)==false)
					return false;
				// Shortcut when both share the same functor and set instances; otherwise the
				// enumerated value sets are compared.
				if (Equals(f_rateIsValue, otherType.f_rateIsValue) && Equals(values, otherType.values))
					return true;
				var set = Values;
				var otherSet = otherType.Values;
				if (set == null || otherSet == null)
					return false;
				var baseTypeEqualityComparer = new Functor<object, object, bool>(Decorated.EqualityComparer.Equals);
				// The comparison is given a limit of 10, and only a definite true result counts as
				// equal.
				var result = CompareEnumerables.AreEqual(set, otherSet,baseTypeEqualityComparer, 10);
				return result.IsTrue;
			}

			public override int GetHashCode()
			{
				// Hashes only the decorated type, so types equal under Equals, which requires
				// equal decorated types, also hash equal.
				return Decorated.GetHashCode();
			}
			#endregion


			private readonly IEnumerable<object> values;
			private readonly Functor<object, double> f_rateIsValue;
			private IType setTypeElementTypeClosure;
		}

		private class RestrictedRangeType : DecoratorType
		{

			public RestrictedRangeType(IType decorated, object min, bool minIncluded, object max, bool maxIncluded)
				: base(decorated)
			{
				this.min = min;
				this.minIncluded = minIncluded;
				this.max = max;
				this.maxIncluded = maxIncluded;
			}

			#region Range

			/// <summary>
			/// Gets the lower bound of the range.
			/// </summary>
			public override object RangeTypeLowerBound
			{
				get { return min; }
			}

			/// <summary>
			/// Gets whether the lower bound is included in the range.
			/// </summary>
			public override bool RangeTypeLowerBoundIncluded
			{
				get { return minIncluded; }
			}

			/// <summary>
			/// Gets the upper bound of the range.
			/// </summary>
			public override object RangeTypeUpperBound
			{
				get { return max; }
			}

			/// <summary>
			/// Gets whether the upper bound is included in the range.
			/// </summary>
			public override bool RangeTypeUpperBoundIncluded
			{
				get { return maxIncluded; }
			}

			#endregion

			#region IType Members

			public override bool IsValue(object v)
			{
				if (Decorated.IsValue(v) == false)
					return false;
				// Both range checks rely on IsSmaller, so min and max must be comparable with
				// every value of the decorated type.
				if (IsSmaller(v, min))
					return false;
				if (IsSmaller(max, v))
					return false;
				// An excluded bound rejects the bound itself: with min 0 excluded, 0 fails because
				// 0 is not smaller than 0.
				if ((false == minIncluded) && (false == IsSmaller(min, v)))
					return false;
				if ((false == maxIncluded) && (false == IsSmaller(v, max)))
					return false;
				return true;
			}

			public override double RateIsValue(object v)
			{
				if (IsValue(v))
				{
					return 1.0;
				}
				return 0.0;
			}

			public override bool FromArbitraryValue(ref object v)
			{
				// Converts a copy so that v stays untouched when the converted value falls outside
				// the range.
				object e = v;
				if (base.FromArbitraryValue(ref e) == false)
					return false;
				if (IsValue(e) == false)
					return false;
				v = e;
				return true;
			}

			public override bool FromArbitraryValue(ref object v, string staticEnv, string dynEnv)
			{
				object e = v;
				if (base.FromArbitraryValue(ref e, staticEnv, dynEnv) == false)
					return false;
				if (IsValue(e) == false)
					return false;
				v = e;
				return true;
			}

			/// <summary>
			/// Converts a string into a value of this type
			/// </summary>
			/// <param name="s">The string to convert.</param>
			/// <returns>In depence on the implementation, it stores the converted value. (must not be null)</returns>
			public override object StringToValue(string s)
			{
				var v = base.StringToValue(s);
				if (IsValue(v) == false)
					throw new Exception("String cannot be converted to value of IType: " + s);
				return v;

			}

			/// <summary>
			/// Extracts the value in this type contained in the container object if container is an object that contains IType values for this type.
			/// </summary>
			/// <param name="container">for example a toplevel SessionManager Context or an object that presents contents in GUIs and supports for the transfer by drag and drop actions.</param>
			/// <param name="v">If the returned value is true it contains the value of this type.</param>
			public override bool FromValueContainer(object container, out object v)
			{
				if (base.FromValueContainer(container, out v) == false)
					return false;
				return IsValue(v);
			}

			public override IEnumerable<object> Values
			{
				get
				{
					// When min equals max, the range holds one value only if both ends are
					// included, and none otherwise.
					if (EqualityComparer.Equals(min, max))
					{
						if (minIncluded && maxIncluded)
						{
							return new OneValueEnumerable<object>(min);
						}
						return new EmptyEnumerable<object>();
					}

					var e = base.Values;
					if (e == null)
					{
						return null;
					}
					// Returns null when the decorated type cannot list its values, so callers must
					// handle a range with no enumeration.
					return e.Filter(IsValue);
				}
			}

			public override IEnumerable<IType> SuperTypes
			{
				get
				{
					return new[] { Decorated };
				}
			}

			#endregion



			private readonly object min;
			private readonly bool minIncluded;
			private readonly object max;
			private readonly bool maxIncluded;
		}
		
		private class RateIsValueType : DecoratorType
		{
			public RateIsValueType(IType baseType, Functor<object, double> rateIsValueFunctor)
				: base(baseType)
			{
				this.rateIsValueFunctor = rateIsValueFunctor;
			}

			public override double RateIsValue(object v)
			{
				// The functor is used as given; this type only changes how values are rated, not
				// which inputs are converted.
				return this.rateIsValueFunctor(v);
			}

			private Functor<object, double> rateIsValueFunctor;
		}
		#endregion
	}
}
