/*
 * Wraps a reflected method as a functor: Apply invokes it on the given object with the stored
 * argument array and casts the return value to R. Method and Arguments can be replaced between
 * calls.
 */
using System.Reflection;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

#pragma warning disable 0067


namespace torneTec.Common.Foundation.BasicDataStructures.Functor
{
    [ComVisible(false)]
    public class MethodInfoFunctor<T, R> : DisposableBase, IFunctor<T, R>
    {
        private MethodInfo m_Method;
        public MethodInfo Method
        {
            get { return m_Method; }
            set { m_Method = value; }
        }

        private object[] m_Arguments;
        public object[] Arguments
        {
            get { return m_Arguments; }
            set { m_Arguments = value; }
        }

        public MethodInfoFunctor(MethodInfo mI)
        {
            m_Method = mI;
            m_Arguments = null;
        }

        /// <summary>
        /// Arguments starts as null, which Invoke accepts for a parameterless method. A void method
        /// returns null, so R must then allow null or the cast throws. Exceptions from the method
        /// arrive wrapped in TargetInvocationException.
        /// </summary>
        public R Apply(T obj)
        {
            return (R)m_Method.Invoke(obj, m_Arguments);
        }
    }
}
