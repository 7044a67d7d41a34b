/*
 * Hands out a handle for each value and remembers the pairing, so a value given again gets the
 * same handle back and a handle can be turned back into its value. Apply looks the value up in an
 * ExtendedDictionaryInjective and calls the generator only on a miss, storing what it returns.
 * ReverseApply reads the same map backwards. The map fills only through Apply, so a handle must
 * have come from Apply before it can be reversed.
 */
using System;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class HandleTranslator<T, H> : IRevertableFunction<T, H>
    {
        private Functor<T, H> m_HandleGenerator;
        /// <summary>
        /// The map is the only state; eq1 decides when two values count as the same key, and eq2
        /// does the same for handles.
        /// </summary>
        private ExtendedDictionaryInjective<T, H> m_Map;

        public HandleTranslator(Functor<T, H> handleGenerator)
        {
            m_HandleGenerator = handleGenerator;
            m_Map = new ExtendedDictionaryInjective<T, H>();
        }

        public HandleTranslator(Functor<T, H> handleGenerator, IEqualityComparer<T> eq1, IEqualityComparer<H> eq2)
        {
            m_HandleGenerator = handleGenerator;
            m_Map = new ExtendedDictionaryInjective<T, H>(eq1, eq2);
        }

        #region IRevertableFunction<T,H> Members

        public T ReverseApply(H h)
        {
            return m_Map.ReverseApply(h);
        }

        /// <summary>
        /// Lazy: each handle is reversed only when its result is enumerated.
        /// </summary>
        public IEnumerable<T> ReverseApply(IEnumerable<H> eN)
        {
            foreach (H h in eN)
            {
                yield return ReverseApply(h);
            }
        }

        #endregion

        #region IFunction<T,H> Members

        public H Apply(T t)
        {
            if (m_Map.ContainsKey(t))
            {
                return m_Map[t];
            }
            // Example: with a generator counting up from 1, Apply("a") gives 1 and Apply("b")
            // gives 2, and a second Apply("a") returns 1 without calling the generator.
            H h = m_HandleGenerator(t);
            m_Map[t] = h;

            return h;
        }

        /// <summary>
        /// Lazy as well, so handles are generated only for the items actually read, in enumeration
        /// order.
        /// </summary>
        public IEnumerable<H> Apply(IEnumerable<T> eN)
        {
            foreach (T t in eN)
            {
                yield return Apply(t);
            }
        }

        #endregion

        #region IRelation<T,H> Members

        public Bool3 IsIn(T t1, H t2)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public Bool3 IsIn(Pair<T, H> v)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public IEnumerable<Bool3> IsIn(IEnumerable<Pair<T, H>> eN)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public IEnumerable<T> PreSet
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public IEnumerable<H> PostSet
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public IEnumerable<H> GetRelatedForward(T t)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public IEnumerable<T> GetRelatedBackward(H t)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

    }
}
