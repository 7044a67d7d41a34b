using System.Runtime.InteropServices;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// Interface for a function that instantiates a method with one generic data type argument and one generic type argument, returns value
    /// </summary>
    [ComVisible(false)]
    public interface IGenericFunctor1<R>
    {
        /// <summary>
        /// The method itself is generic, so one instance can handle any argument type per call.
        /// </summary>
        R Apply<T>(T t);
    }
    /// <summary>
    /// Interface for a function that instantiates a method with two generic data type arguments and two generic type arguments, returns value
    /// </summary>
    [ComVisible(false)]
    public interface IGenericFunctor2<R>
    {
        /// <summary>
        /// Both type arguments are chosen at each call, not fixed when the functor is built.
        /// </summary>
        R Apply<T1, T2>(T1 t1, T2 t2);
    }
}
