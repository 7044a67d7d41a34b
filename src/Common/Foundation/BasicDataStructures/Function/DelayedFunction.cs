namespace torneTec.Common.Foundation.BasicDataStructures.Function
{
    using torneTec.Common.Foundation.BasicDataStructureInterfaces;

    using torneTec.Common.Foundation.BasicDataStructures.Misc;
    using torneTec.Common.Foundation.FundamentalTypes;
    using System.Runtime.InteropServices;
 
    /// <summary>
    /// Class that simulates delays, used for multithreading testing
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="R"></typeparam>
    [ComVisible(false)]
    public class DelayedFunction<T, R> : DisposableBase, IFunction<T, R>, IRelation<T, R>
    {
        /// <summary>
        /// The static counters are shared by every instance with the same T and R, and they are
        /// incremented without synchronization.
        /// </summary>
        private static long m_NumCallDelaysAll = 0;
        private long m_NumCallDelays = 0;
        private static long m_NumDataDelaysAll = 0;
        private long m_NumDataDelays = 0;
        private IFunction<T, R> m_Function = null;
        private System.TimeSpan m_CallDelay = System.TimeSpan.Zero;
        private Functor<object, System.TimeSpan> m_DataDelayFunctor = null;
        /// <summary>
        /// Sleeps for CallDelay on every call; with the default of zero it still counts the call.
        /// </summary>
        private void WaitCallDelay()
        {
            m_NumCallDelaysAll++;
            m_NumCallDelays++;
            System.TimeSpan dT = CallDelay;
            System.Threading.Thread.Sleep(dT);
        }
        /// <summary>
        /// Counted even when no functor is set, so the data counter records attempts and not actual
        /// waits.
        /// </summary>
        private void WaitDataDelay(object obj)
        {
            m_NumDataDelaysAll++;
            m_NumDataDelays++;
            // Copied to a local so that the null check and the call use the same functor if the
            // property changes.
            Functor<object, System.TimeSpan> df = DataDelayFunctor;
            if (df != null)
            {
                // The functor receives the whole enumerable, input or result, and can scale the
                // delay by its contents.
                System.TimeSpan dT = df(obj);
                System.Threading.Thread.Sleep(dT);
            }
        }
        /// <summary>
        /// Number of all calls
        /// </summary>
        public static long NumCallDelaysAll { get { return m_NumCallDelaysAll; } }
        /// <summary>
        /// Reset the number of calls
        /// </summary>
        public static void ResetNumCallDelaysAll() { m_NumCallDelaysAll = 0; }

        /// <summary>
        /// Number of calls
        /// </summary>
        public long NumCallDelays { get { return m_NumCallDelays; } }
        /// <summary>
        /// Reset the number of calls
        /// </summary>
        public void ResetNumCallDelays() { m_NumCallDelays = 0; }

        /// <summary>
        /// Gets or sets the call delay.
        /// </summary>
        /// <value>The call delay.</value>
        public System.TimeSpan CallDelay
        {
            get { return m_CallDelay; }
            set { m_CallDelay = value; }
        }
        /// <summary>
        /// Gets or sets the data delay functor.
        /// </summary>
        /// <value>The data delay functor.</value>
        public Functor<object, System.TimeSpan> DataDelayFunctor
        {
            get { return m_DataDelayFunctor; }
            set { m_DataDelayFunctor = value; }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="DelayedFunction{T, R}"/> class.
        /// </summary>
        /// <param name="f">The function for whcih you want to have delays .</param>
        public DelayedFunction(IFunction<T, R> f)
            : base() { m_Function = f; }
        /// <summary>
        /// Applies the k-ary relation 
        /// </summary>
        /// <param name="t">The argument.</param>
        /// <returns>The image</returns>
        public R Apply(T t)
        {
            // The delay comes before forwarding, so concurrent callers overlap while they wait.
            WaitCallDelay();
            return m_Function.Apply(t);
        }
        /// <summary>
        /// Applies the function for a set of (changed) arguments. Consider yourself lucky, if
        /// the underlying relation can handle the set at once.
        /// </summary>
        /// <param name="eN">The changed arguments.</param>
        /// <returns>Tze images</returns>
        public System.Collections.Generic.IEnumerable<R> Apply(System.Collections.Generic.IEnumerable<T> eN)
        {
            // Set calls wait three times: once per call, once for the input set and once for the
            // result set.
            WaitCallDelay();
            WaitDataDelay(eN);
            // The result is not enumerated here, so the delay simulates the hand-off and not the
            // work itself.
            System.Collections.Generic.IEnumerable<R> eM = m_Function.Apply(eN);
            WaitDataDelay(eM);
            return eM;
        }
        /// <summary>
        /// Determines whether the specified (t1, t2) pair is in the relation.
        /// </summary>
        /// <param name="t1">First value of the pair.</param>
        /// <param name="t2">Second value of the pair.</param>
        /// <returns><code>TRUE</code> if (t1,t2) are related, <code>FALSE</code> otherwise.</returns>
        public Bool3 IsIn(T t1, R t2)
        {
            WaitCallDelay();
            return m_Function.IsIn(t1, t2);
        }
        /// <summary>
        /// Determines whether the specified (t1, t2) pair is in the relation.
        /// </summary>
        /// <param name="v">The pair.</param>
        /// <returns><code>TRUE</code> if (t1,t2) are related, <code>FALSE</code> otherwise.</returns>
        public Bool3 IsIn(Pair<T, R> v)
        {
            WaitCallDelay();
            return m_Function.IsIn(v);
        }
        /// <summary>
        /// Determines whether the specified pairs (T1[i], T2[i]) are in the relation.
        /// </summary>
        /// <param name="eN">A enumerable set of pairs (t1, t2).</param>
        /// <returns>An enumerable set of boolean values</returns>
        public System.Collections.Generic.IEnumerable<Bool3> IsIn(System.Collections.Generic.IEnumerable<Pair<T, R>> eN)
        {
            WaitCallDelay();
            WaitDataDelay(eN);
            System.Collections.Generic.IEnumerable<Bool3> eB = m_Function.IsIn(eN);
            WaitDataDelay(eB);
            return eB;
        }
        /// <summary>
        /// Gets the pre set, i.e. the set of all value t for which (t,y) could be in the relation.
        /// </summary>
        public System.Collections.Generic.IEnumerable<T> PreSet
        {
            // Reading a property also counts as a call and incurs the call delay.
            get { WaitCallDelay(); return m_Function.PreSet; }
        }
        /// <summary>
        /// Gets the post set, i.e. the set of all value t for which t with t could be in the relation.
        /// </summary>
        public System.Collections.Generic.IEnumerable<R> PostSet
        {
            get { WaitCallDelay(); return m_Function.PostSet; }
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
        public System.Collections.Generic.IEnumerable<R> GetRelatedForward(T t)
        {
            WaitCallDelay();
            System.Collections.Generic.IEnumerable<R> eR = m_Function.GetRelatedForward(t);
            // A null result still reaches the data functor, which must handle null.
            WaitDataDelay(eR);
            return eR;
        }
        /// <summary>
        /// Gets all values t for which t is related to y.
        /// </summary>
        /// <param name="t">The argument.</param>
        /// <returns>Related values t.</returns>
        public System.Collections.Generic.IEnumerable<T> GetRelatedBackward(R t)
        {
            WaitCallDelay();
            System.Collections.Generic.IEnumerable<T> eT = m_Function.GetRelatedBackward(t);
            WaitDataDelay(eT);
            return eT;
        }


    }
}
