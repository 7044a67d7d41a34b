namespace torneTec.Common.Foundation.BasicDataStructures.Function
{
    using torneTec.Common.Foundation.BasicDataStructureInterfaces;

    using torneTec.Common.Foundation.BasicDataStructures.Misc;
    using torneTec.Common.Foundation.FundamentalTypes;
    using System.Runtime.InteropServices;
 
    /// <summary>
    /// A decorator that decorates a function. Uses reference counting of the
    /// object to be decorated. Is a <see cref="IFunction{T,R}"/>, too. Automatically
    /// reference counting of the decorated function
    /// </summary>
    /// <seealso cref="IFunction{T, R}" />
    /// <seealso cref="IRelation{T, R}" />
    /// <seealso cref="DisposableBase" />
    [ComVisible(false)]
    public class DecoratorFunction<T, R> : DisposableBase, IFunction<T, R> , IRelation<T,R>
    {
        #region Implementation
        /// <summary>
        /// Gets or sets the decorated function.
        /// </summary>
        /// <value>The decorated function.</value>
        public IFunction<T, R> Decorated
        {
            get { return m_Decorated; }
            set
            {
                // The old decorated function loses one reference and the new one gains one; null
                // is allowed and releases the current one.
                DisposableBase.ReplaceAndReferenceCount(ref m_Decorated, value);
            }
        }

        /// <summary>
        /// Instantiates an new instance of the <see cref="DecoratorFunction{T, R}"/> class.
        /// </summary>
        public DecoratorFunction()
            : base()
        {
        }
        /// <summary>
        /// Instantiates an new instance of the <see cref="DecoratorFunction{T, R}"/> .
        /// </summary>
        /// <param name="decorated">The decorated function.</param>
        public DecoratorFunction(IFunction<T, R> decorated)
            : base()
        {
            // Goes through the setter so that the reference counting applies from construction
            // onward.
            Decorated = decorated;
        }
        #endregion

        #region data members
        /// <summary>
        /// Every member forwards to this field without a null check, so a decorator made with the
        /// parameterless constructor must have Decorated set before use.
        /// </summary>
        IFunction<T, R> m_Decorated;
        #endregion

        #region methods
        /// <summary>
        /// Applies the k-ary relation 
        /// </summary>
        /// <param name="t">The argument.</param>
        /// <returns>The image</returns>
        public virtual R Apply(T t)
        {
            // Overrides can add behaviour around the call while the set views stay delegated.
            return m_Decorated.Apply(t);
        }

        /// <summary>
        /// Applies the function for a set of (changed) arguments. Consider yourself lucky, if
        /// the underlying relation can handle the set at once.
        /// </summary>
        /// <param name="eN">The changed arguments.</param>
        /// <returns>The images</returns>
        public virtual System.Collections.Generic.IEnumerable<R> Apply(System.Collections.Generic.IEnumerable<T> eN)
        {
            // The whole set is passed down as is, so a decorated function that handles sets in
            // bulk keeps that ability.
            return m_Decorated.Apply(eN);
        }
        /// <summary>
        /// Determines whether the specified (t1, t2) pair is in the relation.
        /// </summary>
        /// <param name="t1">First value of the pair.</param>
        /// <param name="t2">Second value of the pair.</param>
        /// <returns><code>TRUE</code> if (t1,t2) are related, <code>FALSE</code> otherwise.</returns>
        public virtual Bool3 IsIn(T t1, R t2)
        {
            return m_Decorated.IsIn(t1, t2);
        }

        /// <summary>
        /// Determines whether the specified (t1, t2) pair is in the relation.
        /// </summary>
        /// <param name="v">The pair.</param>
        /// <returns><code>TRUE</code> if (t1,t2) are related, <code>FALSE</code> otherwise.</returns>
        public virtual Bool3 IsIn(Pair<T, R> v)
        {
            return m_Decorated.IsIn(v);
        }

        /// <summary>
        /// Determines whether the specified pairs (T1[i], T2[i]) are in the relation.
        /// </summary>
        /// <param name="eN">A enumerable set of pairs (t1, t2).</param>
        /// <returns>An enumerable set of boolean values</returns>
        public virtual System.Collections.Generic.IEnumerable<Bool3> IsIn(System.Collections.Generic.IEnumerable<Pair<T, R>> eN)
        {
            return m_Decorated.IsIn(eN);
        }

        /// <summary>
        /// Gets the pre set, i.e. the set of all value t for which (t,y) could be in the relation.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<T> PreSet
        {
            get { return m_Decorated.PreSet; }
        }

        /// <summary>
        /// Gets the post set, i.e. the set of all value t for which t with t could be in the relation.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<R> PostSet
        {
            get { return m_Decorated.PostSet; }
        }

        /// <summary>
        /// Gets all values t that are related to argument y.
        /// </summary>
        /// <param name="t">The argument.</param>
        /// <returns>Related values t.</returns>
        /// <remarks>The functor may be overloaded to return NULL to indicate that the characteristic function is valid, i.e.
        /// i.e (y,t) are in the relation iff t is in the aVal. A nice trick, why should we necesarily have to emulate lazy evaluation by value transposition
        /// if we can do this by value???
        /// </remarks>
        public virtual System.Collections.Generic.IEnumerable<R> GetRelatedForward(T t)
        {
            // A null result, meaning unbounded, is passed through unchanged.
            return m_Decorated.GetRelatedForward(t);
        }

        /// <summary>
        /// Gets all values t for which t is related to y.
        /// </summary>
        /// <param name="t">The argument.</param>
        /// <returns>Related values t.</returns>
        public virtual System.Collections.Generic.IEnumerable<T> GetRelatedBackward(R t)
        {
            // Null from the decorated function, meaning all arguments, is returned as is.
            return m_Decorated.GetRelatedBackward(t);
        }

        /// <summary>
        /// Dispose the objects resources
        /// </summary>
        public override void Dispose()
        {
            // The decorated function is released before the base disposal so that its count drops
            // while this object is still valid.
            Decorated = null;
            base.Dispose();
        }
        #endregion
    }
}
