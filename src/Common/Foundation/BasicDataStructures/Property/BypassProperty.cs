/*
 * Exposes a property keyed by pairs of a key and a fallback value, answering each lookup from a
 * base property with different type parameters. The key's first part is cast to T1 and passed to
 * the base getter, type function and additional-information functions, and base results are cast
 * back to R. Change events from the base are forwarded only while this property has listeners, and
 * the base can be swapped at any time under a lock.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    /// <summary>
    /// Provides a mapping to another property. 
    /// Further, specifies the behavior for the wrapped IProperty, as it is the semantic that the base property is to be
    /// obtained by some further work.
    /// </summary>
    [ComVisible(false)]
    public class BypassProperty<T, R, T1, R1> : SimpleProperty<Pair<T, R>, R>
    {
        /// <summary>
        /// Read once into a local by each lookup method, so a concurrent SetBaseProperty cannot
        /// switch bases partway through a call.
        /// </summary>
        private IProperty<T1, R1> m_BaseProperty;

        /// <summary>
        /// The lock makes unsubscribing from the old base, replacing it and subscribing to the new
        /// one a single step with respect to other calls of this method.
        /// </summary>
        public void SetBaseProperty(IProperty<T1, R1> baseProp)
        {
            lock (lockObject)
            {
                bool hasEventHandler = ChangedWrapper.HasEventHandlers;
                if (m_BaseProperty != null & hasEventHandler)
                {
                    m_BaseProperty.Changed -= BasePropertyEventHandler;
                }
                // Replaced through DisposableBase.ReplaceAndReferenceCount, not a plain
                // assignment, so reference counting is handled by that helper.
                DisposableBase.ReplaceAndReferenceCount(ref m_BaseProperty, baseProp);
                if (m_BaseProperty != null & hasEventHandler)
                {
                    m_BaseProperty.Changed += BasePropertyEventHandler;
                }
            }
        }

        private readonly object lockObject = new object();

        public BypassProperty(IProperty<T1, R1> baseProperty)
        {
            SetBaseProperty(baseProperty);
            SetGetterFunction(Apply);
            SetValueTypeFunction(GetType);
            SetIndividualAdditionalInformationFunction(GetIndividualAdditionalInformation);
            SetIndividualAdditionalInformationSetterFunction(SetIndividualAdditionalInformation);
            // ChangedWrapper calls these to attach or detach the base handler, so the base is
            // observed only while this property is observed.
            ChangedWrapper.ConnectFunctor =
                (object a) => { if (m_BaseProperty != null) m_BaseProperty.Changed+=BasePropertyEventHandler; };
            ChangedWrapper.UnConnectFunctor =
                (object a) => { if (m_BaseProperty != null) m_BaseProperty.Changed-=BasePropertyEventHandler; };
        }

        /// <summary>
        /// Casting through object compiles for any type parameters; if the runtime types do not
        /// match, it throws InvalidCastException.
        /// </summary>
        private T1 Convert1(T t)
        {
            return (T1)(object)t;
        }

        private R Convert2(R1 r1)
        {
            return (R)(object)r1;
        }

        private bool AreEqual(R1 r1, R1 r2)
        {
            return object.Equals(r1, r2);
        }

        private object GetIndividualAdditionalInformation(Pair<Pair<T, R>, string> p)
        {
            var baseProp = m_BaseProperty;
            if (baseProp == null)
            {
                return null;
            }
            IFunction<Pair<T1, string>, object> getterFunction = baseProp.IndividualAdditionalInformationFunction;
            if (getterFunction == null)
            {
                return null;
            }
            // The pair's second part, the fallback value, plays no part in additional-information
            // lookups.
            T1 t1 = Convert1(p.First.First);
            Pair<T1, string> t1ap = FTuple.Get(t1, p.Second);
            return getterFunction.Apply(t1ap);
        }

        private bool SetIndividualAdditionalInformation(Pair<Pair<Pair<T, R>, string>, object> p)
        {
            IProperty<T1, R1> baseProperty = m_BaseProperty;
            if (baseProperty == null)
            {
                return false;
            }
            IFunction<Pair<Pair<T1, string>, object>, bool> setterFunction = baseProperty.IndividualAdditionalInformationSetterFunction;
            if (setterFunction == null)
            {
                return false;
            }
            // Rebuilds the nested pair with the key converted to T1 and the same name and value.
            Pair<Pair<T, R>, string> p2 = p.First;
            T1 t1 = Convert1(p2.First.First);
            Pair<T1, string> pair2 = FTuple.Get(t1, p2.Second);
            Pair<Pair<T1, string>, object> t1ap = FTuple.Get(pair2, p.Second);
            return setterFunction.Apply(t1ap);
        }

        /// <summary>
        /// With p = (5, "x"), a missing base or getter returns "x", a base result of null returns
        /// "x", and a base result of "y" returns "y".
        /// </summary>
        private R Apply(Pair<T, R> p)
        {
            if (p == null)
            {
                return default(R);
            }
            var baseProp = m_BaseProperty;
            if (baseProp == null)
            {
                return p.Second;
            }
            IFunction<T1, R1> getterFunction = baseProp.GetterFunction;
            if (getterFunction == null)
            {
                return p.Second;
            }
            T1 t1 = Convert1(p.First);
            R1 r1 = getterFunction.Apply(t1);
            // A base result equal to default(R1), such as 0 for an int, is indistinguishable from
            // no result and yields the fallback.
            if (AreEqual(r1, default(R1)))
            {
                return p.Second;
            }
            return Convert2(r1);
        }

        private IType GetType(Pair<T, R> p)
        {
            if (p == null)
            {
                return null;
            }
            IProperty<T1, R1> l = m_BaseProperty;
            if (l == null)
            {
                return null;
            }
            IFunction<T1, IType> getTypeFunction = l.ValueTypeFunction;
            if (getTypeFunction == null)
            {
                return null;
            }
            T1 t1 = Convert1(p.First);
            return getTypeFunction.Apply(t1);
        }

        /// <summary>
        /// The base event's arguments are not translated to pair keys; a null argument is raised
        /// instead.
        /// </summary>
        private void BasePropertyEventHandler(object sender, PropertyChangedEventArgs<T1, R1> e)
        {
            RaiseEvent((PropertyChangedEventArgs<Pair<T, R>, R>)null);
        }
    }
}
