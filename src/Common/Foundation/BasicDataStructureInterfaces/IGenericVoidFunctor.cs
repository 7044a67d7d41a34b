using System.Runtime.InteropServices;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// Interface for a function that instantiates a method with one generic data type argument and one generic type argument, returns no value
    /// </summary>
    [ComVisible(false)]
    public interface IGenericVoidFunctor1
    {
        /// <summary>
        /// Like IGenericFunctor1 but without a return value.
        /// </summary>
        void Apply<T>(T t);
    }
    /// <summary>
    /// Interface for a function that instantiates a method with two generic data types arguments and two generic type arguments, returns no value
	/// </summary>
    [ComVisible(false)]
    public interface IGenericVoidFunctor2
    {
        /// <summary>
        /// Both type arguments are chosen per call; nothing is returned.
        /// </summary>
        void Apply<T1, T2>(T1 t1, T2 t2);
    }
}
