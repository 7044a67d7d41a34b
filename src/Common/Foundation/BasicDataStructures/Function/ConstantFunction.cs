namespace torneTec.Common.Foundation.BasicDataStructures.Function
{
    using torneTec.Common.Foundation.BasicDataStructureInterfaces;

    using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
    using torneTec.Common.Foundation.BasicDataStructures.Misc;

    using torneTec.Common.Foundation.FundamentalTypes;

    using System.Runtime.InteropServices;

    /// <summary>
    /// Function that returns the same value for every argument, so its image set holds exactly that
    /// one value.
    /// </summary>
    [ComVisible(false)]
    public class ConstantFunction<T, R> : FunctionBase<T, R>
    {
        private R m_Value;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConstantFunction{T, R}"/> class.
        /// </summary>
        /// <param name="v">The value of the constant function.</param>
        public ConstantFunction(R v)
            : base()
        {
            m_Value = v;
        }

        /// <summary>
        /// Applies the constant function on an argument.
        /// </summary>
        /// <param name="t">The argument.</param>
        /// <returns>Function value for t.</returns>
        public override R Apply(T t)
        {
            return m_Value;
        }

        /// <summary>
        /// Determines whether the specified (t1, t2) pair is in the relation.
        /// </summary>
        /// <param name="t1">First value of the pair.</param>
        /// <param name="t2">Second value of the pair.</param>
        /// <returns><code>TRUE</code> if (t1,t2) are related, <code>FALSE</code> otherwise.</returns>
        public override Bool3 IsIn(T t1, R t2)
        {
            // Only the image is compared; any t1 pairs with the constant.
            return new Bool3(Comparer.AreEqual(m_Value, t2));
        }

        /// <summary>
        /// Gets the post set, i.e. the set of all value t for which t with t could be in the relation.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<R> PostSet
        {
            get { return new OneValueEnumerable<R>(m_Value); }
        }

        /// <summary>
        /// The value for the argument
        /// </summary>
        /// <param name="t">The argument</param>
        /// <returns>Related (R)value</returns>
        public override System.Collections.Generic.IEnumerable<R> GetRelatedForward(T t)
        {
            // Every argument relates to the single constant, whatever t is.
            return PostSet;
        }

        /// <summary>
        /// Inverse of the relation. Gets all arguments t for which (t,r) is in the relation.
        /// </summary>
        /// <param name="r">The image.</param>
        /// <returns>Arguments for the image.</returns>
        public override System.Collections.Generic.IEnumerable<T> GetRelatedBackward(R t)
        {
            // For the constant, every argument is a pre-image; null means "the whole domain"
            // instead of listing it.
            if (Comparer.AreEqual(t, m_Value))
            {
                return null; // => always valid
            }
            else
            {
                // Any other value has no pre-image.
                return new EmptyEnumerable<T>();
            }
        }
    }
}
