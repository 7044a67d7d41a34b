/*
 * Builds a property whose keys each carry their own getter, setter and type functor, stored as a
 * triple in a dictionary. The constructor routes the inherited getter, setter and value-type
 * functions to lookups in that dictionary.
 */
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    /// <summary>
    /// This is a very simple way to provide a property
    /// </summary>
    [ComVisible(false)]
    public class SingleValuesProperty<T, R>: SimpleProperty<T, R>
    {
        public SingleValuesProperty(IEqualityComparer<T> equalityComparer)
        {
            // Keys are matched with the given comparer, so it decides which keys count as the same
            // entry.
            m_SingleValueDict = new ExtendedDictionary<T, Triple<Functor<R>, Functor<R, bool>, Functor<IType>>>(equalityComparer);
            SimpleFunction<T, R> getter = new SimpleFunction<T, R>(GetValue);
            // The getter reports the dictionary's current keys as its domain, so entries added
            // later show up without rebuilding the getter.
            getter.PreSetFunctor = () => { return m_SingleValueDict.Keys; };
            GetterFunction = getter;
            SetSetterFunction(SetValue);
            SetValueTypeFunction(GetValueType);
        }

        public void Add(T t, Functor<R> getValue, Functor<R, bool> setValue, Functor<IType> getType)
        {
            // Adding an existing key replaces its whole triple.
            m_SingleValueDict[t] = new Triple<Functor<R>, Functor<R, bool>, Functor<IType>>(getValue, setValue, getType);
        }


        #region Implementation

        /// <summary>
        /// Store the Function data itself.
        /// </summary>
        private ExtendedDictionary<T, Triple<Functor<R>, Functor<R, bool>, Functor<IType>>> m_SingleValueDict;

        private R GetValue(T t)
        {
            Triple<Functor<R>, Functor<R, bool>, Functor<IType>> tripel = m_SingleValueDict[t];
            // A missing triple or a null getter gives default(R) instead of a call.
            return tripel == null ? default(R) : tripel.First != null ? tripel.First() : default(R);
        }

        private bool SetValue(Pair<T, R> p)
        {
            Triple<Functor<R>, Functor<R, bool>, Functor<IType>> tripel = m_SingleValueDict[p.First];
            // Returns false when there is no triple or no setter; otherwise it returns what the
            // per-key setter returns.
            return tripel == null ? false : tripel.Second != null ? tripel.Second(p.Second) : false;
        }

        private IType GetValueType(T t)
        {
            Triple<Functor<R>, Functor<R, bool>, Functor<IType>> tripel = m_SingleValueDict[t];
            // Returns null when either the triple or its type functor is null.
            return tripel == null ? null : tripel.Third != null ? tripel.Third() : null;
        }

        #endregion

    }
}
