namespace torneTec.Common.Foundation.BasicDataStructures.Function
{
    using torneTec.Common.Foundation.BasicDataStructureInterfaces;
    
    using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
    using torneTec.Common.Foundation.BasicDataStructures.Misc;

    using System.Runtime.InteropServices;

    /// <summary>
    /// Class for function concatenation
    /// </summary>
    /// <typeparam name="T">Preset type</typeparam>
    /// <typeparam name="M">Aux type</typeparam>
    /// <typeparam name="R">Post set type</typeparam>
    [ComVisible(false)]
    public class ConcatFunctions<T, M, R> : FunctionBase<T, R>
    {
        /// <summary>
        /// Both references are reference counted through ReplaceAndReferenceCount, so assign them
        /// only through that call.
        /// </summary>
        private IFunction<T, M> m_F1;
        
        private IFunction<M, R> m_F2;

        /// <summary>
        /// Initialize a new instance of the n<see cref="ConcatFunctions{T, M, R}"/> class
        /// concatenation function
        /// </summary>
        /// <param name="f2">Function f2 (m -> r)</param>
        /// <param name="f1">Function f1 (t -> m)</param>
        public ConcatFunctions(IFunction<M, R> f2, IFunction<T, M> f1) : base()
        {
            // f1 is counted first even though the constructor takes f2 first; the order matches
            // composition, f2 after f1.
            DisposableBase.ReplaceAndReferenceCount(ref m_F1, f1);
            DisposableBase.ReplaceAndReferenceCount(ref m_F2, f2);
        }

        /// <summary>
        /// Applies the concatenation function on an argument
        /// </summary>
        /// <param name="t">Aargument</param>
        /// <returns>Function value for t</returns>
        public override R Apply(T t)
        {
            // Composition: the result of f1 becomes the argument of f2, for example f1(3)=6 and
            // f2(6)=7 give 7.
            M m = m_F1.Apply(t);

            return m_F2.Apply(m);
        }

        /// <summary>
        /// The pre-set, i.e the arguments where the function is defined
        /// </summary>
        public override System.Collections.Generic.IEnumerable<T> PreSet
        {
            // The domain is taken from f1 alone; values of f1 that f2 does not cover are not
            // removed.
            get { return m_F1.PreSet; }
        }

        /// <summary>
        /// The post-set, i.e. the set where the function images lie.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<R> PostSet
        {
            get { return m_F2.PostSet; }
        }

        /// <summary>
        /// Gets the pre-image of a image value v, i.e the set of all
        /// pre-images {t | F(t) = v}
        /// </summary>
        /// <param name="r">Image value v</param>
        /// <returns>Set of pre images</returns>
        public override System.Collections.Generic.IEnumerable<T> GetRelatedBackward(R r)
        {
            var ms = m_F2.GetRelatedBackward(r);
            // Null from f2 stands for "all values", so the combined pre-image is unbounded as
            // well.
            if (ms == null)
            {
                return null;
            }
            // Each middle value is checked up front, because one unbounded pre-image from f1 makes
            // the whole union unbounded and it cannot be joined lazily.
            foreach (var m in ms)
            {
                if (m_F1.GetRelatedBackward(m) == null)
                    return null;
            }

            // Lazy union of f1's pre-images over every middle value; f1 is queried again whenever
            // it is enumerated.
            return new JoinEnumerables<T>(new FunctorApplyEnumerable<M, System.Collections.Generic.IEnumerable<T>>(m_F1.GetRelatedBackward, ms));
        }

        /// <summary>
        /// The dispose method
        /// </summary>
        public override void Dispose()
        {
            // Base disposal runs first; the two references are then released, which lowers their
            // counts.
            base.Dispose();

            DisposableBase.ReplaceAndReferenceCount(ref m_F1, null);
            DisposableBase.ReplaceAndReferenceCount(ref m_F2, null);
        }
    }
}
