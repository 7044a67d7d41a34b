#region Using directives

using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Enumerator;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.ReadSet
{
    /// <summary>
    ///   Provides an IReadSet based on a property. The property is set by
    ///   giving a property instance and the property value.
    /// </summary>
    [ComVisible(false)]
    public class PropertyBasedReadSet<T, R> : BasicReadSet<T>
    {
        #region Member variables
        R m_Value;
        IProperty<T, R> m_Property;
        /// <summary>
        /// The property's getter function; without a property or getter, IsIn, Count and
        /// enumeration go through the null branches: always false, zero and empty.
        /// </summary>
        IFunction<T, R> m_PropFunction;
        #endregion

        #region Properties

        /// <summary>
        /// Value is used to determine whether an element is an element of the IReadSet or not.
        /// </summary>
        public R Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public IProperty<T, R> Property
        {
            get { return m_Property; }
            private set { m_Property = value; }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new PropertyBasedReadSet based on their property.
        /// </summary>
        public PropertyBasedReadSet(IProperty<T, R> prop, R v)
        {
            this.Property = prop;
            m_PropFunction = (prop != null) ? prop.GetterFunction : null;
            this.Value = v;
            if (prop != null)
            {
                this.ChangedWrapper.ConnectFunctor += (u) => { prop.Changed += PropertyEventHandler; };
                this.ChangedWrapper.UnConnectFunctor += (u) => { prop.Changed -= PropertyEventHandler; };
            }
        }
        #endregion

        /// <summary>
        /// Relays property changes as Changed with null args; it is subscribed to the property only
        /// while this set has handlers.
        /// </summary>
        void PropertyEventHandler(object sender, PropertyChangedEventArgs<T, R> e)
        {
            RaiseEvent(null);
        }

        #region IReadSet implementation


        /// <summary>
        ///   <para>
        ///     <see cref="IsIn(T)"/> returns <see cref="true"/>, if the given element is an element of the IReadSet.
        ///   </para>
        /// </summary>
        public override bool IsIn(T t)
        {
            if (m_PropFunction == null)
                return false;
            else
                return Equals(m_PropFunction.Apply(t), Value);
        }

        public override long Count
        {
            get
            {
                if (m_PropFunction == null)
                    return 0;

                // Elements are found by reverse lookup of the value; a property without it throws
                // here.
                IEnumerable<T> farw = m_PropFunction.GetRelatedBackward(m_Value);
                if (farw != null)
                    return CompareEnumerables.Count<T>(farw);
                else
                    throw new Exception("Cannot determine the number of elements of the set.");
            }
        }


        #endregion

        #region IEnumerable implementation

        public override IEnumerator<T> GetEnumerator()
        {
            if (m_PropFunction == null)
                return new EmptyEnumerator<T>();

            IEnumerable<T> farw = m_PropFunction.GetRelatedBackward(Value);
            if (farw != null)
                return farw.GetEnumerator();
            else
                return null;
        }

        #endregion

        #region Disposable members

        /// <summary>
        /// Destructs a PropertyBasedReadSet. It should be called before garbage collection is done.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            m_Property = null;
            // Value is reset, yet m_PropFunction keeps its reference.
            Value = default(R);
        }

        #endregion
    }
}
