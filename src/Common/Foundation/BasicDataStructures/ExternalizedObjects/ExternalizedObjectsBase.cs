/*
 * Defines a base for services that read and write named properties, child lists and equality rules
 * of objects of type T, where each object is passed in as an argument. Each public method takes
 * its extra arguments as a params array and hands that array, as an IList, to the matching
 * abstract method with suffix 1, which derived classes implement. Change notification runs through
 * the ChangedWrapper field: the Changed event adds and removes handlers on it, and RaiseEvent
 * fires it with this instance as sender.
 */
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.BasicDataStructures.ExternalizedObjects
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class ExternalizedObjectsBase<T> : DisposableBase, IExternalizedObjects<T>
    {
        /// <summary>
        /// The Changed accessors and RaiseEvent share this field, so the handlers added through the
        /// event are the ones RaiseEvent calls.
        /// </summary>
        public EventWrapper<object, ExternalizedObjectsChangedEventArgs<T>> ChangedWrapper;

        #region Abstract portion... contains string based methods
        /// <summary>
        /// Derived classes implement these; addArgs arrives as the params array from the public
        /// wrappers, so a call with no extra arguments gives an empty list rather than null.
        /// </summary>
        public abstract object GetPropertyValue1(T obj, string propName, System.Collections.IList addArgs);
        public abstract bool SetPropertyValue1(T obj, string propName, object value, System.Collections.IList addArgs);
        public abstract IType GetPropertyType1(T obj, string propName, System.Collections.IList addArgs);
        public abstract bool SetPropertyType1(T obj, string propName, IType type, System.Collections.IList addArgs);
        public abstract Bool3 GetPropertyIsSettable1(T obj, string propName, System.Collections.IList addArgs);
        public abstract IEnumerable<T> GetChildren1(T obj, string hierName, System.Collections.IList addArgs);
        public abstract bool SetChildren1(T obj, string hierName, IEnumerable<T> children, System.Collections.IList addArgs);
        public abstract IEqualityComparer<T> GetEqualityComparer1(string equalName, System.Collections.IList addArgs);
        #endregion
        #region Interface IExternalizedObject<T>
        /// <summary>
        /// Arrays implement IList, so the params array is passed on as is, with no copy.
        /// </summary>
        public object GetPropertyValue(T obj, string propName, params object[] addArgs)
        {
            return GetPropertyValue1(obj, propName, addArgs);
        }
        public bool SetPropertyValue(T obj, string propName, object value, params object[] addArgs)
        {
            return SetPropertyValue1(obj, propName, value, addArgs);
        }
        public IType GetPropertyType(T obj, string propName, params object[] addArgs)
        {
            return GetPropertyType1(obj, propName, addArgs);
        }
        public bool SetPropertyType(T obj, string propName, IType type, params object[] addArgs)
        {
            return SetPropertyType1(obj, propName, type, addArgs);
        }
        public Bool3 GetPropertyIsSettable(T obj, string propName, params object[] addArgs)
        {
            return GetPropertyIsSettable1(obj, propName, addArgs);
        }
        public IEnumerable<T> GetChildren(T obj, string hierName, params object[] addArgs)
        {
            return GetChildren1(obj, hierName, addArgs);
        }
        public bool SetChildren(T obj, string hierName, IEnumerable<T> children, params object[] addArgs)
        {
            return SetChildren1(obj, hierName, children, addArgs);
        }
        public IEqualityComparer<T> GetEqualityComparer(string equalName, params object[] addArgs)
        {
            return GetEqualityComparer1(equalName, addArgs);
        }
        /// <summary>
        /// The base accessors add and remove handlers on ChangedWrapper.Event; an override in a
        /// derived class replaces this routing.
        /// </summary>
        public virtual event VoidFunctor<object, ExternalizedObjectsChangedEventArgs<T>> Changed
        {
            add
            {
                ChangedWrapper.Event += value;
            }
            remove
            {
                ChangedWrapper.Event -= value;
            }
        }
        /// <summary>
        /// Calls the handlers registered on ChangedWrapper, with this instance as sender and eA
        /// passed on unchanged.
        /// </summary>
        public virtual void RaiseEvent(ExternalizedObjectsChangedEventArgs<T> eA)
        {
            ChangedWrapper.RaiseEvent(this, eA);
        }
        #endregion
    }
}
