/*
 * Maps each input to one of two stored values depending on whether it is in a read-only set.
 * Changed is raised with null arguments when the set reports a change or either value is assigned,
 * so the constructor raises it as well.
 */
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Function;


namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    [ComVisible(false)]
    public class SetBasedProperty<T, R>: SimpleProperty<T, R>
    {
        private IReadSet<T> m_Set;
        private R m_InSetValue;
        private R m_NotInSetValue;

        private void SetChangedEventHandler(IReadSet<T> sender, ReadSetChangedEventArgs<T> eA)
        {
            RaiseEvent(null);
        }

        public IReadSet<T> Set
        {
            get{return m_Set;}
            // The handler is removed from the old set before it is replaced, so a set no longer
            // held stops calling into this property; the new set is then subscribed.
            private set
            {
                if(m_Set != null)
                    m_Set.Changed -= SetChangedEventHandler;
                ReplaceAndReferenceCount(ref m_Set, value);
                if(m_Set != null)
                    m_Set.Changed += SetChangedEventHandler;
            }
        }
        public R InSetValue
        {
            get{return m_InSetValue;}
            set
            {
                m_InSetValue = value;
                RaiseEvent(null);
            }
        }
        public R NotInSetValue
        {
            get{return m_NotInSetValue;}
            set
            {
                m_NotInSetValue = value;
                RaiseEvent(null);
            }
        }

        public SetBasedProperty(IReadSet<T> set, R inSetValue, R notInSetValue)
        {
            // Set has only a private setter, so the set is given here once.
            Set = set;
            InSetValue = inSetValue;
            NotInSetValue = notInSetValue;
            SetGetterFunction(new Functor<T, R>(Apply));
        }

        public R Apply(T t)
        {
            // With no set, every input maps to NotInSetValue.
            if((m_Set != null) && m_Set.IsIn(t))
                return m_InSetValue;
            return m_NotInSetValue;
        }

        public override void Dispose()
        {
            // Clearing Set first detaches the handler from the set and passes the slot through
            // ReplaceAndReferenceCount before the base is disposed.
            Set = null;
            InSetValue = default(R);
            NotInSetValue = default(R);
            base.Dispose();
        }
    }
}
