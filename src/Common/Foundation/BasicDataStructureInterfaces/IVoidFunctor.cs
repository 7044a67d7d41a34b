using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	/// <summary>
	/// Interface for a functor with 1 argument, returns no value
	/// </summary>
	[ComVisible(false)]
	public interface IVoidFunctor<T>
	{
		void Apply(T t);
	}

	/// <summary>
	/// Interface for a functor with 2 arguments, returns no value
	/// </summary>
	[ComVisible(false)]
	public interface IVoidFunctor<T1, T2>
	{
		void Apply(T1 t1, T2 t2);
	}

	/// <summary>
	/// Interface for a functor with 3 arguments, returns no value
	/// </summary>
	[ComVisible(false)]
	public interface IVoidFunctor<T1, T2, T3>
	{
		void Apply(T1 t1, T2 t2, T3 t3);
	}
}
