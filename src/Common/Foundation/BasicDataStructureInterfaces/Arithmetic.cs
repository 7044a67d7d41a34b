/*
 * Lets generic code do arithmetic, ordering, parsing and formatting on any type T by calling
 * delegates registered per type. Because the class is a static generic, each closed type such as
 * Arithmetic<double> keeps its own set of functors and its own Zero, One and IsCompleteOrder. The
 * operation methods only forward to whatever was set, so the matching Set call must come first.
 * Registering an IsSmaller or Compare functor also publishes an object-typed wrapper to
 * ArithemticObjectConverter, where callers that know only the runtime Type or an instance can look
 * it up.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using IsSmallerFunctionality = torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<object, object, bool>;
using CompareFunctionality = torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<object, object, int>;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    [ComVisible(false)]
    public static class Arithmetic<T>
    {
        #region Add
        /// <summary>
        /// Null until SetAddFunctor runs; Add invokes it directly, so calling Add first throws
        /// NullReferenceException.
        /// </summary>
        private static Functor<T, T, T> addFunctor;

        public static void SetAddFunctor(Functor<T, T, T> f)
        {
            Arithmetic<T>.addFunctor = f;
        }

        /// <summary>
        /// Same pattern for Subtract, Minus, Mult, Divide and Inverse: no fallback, the registered
        /// functor alone decides the result, including any division-by-zero or overflow behaviour.
        /// </summary>
        public static T Add(T v1, T v2)
        {
            return addFunctor(v1, v2);
        }
        #endregion

        #region Subtract
        private static Functor<T, T, T> subtractFunctor;

        public static void SetSubtractFunctor(Functor<T, T, T> f)
        {
            Arithmetic<T>.subtractFunctor = f;
        }

        public static T Subtract(T v1, T v2)
        {
            return subtractFunctor(v1, v2);
        }
        #endregion

        #region Minus
        private static Functor<T, T> minusFunctor;

        public static void SetMinusFunctor(Functor<T, T> f)
        {
            Arithmetic<T>.minusFunctor = f;
        }

        public static T Minus(T v)
        {
            return minusFunctor(v);
        }
        #endregion

        #region Zero
        /// <summary>
        /// Holds default(T) until the setter runs; nothing derives it from the add functor.
        /// </summary>
        private static T zero;

        public static T Zero
        {
            get { return zero; }
            set { zero = value; }
        }
        #endregion

        #region Mult
        private static Functor<T, T, T> multFunctor;

        public static void SetMultFunctor(Functor<T, T, T> f)
        {
            Arithmetic<T>.multFunctor = f;
        }

        public static T Mult(T v1, T v2)
        {
            return multFunctor(v1, v2);
        }
        #endregion

        #region Divide
        private static Functor<T, T, T> divideFunctor;

        public static void SetDivideFunctor(Functor<T, T, T> f)
        {
            Arithmetic<T>.divideFunctor = f;
        }

        public static T Divide(T v1, T v2)
        {
            return divideFunctor(v1, v2);
        }
        #endregion

        #region Inverse
        private static Functor<T, T> inverseFunctor;

        public static void SetInverseFunctor(Functor<T, T> f)
        {
            Arithmetic<T>.inverseFunctor = f;
        }

        public static T Inverse(T v)
        {
            return inverseFunctor(v);
        }
        #endregion

        #region One
        /// <summary>
        /// Like Zero, this is default(T) until assigned, so for int it reads 0, not 1, before
        /// setup.
        /// </summary>
        private static T one;

        public static T One
        {
            get { return one; }
            set { one = value; }
        }
        #endregion

        #region IsSmaller
        private static Functor<T, T, bool> isSmallerFunctor;

        /// <summary>
        /// Replaces any earlier functor for T, both here and in the converter's table keyed by
        /// typeof(T). The wrapper reads the field at call time, so a later Set call is seen through
        /// the old registration too.
        /// </summary>
        public static void SetIsSmallerFunctor(Functor<T, T, bool> f)
        {
            isSmallerFunctor = f;

            ArithemticObjectConverter.RegisterIsSmallerFunctor(typeof(T),
                delegate(object oA, object oB)
                    {
                        // The casts throw InvalidCastException if the object arguments are not T,
                        // or are null when T is a value type.
                        return isSmallerFunctor((T)oA, (T)oB);
                    });
        }

        public static bool IsSmaller(T v1, T v2)
        {
            // Prefers the dedicated functor, then falls back to Compare < 0; with neither set,
            // every pair counts as not smaller.
            return isSmallerFunctor != null
                       ? isSmallerFunctor(v1, v2)
                       : compareFunctor != null ? compareFunctor(v1, v2) < 0 : false; 
        }
        #endregion

        #region Compare
        private static Functor<T, T, int> compareFunctor;

        /// <summary>
        /// Mirrors SetIsSmallerFunctor: stores the functor and registers an object-typed wrapper
        /// with the converter under typeof(T).
        /// </summary>
        public static void SetCompareFunctor(Functor<T, T, int> f)
        {
            compareFunctor = f;

            ArithemticObjectConverter.RegisterCompareFunctor(typeof(T),
                delegate(object oA, object oB)
                    {
                        return compareFunctor((T)oA, (T)oB);
                    });
        }

        /// <summary>
        /// Prefers the compare functor; otherwise it builds a three-way result from IsSmaller.
        /// Example with isSmaller as "&lt;": (3,5) gives -1; (5,3) first tests false, then
        /// isSmaller(3,5) is true, giving 1; (4,4) gives 0.
        /// </summary>
        public static int Compare(T v1, T v2)
        {
            if (compareFunctor != null)
            {
                return compareFunctor(v1, v2);
            }
            else if (isSmallerFunctor != null)
            {
                if (isSmallerFunctor(v1, v2))
                {
                    return -1;
                }
                else if (isSmallerFunctor(v2, v1))
                {
                    return 1;
                }
                return 0;
            }

            // With neither functor set, all values compare as equal.
            return 0;
        }

        #endregion

        #region IsCompleteOrder
        /// <summary>
        /// Only stored here; nothing in this class reads it.
        /// </summary>
        private static bool isCompleteOrder;

        public static bool IsCompleteOrder
        {
            get
            {
                return isCompleteOrder;
            }
            set
            {
                isCompleteOrder = value;
            }
        }
        #endregion

        #region TryParse
        /// <summary>
        /// Shaped like the framework's numeric TryParse overloads, so a method group such as
        /// double.TryParse can be passed to SetTryParseFunctor.
        /// </summary>
        public delegate bool TryParseFunctor(string s, NumberStyles numberStyle, IFormatProvider formatProvider, out T v);

        private static TryParseFunctor tryParseFunctor;

        public static void SetTryParseFunctor(TryParseFunctor f)
        {
            tryParseFunctor = f;
        }

        public static bool TryParse(string s, NumberStyles numberStyle, IFormatProvider formatProvider, out T result)
        {
            if (tryParseFunctor != null)
            {
                return tryParseFunctor(s, numberStyle, formatProvider, out result);
            }

            // Without a parse functor every string fails, and result is set to default(T).
            result = default (T);
            return false;
        }

        public static bool TryParse(string s, out T result)
        {
            // Uses NumberStyles.Any and a null provider; for framework numeric parsers a null
            // provider means the current culture.
            return TryParse(s, NumberStyles.Any, null, out result);
        }

        /// <summary>
        /// Throws a plain System.Exception, not FormatException, when TryParse returns false.
        /// </summary>
        public static T Parse(string s)
        {
            T result;
            if (!TryParse(s, out result))
            {
                throw new System.Exception("Could not parse string");
            }
            return result;
        }
        #endregion

        #region ToString
        public delegate bool ToStringFunctor(T v, NumberStyles numberStyle, IFormatProvider formatProvider, out string result);

        private static ToStringFunctor toStringFunctor;

        public static void SetToStringFunctor(ToStringFunctor f)
        {
            toStringFunctor = f;
        }

        /// <summary>
        /// Unlike TryParse, this has a fallback: with no functor it always succeeds, giving "" for
        /// null and v.ToString() otherwise; numberStyle and formatProvider are then ignored.
        /// </summary>
        public static bool TryToString(T v, NumberStyles numberStyle, IFormatProvider formatProvider, out string result)
        {
            if (toStringFunctor != null)
            {
                return toStringFunctor(v, numberStyle, formatProvider, out result);
            }

            if (null == (object) v)
            {
                result = "";
            }
            else
            {
                result = v.ToString();
            }
            return true;
        }

        /// <summary>
        /// Can only throw when a registered ToStringFunctor returns false.
        /// </summary>
        public static string ToString(T v)
        {
            string result;
            if (!TryToString(v, NumberStyles.Any, null, out result))
            {
                throw new System.Exception("Could not convert to String");
            }
            return result;
        }
        #endregion
    }

    /// <summary>
    /// Type-keyed registry of object-typed order functors, filled by
    /// Arithmetic&lt;T&gt;.SetIsSmallerFunctor and SetCompareFunctor, for callers that have only
    /// object values.
    /// </summary>
    [ComVisible(false)]
    public static class ArithemticObjectConverter
    {
        /// <summary>
        /// Preloaded with a fallback under typeof(IComparable) that uses CompareTo(o2) &lt; 0; real
        /// entries are keyed by concrete runtime types.
        /// </summary>
        private static readonly Dictionary<Type, IsSmallerFunctionality> isSmallerTypeFunctors =
            new Dictionary<Type, IsSmallerFunctionality>
                {
                    {
                        typeof (IComparable),
                        delegate(object o1, object o2)
                            {
                                return ((IComparable)o1).CompareTo(o2) < 0;
                            }
                        },
                };

        /// <summary>
        /// Starts empty; entries come only from RegisterCompareFunctor.
        /// </summary>
        private static readonly Dictionary<Type, CompareFunctionality> compareTypeFunctors =
            new Dictionary<Type, CompareFunctionality>
                {
                };

        #region IsSmaller
        /// <summary>
        /// Adds the entry or overwrites it, so the last registration for a type wins.
        /// </summary>
        public static void RegisterIsSmallerFunctor(Type t, Functor<object, object, bool> f)
        {
            if (isSmallerTypeFunctors.ContainsKey(t))
            {
                isSmallerTypeFunctors[t] = f;
            }
            else
            {
                isSmallerTypeFunctors.Add(t, f);
            }
        }

        /// <summary>
        /// For collections this looks up the first element, and an empty collection gives null.
        /// A null pType throws.
        /// </summary>
        public static IsSmallerFunctionality IsSmallerFunctor(object pType)
        {
            // Any IEnumerable, string included, is looked up through its first element. "abc"
            // looks up char; char has no entry unless one is registered, so the IComparable
            // fallback is returned, and an empty string gives null.
            if (pType is System.Collections.IEnumerable)
            {
                var c = ((System.Collections.IEnumerable)pType).GetEnumerator();
                return c.MoveNext() ? IsSmallerFunctor(c.Current) : null;
            }
            else
            {
                var t = pType.GetType();
                // Matches the exact runtime type only; a subclass of a registered type takes the
                // IComparable path or gets null.
                if (isSmallerTypeFunctors.ContainsKey(t))
                {
                    return isSmallerTypeFunctors[pType.GetType()];
                }
                else if (pType is IComparable)
                {
                    return isSmallerTypeFunctors[typeof(IComparable)];
                }
              
            }
            return null;
        }
        #endregion

        #region Compare
        public static void RegisterCompareFunctor(Type t, Functor<object, object, int> f)
        {
            if (compareTypeFunctors.ContainsKey(t))
            {
                compareTypeFunctors[t] = f;
            }
            else
            {
                compareTypeFunctors.Add(t, f);
            }
        }
        
        /// <summary>
        /// Looks up by exact Type, first in the compare table, then in the isSmaller table, where
        /// the result is wrapped into a three-way compare. Unlike IsSmallerFunctor, there is no
        /// IComparable fallback for unregistered types; only typeof(IComparable) itself finds that
        /// entry.
        /// </summary>
        public static Functor<object, object, int> GetCompareFunctor(Type pType)
        {
            IsSmallerFunctionality isSmallerFunctionality;
            Functor<object, object, int> compareFunctionality;
            if (compareTypeFunctors.TryGetValue(pType, out compareFunctionality))
            {
                return compareFunctionality;
            }
            if (isSmallerTypeFunctors.TryGetValue(pType, out isSmallerFunctionality))
            {
                compareFunctionality =
                    delegate(object x, object y)
                        {
                            // Calls isSmaller at most twice: x<y gives -1, y<x gives 1, neither
                            // gives 0.
                            return isSmallerFunctionality(x, y) ? -1 : 
                                (isSmallerFunctionality(y, x) ? 1 : 0);
                        };
                return compareFunctionality;
            }
            return null;
        }
        #endregion
    }
}
