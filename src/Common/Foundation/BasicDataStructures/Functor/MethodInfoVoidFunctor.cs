/*
 * Wraps a reflected method as a void functor: Apply invokes it on the given object with the stored
 * argument array. Method and Arguments can be replaced between calls.
 */
using System.Reflection;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

#pragma warning disable 0067


namespace torneTec.Common.Foundation.BasicDataStructures.Functor
{
    [ComVisible(false)]
    public class MethodInfoVoidFunctor<T> : DisposableBase, IVoidFunctor<T>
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

        public MethodInfoVoidFunctor(MethodInfo mI)
        {
            m_Method = mI;
            m_Arguments = null;
        }

        /// <summary>
        /// Any return value is discarded. Arguments starts as null, which Invoke accepts for a
        /// parameterless method, and exceptions from the method arrive wrapped in
        /// TargetInvocationException.
        /// </summary>
        public void Apply(T obj)
        {
            m_Method.Invoke(obj, m_Arguments);
        }
    }
}
