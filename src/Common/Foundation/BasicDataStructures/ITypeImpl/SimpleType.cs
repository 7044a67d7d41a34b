/*
 * Supplies an IType whose behaviour comes from delegates held in fields. Each TypeBase override
 * calls its delegate when one is set, and otherwise falls back to TypeBase or to a default written
 * here. Create and Create1 build a type for a .NET type T, with ordering and parsing going through
 * Arithmetic<T>. RegisterStandardTypes builds the shared empty, unchangeable, IType, object, bool,
 * string, numeric, DateTime and Bool3 types and hands them to ITypeServicePoint, along with hooks
 * for enum types and transactioned types. String conversions carry a staticEnv and a dynEnv; a
 * staticEnv of "Automation" makes number parsing and number patterns use the en-US format instead
 * of the current culture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;

using FormatProviderHelper = torneTec.Common.Foundation.BasicDataStructures.Misc.FormatProviderHelper;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl
{
    /// <summary>
    /// SimpleTypes can be constructed from delegates and provide so a convenient way to construct types.
    /// </summary>

    [ComVisible(false)]
    public class SimpleType : TypeBase
    {
        /// <summary>
        /// Constructs an enum type from a .Net enum.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        static private IType GetStandardITypeForDotNetType(Type t)
        {
            // check whether t is an enum ...
            if (t.IsEnum)
            {
                // Enum types get a freshly built type on each call; nothing here caches the
                // result, so two calls for the same enum give two separate SimpleType instances.
                return GetStandardITypeForEnumType(t);
            }
            else
            {
                // Any type that is not an enum gets no type from this hook.
                return null;
            }
        }

        /// <summary>
        /// Fixed en-US culture used whenever staticEnv is "Automation", so parsing and regex
        /// patterns then ignore the current culture and always use the en-US signs and decimal
        /// separator.
        /// </summary>
        static private CultureInfo usCultureInfo = new CultureInfo("en-US");    


        /// <summary>
        /// Gives a type for T whose values are the non-null instances of T (from the Type
        /// constructor), ordered by Arithmetic&lt;T&gt;.IsSmaller and parsed through
        /// GetTryStringToValueFunctor. Unlike Create1, it sets no name functor and leaves
        /// ChangedWrapper event handling as it is.
        /// </summary>
        public static SimpleType Create<T>()
        {
            SimpleType t = new SimpleType(typeof(T));
            // The casts to T throw when either argument is not a T, and unboxing a null into a
            // value type T throws as well, so only values of this type should be compared.
            t.IsSmallerFunctor = delegate(object v1, object v2) { return Arithmetic<T>.IsSmaller((T)v1, (T)v2); };
            // The parse functor keeps a reference to t itself, so Unit and IsValue are read at
            // parse time; a unit or value check set after creation still applies to parsing.
            t.SetTryStringToValueFunctor(GetTryStringToValueFunctor<T>(t));

            return t;
        }

        /// <summary>
        /// Same setup as Create, plus a localized name and ChangedWrapper set to ignore event
        /// handlers; every standard type registered below that comes from a .NET type T is built
        /// this way.
        /// </summary>
        public static SimpleType Create1<T>()
        {
            SimpleType t = new SimpleType(typeof(T));
            t.IsSmallerFunctor = delegate(object v1, object v2) { return Arithmetic<T>.IsSmaller((T)v1, (T)v2); };
            t.SetTryStringToValueFunctor(GetTryStringToValueFunctor<T>(t));
            // The name is looked up by Localization.Localize with typeof(T) and the "Text" key;
            // the result is taken with "as string", so a non-string result gives a null name.
            t.SetNameFunctor(delegate(string staticEnv, string dynEnv) { return Localization.Localize(typeof(T), staticEnv, dynEnv, "Text", new object[] { }) as string; });
            // The standard types built in this class set this flag on their ChangedWrapper right
            // after creation.
            t.ChangedWrapper.IgnoreEventHandlers = true;
            return t;
        }

        /// <summary>
        /// Returns a delegate rather than a Regex, so the culture and the type's unit are read on
        /// every call. Each call picks a number format, builds the floating point pattern from the
        /// fixed sign, digit and exponent settings, and may append the unit. The float and double
        /// types below use it with 9/2 and 18/3 digit limits.
        /// </summary>
        private static Functor<string, string, Regex> GetGetStringRepresentationRegexFunctor(IType type, bool negativeAllowed, bool positiveAllowed, int numSignificantDigits, int numExpDigits)
        {
            // for those, that are still dependent to the format-strings.

            // If types are re-setted, these functors must be re-computed ...


            return delegate(string staticEnv, string dynEnv) { 
                
                // Read inside the delegate, so a culture change between calls changes the decimal
                // separator and signs in the next pattern.
                NumberFormatInfo nFI=CultureInfo.CurrentCulture.NumberFormat;

             
                // Automation callers get en-US signs and "." as decimal separator, matching the
                // en-US parsing in GetTryStringToValueFunctor.
                if (staticEnv == "Automation")
                {
                    nFI = usCultureInfo.NumberFormat;
                }
            
            

                // With the en-US format and the float settings (true, true, 9, 2) this yields
                // [-+]?\d{0,9}(\.\d{0,9})?([eE][-+]?\d{1,2})? before any unit is added.
                string s = CalculateGeneralFloatingPointRegex(negativeAllowed, positiveAllowed, numSignificantDigits, numExpDigits, nFI);
                // Read per call from the type passed in, so setting Unit later is reflected
                // without rebuilding the functor.
                string u = type.Unit;
                if (! string.IsNullOrEmpty(u))
                {
                    // The unit may follow, as its literal text after any spaces. This regex is
                    // rebuilt on every call, so culture changes are picked up.
                    s = s + "( *" + Regex.Escape(u) + ")?";
                }
                // The pattern has no ^ or $ anchors. With both signs allowed, every part of it can
                // match nothing, so a match is always found and its Length shows how much of the
                // input was recognised.
                return new Regex(s);
            };
        }
    

        /// <summary>
        /// Builds the pattern from left to right: a sign part, up to numSignificantDigits integer
        /// digits, an optional decimal separator with up to numSignificantDigits fraction digits,
        /// and an optional exponent. The sign strings from nFI are inserted without escaping. For
        /// example, with en-US and (true, true, 18, 3) the result is
        /// [-+]?\d{0,18}(\.\d{0,18})?([eE][-+]?\d{1,3})?.
        /// </summary>
        public static string CalculateGeneralFloatingPointRegex(bool negativeAllowed, bool positiveAllowed, int numSignificantDigits, int numExpDigits, NumberFormatInfo nFI)
        {
            StringBuilder allPosNeg = new StringBuilder();

            // When positive values are allowed, the sign is an optional character class; the
            // negative sign joins it only if negatives are allowed too, so (false, true) gives
            // [+]?.
            if (positiveAllowed)
            {
                allPosNeg.Append("[");
                if (negativeAllowed)
                {
                    // The negative sign goes first inside the class so that a "-" is read as a
                    // literal and not as a range between the neighbouring characters.
                    allPosNeg.Append(nFI.NegativeSign);
                }
                allPosNeg.Append(nFI.PositiveSign);
                allPosNeg.Append("]?");
            }
            else
            {
                // Without positive values the negative sign is mandatory and not optional, and
                // negativeAllowed is not consulted, so (x, false) gives a pattern that needs a
                // leading "-".
                allPosNeg.Append(nFI.NegativeSign);
            }

            StringBuilder res = new StringBuilder();
            res.Append(allPosNeg.ToString());

            // The lower bound of zero lets the integer part be empty, so ".5" and "5" both match.
            string s = "\\d{0," + numSignificantDigits.ToString() + "}";
            res.Append(s);

            // The backslash makes a "." separator literal; without it the pattern would take any
            // character as separator.
            res.Append("(\\" + nFI.NumberDecimalSeparator);
            s = "\\d{0," + numSignificantDigits.ToString() + "}";
            res.Append(s);
            res.Append(")?");

            // The exponent is "e" or "E", an optional sign, then one to numExpDigits digits; with
            // 2 digits "1e05" matches fully but "1e100" matches only up to "1e10".
            res.Append("([eE][");
            res.Append(nFI.NegativeSign);
            res.Append(nFI.PositiveSign);
            res.Append("]?\\d{1,");
            res.Append(numExpDigits);
            res.Append("})?");






            return res.ToString();
        }


        /// <summary>
        /// Returns the env-aware parse delegate used by Create and Create1. It removes one trailing
        /// copy of the type's unit, parses the rest as T with Arithmetic&lt;T&gt;.TryParse, and
        /// then requires the result to pass type.IsValue. For example, with Unit "mm" the input
        /// "5mm" is parsed as "5".
        /// </summary>
        private static FunctorO<object, string, string, string, bool> GetTryStringToValueFunctor<T>(IType type)
        {
            return delegate(out object v, string s, string staticEnv, string dynEnv)
            {
                string u = type.Unit;
                if (!string.IsNullOrEmpty(u))
                {
                    // Only a single trailing unit is cut off, and spaces in front of it stay in
                    // the string for TryParse to deal with; a unit elsewhere in the string is left
                    // untouched.
                    if (s.EndsWith(u))
                    {
                        s = s.Substring(0, s.Length - u.Length);
                    }
                }

                T t;
                bool b;

                // Automation input is parsed with NumberStyles.Any and the en-US format, so signs,
                // thousands separators, currency symbols, parentheses, surrounding white space and
                // exponents are all accepted.
                if (staticEnv == "Automation")
                {
                    NumberStyles ns = NumberStyles.Any;
                    IFormatProvider fi = usCultureInfo.NumberFormat;
                    b = Arithmetic<T>.TryParse(s, ns, fi, out t);
                }
                else
                {
                    // Every other environment uses the two-argument overload, whose culture and
                    // number styles are chosen inside Arithmetic<T>.
                    b = Arithmetic<T>.TryParse(s, out t);
                }

                // The out value is assigned on failure too, since an out parameter must always be
                // set; after a failed parse it holds whatever TryParse left in t.
                v = t;
                if (!b)
                {
                    return false;
                }
                // A successful parse still fails if the value is not a value of this type, so
                // range or instance checks set through IsValueFunctor also apply to parsed input.
                return type.IsValue(v);

            };
        }

        #region support for external management of equality of types (e.g. used by PropertyDeclarations)

        /// <summary>
        /// Opaque tag compared by the equality delegates installed in BaseEqualityOnEqualityTag; it
        /// has no meaning of its own inside this class.
        /// </summary>
        private object m_EqualityTag = null;

        public object EqualityTag
        {
            get
            {
                return m_EqualityTag;
            }
            set
            {
                m_EqualityTag = value;
            }
        }

        /// <summary>
        /// Makes equality of this type depend only on the tag. Another type is equal when it is a
        /// SimpleType whose tag is equal under object.Equals, and the hash is the tag's hash, so
        /// two types with equal tags compare equal even if their delegates differ. Hashing needs a
        /// non-null tag, because the hash delegate calls the tag's GetHashCode.
        /// </summary>
        public void BaseEqualityOnEqualityTag(object equalityTag)
        {
            EqualityTag = equalityTag;

            SetTypeEquality(
              delegate(SimpleType sT, IType t)
              {
                  // An IType that is not a SimpleType has no tag and is never equal here.
                  SimpleType sT2 = t as SimpleType;
                  if (sT2 == null)
                  {
                      return false;
                  }
                  // Tags are read at comparison time, so changing a tag later changes both
                  // equality and hash; a type already stored in a hash-based collection would then
                  // sit in the wrong bucket.
                  return object.Equals(sT.EqualityTag, sT2.EqualityTag);
              },
              delegate(SimpleType sT)
              {
                  return sT.EqualityTag.GetHashCode();
              }
              );
        }

        #endregion

        /// <summary>
        /// Used by the Equals and GetHashCode overrides; when either is null, that override uses
        /// the TypeBase behaviour.
        /// </summary>
        private Functor<SimpleType, IType, bool> m_EqualTypeFunctor;
        private Functor<SimpleType, int> m_TypeHashFunctor;


        /// <summary>
        /// Equals and GetHashCode each check their own delegate on its own, so setting only one of
        /// them leaves the other on the TypeBase behaviour and the two may disagree.
        /// </summary>
        public void SetTypeEquality(Functor<SimpleType, IType, bool> equalTypeFunctor,
          Functor<SimpleType, int> typeHashFunctor)
        {
            m_EqualTypeFunctor = equalTypeFunctor;
            m_TypeHashFunctor = typeHashFunctor;
        }



        #region SetFunctors

        /// <summary>
        /// A non-null lower bound functor is what makes IsRangeType true; the bound properties call
        /// these functors directly.
        /// </summary>
        private Functor<object> m_LowerBoundFunctor;
        private Functor<object> m_UpperBoundFunctor;

        /// <summary>
        /// Enforces that the two bounds are set or cleared together, so IsRangeType can look at the
        /// lower bound alone; passing two nulls turns the range off again.
        /// </summary>
        public void SetRangeFunctors(Functor<object> lowerBoundFunctor, Functor<object> upperBoundFunctor)
        {
            if ((lowerBoundFunctor != null) != (upperBoundFunctor != null))
            {
                throw new Exception("Functors must be either both null or both not null");
            }
            m_LowerBoundFunctor = lowerBoundFunctor;
            m_UpperBoundFunctor = upperBoundFunctor;
        }

        public void SetRangeValues(object minValue, object maxValue)
        {
            // The two values are captured in closures and returned unchanged on each read; their
            // order is not checked. The byte type below, for example, gets the bounds 0 and 255 as
            // boxed bytes.
            SetRangeFunctors(delegate { return minValue; }, delegate { return maxValue; });
        }





        #endregion

        /// <summary>
        /// When set, GetName returns its result instead of the TypeBase name.
        /// </summary>
        private Functor<string, string, string> nameFunctor;

        public void SetNameFunctor(Functor<string, string, string> nameFunctor)
        {
            this.nameFunctor = nameFunctor;
        }

        /// <summary>
        /// Used by IsSmaller; Create and Create1 fill it with the Arithmetic&lt;T&gt; comparison.
        /// </summary>
        private Functor<object, object, bool> m_IsSmallerFunctor;


        public Functor<object, object, bool> IsSmallerFunctor
        {
            get { return m_IsSmallerFunctor; }
            set { m_IsSmallerFunctor = value; }
        }




        /// <summary>
        /// This and the three ordering delegates after it are each read by the matching override
        /// below, which falls back to TypeBase while the delegate is null.
        /// </summary>
        private Functor<object, IEnumerable<object>> m_NextBiggerValuesFunctor;

        public Functor<object, IEnumerable<object>> NextBiggerValuesFunctor
        {
            get { return m_NextBiggerValuesFunctor; }
            set { m_NextBiggerValuesFunctor = value; }
        }

        private Functor<object, IEnumerable<object>> m_NextSmallerValuesFunctor;

        public Functor<object, IEnumerable<object>> NextSmallerValuesFunctor
        {
            get { return m_NextSmallerValuesFunctor; }
            set { m_NextSmallerValuesFunctor = value; }
        }

        private Functor<IEnumerable<object>> m_MaximalValuesFunctor;

        public Functor<IEnumerable<object>> MaximalValuesFunctor
        {
            get { return m_MaximalValuesFunctor; }
            set { m_MaximalValuesFunctor = value; }
        }


        private Functor<IEnumerable<object>> m_MinimalValuesFunctor;

        public Functor<IEnumerable<object>> MinimalValuesFunctor
        {
            get { return m_MinimalValuesFunctor; }
            set { m_MinimalValuesFunctor = value; }
        }



        /// <summary>
        /// Read by SupportsStringToValue; null leaves the answer to TypeBase.
        /// </summary>
        private Functor<Bool3> m_SupportsStringToValueFunctor;

        public Functor<Bool3> SupportsStringToValueFunctor
        {
            get { return m_SupportsStringToValueFunctor; }
            set { m_SupportsStringToValueFunctor = value; }
        }



        /// <summary>
        /// Takes staticEnv and dynEnv so the pattern can depend on them; float and double get one
        /// from GetGetStringRepresentationRegexFunctor.
        /// </summary>
        private Functor<string,string,Regex> m_GetStringRepresentationRegexFunctor;

        public Functor<string,string,Regex> GetStringRepresentationRegexFunctor
        {
            get { return m_GetStringRepresentationRegexFunctor; }
            set { m_GetStringRepresentationRegexFunctor = value; }
        }

        /// <summary>
        /// A parse delegate that signals failure by throwing. StringToValue lets the exception
        /// through, while TryStringToValueIntern catches it and moves on to the next fallback.
        /// </summary>
        private Functor<string, object> m_StringToValueFunctor;

        public Functor<string, object> StringToValueFunctor
        {
            get { return m_StringToValueFunctor; }
            set { m_StringToValueFunctor = value; }
        }

        /// <summary>
        /// Stored in the env-aware form; the two-argument property below converts in both
        /// directions, and SetTryStringToValueFunctor stores this form directly.
        /// </summary>
        private FunctorO<object, string, string, string, bool> m_TryStringToValueFunctor;

        /// <summary>
        /// Getting the property wraps the stored delegate so it is always called with staticEnv
        /// "SimpleType" and a null dynEnv. Setting it wraps the given two-argument delegate so the
        /// environments are dropped, which means a parser set this way never sees "Automation".
        /// </summary>
        public FunctorO<object,string,bool> TryStringToValueFunctor
        {
            get {
                // for compatibility
                FunctorO<object, string, string, string, bool> f = m_TryStringToValueFunctor;
                // No stored parser gives null, not a wrapper, so callers can test for its
                // presence.
                if (f == null)
                {
                    return null;
                }
                // The delegate closes over the local f, so a later change of the field does not
                // affect a wrapper that was already handed out.
                return delegate(out object v, string s) { return f(out v, s, "SimpleType", null); };
            }
            set
            {
                if (value == null)
                {
                    m_TryStringToValueFunctor = null;
                    return;
                }

                // The staticEnv and dynEnv arguments are discarded here.
                m_TryStringToValueFunctor = delegate(out object v, string s, string staticEnv, string dynEnv) { return value(out v, s); };
            }
        }

        /// <summary>
        /// Keeps an env-aware parser as is, so Automation handling inside it (as in
        /// GetTryStringToValueFunctor) reaches the parser.
        /// </summary>
        public void SetTryStringToValueFunctor(FunctorO<object, string, string, string,bool> f)
        {
            m_TryStringToValueFunctor = f;
        }



        /// <summary>
        /// Stored in the env-aware form; the property below adapts two-argument delegates in the
        /// same way as the parse property above.
        /// </summary>
        private Functor<object, string, string, string> m_ValueToStringFunctor;

        /// <summary>
        /// Reading gives a wrapper that calls the stored delegate with staticEnv "SimpleType" and a
        /// null dynEnv; writing stores a wrapper that ignores both environments.
        /// </summary>
        public Functor<object, string> ValueToStringFunctor
        {
            get {
                Functor<object, string, string, string> f = m_ValueToStringFunctor;
                if (f == null)
                {
                    return null;
                }
                return delegate(object o) { return f(o, "SimpleType", null); }; }
            set
            {
                if (value == null)
                {
                    m_ValueToStringFunctor = null;
                    return;
                }

                m_ValueToStringFunctor = delegate(object o, string staticEnv, string dynEnv) { return value(o); };
            }
        }

        /// <summary>
        /// Stores an env-aware formatter directly; the float and double types use it for their
        /// scientific format.
        /// </summary>
        public void SetValueToStringFunctor(Functor<object, string, string,string> f)
        {
            m_ValueToStringFunctor = f;
        }


        /// <summary>
        /// Returned by EqualityComparer when set; the flags enum type installs one that compares
        /// values as long.
        /// </summary>
        private IEqualityComparer<object> m_EqualityComparer;

        public void SetEqualityComparer(IEqualityComparer<object> eC)
        {
            m_EqualityComparer = eC;
        }

        /// <summary>
        /// Checked first by IsValue; the constructors taking a Type or a TypeConverter fill it.
        /// </summary>
        private Functor<object, bool> m_IsValueFunctor;

        public Functor<object, bool> IsValueFunctor
        {
            get { return m_IsValueFunctor; }
            set { m_IsValueFunctor = value; }
        }

        /// <summary>
        /// Serves RateIsValue, and IsValue falls back to it when IsValueFunctor is null, counting
        /// any rating above zero as a value.
        /// </summary>
        private Functor<object, double> m_RateIsValueFunctor;

        public Functor<object, double> RateIsValueFunctor
        {
            get { return m_RateIsValueFunctor; }
            set { m_RateIsValueFunctor = value; }
        }

        /// <summary>
        /// Stored in the env-aware form that FromArbitraryValue calls directly.
        /// </summary>
        private Functor<object, string, string, Pair<bool, object>> m_FromArbitraryValueFunctor;

        public Functor<object, Pair<bool, object>> FromArbitraryValueFunctor
        {
            get {
                Functor<object, string, string, Pair<bool, object>> f = m_FromArbitraryValueFunctor;
                if (f == null)
                {
                    return null;
                }
                // The property wrapper passes "TypeBase" as staticEnv, unlike the "SimpleType"
                // used by the other wrappers in this class.
                return delegate(object o) { return f(o, "TypeBase", null); };
            }
            set
            {
                if (value == null)
                {
                    m_FromArbitraryValueFunctor = null;
                    return;
                }
                m_FromArbitraryValueFunctor = delegate(object o, string staticEnv, string dynEnv) { return value(o); };
            }
        }




        /// <summary>
        /// Stores an env-aware conversion that receives the caller's staticEnv and dynEnv
        /// unchanged.
        /// </summary>
        public void SetFromArbitraryValueFunctor(Functor<object, string, string, Pair<bool, object>> f)
        {
            m_FromArbitraryValueFunctor = f;
        }

        /// <summary>
        /// Returns a pair whose First tells success and whose Second is the extracted value;
        /// FromValueContainer below interprets it.
        /// </summary>
        private Functor<object, Pair<bool, object>> m_FromValueContainerFunctor;

        public Functor<object, Pair<bool, object>> FromValueContainerFunctor
        {
            get
            {
                return m_FromValueContainerFunctor;
            }
            set
            {
                m_FromValueContainerFunctor = value;
            }
        }

        /// <summary>
        /// When null, RateFromValueContainer derives a rating of 1.0 or 0.0 from
        /// FromValueContainer.
        /// </summary>
        private Functor<object, double> m_RateFromValueContainerFunctor;

        public Functor<object,double> RateFromValueContainerFunctor
        {
            get
            {
                return m_RateFromValueContainerFunctor;
            }
            set
            {
                m_RateFromValueContainerFunctor = value;
            }
        }


        /// <summary>
        /// Set by the NumberOfValues setter or the NumberOfValuesFunctor property; while null,
        /// NumberOfValues counts Values.
        /// </summary>
        private Functor<int> m_NumberOfValuesFunctor;

        /// <summary>
        /// Called as (out value, viewName) by TryGetDefaultValue; while null there is no default
        /// value.
        /// </summary>
        private FunctorO<object, string, bool> m_TryGetDefaultValueFunctor;

        public FunctorO<object, string, bool> TryGetDefaultValueFunctor
        {
            get { return m_TryGetDefaultValueFunctor; }
            set { m_TryGetDefaultValueFunctor = value; }
        }

        /// <summary>
        /// Read by DefaultValueViewPointSet, which returns null while this is unset.
        /// </summary>
        private Functor<IReadSet<string>> m_DefaultValueViewsFunctor;

        public Functor<IReadSet<string>> GetDefaultValueViewsFunctor
        {
            get { return m_DefaultValueViewsFunctor; }
            set { m_DefaultValueViewsFunctor = value; }
        }
        #region some constructors

        /// <summary>
        /// Leaves every delegate unset, so until some are set IsValue accepts any object and Types
        /// is null.
        /// </summary>
        public SimpleType()
        {
            m_NumberOfValuesFunctor = null;
        }

        /// <summary>
        /// Registers t as the only .NET type and accepts exactly the non-null instances of t; for
        /// typeof(int) a boxed 5 passes, while a boxed 5L and null fail.
        /// </summary>
        public SimpleType(Type t)
          : this()
        {
            List<Type> l = new List<Type>();
            l.Add(t);
            Types = l;
            IsValueFunctor = delegate(object v)
            {
                return v != null && t.IsInstanceOfType(v);
            };
        }

        /// <summary>
        /// Builds the whole type from a TypeConverter. This constructor does not chain to the
        /// parameterless one and sets no Types, so Types stays null.
        /// </summary>
        public SimpleType(TypeConverter tC)
        {
            // Validity is whatever the converter's IsValid reports for the object.
            IsValueFunctor = delegate(Object obj) { return tC.IsValid(obj); };
            // A null input or a source type the converter cannot take yields (false, input).
            // Otherwise ConvertFrom is called, and any exception it throws is not caught here.
            FromArbitraryValueFunctor = delegate(object obj)
            {
                if (obj == null)
                {
                    return new Pair<bool, object>(false, obj);
                }
                if (!tC.CanConvertFrom(obj.GetType()))
                {
                    return new Pair<bool, object>(false, obj);
                }
                object o = tC.ConvertFrom(obj);
                return new Pair<bool, object>(true, o);
            };
            // The values are the converter's standard values, fetched anew on every read of
            // Values.
            ValuesFunctor = delegate()
            {
                return WrapTypelessEnumerable<object>.Create(tC.GetStandardValues());
            };

            // Returns null without trying when the converter cannot read strings, so callers
            // cannot tell this case from a converter that produced null.
            StringToValueFunctor = delegate(string s)
            {
                if (!tC.CanConvertFrom(typeof(string)))
                {
                    return null;
                }
                return tC.ConvertFrom(s);
            };

            // Converters that cannot write strings fall back to the object's own ToString, with
            // null kept as null.
            ValueToStringFunctor = delegate(object obj)
            {
                if (!tC.CanConvertTo(typeof(string)))
                {
                    if (obj == null)
                    {
                        return null;
                    }
                    return obj.ToString();
                }
                string s = tC.ConvertTo(obj, typeof(string)) as string;
                return s;
            };
        }
        #endregion

        #region overriden methods from TypeBase


        /// <summary>
        /// The name functor wins when set; otherwise TypeBase supplies the name.
        /// </summary>
        public override string GetName(string staticEnv, string dynEnv)
        {
            Functor<string, string, string> f = nameFunctor;
            if (f != null)
            {
                return f(staticEnv, dynEnv);
            }
            else
            {
                return base.GetName(staticEnv, dynEnv);
            }
        }

        /// <summary>
        /// Per-instance flag that only IsSelfTransactionedType reports;
        /// GetTransactionedTypeForType1 below looks at the static set and the recognizers instead.
        /// </summary>
        private bool isSelfTransactionedType;

        public void SetIsSelfTransactionType(bool b)
        {
            isSelfTransactionedType = b;
        }

        public override bool IsSelfTransactionedType()
        {
            return isSelfTransactionedType;
        }

        /// <summary>
        /// A null field means "not set", and the getter then returns the TypeBase super types.
        /// </summary>
        private IEnumerable<IType> m_SuperTypes;
        public override IEnumerable<IType> SuperTypes
        {
            get
            {
                IEnumerable<IType> e = this.m_SuperTypes;
                if (e == null)
                {
                    return base.SuperTypes;
                }
                else
                {
                    return e;
                }
            }
            set
            {
                m_SuperTypes = value;
            }
        }

        /// <summary>
        /// Only the lower bound is checked, which is enough because SetRangeFunctors never leaves
        /// just one bound set.
        /// </summary>
        public override bool IsRangeType
        {
            get
            {
                return m_LowerBoundFunctor != null;
            }
        }

        public override object RangeTypeLowerBound
        {
            get
            {
                // The functor is invoked without a null check, so reading a bound on a type whose
                // IsRangeType is false throws; check IsRangeType first.
                return m_LowerBoundFunctor();
            }
        }

        public override bool RangeTypeLowerBoundIncluded
        {
            get
            {
                // A bound counts as included when it is itself a value of the type; the integral
                // types above store their bounds as boxed values of their own type, so both ends
                // pass the instance check.
                object o = RangeTypeLowerBound;
                return IsValue(o);
            }
        }

        public override object RangeTypeUpperBound
        {
            get
            {
                return m_UpperBoundFunctor();
            }
        }

        public override bool RangeTypeUpperBoundIncluded
        {
            get
            {
                object o = RangeTypeUpperBound;
                return IsValue(o);
            }
        }



        /// <summary>
        /// The configured comparison is used when present, otherwise TypeBase decides the order.
        /// </summary>
        public override bool IsSmaller(object v1, object v2)
        {
            Functor<object, object, bool> f = this.IsSmallerFunctor;
            if (f != null)
            {
                return f(v1, v2);
            }
            else
            {
                return base.IsSmaller(v1, v2);
            }
        }

        /// <summary>
        /// A set functor is called on every read, so its result is not cached.
        /// </summary>
        public override IEnumerable<object> MaximalValues
        {
            get
            {
                Functor<IEnumerable<object>> f = MaximalValuesFunctor;
                if (f != null)
                {
                    return f();
                }
                else
                {
                    return base.MaximalValues;
                }
            }
        }

        /// <summary>
        /// Same pattern as MaximalValues: the functor is called on each read, and TypeBase decides
        /// when it is null.
        /// </summary>
        public override IEnumerable<object> MinimalValues
        {
            get
            {
                Functor<IEnumerable<object>> f = MinimalValuesFunctor;
                if (f != null)
                {
                    return f();
                }
                else
                {
                    return base.MinimalValues;
                }
            }
        }

        /// <summary>
        /// Delegates to NextBiggerValuesFunctor for every v, with TypeBase as fallback.
        /// </summary>
        public override IEnumerable<object> NextBiggerValues(object v)
        {
            Functor<object, IEnumerable<object>> f = NextBiggerValuesFunctor;
            if (f != null)
            {
                return f(v);
            }
            else
            {
                return base.NextBiggerValues(v);
            }
        }

        /// <summary>
        /// Delegates to NextSmallerValuesFunctor for every v, with TypeBase as fallback.
        /// </summary>
        public override IEnumerable<object> NextSmallerValues(object v)
        {
            Functor<object, IEnumerable<object>> f = NextSmallerValuesFunctor;
            if (f != null)
            {
                return f(v);
            }
            else
            {
                return base.NextSmallerValues(v);
            }
        }


        /// <summary>
        /// Plain storage without a TypeBase fallback; null unless a constructor or a caller sets
        /// it.
        /// </summary>
        private IEnumerable<Type> m_Types;

        public override IEnumerable<Type> Types
        {
            get
            {
                return m_Types;
            }
            set
            {
                m_Types = value;
            }
        }

        /// <summary>
        /// A null functor makes Values null, which NumberOfValues turns into -1 and
        /// TryStringToValueIntern treats as "nothing to search".
        /// </summary>
        private Functor<IEnumerable<object>> m_ValuesFunctor;

        public override IEnumerable<object> Values
        {
            get
            {
                Functor<IEnumerable<object>> f = m_ValuesFunctor;
                if (f == null)
                {
                    return null;
                }
                return f();
            }
            set
            {
                // Wraps the given sequence in a closure; a lazily built sequence such as
                // AllIntsEnumerable is therefore run again on each enumeration.
                ValuesFunctor = delegate() { return value; };
            }
        }

        public Functor<IEnumerable<object>> ValuesFunctor
        {
            get { return m_ValuesFunctor; }
            set { m_ValuesFunctor = value; }
        }

        /// <summary>
        /// A comparer set through SetEqualityComparer replaces the TypeBase one completely.
        /// </summary>
        public override IEqualityComparer<object> EqualityComparer
        {
            get
            {
                IEqualityComparer<object> c = m_EqualityComparer;
                if (c == null)
                {
                    return base.EqualityComparer;
                }
                return c;
            }
        }

        /// <summary>
        /// Decides in a fixed order: IsValueFunctor if set, else a RateIsValue rating above zero
        /// (so 0.5 counts as a value and 0.0 does not), else true. A type with neither delegate
        /// accepts everything, null included.
        /// </summary>
        public override bool IsValue(object v)
        {
            if (IsValueFunctor != null)
            {
                return IsValueFunctor(v);
            }

            Functor<object, double> f = RateIsValueFunctor;
            if (f != null)
            {
                return f(v) > 0.0;
            }

            return true;
        }

        /// <summary>
        /// Only RateIsValueFunctor is used here; IsValueFunctor does not feed into the rating.
        /// </summary>
        public override double RateIsValue(object v)
        {
            Functor<object, double> f = this.RateIsValueFunctor;
            if (f != null)
            {
                return f(v);
            }
            else
            {
                return base.RateIsValue(v);
            }
        }

        /// <param name="v">
        /// input in, answer out
        /// </param>

        public override bool FromArbitraryValue(ref object v, string staticEnv, string dynEnv)
        {

            // Tries three ways in order. A set conversion functor decides alone. Otherwise a value
            // that already passes IsValue is kept as it is. Otherwise the value's ToString is
            // parsed with the caller's environments. For the int type, the string "42" fails
            // IsValue, so its text "42" is parsed and v becomes the int 42.
            Functor<object, string, string, Pair<bool, object>> f = this.m_FromArbitraryValueFunctor;
            if (f != null)
            {
                Pair<bool, object> p = f(v, staticEnv, dynEnv);
                if (!p.First)
                {
                    // When the functor declines, v is left as given and none of the later
                    // fallbacks are tried.
                    return false;
                }
                v = p.Second;
                return true;
            }
            if (IsValue(v))
            {
                return true;
            }
            // A null input has no text to parse, so unless IsValue accepted null the result is
            // false.
            string s = null;
            if (v != null)
            {
                s = v.ToString();
            }
            object ov;
            if (s != null)
            {
                bool b = TryStringToValue(s, out ov, staticEnv, dynEnv);
                if (b)
                {
                    v = ov;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Without a functor, or when it returns a null pair, the result is false with v null.
        /// Otherwise v receives the pair's Second even when First reports failure.
        /// </summary>
        public override bool FromValueContainer(object container, out object v)
        {
            Functor<object, Pair<bool, object>> f = this.FromValueContainerFunctor;
            if (f == null)
            {
                v = null;
                return false;
            }
            Pair<bool, object> p = f(container);
            if (p == null)
            {
                v = null;
                return false;
            }
            v = p.Second;
            return p.First;
        }




        /// <summary>
        /// Without a rating functor the rating is binary: 1.0 if the container yields a value, else
        /// 0.0.
        /// </summary>
        public override double RateFromValueContainer(object container)
        {
          if (RateFromValueContainerFunctor==null)
          {
            object v;
            if (FromValueContainer(container,out v))
            {
              return 1.0;
            }
            return 0.0;
          }
          return RateFromValueContainerFunctor(container);
        }


        /// <summary>
        /// The count comes from the functor when set; otherwise Values is enumerated in full, and
        /// -1 stands for a type without a Values sequence. The char, uint, ulong and DateTime types
        /// below set neither, so they report -1.
        /// </summary>
        public override int NumberOfValues
        {
            get
            {
                Functor<int> f = m_NumberOfValuesFunctor;
                if (f != null)
                {
                    return f();
                }
                IEnumerable<object> e = Values;
                if (e == null)
                {
                    return -1;
                }
                // Counting walks the whole sequence; the int and long types set NumberOfValues
                // explicitly, so their long sequences are never counted here.
                return CompareEnumerables.Count(e);
            }
            set
            {
                // The setter freezes the given number in a closure that replaces any earlier
                // NumberOfValuesFunctor.
                m_NumberOfValuesFunctor = delegate { return value; };
            }
        }

        public Functor<int> NumberOfValuesFunctor
        {
            get { return m_NumberOfValuesFunctor; }
            set { m_NumberOfValuesFunctor = value; }
        }

        /// <summary>
        /// Exceptions from StringToValueFunctor reach the caller here, unlike in
        /// TryStringToValueIntern.
        /// </summary>
        public override object StringToValue(string s)
        {
            if (StringToValueFunctor != null)
            {
                return StringToValueFunctor(s);
            }
            return base.StringToValue(s);
        }

        /// <summary>
        /// The functor is asked on each call; when it is null, TypeBase answers.
        /// </summary>
        public override Bool3 SupportsStringToValue()
        {
            Functor<Bool3> f = m_SupportsStringToValueFunctor;
            if (f != null)
            {
                return f();
            }
            return base.SupportsStringToValue(); 
        }

        /// <summary>
        /// The regex functor receives the caller's environments, so the "Automation" switch in
        /// GetGetStringRepresentationRegexFunctor is reachable from here.
        /// </summary>
        public override Regex GetStringRepresentationRegex(string staticEnv, string dynEnv)
        {
            // for those, that are still dependent to the format-strings.
          
            // If types are re-setted, these functors must be re-computed ...

            Functor<string, string, Regex> f = this.m_GetStringRepresentationRegexFunctor;
            if (f != null)
            {
                return f(staticEnv, dynEnv);
            }
            return base.GetStringRepresentationRegex(staticEnv, dynEnv);
        }



        /// <summary>
        /// The overload without environments passes staticEnv "SimpleType" and a null dynEnv, as
        /// the property wrappers do.
        /// </summary>
        public override bool TryStringToValue(string s, out object v)
        {
            return TryStringToValueIntern(s, "SimpleType", null, out v);
        }

        /// <summary>
        /// Passes the caller's environments through, so Automation parsing can apply.
        /// </summary>
        public override bool TryStringToValue(string s, out object v, string staticEnv, string dynEnv)
        {
            return TryStringToValueIntern(s, staticEnv, dynEnv, out v);
        }

        /// <summary>
        /// When an env-aware parser is set it alone decides, with no further fallback. Otherwise
        /// the string itself is tried as a value, then StringToValueFunctor with exceptions
        /// swallowed, then a scan of Values for one whose ValueToString equals s. The
        /// TypeConverter-built types, which set no parser, go through these fallbacks.
        /// </summary>
        private bool TryStringToValueIntern(string s, string staticEnv, string dynEnv, out object v)
        {

            FunctorO<object, string, string, string, bool> f = this.m_TryStringToValueFunctor;
            bool b;
            if (f != null)
            {
                b = f(out v, s, staticEnv, dynEnv);
                return b;
            }
            else
            {
                // For the string type, and for any type with no value check at all, the input
                // string is accepted as its own value at this point.
                if (IsValue(s))
                {
                    v = s;
                    return true;
                }
                Functor<string, object> stringToValueFunctor = StringToValueFunctor;
                if (stringToValueFunctor != null)
                {
                    try
                    {
                        // Success here means only that no exception was thrown; a null returned by
                        // the functor is passed on as the value.
                        v = stringToValueFunctor(s);
                        return true;
                    }
                    catch
                    {
                    }
                }
            
                // The comparison is an ordinal string equality in the given environments, and the
                // scan stops at the first match, so among values with the same text the earliest
                // one wins.
                IEnumerable<object> vs = this.Values;
                if (vs != null)
                {
                    foreach (object o in vs)
                    {
                        if (this.ValueToString(o, staticEnv, dynEnv) == s)
                        {
                            v = o;
                            return true;
                        }
                    }
                }
                v = null;
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Uses staticEnv "SimpleType" with a null dynEnv, like the other environment-free
        /// overloads.
        /// </summary>
        public override string ValueToString(object o)
        {
            return ValueToString(o, "SimpleType", null);
        }

        /// <summary>
        /// A formatter set for the type takes over completely, so the unit is then not appended.
        /// Without one, null becomes the empty string and other values use ToString plus a space
        /// and the unit, so 5 with unit "mm" gives "5 mm".
        /// </summary>
        public override string ValueToString(object o, string staticEnv, string dynEnv)
        {
            if (m_ValueToStringFunctor != null)
            {
                return m_ValueToStringFunctor(o, staticEnv,dynEnv);
            }
            if (o == null)
            {
                return String.Empty;
            }

            if (!string.IsNullOrEmpty(unit))
            {
                return o.ToString() + " " + unit;
            }
            return o.ToString();
        }

        /// <summary>
        /// Read by ValueToString, by the parse functors from GetTryStringToValueFunctor, and by the
        /// regex functors, all at call time.
        /// </summary>
        private string unit;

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
        /// Gets the default value of this type. Default value is
        /// 
        /// the unique value that a value-declaration of this type will get by default.
        /// </summary>
        public override bool TryGetDefaultValue(string viewName, out object defaultValue)
        {
            // The view name is handed to the functor unchanged; without a functor there is no
            // default, and defaultValue is null.
            FunctorO<object, string, bool> f = this.m_TryGetDefaultValueFunctor;
            if (f != null)
            {
                return f(out defaultValue, viewName);
            }
            defaultValue = null;
            return false;
        }


        /// <summary>
        /// A null result here means no explicit set of view points.
        /// </summary>
        public override IReadSet<string> DefaultValueViewPointSet
        {
            get 
            {
                Functor<IReadSet<string>> f = this.m_DefaultValueViewsFunctor;
                if (f != null)
                {
                    return f();
                }

                // use "natural" default
                return null;
            }
        }

        /// <summary>
        /// Objects that are not ITypes are never equal, even when an equality delegate is set; for
        /// ITypes the delegate, if any, decides.
        /// </summary>
        public override bool Equals(object obj)
        {
            IType t = obj as IType;
            if (t == null)
            {
                return false;
            }
            Functor<SimpleType, IType, bool> f = m_EqualTypeFunctor;
            if (f == null)
            {
                return base.Equals(obj);
            }
            return f(this, t);
        }

        /// <summary>
        /// Must agree with Equals; BaseEqualityOnEqualityTag sets both delegates together for that
        /// reason.
        /// </summary>
        public override int GetHashCode()
        {
            Functor<SimpleType, int> f = m_TypeHashFunctor;
            if (f == null)
            {
                return base.GetHashCode();
            }
            return f(this);
        }

        #region Creation methods

        /// <summary>
        /// Builds the type whose values are ITypes. Null counts as a value, and a value is shown by
        /// its own GetName, or as an empty string for null or for objects that are not ITypes.
        /// </summary>
        private static IType CreateITypeType()
        {
            SimpleType iTypeType = new SimpleType();
            iTypeType.IsValueFunctor = delegate(object obj) { return obj == null ? true : obj is IType; };
            iTypeType.SetNameFunctor(delegate { return "IType"; });
            // Assigned to the field directly so the formatter receives the caller's environments
            // and passes them on to GetName.
            iTypeType.m_ValueToStringFunctor = delegate(object obj, string staticEnv, string dynEnv) 
            { 
                IType t = obj as IType;
                if (t == null)
                {
                    return "";
                }
                return t.GetName(staticEnv,dynEnv); };
            iTypeType.ChangedWrapper.IgnoreEventHandlers = true;
            return iTypeType;
        }

        /// <summary>
        /// The empty type doubles as a "done" marker: once it is registered, later calls return at
        /// once, so the standard types are built only once per process.
        /// </summary>
        public static void RegisterStandardTypes()
        {
            if (ITypeServicePoint.emptyType != null)
                return;

          // Installed first, so enum types can be built through ITypeServicePoint from here on.
          ITypeServicePoint.TypeTypeDefaultFunctor=GetStandardITypeForDotNetType;

            // The empty type has no .NET types, no values, a count of 0, rejects every object, and
            // formats anything as null.
            SimpleType emptyType = new SimpleType();
            emptyType.Types = new EmptyEnumerable<Type>();
            emptyType.Values = new EmptyEnumerable<object>();
            emptyType.NumberOfValues = 0;
            emptyType.IsValueFunctor = delegate(object v) { return false; };
            emptyType.ValueToStringFunctor = delegate(object o) { return null; };
            emptyType.ChangedWrapper.IgnoreEventHandlers = true;
            ITypeServicePoint.emptyType = emptyType;

            // The unchangeable type reports one value while its Values sequence is empty. With no
            // value check set, IsValue accepts every object.
            SimpleType unchangeableType = new SimpleType();
            unchangeableType.Types = new EmptyEnumerable<Type>();
            unchangeableType.Values = new EmptyEnumerable<object>();
            unchangeableType.NumberOfValues = 1;
            unchangeableType.ChangedWrapper.IgnoreEventHandlers = true;
            ITypeServicePoint.unchangeableType = unchangeableType;

            ITypeServicePoint.ITypeType = CreateITypeType();

            // Create1 rejects null through the instance check, so the value check is replaced
            // afterwards to accept every object, null included; the type was already registered,
            // but it is the same instance.
            SimpleType objectType = SimpleType.Create1<object>();
            ITypeServicePoint.SetTypeForType(typeof(object), objectType);
            objectType.IsValueFunctor = delegate(object obj) { return true; };

            SimpleType boolType = SimpleType.Create1<bool>();
           
            // Each value is listed, so TryStringToValueIntern could also match by text, though the
            // parser below takes precedence.
            boolType.Values = new object[] { true, false };
            boolType.NumberOfValues = 2;
            boolType.StringToValueFunctor = delegate(string s) { return (object)Boolean.Parse(s); };
            // Setting the property replaces the parser from Create1, and this parser ignores
            // staticEnv and dynEnv. bool.TryParse accepts "True" or "false" in any letter case;
            // "0" and "1" are added as false and true, so "1" gives true, while "yes" fails with v
            // false.
            boolType.TryStringToValueFunctor = delegate(out object v, string s)
              {
                  bool b;
                  bool success = bool.TryParse(s, out b);
                  if (!success)
                  {
                      switch (s)
                      {
                          case "0":
                              success = true;
                              b = false;
                              break;
                          case "1":
                              success = true;
                              b = true;
                              break;
                      }
                  }
                  v = b;
                  return success;
              };

            ITypeServicePoint.boolType = boolType;

            // Built from the Type constructor and not Create1, so it has no ordering and no
            // parser; TryStringToValueIntern then accepts any string as itself. Non-string objects
            // format as null.
            SimpleType stringType = new SimpleType(typeof(string));
            stringType.SetNameFunctor(delegate(string staticEnv, string dynEnv) { return Localization.Localize(typeof(string), staticEnv, dynEnv, "Text", new object[] { }) as string; });
            stringType.NumberOfValues = int.MaxValue;
            stringType.ValueToStringFunctor = delegate(object s) { return s as string; };
            stringType.ChangedWrapper.IgnoreEventHandlers = true;
            ITypeServicePoint.stringType = stringType;

            // Values enumerates 0 to 255 as boxed bytes, matching the count of 256.
            SimpleType byteType = Create1<byte>();
            byteType.Values = AllValuesEnumerable<byte>(Byte.MinValue, Byte.MaxValue);
            byteType.NumberOfValues = 256;
            byteType.SetRangeValues(Byte.MinValue, Byte.MaxValue);
            ITypeServicePoint.SetTypeForType(typeof(byte), byteType);

            // Values enumerates -128 to 127 as boxed sbytes; the range starts at -128 with 256
            // entries.
            SimpleType sbyteType = Create1<sbyte>();
            sbyteType.Values = AllValuesEnumerable<sbyte>(SByte.MinValue, SByte.MaxValue);
            sbyteType.NumberOfValues = 256;
            sbyteType.SetRangeValues(SByte.MinValue, SByte.MaxValue);
            ITypeServicePoint.SetTypeForType(typeof(sbyte), sbyteType);

            // Only the bounds are set; without Values or a count, NumberOfValues reports -1.
            SimpleType charType = Create1<char>();
            charType.SetRangeValues(Char.MinValue, Char.MaxValue);
            ITypeServicePoint.SetTypeForType(typeof(char), charType);

            // Enumerates 0 to 65535 as boxed ushorts.
            SimpleType uShortType = Create1<ushort>();
            uShortType.Values = AllValuesEnumerable<ushort>(System.UInt16.MinValue, System.UInt16.MaxValue);
            uShortType.NumberOfValues = 65536;
            uShortType.SetRangeValues(System.UInt16.MinValue, System.UInt16.MaxValue);
            ITypeServicePoint.SetTypeForType(typeof(ushort), uShortType);

            // Registers the uint type with its full bounds; it has no Values, so its count is -1.
            SimpleType uLongType = Create1<uint>();
            uLongType.SetRangeValues(System.UInt32.MinValue, System.UInt32.MaxValue);
            ITypeServicePoint.SetTypeForType(typeof(uint), uLongType);

            // Registers the ulong type with its full bounds; it has no Values, so its count is -1.
            SimpleType uLLongType = Create1<ulong>();
            uLLongType.SetRangeValues(System.UInt64.MinValue, System.UInt64.MaxValue);
            ITypeServicePoint.SetTypeForType(typeof(ulong), uLLongType);

            // Enumerates -32768 to 32767 as boxed shorts, 65536 values in all.
            SimpleType shortType = Create1<short>();
            shortType.Values = AllValuesEnumerable<short>(Int16.MinValue, Int16.MaxValue);
            shortType.NumberOfValues = 65536;
            shortType.SetRangeValues(Int16.MinValue, Int16.MaxValue);
            ITypeServicePoint.SetTypeForType(typeof(short), shortType);

            // Values alternate around zero (0, 1, -1, 2, -2, ...) and are produced lazily. The
            // count is fixed so the sequence is never counted. This type is stored in
            // ITypeServicePoint.intType, not registered through SetTypeForType.
            SimpleType intType = Create1<int>();
            intType.Values = AllIntsEnumerable();
            intType.NumberOfValues = int.MaxValue;
            intType.SetRangeValues(int.MinValue, int.MaxValue);
            ITypeServicePoint.intType = intType;

            // Same layout as int, with boxed longs, stored in ITypeServicePoint.longType.
            SimpleType llongType = Create1<long>();
            llongType.Values = AllLongsEnumerable();
            llongType.NumberOfValues = int.MaxValue;
            llongType.SetRangeValues(long.MinValue, long.MaxValue);
            ITypeServicePoint.longType = llongType;

            // The "S" format strings used by the float and double formatters below are interpreted
            // by this provider.
            IFormatProvider scientificFormatProvider = FormatProviderHelper.GetScientificFormatProvider(null);

            SimpleType floatType = Create1<float>();
            // The formatter ignores both environments, so float output looks the same under
            // Automation. Input patterns allow up to 9 digits on each side of the separator and a
            // 2-digit exponent.
            floatType.SetValueToStringFunctor(delegate(object v, string staticEnv, string dynEnv) { return String.Format(scientificFormatProvider, "{0:S########}", v); });
            floatType.GetStringRepresentationRegexFunctor = GetGetStringRepresentationRegexFunctor(floatType, true, true, 9, 2);
            floatType.NumberOfValues = int.MaxValue;
            floatType.SetRangeValues(float.MinValue, float.MaxValue);
            ITypeServicePoint.floatType = floatType;

            // Double uses the same scheme with up to 18 digits per side and a 3-digit exponent.
            SimpleType doubleType = Create1<double>();
            doubleType.SetValueToStringFunctor(delegate(object v, string staticEnv, string dynEnv) { return String.Format(scientificFormatProvider, "{0:S#################}", v); });
            doubleType.GetStringRepresentationRegexFunctor = GetGetStringRepresentationRegexFunctor(doubleType, true, true, 18, 3);
            doubleType.NumberOfValues = int.MaxValue;
            doubleType.SetRangeValues(double.MinValue, double.MaxValue);
            ITypeServicePoint.doubleType = doubleType;

            // Decimal gets a count but no bounds, so IsRangeType is false for it.
            SimpleType decimalType = Create1<decimal>();
            decimalType.NumberOfValues = int.MaxValue;

            ITypeServicePoint.SetTypeForType(typeof(decimal), decimalType);

            // DateTime keeps only the Create1 defaults: instance check, Arithmetic ordering and
            // parsing, and a localized name.
            SimpleType dateTimeType = Create1<DateTime>();
            ITypeServicePoint.SetTypeForType(typeof(System.DateTime), dateTimeType);


            // TryStringToValue still goes through the Arithmetic<Bool3> parser from Create1;
            // Bool3.Parse only serves StringToValue.
            SimpleType boolTriType = Create1<Bool3>();
            boolTriType.Values = new object[] { Bool3.True, Bool3.False, Bool3.Unknown };
            boolTriType.NumberOfValuesFunctor = delegate { return 3; };
            boolTriType.StringToValueFunctor = delegate(string s)
            {
                return (object)Bool3.Parse(s);
            };

            // Registered both under the name "Bool3" and under its .NET type.
            ITypeServicePoint.SetTypeForName("Bool3", boolTriType);
            ITypeServicePoint.SetTypeForType(typeof(Bool3), boolTriType);

            // The casts pick the delegate types the service point expects; both transaction hooks
            // end up in GetTransactionedTypeForType1.
            ITypeServicePoint.TransactionedTypeForTypeFunctor = (Functor<IType,Functor<IDisposable>,IType>)GetTransactionedTypeForType;
            ITypeServicePoint.SetTransactionedTypeForTypeFunctor((Functor<IType, Functor<IDisposable>,VoidFunctor<VoidFunctor>,IType>)GetTransactionedTypeForType1);
            ITypeServicePoint.SetRegisterSelfTransactionedTypeFunctor((VoidFunctor<IType>)RegisterSelfTransactionedType);
            ITypeServicePoint.SetRegisterSelfTransactionedTypeRecognizerFunctor((VoidFunctor<Functor<IType,bool>>) RegisterSelfTransactionedTypeRecognizer);
        }

        /// <summary>
        /// Builds a type for an enum t. Values are the enum's members, parsing uses Enum.Parse, and
        /// members are shown by their localized names. A plain enum is returned at that point; an
        /// enum marked [Flags] is wrapped in a SimpleSetType whose operations combine members
        /// bitwise, and gets its own value check, formatter and comparer.
        /// </summary>
        private static IType GetStandardITypeForEnumType(Type t)
        {
            SimpleType sT = new SimpleType();
            // Both the enum and its underlying integral type are listed as .NET types of this
            // type.
            sT.Types = new Type[] { t, t.GetEnumUnderlyingType() };
            sT.Values = WrapTypelessEnumerable<object>.Create(Enum.GetValues(t));
            // The member count is taken once, so the count functor does not call Enum.GetValues
            // again.
            int nOV = Enum.GetValues(t).Length;
            sT.NumberOfValuesFunctor = delegate { return nOV; };
            // Enum.IsDefined throws for an argument of the wrong type, which is caught and read as
            // "not a value". It is also false for combined flags, so the flags type below replaces
            // this check.
            sT.IsValueFunctor = delegate(object v) { try { return Enum.IsDefined(t, v); } catch { return false; } };

            sT.TryStringToValueFunctor = delegate(out object result, string s)
            {
                try
                {
                    // The two-argument Enum.Parse is case-sensitive and also accepts comma lists
                    // and numeric strings.
                    result = Enum.Parse(t, s);
                }
                catch (Exception e)
                {
                    DebugHelper.Use(e);
                    result = null;
                    return false;
                }
                return true;
            };


            sT.ValueToStringFunctor = delegate (object v)
              {
                  if (v == null)
                  {
                      return String.Empty;
                  }
                  // The lookup key is the member name from Enum.GetName, with fixed environment
                  // strings instead of the caller's.
                  return Localization.Localize(Enum.GetName(t, v), "GetStandardITypeForEnumType", "GetStandardITypeForEnumType", "Text", new object[] { }) as string;
              };

            sT.ChangedWrapper.IgnoreEventHandlers = true;

            // The attribute is looked up on t only, without inherited ones; no FlagsAttribute
            // means a plain enum type.
            if (t.GetCustomAttributes(typeof(FlagsAttribute), false).Length == 0)
            {
                return sT;
            }


            // special: Enum set type !!!!!!!!!!!!

            Type enumUnderlyingType = t.GetEnumUnderlyingType();

            // The set type takes the element type sT and four delegates: membership, adding,
            // removing and listing elements. All of them convert values to long so that every
            // integral underlying type fits.
            SimpleSetType simpleType = new SimpleSetType(sT,
             
              // real "isElement"
              delegate(object v, object elem)
              {
                  // An element that cannot be converted is not a member. A zero element is
                  // contained only in a zero set; any other element needs all its bits set, so
                  // 0b0110 contains 0b0010 but not 0b0001.
                  long vl;
                  try
                  {
                      vl = (long)Convert.ChangeType(elem, typeof(long));
                  }
                  catch
                  {
                      return false;
                  }
                  // The set value is converted outside the try, so a value that cannot be
                  // converted throws here.
                  long vv = (long)Convert.ChangeType(v, typeof(long));
                  if (vl == 0)
                  {
                      return (vv == vl);
                  }
                  return ((vv & vl) == vl);
              }
              ,

              // setAdd
              delegate(object v, IList elem)
              {
                  // Folds the element list into the current set value with bitwise OR, working in
                  // long so that every integral underlying type fits. For example, a set of 0b0100
                  // plus elements { 1, 2 } gives 0b0111, which is then converted back to the
                  // enum.
                  return Enum.ToObject(t, elem.Cast<object>().Select<object, long>(delegate(object x) { return (long)Convert.ChangeType(x, typeof(long)); }).Aggregate<long, long>((long)Convert.ChangeType(v, typeof(long)), delegate(long s, long a) { return s | a; }));
              }
            ,
              // setDel
              delegate(object v, IList elem)
              {
                  // Clears the bits of every element from the set value, so 0b0111 minus { 1 }
                  // gives 0b0110, converted back to the enum.
                  return Enum.ToObject(t, elem.Cast<object>().Select<object, long>(delegate(object x) { return (long)Convert.ChangeType(x, typeof(long)); }).Aggregate<long, long>((long)Convert.ChangeType(v, typeof(long)), delegate(long s, long a) { return s & ~a; }));
              }
            ,
              // setElementsFunctor

              delegate(object v)
              {
                  // A zero set lists a single boxed int 0. Otherwise it lists each defined
                  // non-zero member whose bits are all contained in the value, as a number of the
                  // underlying type and not as an enum. With A=1, B=2, C=4 and AB=3, the value 7
                  // lists 1, 2, 4 and 3.
                  long vAsLong = (long)Convert.ChangeType(v, typeof(long));

                  if (vAsLong == 0)
                  {
                      return new object[] { 0 };
                  }
                  return sT.Values.Select<object, long>(delegate(object o) { return (long)Convert.ChangeType(o, typeof(long)); }).Where<long>(
                    delegate(long i)
                    {
                        return i != 0 && ((vAsLong & i) == i);
                    }).
                    Select<long, object>(delegate(long x) { return Convert.ChangeType(x, enumUnderlyingType); });
              }
            );

            // Creates a set from an element list by starting at zero of the underlying type and
            // adding the elements through the set type.
            simpleType.CreateFunctor =
              delegate(ref object set, IList elements)
              {
                  // The literal 0 is converted to the enum's underlying type so the start value
                  // has that integral type.
                  set = Convert.ChangeType((Int32)0, enumUnderlyingType);

                  set = simpleType.SetTypeAddElements(set, elements);
                  return true;
              };

            // Only boxed values of exactly the enum type can pass; numbers of the underlying type,
            // as produced by the element listing, are not values of this type. FlagEnumHelper
            // decides which bit combinations are legal.
            simpleType.IsValueFunctor = delegate(object v)
              {
                  if (v == null || (v.GetType() != t))
                  {
                      return false;
                  }
                  return FlagEnumHelper.IsLegalFlagValue(t, (Enum)(v));
              };

            simpleType.ValueToStringFunctor = delegate(object o)
            {
                if (o == null)
                {
                    return string.Empty;
                }
                // Joins the localized names of the members found this way with commas, so A|C
                // gives "A,C" with A and C localized. A zero value matches no member and the
                // aggregate stays at its null seed, so it is shown as null.
                string r=
                  sT.Values.
                  Where(
                      delegate(object v)
                      {
                          // Both operands are read as long, whatever the enum's underlying type.
                          // Defined non-zero members whose bits are all contained in the value
                          // are listed, as in the element list.
                          return
                                    Convert.ToInt64(v) != 0 && (Convert.ToInt64(o) & Convert.ToInt64(v)) == Convert.ToInt64(v);
                      }
                  ).Aggregate((string)null,
                      delegate(string s, object v)
                      {
                          return (s != null ? s + "," : string.Empty) + sT.ValueToString(v);
                      }
                      );
                return r;

            };

            // As for sT, the enum and its underlying type are both listed.
            simpleType.Types = new Type[] { t, t.GetEnumUnderlyingType() };
            // The current comparer is captured before it is replaced, so the new comparer
            // delegates to the old one instead of to itself.
            IEqualityComparer<object> baseEqualityComparer=simpleType.EqualityComparer;
          simpleType.SetEqualityComparer(
            new FunctorBasedEqualityComparer<object>(delegate(object t1, object t2) 
      {
          try
          {
              // Both sides are compared as long, so an enum member and a number of the same value
              // are equal; objects that cannot be converted, null included, are unequal.
              long t1l=(long) Convert.ChangeType(t1,typeof(long));
              long t2l=(long) Convert.ChangeType(t2,typeof(long));
              return baseEqualityComparer.Equals(t1l,t2l);

          }
          catch
          {
              return false;
          }
  }
       ,delegate(object o) { return baseEqualityComparer.GetHashCode(o); }
          ));
            // Like the other built types, the set type's ChangedWrapper is set to ignore event
            // handlers before it is returned.
            simpleType.ChangedWrapper.IgnoreEventHandlers = true;
            return simpleType; 
        }






        /// <summary>
        /// Enumerates minValue to maxValue inclusive, so the count is maxValue - minValue + 1,
        /// converting each int to T on the way. For sbyte that is Range(-128, 256). The sequence is
        /// lazy and converts again on each enumeration.
        /// </summary>
        private static IEnumerable<object> AllValuesEnumerable<T>(int minValue, int maxValue)
        {
            return System.Linq.Enumerable.Range(minValue, maxValue - minValue + 1).Select<int, object>(delegate(int i) { return Convert.ChangeType(i,typeof(T));});
        }

        /// <summary>
        /// Yields boxed ints in the order 0, 1, -1, 2, -2 and onward, lazily, so the first values
        /// come at once.
        /// </summary>
        private static IEnumerable<object> AllIntsEnumerable()
        {
            yield return 0;
            for (int i=1;i<int.MaxValue; i++)
            {
                yield return i;
                yield return -i;
            }
        }

        /// <summary>
        /// Yields boxed longs in the same alternating order as AllIntsEnumerable.
        /// </summary>
        private static IEnumerable<object> AllLongsEnumerable()
        {
            yield return 0L;
            for (long i=1;i<long.MaxValue; i++)
            {
                yield return i;
                yield return -i;
            }
        }

      /// <summary>
      /// Types added through RegisterSelfTransactionedType; the HashSet relies on each IType's own
      /// Equals and GetHashCode, so tag-based equality applies to SimpleTypes here.
      /// </summary>
      static private HashSet<IType> selfTransactionedTypeSet = new HashSet<IType>();

      /// <summary>
      /// Adding a type a second time has no effect, since the set keeps one copy.
      /// </summary>
      private static void RegisterSelfTransactionedType(IType type)
      {
        selfTransactionedTypeSet.Add(type);
      }

        /// <summary>
        /// Recognizers are asked in the order they were registered, and the first one to return
        /// true ends the search.
        /// </summary>
        static private List<Functor<IType, bool>> selfTransationedTypeRecoginzerList = new List<Functor<IType, bool>>();

        /// <summary>
        /// Recognizers are only added, never removed, and duplicates are kept.
        /// </summary>
        private static void RegisterSelfTransactionedTypeRecognizer(Functor<IType, bool> recognizer)
        {
            selfTransationedTypeRecoginzerList.Add(recognizer);
        }

        /// <summary>
        /// Creation of the default transactioned type for simple types.
        /// </summary>

        private static IType GetTransactionedTypeForType(IType type, Functor<IDisposable> transactionFunctor)
        {
            // Same lookup as GetTransactionedTypeForType1, with no delegate for registering
            // disposers.
            return GetTransactionedTypeForType1(type,transactionFunctor,null);
        }

        /// <summary>
        /// Returns the type unchanged when it equals one of seven standard types (bool, int, long,
        /// float, double, unchangeable, empty), was registered as self-transactioned, or is
        /// accepted by a recognizer. Every other type, including the string, byte and decimal
        /// types, is wrapped in a TransactionedTyped together with the transaction functor and the
        /// disposer registration delegate.
        /// </summary>
        private static IType GetTransactionedTypeForType1(IType type, Functor<IDisposable> transactionFunctor, VoidFunctor<VoidFunctor> registerDisposerFunctor)
        {
            // The checks use type.Equals, so a type that only compares equal to a standard one,
            // for example through an equality tag, is returned unchanged too.
            if (type.Equals(ITypeServicePoint.boolType))
            {
                return type;
            }

            if (type.Equals(ITypeServicePoint.intType))
            {
                return type;
            }

            if (type.Equals(ITypeServicePoint.longType))
            {
                return type;
            }

            if (type.Equals(ITypeServicePoint.floatType))
            {
                return type;
            }

            if (type.Equals(ITypeServicePoint.doubleType))
            {
                return type;
            }

            if (type.Equals(ITypeServicePoint.unchangeableType))
            {
                return type;
            }

            if (type.Equals(ITypeServicePoint.emptyType))
            {
                return type;
            }

            if (selfTransactionedTypeSet.Contains(type))
            {
                return type;
            }

            foreach (Functor<IType, bool> f in selfTransationedTypeRecoginzerList)
            {
                if (f(type))
                {
                    return type;
                }
            }

            // A new wrapper is made on every call; nothing here caches it per type.
            return new TransactionedTyped(type, transactionFunctor,registerDisposerFunctor);
        }


            #endregion
    }
}
