/*
 * Keeps a static registry of IType objects in two concurrent dictionaries, one keyed by type name
 * and one by CLR Type, and forwards every other type operation to a functor or generator that
 * startup code installs through a setter. These operations cover transactioned types, restricted,
 * rated, range and interval types, type-converter lookup, default values and role-based
 * dispatchers. This class builds no IType itself, so each forwarding call needs its functor set
 * first or it throws NullReferenceException. The named properties such as intType read the name
 * map and write both maps, and an optional callback is told before an existing entry is replaced.
 * Replaceable splitters turn delimited strings into elements for vectors, sets and hierarchies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.FundamentalTypes;
using System.Collections.Concurrent;  // for thread-safe static class
using System.ComponentModel;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
#pragma warning disable 1591
    //  needed for starting up Offline environment
    //  initializes (some of) the static fields but does not set the behaviors.
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ITypeServicePoint
    {
        // these must be thread-safe static objects
        private static ConcurrentDictionary<string, IType> m_TypeMap = new ConcurrentDictionary<string, IType>();
        /// <summary>
        /// Keyed by CLR Type and filled by SetTypeForType, the built-in type setters and
        /// TypeForType's caching of default-functor results. It is separate from the name-keyed
        /// map, so registering under a name does not make a type findable by CLR Type or the
        /// reverse.
        /// </summary>
        private static ConcurrentDictionary<Type, IType> m_TypeTypeMap = new ConcurrentDictionary<Type, IType>();

        #region special representations
        /// <summary>
        /// Default "; " pairs with the default vector splitter. That splitter cuts on ';' and
        /// trims, so the space this separator adds is dropped again when splitting.
        /// </summary>
        private static string s_VectorToStringSeparator = "; ";
        public static string VectorToStringSeparator
        {
            get
            {
                return s_VectorToStringSeparator;
            }
            set
            {
                s_VectorToStringSeparator = value;
            }
        }

        /// <summary>
        /// Default splitting: "a; b ;c" gives "a", "b", "c". An empty string gives one empty
        /// element, because string.Split returns a single empty entry. A null string throws from
        /// Split. Elements that themselves contain ';' are cut apart.
        /// </summary>
        private static Functor<string, IEnumerable<string>> s_StringToVectorSplitter = new Functor<string, IEnumerable<string>>(delegate (string s) { return s.Split(';').Select((s1) => s1.Trim()); });
        public static Functor<string, IEnumerable<string>> StringToVectorSplitter
        {
            set
            {
                s_StringToVectorSplitter = value;
            }
        }

        /// <summary>
        /// Uses whichever splitter is installed at call time, so replacing StringToVectorSplitter
        /// changes the result of every later call.
        /// </summary>
        public static IEnumerable<string> SplitStringToVector(string stringRep)
        {
            return s_StringToVectorSplitter(stringRep);
        }

        /// <summary>
        /// Default "; " pairs with the default set splitter in the same way as the vector separator
        /// does with the vector splitter.
        /// </summary>
        private static string s_SetToStringSeparator = "; ";
        public static string SetToStringSeparator
        {
            get
            {
                return s_SetToStringSeparator;
            }
            set
            {
                s_SetToStringSeparator = value;
            }
        }

        /// <summary>
        /// Same default rule as the vector splitter: "x;y ; z" gives "x", "y", "z".
        /// </summary>
        private static Functor<string, IEnumerable<string>> s_StringToSetSplitter = new Functor<string, IEnumerable<string>>(delegate (string s) { return s.Split(';').Select((s1) => s1.Trim()); });
        public static Functor<string, IEnumerable<string>> StringToSetSplitter
        {
            get
            {
                return s_StringToSetSplitter;
            }
            set
            {
                s_StringToSetSplitter = value;
            }
        }
        /// <summary>
        /// Delegates to the current set splitter, so its rules on empty or null input apply.
        /// </summary>
        public static IEnumerable<string> SplitStringToSet(string stringRep)
        {
            return s_StringToSetSplitter(stringRep);
        }

        /// <summary>
        /// A single backslash is the default. It matches the character that the default hierarchy
        /// splitter cuts on.
        /// </summary>
        private static string s_HierarchyToStringSeparator = "\\";
        public static string HierarchyToStringSeparator
        {
            get
            {
                return s_HierarchyToStringSeparator;
            }
            set
            {
                s_HierarchyToStringSeparator = value;
            }
        }

        /// <summary>
        /// Default splitting: "Root \ Child\Leaf" gives "Root", "Child", "Leaf". Leading or
        /// trailing backslashes produce empty elements at the ends.
        /// </summary>
        private static Functor<string, IEnumerable<string>> s_StringToHierarchySplitter = new Functor<string, IEnumerable<string>>(delegate (string s) { return s.Split('\\').Select((s1) => s1.Trim()); });
        public static Functor<string, IEnumerable<string>> StringToHierarchySplitter
        {
            get
            {
                return s_StringToHierarchySplitter;
            }
            set
            {
                s_StringToHierarchySplitter = value;
            }
        }
        /// <summary>
        /// Delegates to the current hierarchy splitter.
        /// </summary>
        public static IEnumerable<string> SplitStringToHierarchy(string stringRep)
        {
            return s_StringToHierarchySplitter(stringRep);
        }


        #endregion

        #region xItype
        // type -> xtype

        // name -> xtype
        public static IType TypeForName(string name)
        {
            IType result;
            // Returns null for an unknown name. Unlike TypeForType, there is no fallback functor
            // for names. A null name makes the ConcurrentDictionary lookup throw
            // ArgumentNullException.
            if (m_TypeMap.TryGetValue(name, out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Calls the overwrite callback with (name, null) only when the name is already present,
        /// and before the entry is replaced. Adding a new name triggers nothing. The indexer then
        /// adds or replaces the entry. A stored null value makes TypeForName return null
        /// afterwards.
        /// </summary>
        public static void SetTypeForName(string name, IType type)
        {
            if (f_OnOverwriteType != null && m_TypeMap.ContainsKey(name))
            {
                f_OnOverwriteType(name, null);
            }
            m_TypeMap[name] = type;
        }

        // Type -> xtype
        public static IType TypeForType(Type t)
        {
            IType result;
            // Resolution order is explicit map first, then the default functor. A non-null functor
            // result is cached, so the functor runs once per CLR Type. A null result is not
            // cached, so the functor is asked again on every later lookup of that type.
            if (m_TypeTypeMap.TryGetValue(t, out result))
            {
                return result;
            }
            else if (m_TypeTypeDefaultFunctor != null)
            {
                result = m_TypeTypeDefaultFunctor(t);
                if (result != null)
                {
                    // Because of this cache, replacing TypeTypeDefaultFunctor later does not
                    // change the answer for types that were already resolved. SetTypeForType does
                    // change it.
                    m_TypeTypeMap[t] = result;
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Mirrors SetTypeForName. The overwrite callback receives (null, t), so a callback can
        /// tell the two maps apart by which argument is non-null.
        /// </summary>
        public static void SetTypeForType(Type t, IType type)
        {
            if (f_OnOverwriteType != null && m_TypeTypeMap.ContainsKey(t))
            {
                f_OnOverwriteType(null, t);
            }
            m_TypeTypeMap[t] = type;
        }

        /// <summary>
        /// Fallback used by TypeForType for CLR types that have no explicit entry. Null means there
        /// is no fallback and unknown types resolve to null.
        /// </summary>
        private static Functor<Type, IType> m_TypeTypeDefaultFunctor;
        public static Functor<Type, IType> TypeTypeDefaultFunctor
        {
            get { return m_TypeTypeDefaultFunctor; }
            set { m_TypeTypeDefaultFunctor = value; }
        }

        /// <summary>
        /// Targets of RegisterSelfTransactionedType and RegisterSelfTransactionedTypeRecognizer.
        /// They are set only through the two setter methods below and cannot be read back.
        /// </summary>
        private static VoidFunctor<IType> s_RegisterSelfTransactionedTypeFunctor;
        private static VoidFunctor<Functor<IType, bool>> s_RegisterSelfTransactionedTypeRecognizerFunctor;
        public static void SetRegisterSelfTransactionedTypeFunctor(VoidFunctor<IType> f)
        {
            s_RegisterSelfTransactionedTypeFunctor = f;
        }

        public static void SetRegisterSelfTransactionedTypeRecognizerFunctor(VoidFunctor<Functor<IType, bool>> f)
        {
            s_RegisterSelfTransactionedTypeRecognizerFunctor = f;
        }

        /// <summary>
        /// Backs the two-argument TransactionedTypeForType. The three-argument overload uses the
        /// separate s_TransactionedTypeForTypeFunctor1, so setting this property does not affect
        /// that overload.
        /// </summary>
        private static Functor<IType, Functor<IDisposable>, IType> s_TransactionedTypeForTypeFunctor;
        public static Functor<IType, Functor<IDisposable>, IType> TransactionedTypeForTypeFunctor
        {
            get
            {
                return s_TransactionedTypeForTypeFunctor;
            }
            set
            {
                s_TransactionedTypeForTypeFunctor = value;
            }
        }

        /// <summary>
        /// Needs SetRegisterSelfTransactionedTypeFunctor to have run first. Otherwise the call
        /// throws NullReferenceException.
        /// </summary>
        public static void RegisterSelfTransactionedType(IType type)
        {
            s_RegisterSelfTransactionedTypeFunctor(type);
        }

        /// <summary>
        /// Needs SetRegisterSelfTransactionedTypeRecognizerFunctor to have run first. The
        /// recognizer is a predicate over IType that is handed on unchanged.
        /// </summary>
        public static void RegisterSelfTransactionedTypeRecognizer(Functor<IType, bool> recognizer)
        {
            s_RegisterSelfTransactionedTypeRecognizerFunctor(recognizer);
        }

        public static IType TransactionedTypeForType(IType type, Functor<IDisposable> transactionFunctor)
        {
            return s_TransactionedTypeForTypeFunctor(type, transactionFunctor);
        }

        /// <summary>
        /// Separate slot for the overload that also takes a disposer-registration functor. It must
        /// be installed through SetTransactionedTypeForTypeFunctor independently of the property
        /// above.
        /// </summary>
        private static Functor<IType, Functor<IDisposable>, VoidFunctor<VoidFunctor>, IType> s_TransactionedTypeForTypeFunctor1;
        public static void SetTransactionedTypeForTypeFunctor(Functor<IType, Functor<IDisposable>, VoidFunctor<VoidFunctor>, IType> f)
        {
            s_TransactionedTypeForTypeFunctor1 = f;
        }

        public static IType TransactionedTypeForType(IType type, Functor<IDisposable> transactionFunctor, VoidFunctor<VoidFunctor> registerDisposerFunctor)
        {
            return s_TransactionedTypeForTypeFunctor1(type, transactionFunctor, registerDisposerFunctor);
        }
        #endregion

        /// <summary>
        /// Maps a TypeConverter to an IType. TypeForTypeConverter and TypeForTypeConverterAttribute
        /// both go through it.
        /// </summary>
        private static Functor<TypeConverter, IType> s_TypeForTypeConverterFunctor;
        public static Functor<TypeConverter, IType> TypeForTypeConverterFunctor
        {
            get
            {
                return s_TypeForTypeConverterFunctor;
            }
            set
            {
                s_TypeForTypeConverterFunctor = value;
            }
        }

        public static IType TypeForTypeConverter(TypeConverter tC)
        {
            return TypeForTypeConverterFunctor(tC);
        }

        /// <summary>
        /// Resolves the attribute's ConverterTypeName with Type.GetType and creates a new converter
        /// instance on every call. An unresolvable name makes Type.GetType return null, and
        /// Activator.CreateInstance then throws ArgumentNullException. The converter type needs a
        /// public parameterless constructor.
        /// </summary>
        public static IType TypeForTypeConverterAttribute(TypeConverterAttribute tCA)
        {
            return TypeForTypeConverter((TypeConverter)Activator.CreateInstance(Type.GetType(tCA.ConverterTypeName)));
        }
        #region restricted types

        /// <summary>
        /// Receives the base type, an optional list of allowed values and an optional predicate.
        /// The RestrictType overloads pass null for whichever one they omit, so an installed
        /// functor must accept a null in either position.
        /// </summary>
        private static Functor<IType, IEnumerable<object>, Functor<object, bool>, IType> s_restrictTypeFunctor;
        public static Functor<IType, IEnumerable<object>, Functor<object, bool>, IType> RestrictTypeFunctor
        {
            get
            {
                return s_restrictTypeFunctor;
            }
            set
            {
                s_restrictTypeFunctor = value;
            }
        }
        /// <summary>
        /// Rated variant: the predicate returns a double rating instead of a bool.
        /// RestrictTypeRated without values passes null for the list.
        /// </summary>
        private static Functor<IType, IEnumerable<object>, Functor<object, double>, IType> s_restrictTypeRatedFunctor;
        public static Functor<IType, IEnumerable<object>, Functor<object, double>, IType> RestrictTypeRatedFunctor
        {
            get
            {
                return s_restrictTypeRatedFunctor;
            }
            set
            {
                s_restrictTypeRatedFunctor = value;
            }
        }
        /// <summary>
        /// Arguments are base type, lower bound, whether the lower bound is included, upper bound,
        /// and whether the upper bound is included.
        /// </summary>
        private static Functor<IType, object, bool, object, bool, IType> s_restrictRangeTypeFunctor;
        public static Functor<IType, object, bool, object, bool, IType> RestrictRangeTypeFunctor
        {
            get
            {
                return s_restrictRangeTypeFunctor;
            }
            set
            {
                s_restrictRangeTypeFunctor = value;
            }
        }

        /// <summary>
        /// Values-only restriction: forwards with a null predicate.
        /// </summary>
        public static IType RestrictType(IType itype, IEnumerable<object> values)
        {
            return RestrictType(itype, values, null);
        }

        /// <summary>
        /// Predicate-only restriction: forwards with a null value list.
        /// </summary>
        public static IType RestrictType(IType itype, Functor<object, bool> isValueFunctor)
        {
            return RestrictType(itype, null, isValueFunctor);
        }

        public static IType RestrictType(IType itype, IEnumerable<object> values, Functor<object, bool> isValueFunctor)
        {
            return s_restrictTypeFunctor(itype, values, isValueFunctor);
        }

        public static IType RestrictTypeRated(IType itype, Functor<object, double> rateIsValueFunctor)
        {
            return RestrictTypeRated(itype, null, rateIsValueFunctor);
        }

        public static IType RestrictTypeRated(IType itype, IEnumerable<object> values, Functor<object, double> rateIsValueFunctor)
        {
            return s_restrictTypeRatedFunctor(itype, values, rateIsValueFunctor);
        }

        public static IType RestrictRangeType(IType itype, object min, bool includeMin, object max, bool includeMax)
        {
            return s_restrictRangeTypeFunctor(itype, min, includeMin, max, includeMax);
        }

        /// <summary>
        /// Argument order for the interval functor: base type, value test, conversion from
        /// arbitrary data to a (success, value) pair, split of an interval into (min, includeMin,
        /// max, includeMax), building an interval from two objects, and the equality comparer.
        /// </summary>
        private static Functor<IType, Functor<object, bool>, Functor<object, Pair<bool, object>>, Functor<object, Quadruple<object, bool, object, bool>>, Functor<object, object, object>, IEqualityComparer<object>, IType> s_intervallTypeFunctor;
        public static Functor<IType, Functor<object, bool>, Functor<object, Pair<bool, object>>, Functor<object, Quadruple<object, bool, object, bool>>, Functor<object, object, object>, IEqualityComparer<object>, IType> RestrictIntervallTypeFunctor
        {
            get
            {
                return s_intervallTypeFunctor;
            }
            set
            {
                s_intervallTypeFunctor = value;
            }
        }

        /// <summary>
        /// Forwards all six arguments unchanged. Throws NullReferenceException if
        /// RestrictIntervallTypeFunctor was never set.
        /// </summary>
        public static IType GetIntervalType(IType baseType,
            Functor<object, bool> isValue,
            Functor<object, Pair<bool, object>> fromArbitraryData,
            Functor<object, Quadruple<object, bool, object, bool>> takeApart,
            Functor<object, object, object> putTogether,
            IEqualityComparer<object> eC)
        {
            return s_intervallTypeFunctor(baseType, isValue, fromArbitraryData, takeApart, putTogether, eC);
        }
        #endregion

        #region snychronized Types

        /// <summary>
        /// Registered by name only, so TypeForType cannot find this type, unlike the CLR-backed
        /// properties below.
        /// </summary>
        public static IType emptyType
        {
            get
            {
                return TypeForName("empty");
            }
            set
            {
                SetTypeForName("empty", value);
            }
        }

        public static IType unchangeableType
        {
            get
            {
                return TypeForName("unchangeable");
            }
            set
            {
                SetTypeForName("unchangeable", value);
            }
        }

        /// <summary>
        /// The setter writes both maps, so TypeForType(typeof(bool)) returns the same IType as
        /// boolType. When both entries already exist, one assignment fires the overwrite callback
        /// twice: first with ("bool", null), then with (null, typeof(bool)).
        /// </summary>
        public static IType boolType
        {
            get
            {
                return TypeForName("bool");
            }
            set
            {
                SetTypeForName("bool", value);
                SetTypeForType(typeof(bool), value);
            }
        }

        /// <summary>
        /// Same dual registration as boolType, keyed by "string" and typeof(string).
        /// </summary>
        public static IType stringType
        {
            get
            {
                return TypeForName("string");
            }
            set
            {
                SetTypeForName("string", value);
                SetTypeForType(typeof(string), value);
            }
        }

        public static IType intType
        {
            get
            {
                return TypeForName("int");
            }
            set
            {
                SetTypeForName("int", value);
                SetTypeForType(typeof(int), value);
            }
        }

        public static IType longType
        {
            get
            {
                return TypeForName("long");
            }
            set
            {
                SetTypeForName("long", value);
                SetTypeForType(typeof(long), value);
            }
        }

        public static IType floatType
        {
            get
            {
                return TypeForName("float");
            }
            set
            {
                SetTypeForName("float", value);
                SetTypeForType(typeof(float), value);
            }
        }

        public static IType doubleType
        {
            get
            {
                return TypeForName("double");
            }
            set
            {
                SetTypeForName("double", value);
                SetTypeForType(typeof(double), value);
            }
        }

        /// <summary>
        /// Registers the IType describing IType itself, under the name "IType" and under
        /// typeof(IType).
        /// </summary>
        public static IType ITypeType
        {
            get
            {
                return TypeForName("IType");
            }
            set
            {
                SetTypeForName("IType", value);
                SetTypeForType(typeof(IType), value);
            }
        }

        /// <summary>
        /// Name-only registration like emptyType. There is no CLR-type entry.
        /// </summary>
        public static IType imageType
        {
            get
            {
                return TypeForName("image");
            }
            set
            {
                SetTypeForName("image", value);
            }
        }
        #endregion

        #region role dependent "polymorohism"

        /// <summary>
        /// Contract for the component that builds role-based dispatchers. Each named dispatcher is
        /// initialized with role comparison and role lookup functors, gets generators registered
        /// per set of roles, and is then produced from an argument function.
        /// </summary>
        public interface IRoleBasedDispatcherGenerator
        {
            // initialization mehod keeps compile time checks on the RegisterRoleBasedDispatcherFunctorGenerator<T> as the type has to be given a rpiori

            void InitializeRoleBasedDispatcherGenerator<T>(string name,
                                                           Functor<IFunction<string, object>, IEqualityComparer<object>> roleComparerFunctor,
                                                           Functor<IFunction<string, object>, Functor<T, IEnumerable<object>>> getRolesFunctor,
                                                           Functor<IFunction<string, object>, Functor<T, IEnumerable<object>, bool>> hasRolesFunctor);

            void RegisterRoleBasedDispatcherFunctorGenerator<T>(string name, IEnumerable<object> roles, Functor<IFunction<string, object>, Functor<T, Functor<T, IType>, IType>> f);

            // the most general interfaces
            Functor<T, Functor<T, IType>, IType> GenerateRoleBasedDispatcher<T>(string name, IFunction<string, object> args);

        }

        /// <summary>
        /// Every static role-dispatch method below forwards here. It must be assigned before any of
        /// them is called, or they throw NullReferenceException.
        /// </summary>
        private static IRoleBasedDispatcherGenerator s_RoleBasedDispatcherGenerator;
        public static IRoleBasedDispatcherGenerator RoleBasedDispatcherGenerator
        {
            get
            {
                return s_RoleBasedDispatcherGenerator;
            }
            set
            {
                s_RoleBasedDispatcherGenerator = value;
            }
        }

        /// <summary>
        /// Forwards to the installed generator. T is inferred from the functor arguments.
        /// </summary>
        public static void InitializeRoleBasedDispatcherGenerator<T>(string name,
                                                                     Functor<IFunction<string, object>, IEqualityComparer<object>> roleComparerFunctor,
                                                                     Functor<IFunction<string, object>, Functor<T, IEnumerable<object>>> getRolesFunctor,
                                                                     Functor<IFunction<string, object>, Functor<T, IEnumerable<object>, bool>> hasRolesFunctor)
        {
            s_RoleBasedDispatcherGenerator.InitializeRoleBasedDispatcherGenerator(name, roleComparerFunctor, getRolesFunctor, hasRolesFunctor);
        }

        public static void RegisterRoleBasedDispatcherFunctorGenerator<T>(string name, IEnumerable<object> roles, Functor<IFunction<string, object>, Functor<T, Functor<T, IType>, IType>> f)
        {
            s_RoleBasedDispatcherGenerator.RegisterRoleBasedDispatcherFunctorGenerator(name, roles, f);
        }

        /// <summary>
        /// Same as the overload above but takes roles as a trailing params array. The array is
        /// passed as the IEnumerable&lt;object&gt; roles argument.
        /// </summary>
        public static void RegisterRoleBasedDispatcherFunctorGenerator<T>(string name, Functor<IFunction<string, object>, Functor<T, Functor<T, IType>, IType>> f, params object[] roles)
        {
            s_RoleBasedDispatcherGenerator.RegisterRoleBasedDispatcherFunctorGenerator(name, roles, f);
        }

        /// <summary>
        /// Returns a functor that takes a value and a fallback resolver and yields an IType. Which
        /// registered generator is used is decided by the installed generator.
        /// </summary>
        public static Functor<T, Functor<T, IType>, IType> GenerateRoleBasedDispatcher<T>(string name, IFunction<string, object> args)
        {
            return s_RoleBasedDispatcherGenerator.GenerateRoleBasedDispatcher<T>(name, args);
        }

        #endregion




        /// <summary>
        /// Auto-property with no default. GetWithDefaultValues throws NullReferenceException until
        /// it is set.
        /// </summary>
        public static Functor<IType, FunctorO<object, string, bool>, IType> GetWithDefaultValuesFunctor { get; set; }

        /// <summary>
        /// The try functor has the shape FunctorO&lt;object, string, bool&gt;. It is handed to the
        /// installed functor unchanged together with the base type.
        /// </summary>
        public static IType GetWithDefaultValues(IType baseType, FunctorO<object, string, bool> tryGetDefaultValueFunctor)
        {
            return GetWithDefaultValuesFunctor(baseType, tryGetDefaultValueFunctor);
        }

        /* the implementation of ITypeServicePoint has to be thread safe
         * because torneTec application writer has to announce that all starup methods (Offline()) are NOT performed concurrent! */
        private static VoidFunctor<string, Type> f_OnOverwriteType;
        /// <summary>
        /// Calback functor when overwritting an already existing type
        /// </summary>
        public static VoidFunctor<string, Type> OnOverwriteITypeAction
        {
            // Invoked by SetTypeForName and SetTypeForType just before an existing entry is
            // replaced. Exactly one argument is non-null, identifying which map is affected. Null
            // disables the callback.
            get { return f_OnOverwriteType; }
            set { f_OnOverwriteType = value; }
        }

        private IEnumerable<string> TypeNames
        {
            get { return m_TypeMap.Keys; }
        }

        private IEnumerable<Type> TypeTypes
        {
            get { return m_TypeTypeMap.Keys; }
        }
    }
#pragma warning restore
}
