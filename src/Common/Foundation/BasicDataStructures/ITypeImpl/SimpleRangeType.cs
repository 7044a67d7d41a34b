/*
 * Defines a type whose values are the values of one supertype that fall between a lower and an
 * upper bound, where each bound can be included or excluded, with an optional unit text.
 * CreateRange<T> builds the range with a Comparer<T>-based ordering. For the integral primitives
 * it also stores a precomputed value count and an enumerator of the allowed values as functors.
 * Without those functors, NumberOfValues falls back to the base class and Values to the
 * supertype's values filtered by IsValue. Membership, parsing and formatting first delegate to the
 * supertype and then apply the bound checks, stripping the unit from input and appending it to
 * output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl
{
    /// <summary>
    /// The stored bounds are kept exactly as passed, even when excluded. The InitFor helpers step
    /// only their own local copies inward, so the bounds reported by the RangeTypeLowerBound and
    /// RangeTypeUpperBound members stay the caller's values.
    /// </summary>
    [ComVisible(false)]
    public class SimpleRangeType : TypeBase
    {
        /// <summary>
        /// The type being narrowed. Types, parsing, formatting and IsValue all dereference it, so
        /// it must be set for those members to work.
        /// </summary>
        IType m_SuperType;
        /// <summary>
        /// Bounds are boxed and are compared only through m_IsSmallerFunctor and through Equals.
        /// </summary>
        object m_LowerBound;
        bool m_LowerBoundIncluded;
        object m_UpperBound;
        bool m_UpperBoundIncluded;
        /// <summary>
        /// IsValue calls this without a null check, so a range built through the public constructor
        /// needs a functor for membership tests.
        /// </summary>
        Functor<object, object, bool> m_IsSmallerFunctor; // returns true, if the first instance is smaller than the second one.
        Functor<IType, int> m_NumberOfValuesFunctor; // functor to get the number of values. If null, the number of values is taken from the supertype.
        Functor<IType, IEnumerable<object>> m_ValuesFunctor; // functor to get the values. If null, the values are taken from the supertype.
        /// <summary>
        /// The unit is appended after a space when formatting outside the "Edit" environment, and
        /// is stripped as an exact suffix when parsing.
        /// </summary>
        string unit;
        FunctorO<object, string, bool> m_TryGetDefaultValueFunctor;	// For default value view mimic
        Functor<IReadSet<string>> m_DefaultValueViewsFunctor;			 // For default value view mimic

        #region Primitive range types

        /// <summary>
        /// Yields lower..upper inclusive. The break after yielding upper stops i++ from wrapping
        /// past sbyte.MaxValue, which would keep i &lt;= upper true forever when upper is 127. When
        /// lower &gt; upper, nothing is yielded.
        /// </summary>
        static IEnumerable<object> SByteRangeEnumerable(sbyte lower, sbyte upper)
        {
            for (sbyte i = lower; i <= upper; i++)
            {
                yield return i;
                if (i == upper) break;
            }
        }
        /// <summary>
        /// Exclusive bounds are made inclusive by stepping inward, then the count is taken in int
        /// because sbyte operands are promoted. For example, ]1, 5[ becomes 2..4 with a count of 3.
        /// The empty range ]3, 4[ becomes 4..3 with a count of 0. Both delegates capture the
        /// adjusted locals.
        /// </summary>
        static void InitForSByte(SimpleRangeType sRT, sbyte lowerBound, bool lowerBoundIncluded, sbyte upperBound, bool upperBoundIncluded)
        {
            if (!lowerBoundIncluded)
                lowerBound = (sbyte)(lowerBound + 1);

            if (!upperBoundIncluded)
                upperBound = (sbyte)(upperBound - 1);

            int nVals = (upperBound - lowerBound + 1);
            sRT.NumberOfValuesFunctor = delegate { return nVals; };
            sRT.ValuesFunctor = delegate { return SByteRangeEnumerable(lowerBound, upperBound); };
        }

        /// <summary>
        /// Same inclusive walk as the sbyte version; the break keeps an upper bound of 255 from
        /// wrapping i back to 0.
        /// </summary>
        static IEnumerable<object> ByteRangeEnumerable(byte lower, byte upper)
        {
            for (byte i = lower; i <= upper; i++)
            {
                yield return i;
                if (i == upper) break;
            }
        }
        /// <summary>
        /// Same inward adjustment as InitForSByte. The byte subtraction is done in int, so the
        /// count cannot wrap within byte.
        /// </summary>
        static void InitForByte(SimpleRangeType sRT, byte lowerBound, bool lowerBoundIncluded, byte upperBound, bool upperBoundIncluded)
        {
            if (!lowerBoundIncluded)
                lowerBound = (byte)(lowerBound + 1);

            if (!upperBoundIncluded)
                upperBound = (byte)(upperBound - 1);

            int nVals = (upperBound - lowerBound + 1);
            sRT.NumberOfValuesFunctor = delegate { return nVals; };
            sRT.ValuesFunctor = delegate { return ByteRangeEnumerable(lowerBound, upperBound); };
        }

        /// <summary>
        /// Inclusive walk; the break guards against wrapping at short.MaxValue.
        /// </summary>
        static IEnumerable<object> Int16RangeEnumerable(short lower, short upper)
        {
            for (short i = lower; i <= upper; i++)
            {
                yield return i;
                if (i == upper) break;
            }
        }
        /// <summary>
        /// Same scheme as InitForSByte, with the count computed in int.
        /// </summary>
        static void InitForInt16(SimpleRangeType sRT, short lowerBound, bool lowerBoundIncluded, short upperBound, bool upperBoundIncluded)
        {
            if (!lowerBoundIncluded)
                lowerBound = (short)(lowerBound + 1);

            if (!upperBoundIncluded)
                upperBound = (short)(upperBound - 1);

            int nVals = (upperBound - lowerBound + 1);
            sRT.NumberOfValuesFunctor = delegate { return nVals; };
            sRT.ValuesFunctor = delegate { return Int16RangeEnumerable(lowerBound, upperBound); };
        }

        /// <summary>
        /// Inclusive walk; the break guards against wrapping at ushort.MaxValue.
        /// </summary>
        static IEnumerable<object> UInt16RangeEnumerable(ushort lower, ushort upper)
        {
            for (ushort i = lower; i <= upper; i++)
            {
                yield return i;
                if (i == upper) break;
            }
        }
        /// <summary>
        /// Same scheme as InitForSByte. For example, [0, 65535] gives a count of 65536, which fits
        /// in int.
        /// </summary>
        static void InitForUInt16(SimpleRangeType sRT, ushort lowerBound, bool lowerBoundIncluded, ushort upperBound, bool upperBoundIncluded)
        {
            if (!lowerBoundIncluded)
                lowerBound = (ushort)(lowerBound + 1);

            if (!upperBoundIncluded)
                upperBound = (ushort)(upperBound - 1);

            int nVals = (upperBound - lowerBound + 1);
            sRT.NumberOfValuesFunctor = delegate { return nVals; };
            sRT.ValuesFunctor = delegate { return UInt16RangeEnumerable(lowerBound, upperBound); };
        }

        /// <summary>
        /// Inclusive walk; the break guards against wrapping at int.MaxValue.
        /// </summary>
        static IEnumerable<object> IntRangeEnumerable(int lower, int upper)
        {
            for (int i = lower; i <= upper; i++)
            {
                yield return i;
                if (i == upper) break;
            }
        }
        static void InitForInt(SimpleRangeType sRT, int lowerBound, bool lowerBoundIncluded, int upperBound, bool upperBoundIncluded)
        {
            if (!lowerBoundIncluded)
                lowerBound = lowerBound + 1;

            if (!upperBoundIncluded)
                upperBound = upperBound - 1;

            // The count is taken in long and capped at int.MaxValue because NumberOfValues is an int.
            long test = (long)upperBound - lowerBound + 1;
            // Example: int.MinValue..int.MaxValue gives 4294967296 in long, which is reported as
            // int.MaxValue.
            int nVals = ((test < int.MaxValue) ? (int)test : int.MaxValue);
            sRT.NumberOfValuesFunctor = delegate { return nVals; };
            sRT.ValuesFunctor = delegate { return IntRangeEnumerable(lowerBound, upperBound); };
        }

        static IEnumerable<object> UIntRangeEnumerable(uint lower, uint upper)
        {
            for (uint i = lower; i <= upper; i++)
            {
                yield return i;
                if (i == upper) break;
            }
        }
        /// <summary>
        /// Same inward adjustment as the other integral helpers, on uint.
        /// </summary>
        static void InitForUInt(SimpleRangeType sRT, uint lowerBound, bool lowerBoundIncluded, uint upperBound, bool upperBoundIncluded)
        {
            if (!lowerBoundIncluded)
                lowerBound = lowerBound + 1;

            if (!upperBoundIncluded)
                upperBound = upperBound - 1;

            // upperBound is promoted to ulong, so an empty range such as 6..5 gives 5 - 6, which
            // wraps to ulong.MaxValue, and adding 1 wraps to 0, so the count is 0. Convert.ToInt32
            // is only reached for values below int.MaxValue.
            ulong test = upperBound - (ulong)lowerBound + 1;
            int nVals = ((test < int.MaxValue) ? Convert.ToInt32(test) : int.MaxValue);

            sRT.NumberOfValuesFunctor = delegate { return nVals; };
            sRT.ValuesFunctor = delegate { return UIntRangeEnumerable(lowerBound, upperBound); };
        }

        static IEnumerable<object> LongRangeEnumerable(long lower, long upper)
        {
            for (long i = lower; i <= upper; i++)
            {
                yield return i;
                if (i == upper) break;
            }
        }
        /// <summary>
        /// Same inward adjustment as the other integral helpers, on long.
        /// </summary>
        static void InitForLong(SimpleRangeType sRT, long lowerBound, bool lowerBoundIncluded, long upperBound, bool upperBoundIncluded)
        {
            if (!lowerBoundIncluded)
                lowerBound = lowerBound + 1;

            if (!upperBoundIncluded)
                upperBound = upperBound - 1;

            // The unchecked reinterpretation gives the true distance even when the long
            // subtraction overflows. For example, long.MinValue..long.MaxValue gives
            // ulong.MaxValue, which is capped. When upper < lower, the first test short-circuits
            // and the count comes from the long expression, e.g. 6..5 gives 0.
            ulong test = unchecked((ulong)(upperBound - lowerBound));
            int nVals = ((upperBound < lowerBound || test < int.MaxValue) ? (int)(upperBound - lowerBound + 1) : int.MaxValue);
            sRT.NumberOfValuesFunctor = delegate { return nVals; };
            sRT.ValuesFunctor = delegate { return LongRangeEnumerable(lowerBound, upperBound); };
        }

        static IEnumerable<object> ULongRangeEnumerable(ulong lower, ulong upper)
        {
            for (ulong i = lower; i <= upper; i++)
            {
                yield return i;
                if (i == upper) break;
            }
        }
        /// <summary>
        /// Same inward adjustment as the other integral helpers, on ulong.
        /// </summary>
        static void InitForULong(SimpleRangeType sRT, ulong lowerBound, bool lowerBoundIncluded, ulong upperBound, bool upperBoundIncluded)
        {
            if (!lowerBoundIncluded)
                lowerBound = lowerBound + 1;

            if (!upperBoundIncluded)
                upperBound = upperBound - 1;

            // The count is capped at int.MaxValue because NumberOfValues is an int. The full range
            // 0..ulong.MaxValue wraps the count to 0 and is capped too.
            ulong test = upperBound - lowerBound + 1;
            // A count of 0 has two causes. It comes from an empty range such as 6..5, where upper
            // < lower, and 0 is returned. It also comes from the full range, where upper >= lower,
            // and int.MaxValue is returned.
            int nVals = ((test < int.MaxValue && (test > 0 || upperBound < lowerBound)) ? Convert.ToInt32(test) : int.MaxValue);

            sRT.NumberOfValuesFunctor = delegate { return nVals; };
            sRT.ValuesFunctor = delegate { return ULongRangeEnumerable(lowerBound, upperBound); };
        }
        
        /// <summary>
        /// Only the count is set, to int.MaxValue, regardless of the bounds. ValuesFunctor stays
        /// null, so Values falls back to filtering the supertype's values.
        /// </summary>
        static void InitForFloat(SimpleRangeType sRT, float lowerBound, bool lowerBoundIncluded, float upperBound, bool upperBoundIncluded)
        {
            sRT.NumberOfValuesFunctor = delegate { return int.MaxValue; };
        }
        
        /// <summary>
        /// Same as InitForFloat: the count is int.MaxValue and Values falls back to the supertype
        /// filter.
        /// </summary>
        static void InitForDouble(SimpleRangeType sRT, double lowerBound, bool lowerBoundIncluded, double upperBound, bool upperBoundIncluded)
        {
            sRT.NumberOfValuesFunctor = delegate { return int.MaxValue; };
        }

        #endregion Primitive range types

        /// <summary>
        /// Same as the overload below with no unit.
        /// </summary>
        public static IType CreateRange<T>(T lowerBound, bool lowerBoundIncluded, T upperBound, bool upperBoundIncluded)
        {
            return CreateRange(lowerBound, lowerBoundIncluded, upperBound, upperBoundIncluded, null);
        }

        public static IType CreateRange<T>(T lowerBound, bool lowerBoundIncluded, T upperBound, bool upperBoundIncluded, string unit)
        {
            // Both arguments are unboxed as T, so this comparer only accepts boxed T values.
            // Anything else throws InvalidCastException.
            Functor<object, object, bool> isSmallerFunctor = delegate (object obj1, object obj2)
            {
                return (Comparer<T>.Default.Compare((T)obj1, (T)obj2) < 0);
            };

            // The supertype is looked up from T, and the bounds are stored unadjusted. The unit is
            // set before any formatting can happen.
            SimpleRangeType sRT = new SimpleRangeType(ITypeServicePoint.TypeForType(typeof(T)), lowerBound, lowerBoundIncluded, upperBound, upperBoundIncluded, isSmallerFunctor);
            sRT.Unit = unit;

            // Only the listed primitives get precomputed functors. Any other T, such as decimal,
            // keeps null functors and uses the base count and the filtered supertype values.
            Type type = typeof(T);
            if (type == typeof(int)) InitForInt(sRT, (int)(object)lowerBound, lowerBoundIncluded, (int)(object)upperBound, upperBoundIncluded);
            else if (type == typeof(uint)) InitForUInt(sRT, (uint)(object)lowerBound, lowerBoundIncluded, (uint)(object)upperBound, upperBoundIncluded);
            else if (type == typeof(long)) InitForLong(sRT, (long)(object)lowerBound, lowerBoundIncluded, (long)(object)upperBound, upperBoundIncluded);
            else if (type == typeof(ulong)) InitForULong(sRT, (ulong)(object)lowerBound, lowerBoundIncluded, (ulong)(object)upperBound, upperBoundIncluded);
            else if (type == typeof(float)) InitForFloat(sRT, (float)(object)lowerBound, lowerBoundIncluded, (float)(object)upperBound, upperBoundIncluded);
            else if (type == typeof(double)) InitForDouble(sRT, (double)(object)lowerBound, lowerBoundIncluded, (double)(object)upperBound, upperBoundIncluded);
            else if (type == typeof(short)) InitForInt16(sRT, (short)(object)lowerBound, lowerBoundIncluded, (short)(object)upperBound, upperBoundIncluded);
            else if (type == typeof(ushort)) InitForUInt16(sRT, (ushort)(object)lowerBound, lowerBoundIncluded, (ushort)(object)upperBound, upperBoundIncluded);
            else if (type == typeof(byte)) InitForByte(sRT, (byte)(object)lowerBound, lowerBoundIncluded, (byte)(object)upperBound, upperBoundIncluded);
            else if (type == typeof(sbyte)) InitForSByte(sRT, (sbyte)(object)lowerBound, lowerBoundIncluded, (sbyte)(object)upperBound, upperBoundIncluded);

            sRT.ChangedWrapper.IgnoreEventHandlers = true;
            return sRT;
        }

        /// <summary>
        /// When set, this is called with the range itself and its result becomes NumberOfValues.
        /// When null, the base implementation is used.
        /// </summary>
        public Functor<IType, int> NumberOfValuesFunctor
        {
            get
            {
                return m_NumberOfValuesFunctor;
            }
            set
            {
                m_NumberOfValuesFunctor = value;
            }
        }

        /// <summary>
        /// When set, this is called with the range itself and its result becomes Values. When null,
        /// the supertype's values are filtered.
        /// </summary>
        public Functor<IType, IEnumerable<object>> ValuesFunctor
        {
            get
            {
                return m_ValuesFunctor;
            }
            set
            {
                m_ValuesFunctor = value;
            }
        }
        /// <summary>
        /// Stores the arguments as given and sets no count or values functors. Callers using this
        /// constructor directly get the fallback behaviour unless they assign the functors
        /// afterwards.
        /// </summary>
        public SimpleRangeType(IType superType, object lowerBound, bool lowerBoundIncluded, object upperBound, bool upperBoundIncluded, Functor<object, object, bool> isSmallerFunctor)
        {
            m_SuperType = superType;
            m_LowerBound = lowerBound;
            m_LowerBoundIncluded = lowerBoundIncluded;
            m_UpperBound = upperBound;
            m_UpperBoundIncluded = upperBoundIncluded;
            m_IsSmallerFunctor = isSmallerFunctor;
        }

        /// <summary>
        /// Falls back to the base ordering only when no functor was supplied.
        /// </summary>
        public override bool IsSmaller(object v1, object v2)
        {
            if (m_IsSmallerFunctor != null)
                return m_IsSmallerFunctor(v1, v2);

            return base.IsSmaller(v1, v2);
        }

        /// <summary>
        /// Exactly one supertype is reported. Equals relies on the other range having at most one
        /// as well.
        /// </summary>
        public override IEnumerable<IType> SuperTypes
        {
            get
            {
                return new OneValueEnumerable<IType>(m_SuperType);
            }
        }
        public override bool IsRangeType
        {
            get
            {
                return true;
            }
        }
        public override object RangeTypeLowerBound
        {
            get
            {
                return m_LowerBound;
            }
        }
        public override bool RangeTypeLowerBoundIncluded
        {
            get
            {
                return m_LowerBoundIncluded;
            }
        }
        public override object RangeTypeUpperBound
        {
            get
            {
                return m_UpperBound;
            }
        }
        public override bool RangeTypeUpperBoundIncluded
        {
            get
            {
                return m_UpperBoundIncluded;
            }
        }
        /// <summary>
        /// Reports the supertype's CLR types unchanged; the range adds no type of its own.
        /// </summary>
        public override IEnumerable<Type> Types
        {
            get 
            { 
                return m_SuperType.Types; 
            }
        }

        /// <summary>
        /// The count is derived from the functor or the base class. Assigning it always throws.
        /// </summary>
        public override int NumberOfValues
        {
            get
            {
                var numOfValsFunc = this.NumberOfValuesFunctor;
                if (numOfValsFunc != null)
                    return numOfValsFunc(this);
                return base.NumberOfValues;
            }
            set
            {
                throw new Exception("Setting number of values not supported");
            }
        }

        /// <summary>
        /// Checked in order: the values functor, then null when the supertype has no value list,
        /// then a lazy filter. m_SuperType.Values is read again when the filter runs.
        /// </summary>
        public override IEnumerable<object> Values
        {
            get
            {
                var fv = this.ValuesFunctor;
                if (fv != null)
                    return fv(this);

                if (m_SuperType.Values == null)
                    return null;

                return GetFilteredSupertypeValues();
            }
        }


        /// <summary>
        /// Lazy, so the bound checks run only while the caller enumerates, one supertype value at a
        /// time.
        /// </summary>
        IEnumerable<object> GetFilteredSupertypeValues()
        {
            foreach (object value in m_SuperType.Values)
            {
                if (IsValue(value))
                    yield return value;
            }
        }

        /// <summary>
        /// Any IEnumerable, including a string, takes this branch. It passes only if it has at
        /// least one element and every element passes recursively, and the loop stops at the first
        /// failure. Otherwise the supertype check comes first, then the bounds. For example, with
        /// ]1, 5], v = 1 fails the excluded-lower test because 1 &lt; 1 is false, while v = 5
        /// passes.
        /// </summary>
        public override bool IsValue(object v)
        {
            if (v is System.Collections.IEnumerable)
            {
                System.Collections.IEnumerable enumerable = (System.Collections.IEnumerable)v;
                // An empty enumerable starts as false and so is never accepted.
                bool retVal = CompareEnumerables.HasAtLeastCountValues(enumerable, 1);
                foreach (object o in enumerable)
                {
                    retVal &= IsValue(o);
                    if (!retVal)
                        break;
                }
                return retVal;
            }

            if (!m_SuperType.IsValue(v))
                return false;

            if (m_IsSmallerFunctor(m_UpperBound, v))
                return false;

            if (m_IsSmallerFunctor(v, (object)m_LowerBound))
                return false;

            if (!m_UpperBoundIncluded && !m_IsSmallerFunctor(v, m_UpperBound))
                return false;

            if (!m_LowerBoundIncluded && !m_IsSmallerFunctor(m_LowerBound, v))
                return false;

            return true;
        }

        /// <summary>
        /// The unit is removed only when the value is a string ending in exactly that text. For
        /// example, "12 mm" with unit "mm" leaves "12 " for the supertype to convert. v is replaced
        /// only when both conversion and the range check succeed.
        /// </summary>
        public override bool FromArbitraryValue(ref object v, string staticEnv, string dynEnv)
        {
            object vt = v;
            string u = Unit;

            // remove unit if possible
            if (!string.IsNullOrEmpty(u))
            {
                string stringValue = vt as string;
                if (stringValue != null && stringValue.EndsWith(u))
                    vt = stringValue.Substring(0, stringValue.Length - u.Length);
            }

            if (!m_SuperType.FromArbitraryValue(ref vt, staticEnv, dynEnv))
                return false;

            if (!IsValue(vt))
                return false;

            v = vt;
            return true;
        }

        /// <summary>
        /// When the supertype succeeds but the value is out of range, the method returns false, yet
        /// v still holds the converted value.
        /// </summary>
        public override bool FromValueContainer(object container, out object v)
        {
            if (!m_SuperType.FromValueContainer(container, out v))
                return false;

            return IsValue(v);
        }

        /// <summary>
        /// The rating is the supertype's unchanged; the bounds are not considered.
        /// </summary>
        public override double RateFromValueContainer(object container)
        {
            return m_SuperType.RateFromValueContainer(container);
        }

        public FunctorO<object, string, bool> TryGetDefaultValueFunctor
        {
            get
            {
                return m_TryGetDefaultValueFunctor;
            }
            set
            {
                m_TryGetDefaultValueFunctor = value;
            }
        }

        public Functor<IReadSet<string>> GetDefaultValueViewsFunctor
        {
            get
            {
                return m_DefaultValueViewsFunctor;
            }
            set
            {
                m_DefaultValueViewsFunctor = value;
            }
        }


        #region ResourceDependentTypeImpl
        /// <summary>
        /// An optional unit group is appended to the supertype's pattern, with the unit text
        /// inserted as is. For example, unit "mm" and pattern P give P(mm)?. With no supertype, or
        /// no supertype pattern, the result is null or unchanged.
        /// </summary>
        public override System.Text.RegularExpressions.Regex GetStringRepresentationRegex(string staticEnv, string dynEnv)
        {
            if (m_SuperType != null)
            {
                System.Text.RegularExpressions.Regex re = m_SuperType.GetStringRepresentationRegex(staticEnv, dynEnv);
                if (re != null)
                {
                    string u = Unit;
                    if (!string.IsNullOrEmpty(u))
                        re = new Regex(re.ToString() + "(" + u + ")?");
                }
                return re;
            }

            return null;
        }

        /// <summary>
        /// Delegates to the two-argument TryStringToValue and turns a failure into an exception.
        /// </summary>
        public override object StringToValue(string s)
        {
            object v;
            if (!TryStringToValue(s, out v))
                throw new Exception("Could not convert string to IType");

            return v;
        }

        /// <summary>
        /// Uses "SimpleType" as the static environment and no dynamic environment.
        /// </summary>
        public override bool TryStringToValue(string s, out object v)
        {
            return TryStringToValue(s, out v, "SimpleType", null);
        }

        /// <summary>
        /// Strips a trailing unit, then parses with the supertype, and then applies the range
        /// check. v keeps the parsed value even when the range check fails and false is returned.
        /// </summary>
        public override bool TryStringToValue(string s, out object v, string staticEnv, string dynEnv)
        {
            // try to delete unit string if given
            string u = Unit;
            if (!String.IsNullOrEmpty(u))
            {
                if (s.EndsWith(u))
                    s = s.Substring(0, s.Length - u.Length);
            }

            if (!m_SuperType.TryStringToValue(s, out v, staticEnv, dynEnv))
                return false;

            return IsValue(v);
        }

        /// <summary>
        /// In "Edit", the bare value is kept so that the edited text carries no unit. Any other
        /// environment, including null from the one-argument ValueToString, appends a space and the
        /// unit. For example, 5 with unit "mm" becomes "5 mm".
        /// </summary>
        private string AdjustString(string s, string staticEnv, string dynEnv)
        {
            if (staticEnv == "Edit")
            {
                return s;
            }
            else
            {
                string u = Unit;
                if (!string.IsNullOrEmpty(u))
                    s = s + " " + u;
            }
            return s;
        }

        /// <summary>
        /// Uses null environments, so the unit is always appended when set.
        /// </summary>
        public override string ValueToString(object o)
        {
            string s = m_SuperType.ValueToString(o);
            return AdjustString(s, null, null);
        }

        /// <summary>
        /// Formats through the supertype, then appends the unit unless the static environment is
        /// "Edit".
        /// </summary>
        public override string ValueToString(object o, string staticEnv, string dynEnv)
        {
            string s = m_SuperType.ValueToString(o, staticEnv, dynEnv);
            return AdjustString(s, staticEnv, dynEnv);
        }

        /// <summary>
        /// Plain stored text. Null or empty disables every unit handling above.
        /// </summary>
        public override string Unit
        {
            get
            {
                return unit;
            }
            set
            {
                unit = value;
            }
        }

        /// <summary>
        /// In the most cases this default value will be created or calculated.
        /// </summary>
        public override bool TryGetDefaultValue(string viewName, out object defaultValue)
        {
            // The functor takes the out value first and the view name second. Without a functor
            // there is no default.
            var f = m_TryGetDefaultValueFunctor;
            if (f != null)
                return f(out defaultValue, viewName);

            defaultValue = null;
            return false;
        }

        /// <summary>
        /// In every case only an existing set will be returned. If no set exists <c>null</c> will be returned.
        /// </summary>
        public override IReadSet<string> DefaultValueViewPointSet
        {
            get
            {
                // Without a functor the result is null.
                var f = m_DefaultValueViewsFunctor;
                if (f != null)
                    return f();

                return null;
            }
        }
        #endregion ResourceDependentTypeImpl

        /// <summary>
        /// After the base check, any IType matches when it is a range with one equal supertype,
        /// equal bounds by Equals, the same inclusion flags and the same unit. Boxed bounds of
        /// different numeric types, such as int 1 and long 1, are not Equal. The functors are not
        /// compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            IType type2 = obj as IType;
            if (base.Equals(obj))
                return true;

            return
                (type2 != null) &&
                (type2.IsRangeType) &&
                ((CompareEnumerables.HasAtMostCountValues(type2.SuperTypes, 1)) && (m_SuperType.Equals(type2.SuperTypes.FirstOrDefault()))) &&
                (m_LowerBound.Equals(type2.RangeTypeLowerBound)) &&
                (m_LowerBoundIncluded == type2.RangeTypeLowerBoundIncluded) &&
                (m_UpperBound.Equals(type2.RangeTypeUpperBound)) &&
                (m_UpperBoundIncluded == type2.RangeTypeUpperBoundIncluded) &&
                (String.Equals(this.Unit, type2.Unit));
        }

        /// <summary>
        /// Unit is left out of the hash. Equal ranges still hash alike, because Equals requires all
        /// these fields to match.
        /// </summary>
        public override int GetHashCode()
        {
            return FTuple.Get(m_SuperType, m_LowerBound, m_LowerBoundIncluded, m_UpperBound, m_UpperBoundIncluded).GetHashCode();
        }

        /// <summary>
        /// Interval notation in which an excluded bound uses the outward bracket, e.g. ]0, 10].
        /// Bounds are formatted through ValueToString, so a unit appears after each one: [0 mm, 10
        /// mm].
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (m_LowerBoundIncluded)
                sb.Append("[");
            else
                sb.Append("]");

            sb.Append(this.ValueToString(m_LowerBound));
            sb.Append(", ");
            sb.Append(this.ValueToString(m_UpperBound));

            if (m_UpperBoundIncluded)
                sb.Append("]");
            else
                sb.Append("[");

            return sb.ToString();
        }
    }
}
