using torneTec.Common.Foundation;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;



namespace torneTec.Common.Foundation.BasicDataStructures.Property
    {
        /// <summary>
        /// A simple set property. Determines if the value of a functor applied to the input 
        /// is member of a set and returns one of two values correspondingly. 
        /// Considered a shortcut replacement for a common property used like that.
        /// </summary>
        /// <typeparam name="T">The input type.</typeparam>
        /// <typeparam name="M">The functor output type, and set element type.</typeparam>
        /// <typeparam name="R">The output type</typeparam>
        [System.Runtime.InteropServices.ComVisible(false)]
        public class ExtendedSetBasedProperty<T, M, R>
          : SimpleProperty<T, R>
        {
            #region membervariables
            /// <summary>
            /// Every setter below raises a change event, so the constructor already raises four
            /// events before the getter is installed.
            /// </summary>
            private Functor<T, M> m_Functor;
            private IReadSet<M> m_Set;
            private R m_InSetValue;
            private R m_NotInSetValue;
            #endregion
            #region eventhandler
            /// <summary>
            /// Any change to the set's contents is reported as a change of this property for all
            /// inputs.
            /// </summary>
            private void SetChangedEventHandler(IReadSet<M> sender, ReadSetChangedEventArgs<M> eA)
            {
                RaiseEvent(null);
            }
            #endregion
            #region properties
            /// <summary>
            /// The functor applied to the input, used to determine membership of a set.
            /// </summary>
            public Functor<T, M> Functor
            {
                get
                {
                    return m_Functor;
                }
                set
                {
                    m_Functor = value;
                    RaiseEvent(null);
                }
            }
            /// <summary>
            /// The set used to determine if the functor output is in it.
            /// </summary>
            public IReadSet<M> Set
            {
                get
                {
                    return m_Set;
                }
                set
                {
                    if (m_Set != null)
                        m_Set.Changed -= SetChangedEventHandler;
                    m_Set = value;
                    if (m_Set != null)
                        m_Set.Changed += SetChangedEventHandler;
                    RaiseEvent(null);
                }
            }
            /// <summary>
            /// Returned if the input passed through the functor "is in the set". 
            /// </summary>
            public R InSetValue
            {
                get
                {
                    return m_InSetValue;
                }
                set
                {
                    m_InSetValue = value;
                    RaiseEvent(null);
                }
            }
            /// <summary>
            /// Returned if the input passed through the functor "is not in the set". 
            /// </summary>
            public R NotInSetValue
            {
                get
                {
                    return m_NotInSetValue;
                }
                set
                {
                    m_NotInSetValue = value;
                    RaiseEvent(null);
                }
            }
            #endregion

            public ExtendedSetBasedProperty(Functor<T, M> f, IReadSet<M> set, R inSetValue, R notInSetValue)
              : base()
            {
                Functor = f;
                Set = set;

                InSetValue = inSetValue;
                NotInSetValue = notInSetValue;
                // Installed last; a getter read during the earlier setter events would not use
                // Apply.
                SetGetterFunction(Apply);
            }
            public override void Dispose()
            {
                // Cleared through the setters, so each reset raises a change event before the base
                // dispose runs.
                Functor = null;
                Set = null;
                InSetValue = default(R);
                NotInSetValue = default(R);
                base.Dispose();
            }
            #region SimpleProperty Implementation
            /// <summary>
            /// A null set always yields NotInSetValue and the functor is then not called. With a
            /// set present the functor must be non-null.
            /// </summary>
            public R Apply(T t)
            {
                if (m_Set != null && m_Set.IsIn(Functor.Invoke(t)))
                    return m_InSetValue;
                else
                    return m_NotInSetValue;
            }
            #endregion
        }
    }
