using System.Runtime.InteropServices;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	/// <summary>
	/// Interface for a functor with no argument, returns value
	/// </summary>
	[ComVisible(false)]
	public interface IFunctor<R>
	{
		/// <summary>
		/// Overloads below differ only in argument count, from none up to eleven.
		/// </summary>
		R Apply();
	}

	/// <summary>
	/// Interface for a functor with 9 arguments, returns value
	/// </summary>
	[ComVisible(false)]
	public interface IFunctor<T1, T2, T3, T4, T5, T6, T7, T8, T9, R>
	{
		R Apply(T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9);
	}

	/// <summary>
	/// Interface for a functor with 10 arguments, returns value
	/// </summary>
	[ComVisible(false)]
	public interface IFunctor<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, R>
	{
		R Apply(T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10);
	}

	/// <summary>
	/// Interface for a functor with 11 arguments, returns value
	/// </summary>
	[ComVisible(false)]
	public interface IFunctor<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, R>
	{
		R Apply(T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10, T11 t11);
	}

	/// <summary>
	/// Interface for a functor with 1 arguments, returns value
	/// </summary>
	[ComVisible(false)]
	public interface IFunctor<T, R>
	{
		/// <summary>
		/// Single-argument form, also the shape that IFunction exposes as Apply.
		/// </summary>
		R Apply(T t);
	}

    /// <summary>
    /// Interface for a functor with 2 arguments, returns value
    /// </summary>
    [ComVisible(false)]
    public interface IFunctor<T1, T2, R>
    {
        R Apply(T1 t1, T2 t2);
    }

    /// <summary>
    /// Interface for a functor with 3 arguments, returns value
    /// </summary>
    [ComVisible(false)]
    public interface IFunctor<T1, T2, T3, R>
    {
        R Apply(T1 t1, T2 t2, T3 t3);
    }

    /// <summary>
    /// Interface for a functor with 4 arguments, returns value
    /// </summary>
    [ComVisible(false)]
    public interface IFunctor<T1, T2, T3, T4, R>
    {
        R Apply(T1 t1, T2 t2, T3 t3, T4 t4);
    }

    /// <summary>
    /// Interface for a functor with 5 arguments, returns value
    /// </summary>
    [ComVisible(false)]
    public interface IFunctor<T1, T2, T3, T4, T5, R>
    {
        R Apply(T1 t1, T2 t2, T3 t3, T4 t4, T5 t5);
    }

    /// <summary>
    /// Interface for a functor with 6 arguments, returns value
    /// </summary>
    [ComVisible(false)]
    public interface IFunctor<T1, T2, T3, T4, T5, T6, R>
    {
        R Apply(T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6);
    }

    /// <summary>
    /// Interface for a functor with 7 arguments, returns value
    /// </summary>
    [ComVisible(false)]
    public interface IFunctor<T1, T2, T3, T4, T5, T6, T7, R>
    {
        R Apply(T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7);
    }

    /// <summary>
    /// Interface for a functor with 8 arguments, returns value
    /// </summary>
    [ComVisible(false)]
    public interface IFunctor<T1, T2, T3, T4, T5, T6, T7, T8, R>
    {
        R Apply(T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8);
    }
}
