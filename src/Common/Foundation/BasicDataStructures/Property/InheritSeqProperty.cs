using System.Collections.Generic;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Function;

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    /// <summary>
    /// Represents a inheritable property. This class will inherit the property value of base property
    /// when the next level is invalid.
    /// </summary>
    [ComVisible(false)]
    public class InheritSeqProperty<T, M, R> : SimpleProperty<IEnumerable<T>, R>
    {
        /// <summary>
        /// Property that derives the value of a sequence from the base property and, when that
        /// value is not valid, takes it from the first child in the forest that has a valid value.
        /// </summary>
        private IProperty<IEnumerable<T>, M> m_BaseProperty;
        private IFunction<IEnumerable<T>, M> m_BasePropertyFunction;
        private Functor<IEnumerable<T>, M, Bool3> m_IsValidFunctor;
        private ISeqForest<T> m_Forest;
        private Functor<IEnumerable<T>, M, R> m_NewValueFunctor;
        private Functor<IEnumerable<T>, M, R, R> m_NewInheritedFunctor;
        private Functor<IEnumerable<T>, M, R> m_NewInvalidFunctor;
        private IEqualityComparer<IEnumerable<T>> m_EqualityComparer;
        private VoidFunctor<object, PropertyChangedEventArgs<IEnumerable<T>, M>> propertyEventHandler;
        private VoidFunctor<ISeqForest<T>, SeqForestChangedEventArgs<T>> forestEventHandler;

        #region Cache System

        /// <summary>
        /// Results are keyed by sequence through the equality comparer. Each entry holds the
        /// validity and the result, so a node that was found invalid is not searched again either.
        /// </summary>
        private ExtendedDictionary<IEnumerable<T>, Pair<Bool3, R>> m_FinalCache;

        private bool InFinalCache(ref Bool3 isValid, ref R r, IEnumerable<T> t)
        {
            lock (m_FinalCache)
            {
                // A cached invalid entry still counts as found. The caller reads the validity from
                // isValid, not from this return value.
                if (!m_FinalCache.ContainsKey(t))
                    return false;
                Pair<Bool3, R> ptPair = m_FinalCache[t];
                isValid = ptPair.First;
                r = ptPair.Second;
                return true;
            }
        }

        private void InsertInFinalCache(IEnumerable<T> t, Bool3 isValid, R r)
        {
            if (t == null)
                return;
            // The key is copied into its own linked list, so a lazy or reused enumerable from the
            // caller cannot change the key after it is stored.
            Containers.LinkedList<T> lTList = Containers.LinkedList<T>.Create(t);

            lock (m_FinalCache)
            {
                m_FinalCache[lTList.GetEnumerable()] = new Pair<Bool3, R>(isValid, r);
            }
            return;
        }

        #endregion

        #region Optional Setter and Getter

        /// <summary>
        /// Gets or sets the base property whose value will be derived.
        /// </summary>
        public IProperty<IEnumerable<T>, M> BaseProperty
        {
            get { return m_BaseProperty; }
            set
            {
                // The handler must be unhooked from the old base property before the reference is
                // replaced, or the old property would keep raising events into this one.
                if (m_BaseProperty != null)
                {
                    m_BaseProperty.Changed -= propertyEventHandler;
                    propertyEventHandler = null;
                }

                DisposableBase.ReplaceAndReferenceCount(ref m_BaseProperty, value);

                if (m_BaseProperty != null)
                {
                    // The getter is cached here and refreshed in PropertyEventHandler, so lookups
                    // use the base property's current function.
                    m_BasePropertyFunction = m_BaseProperty.GetterFunction;
                    propertyEventHandler =
                        EventHandlerHelper.Create<object, PropertyChangedEventArgs<IEnumerable<T>, M>, InheritSeqProperty<T, M, R>>(PropertyEventHandler, this);
                    m_BaseProperty.Changed += propertyEventHandler;
                }
                else
                    m_BasePropertyFunction = null;
            }
        }

        /// <summary>
        /// Allows the user to set a specialized isValid functor here.
        /// </summary>
        /// <param name="isValidFunctor">The isValid functor.</param>
        public void SetIsValidFunctor(Functor<IEnumerable<T>, M, Bool3> isValidFunctor)
        {
            m_IsValidFunctor = isValidFunctor;
        }

        /// <summary>
        /// Allows the user to set a specialized isValid functor here.
        /// </summary>
        /// <param name="isValidFunctor">The isValid functor.</param>
        public void SetIsValidFunctor(Functor<IEnumerable<T>, M, bool> isValidFunctor)
        {
            // The bool result is wrapped, so true and false map to a definite Bool3 and never to
            // an unknown one.
            m_IsValidFunctor = delegate(IEnumerable<T> t, M m) { return new Bool3(isValidFunctor(t, m)); };
        }

        /// <summary>
        /// Gets the forest.
        /// </summary>
        public ISeqForest<T> Forest
        {
            get { return m_Forest; }
            private set
            {
                // Same pattern as BaseProperty: unhook from the old forest before replacing it.
                if (m_Forest != null)
                {
                    m_Forest.Changed -= forestEventHandler;
                    forestEventHandler = null;
                }

                DisposableBase.ReplaceAndReferenceCount(ref m_Forest, value);

                if (m_Forest != null)
                {
                    forestEventHandler =
                        EventHandlerHelper.Create<ISeqForest<T>, SeqForestChangedEventArgs<T>, InheritSeqProperty<T, M, R>>(ForestEventHandler, this);
                    m_Forest.Changed += forestEventHandler;
                }
            }
        }

        /// <summary>
        ///  Gets or sets the new value functor 
        /// </summary>
        public Functor<IEnumerable<T>, M, R> NewValueFunctor
        {
            get { return m_NewValueFunctor; }
            set { m_NewValueFunctor = value; }
        }

        /// <summary>
        /// Gets or sets the new inherited functor. Gets as input the result an old inherited result and should
        /// create a new result.
        /// </summary>
        public Functor<IEnumerable<T>, M, R, R> NewInheritedFunctor
        {
            get { return m_NewInheritedFunctor; }
            set
            {
                // A null value installs an identity functor that returns the child's result
                // unchanged, so this functor is never null after Init.
                if (value == null)
                    m_NewInheritedFunctor = delegate(IEnumerable<T> t, M m, R r) { return r; };
                else
                    m_NewInheritedFunctor = value;
            }
        }

        /// <summary>
        /// Gets or sets the new invalid functor. Should create an 'invalid' result. 
        /// </summary>
        public Functor<IEnumerable<T>, M, R> NewInvalidFunctor
        {
            get { return m_NewInvalidFunctor; }
            set { m_NewInvalidFunctor = value; }
        }
        #endregion
        #region Init and Constructors
        private void Init(IProperty<IEnumerable<T>, M> baseProperty, ISeqForest<T> forest,
            Functor<IEnumerable<T>, M, R> newValue,
             Functor<IEnumerable<T>, M, R> newInvalid,
        IEqualityComparer<IEnumerable<T>> eqComparer)
        {
            // Without a comparer, one from CompareEnumerables is used, so sequences are compared
            // by their elements and not by reference.
            if (eqComparer == null)
                eqComparer = CompareEnumerables.GetEqualityComparer<IEnumerable<T>, T>(null);

            // This runs first so CalculateValueRec always has an inherited functor to call.
            NewInheritedFunctor = null;
            BaseProperty = baseProperty;
            Forest = forest;
            NewValueFunctor = newValue;
            NewInvalidFunctor = newInvalid;
            m_EqualityComparer = eqComparer;

            // The cache uses the same comparer as the lookups. Otherwise equal sequences would
            // miss their entries.
            m_FinalCache = new ExtendedDictionary<IEnumerable<T>, Pair<Bool3, R>>(eqComparer, null, false, false);

            SetGetterFunction(Apply);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InheritSeqProperty&lt;T, M,R&gt;"/> class.
        /// </summary>
        /// <param name="baseProperty">The base property.</param>
        /// <param name="isValid">The is valid.</param>
        /// <param name="forest">The forest.</param>
        /// <param name="newValue">The new value.</param>
        /// <param name="newInvalid">The new invalid.</param>
        /// <param name="eqComparer">The EqComparer.</param>
        public InheritSeqProperty(IProperty<IEnumerable<T>, M> baseProperty, Functor<IEnumerable<T>, M, bool> isValid,
                                  ISeqForest<T> forest, Functor<IEnumerable<T>, M, R> newValue,
                                  Functor<IEnumerable<T>, M, R> newInvalid,
                                  IEqualityComparer<IEnumerable<T>> eqComparer)
        {
            SetIsValidFunctor(isValid);
            Init(baseProperty, forest, newValue, newInvalid, eqComparer);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="InheritSeqProperty&lt;T, M,R&gt;"/> class.
        /// </summary>
        /// <param name="baseProperty">The base property.</param>
        /// <param name="isValid">The char property.</param>
        /// <param name="forest">The forest.</param>
        /// <param name="newValue">The new value.</param>
        /// <param name="newInvalid">The new invalid.</param>
        /// <param name="eqComparer">The EqComparer.</param>
        public static InheritSeqProperty<T, M, R> Create(IProperty<IEnumerable<T>, M> baseProperty, Functor<IEnumerable<T>, M, Bool3> isValid,
                                                         ISeqForest<T> forest, Functor<IEnumerable<T>, M, R> newValue,
                                                         Functor<IEnumerable<T>, M, R> newInvalid,
                                                         IEqualityComparer<IEnumerable<T>> eqComparer)
        {
            return new InheritSeqProperty<T, M, R>(baseProperty, isValid, forest, newValue, newInvalid, eqComparer);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InheritSeqProperty&lt;T, M,R&gt;"/> class.
        /// </summary>
        /// <param name="baseProperty">The base property.</param>
        /// <param name="isValid">The char property.</param>
        /// <param name="forest">The forest.</param>
        /// <param name="newValue">The new value.</param>
        /// <param name="newInvalid">The new invalid.</param>
        /// <param name="eqComparer">The EqComparer.</param>
        private InheritSeqProperty(IProperty<IEnumerable<T>, M> baseProperty, Functor<IEnumerable<T>, M, Bool3> isValid,
                                  ISeqForest<T> forest, Functor<IEnumerable<T>, M, R> newValue,
                                  Functor<IEnumerable<T>, M, R> newInvalid,
                                  IEqualityComparer<IEnumerable<T>> eqComparer)
        {
            SetIsValidFunctor(isValid);
            Init(baseProperty, forest, newValue, newInvalid, eqComparer);
        }
        #endregion

        #region Events
        /// <summary>
        /// Called when the PropertyEvent fired of the base property.
        /// </summary>
        /// <param name="eA">The PropertyChangedEventArgs.</param>
        public static void PropertyEventHandler(object prop, PropertyChangedEventArgs<IEnumerable<T>, M> eA, InheritSeqProperty<T, M, R> inheritProperty)
        {
            // Every cached result was derived from the old base values, so the whole cache is
            // dropped. The getter function is also fetched again.
            lock (inheritProperty.m_FinalCache)
            {
                inheritProperty.m_FinalCache.Clear();
            }
            inheritProperty.m_BasePropertyFunction = inheritProperty.m_BaseProperty.GetterFunction;

            // A null argument tells listeners that any value may have changed.
            inheritProperty.RaiseEvent(null);
        }

        /// <summary>
        /// Called when the ForestEvent fired of the forest.
        /// </summary>
        /// <param name="f">The forest.</param>
        /// <param name="eA">The SeqForestChangedEventArgs.</param>
        public static void ForestEventHandler(ISeqForest<T> f, SeqForestChangedEventArgs<T> eA, InheritSeqProperty<T, M, R> inheritProperty)
        {
            ExtendedDictionary<IEnumerable<T>, Pair<Bool3, R>> finalCache = inheritProperty.m_FinalCache;

            // The cache may already be null after Dispose, so an event arriving late does nothing.
            if (finalCache != null)
            {
                lock (finalCache)
                {
                    finalCache.Clear();
                }
                inheritProperty.RaiseEvent(null);
            }
        }
        #endregion

        /// <summary>
        /// Determines whether [element is calculated] [the specified is valid].
        /// </summary>
        /// <param name="isValid">The is valid.</param>
        /// <param name="r">The r.</param>
        /// <param name="m">The m.</param>
        /// <param name="t">The t.</param>
        /// <returns>
        ///   <c>true</c> if [element is calculated] [the specified is valid]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsElementCalculated(ref Bool3 isValid, ref R r, ref M m, IEnumerable<T> t)
        {
            if (InFinalCache(ref isValid, ref r, t))
            {
                return true;
            }

            // Only reached on a cache miss. m keeps the base value so the inherited and invalid
            // functors can use it later.
            m = m_BasePropertyFunction.Apply(t);
            Bool3 valid = m_IsValidFunctor(t, m);
            // An unknown validity also counts as the node's own value and is cached.
            // CalculateValueRec then returns false for it, so the parent goes on to its next
            // child.
            if (!valid.IsFalse)
            {
                r = NewValueFunctor.Invoke(t, m);
                InsertInFinalCache(t, valid, r);
                isValid = valid;
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Calculates the value recursive.
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="t">The t.</param>
        private bool CalculateValueRec(ref R r, IEnumerable<T> t)
        {
            M m = default(M);
            Bool3 isValid = Bool3.False;

            if (IsElementCalculated(ref isValid, ref r, ref m, t))
                return isValid.IsTrue;

            // The sequence for a child is built by putting the child in front of t. For example, t
            // = [b, a] with child c gives [c, b, a].
            var l = Containers.LinkedList<T>.Create(t);

            foreach (T tChild in Forest.Children(t))
            {
                var tu = l.Prepend(tChild).GetEnumerable();

                // Children are tried in the order the forest returns them. The first one that
                // resolves to valid wins, and the remaining children are not visited.
                if (CalculateValueRec(ref r, tu))
                {
                    // t is cached as valid with the inherited result, so a later lookup does not
                    // walk down to the child again.
                    r = NewInheritedFunctor.Invoke(t, m, r);
                    InsertInFinalCache(t, Bool3.True, r);
                    return true;
                }// else provide next child of t
            }
            // No descendant was valid, so an invalid result is cached for t. A repeated query then
            // avoids searching the whole subtree.
            r = NewInvalidFunctor.Invoke(t, m);
            InsertInFinalCache(t, Bool3.False, r);

            return false;
        }

        /// <summary>
        /// Applies the specified t.
        /// </summary>
        /// <param name="t">The t.</param>
        private R Apply(IEnumerable<T> t)
        {
            R r = default(R);
            // The result is returned whether or not it is valid. An invalid node yields whatever
            // NewInvalidFunctor produced.
            CalculateValueRec(ref r, t);
            return r;
        }

        /// <summary>
        /// Cleanup this instance.
        /// </summary>
        public override void Dispose()
        {
            BaseProperty = null;
            m_IsValidFunctor = null;
            Forest = null;
            NewValueFunctor = null;
            NewInvalidFunctor = null;

            if (m_FinalCache != null)
            {
                m_FinalCache.Clear();
                m_FinalCache = null;
            }

            base.Dispose();
        }
    }
}
