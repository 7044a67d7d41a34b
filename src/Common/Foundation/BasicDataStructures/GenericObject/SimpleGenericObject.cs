/*
 * Implements a generic object whose property values, settable flags, property types, children and
 * equality objects are all read and written through replaceable delegates, one getter and one
 * setter for each kind. CreateWithDictionaries wires every pair to its own string-keyed
 * dictionary, so what a setter writes is what the matching getter reads; the public properties let
 * callers swap any delegate. Each accessor checks its delegate for null and falls back to a fixed
 * answer. Among the setters here, only a successful property value write raises the changed event.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.GenericObject
{
    [ComVisible(false)]
    public class SimpleGenericObject : GenericObjectBase
    {
        /// <summary>
        /// Each delegate receives this object, the name of the property, hierarchy or equality
        /// kind, the value to store for setters, and the extra argument list. A null delegate makes
        /// the matching accessor use its fallback.
        /// </summary>
        private BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, System.Collections.IList, object> m_GetPropertyValueFunctor;
        private BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, object, System.Collections.IList, bool> m_SetPropertyValueFunctor;
        private BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, System.Collections.IList, FundamentalTypes.Bool3> m_GetPropertyIsSettableFunctor;
        private BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, FundamentalTypes.Bool3, System.Collections.IList, bool> m_SetPropertyIsSettableFunctor;
        private BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, System.Collections.IList, BasicDataStructureInterfaces.IType> m_GetPropertyTypeFunctor;
        private BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, BasicDataStructureInterfaces.IType, System.Collections.IList, bool> m_SetPropertyTypeFunctor;
        private BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, System.Collections.IList, IEnumerable<object>> m_GetChildrenFunctor;
        private BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, IEnumerable<object>, System.Collections.IList, bool> m_SetChildrenFunctor;
        private BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, System.Collections.IList, object> m_GetEqualityObjectFunctor;
        private BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, object, System.Collections.IList, bool> m_SetEqualityObjectFunctor;

        /// <summary>
        /// Builds an object backed by five separate dictionaries. The getter and setter of each
        /// pair capture the same dictionary, so a write through one is seen by the other. Replacing
        /// only one delegate of a pair through its property breaks that link.
        /// </summary>
        public static torneTec.Common.Foundation.BasicDataStructureInterfaces.IGenericObject CreateWithDictionaries()
        {
            SimpleGenericObject result = new SimpleGenericObject();
            {
                Containers.ExtendedDictionary<string, object> dict = new Containers.ExtendedDictionary<string, object>();
                result.m_GetPropertyValueFunctor = GetExtendedDictionaryGetterFunctor<object>(dict);
                result.m_SetPropertyValueFunctor = GetExtendedDictionarySetterFunctor<object>(dict);
            }
            {
                Containers.ExtendedDictionary<string, torneTec.Common.Foundation.BasicDataStructureInterfaces.IType> dict = new Containers.ExtendedDictionary<string, BasicDataStructureInterfaces.IType>();
                result.m_GetPropertyTypeFunctor = GetExtendedDictionaryGetterFunctor<torneTec.Common.Foundation.BasicDataStructureInterfaces.IType>(dict);
                result.m_SetPropertyTypeFunctor = GetExtendedDictionarySetterFunctor<torneTec.Common.Foundation.BasicDataStructureInterfaces.IType>(dict);
            }
            {
                Containers.ExtendedDictionary<string, torneTec.Common.Foundation.FundamentalTypes.Bool3> dict = new Containers.ExtendedDictionary<string, FundamentalTypes.Bool3>();
                // Only the settable-flag store is given a default value, Bool3.Unknown. For the
                // other stores, a name that was never set reads however the dictionary's indexer
                // treats a missing key.
                dict.SetDefaultValue(torneTec.Common.Foundation.FundamentalTypes.Bool3.Unknown);
                result.m_GetPropertyIsSettableFunctor = GetExtendedDictionaryGetterFunctor<torneTec.Common.Foundation.FundamentalTypes.Bool3>(dict);
                result.m_SetPropertyIsSettableFunctor = GetExtendedDictionarySetterFunctor<torneTec.Common.Foundation.FundamentalTypes.Bool3>(dict);
            }
            {
                Containers.ExtendedDictionary<string, IEnumerable<object>> dict = new Containers.ExtendedDictionary<string, IEnumerable<object>>();
                result.m_GetChildrenFunctor = GetExtendedDictionaryGetterFunctor<IEnumerable<object>>(dict);
                result.m_SetChildrenFunctor = GetExtendedDictionarySetterFunctor<IEnumerable<object>>(dict);
            }
            {
                // This store is separate from the property value store, although both hold objects
                // by name. An equality object stored under a property's name therefore leaves that
                // property's value untouched.
                Containers.ExtendedDictionary<string, object> dict = new Containers.ExtendedDictionary<string, object>();
                result.m_GetEqualityObjectFunctor = GetExtendedDictionaryGetterFunctor<object>(dict);
                result.m_SetEqualityObjectFunctor = GetExtendedDictionarySetterFunctor<object>(dict);
            }
            return result;
        }

        /// <summary>
        /// The returned getter ignores the object and the extra arguments and looks up the name in
        /// the captured dictionary.
        /// </summary>
        public static BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, System.Collections.IList, T> GetExtendedDictionaryGetterFunctor<T>(Containers.ExtendedDictionary<string, T> eD)
        {
            return (SimpleGenericObject sGO, string name, System.Collections.IList addArgs) =>
            {
                return eD[name];
            };
        }

        /// <summary>
        /// The returned setter stores the value under the name, replacing any earlier entry, and
        /// always reports true. It ignores the object and the extra arguments, so a failure shows
        /// only as an exception from the dictionary.
        /// </summary>
        public static BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, T, System.Collections.IList, bool> GetExtendedDictionarySetterFunctor<T>(Containers.ExtendedDictionary<string, T> eD)
        {
            return (SimpleGenericObject sGO, string name, T value, System.Collections.IList addArgs) =>
            {
                eD[name] = value;
                return true;
            }; ;
        }

        #region Additional Functors

        /// <summary>
        /// A delegate assigned here is used by the next accessor call. Assigning null makes that
        /// accessor return its fallback.
        /// </summary>
        public BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, System.Collections.IList, object> GetPropertyValueFunctor
        {
            get => m_GetPropertyValueFunctor; set => m_GetPropertyValueFunctor = value;
        }
        public BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, object, System.Collections.IList, bool> SetPropertyValueFunctor
        {
            get => m_SetPropertyValueFunctor; set => m_SetPropertyValueFunctor = value;
        }
        public BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, System.Collections.IList, FundamentalTypes.Bool3> GetPropertyIsSettableFunctor
        {
            get => m_GetPropertyIsSettableFunctor; set => m_GetPropertyIsSettableFunctor = value;
        }
        public BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, FundamentalTypes.Bool3, System.Collections.IList, bool> SetPropertyIsSettableFunctor
        {
            get => m_SetPropertyIsSettableFunctor; set => m_SetPropertyIsSettableFunctor = value;
        }
        public BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, System.Collections.IList, BasicDataStructureInterfaces.IType> GetPropertyTypeFunctor
        {
            get => m_GetPropertyTypeFunctor; set => m_GetPropertyTypeFunctor = value;
        }
        public BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, BasicDataStructureInterfaces.IType, System.Collections.IList, bool> SetPropertyTypeFunctor
        {
            get => m_SetPropertyTypeFunctor; set => m_SetPropertyTypeFunctor = value;
        }
        public BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, System.Collections.IList, IEnumerable<object>> GetChildrenFunctor
        {
            get => m_GetChildrenFunctor; set => m_GetChildrenFunctor = value;
        }
        public BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, IEnumerable<object>, System.Collections.IList, bool> SetChildrenFunctor
        {
            get => m_SetChildrenFunctor; set => m_SetChildrenFunctor = value;
        }
        public BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, System.Collections.IList, object> GetEqualityObjectFunctor
        {
            get => m_GetEqualityObjectFunctor; set => m_GetEqualityObjectFunctor = value;
        }
        public BasicDataStructureInterfaces.Functor<SimpleGenericObject, string, object, System.Collections.IList, bool> SetEqualityObjectFunctor
        {
            get => m_SetEqualityObjectFunctor; set => m_SetEqualityObjectFunctor = value;
        }
        #endregion

        #region Accessor overrides

        public override object GetPropertyValue1(string propName, System.Collections.IList addArgs)
        {
            // Without a getter delegate every property reads as null, which cannot be told apart
            // from a stored null.
            if (m_GetPropertyValueFunctor == null)
            {
                return null;
            }
            return m_GetPropertyValueFunctor(this, propName, addArgs);
        }

        public override bool SetPropertyValue1(string propName, object value, System.Collections.IList addArgs)
        {
            if (m_SetPropertyValueFunctor != null)
            {
                bool rc = m_SetPropertyValueFunctor(this, propName, value, addArgs);
                // The changed event is raised, with null, only when the setter reports success. A
                // false result or a missing setter leaves listeners unnotified.
                if (rc)
                {
                    RaiseEvent(null);
                }
                return rc;
            }
            return false;
        }

        public override FundamentalTypes.Bool3 GetPropertyIsSettable1(string propName, System.Collections.IList addArgs)
        {
            // Without its own delegate, the settable flag follows whether a value setter exists,
            // true with one and false without. The answer is the same for every name.
            if (m_GetPropertyIsSettableFunctor == null)
            {
                return new FundamentalTypes.Bool3(this.m_SetPropertyValueFunctor != null);
            }
            return m_GetPropertyIsSettableFunctor(this, propName, addArgs);
        }

        /// <summary>
        /// This is not an override, so callers reach it only through SimpleGenericObject. It
        /// returns false when no delegate is set.
        /// </summary>
        public bool SetPropertyIsSettable1(string propName, FundamentalTypes.Bool3 value, System.Collections.IList addArgs)
        {
            if (m_SetPropertyIsSettableFunctor != null)
            {
                return m_SetPropertyIsSettableFunctor(this, propName, value, addArgs);
            }
            return false;
        }

        /// <summary>
        /// With no type delegate the type reads as null for every name.
        /// </summary>
        public override BasicDataStructureInterfaces.IType GetPropertyType1(string propName, System.Collections.IList addArgs)
        {
            if (m_GetPropertyTypeFunctor != null)
            {
                return m_GetPropertyTypeFunctor(this, propName, addArgs);
            }
            return null;
        }

        /// <summary>
        /// A type change raises no changed event, whatever the delegate returns.
        /// </summary>
        public override bool SetPropertyType1(string propName, BasicDataStructureInterfaces.IType type, System.Collections.IList addArgs)
        {
            if (m_SetPropertyTypeFunctor != null)
            {
                return m_SetPropertyTypeFunctor(this, propName, type, addArgs);
            }
            return false;
        }

        /// <summary>
        /// hierName selects the hierarchy. With no delegate, null is returned rather than an empty
        /// sequence.
        /// </summary>
        public override IEnumerable<object> GetChildren1(string hierName, System.Collections.IList addArgs)
        {
            if (m_GetChildrenFunctor != null)
            {
                return m_GetChildrenFunctor(this, hierName, addArgs);
            }
            return null;
        }

        /// <summary>
        /// The sequence goes to the delegate without being enumerated here, and no changed event is
        /// raised.
        /// </summary>
        public override bool SetChildren1(string hierName, IEnumerable<object> children, System.Collections.IList addArgs)
        {
            if (m_SetChildrenFunctor != null)
            {
                return m_SetChildrenFunctor(this, hierName, children, addArgs);
            }
            return false;
        }

        /// <summary>
        /// With no delegate, the object itself is returned as its equality object for every name.
        /// </summary>
        public override object GetEqualityObject1(string equalName, System.Collections.IList addArgs)
        {
            if (m_GetEqualityObjectFunctor != null)
            {
                return m_GetEqualityObjectFunctor(this, equalName, addArgs);
            }
            return this;
        }
        /// <summary>
        /// Like SetPropertyIsSettable1, this is not an override; it returns false when no delegate
        /// is set.
        /// </summary>
        public bool SetEqualityObject1(string equalName, object value, System.Collections.IList addArgs)
        {
            if (m_SetEqualityObjectFunctor != null)
            {
                return m_SetEqualityObjectFunctor(this, equalName, value, addArgs);
            }
            return false;
        }

        #endregion
    }
}
