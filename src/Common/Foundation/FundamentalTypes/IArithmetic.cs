namespace torneTec.Common.Foundation.FundamentalTypes
{
	using System.Runtime.InteropServices;

	/// <summary>
	/// The four basic operations and their neutral elements for values of type T.
	/// </summary>
	[ComVisible (false)]
	public interface IArithmetic<T>
	{
		T Add (T left, T right);
		T Sub (T left, T right);
		T Mul (T left, T right);
		T Div (T left, T right);
		T Zero { get; }
		T One { get; }
	}

	/// <summary>
	/// A value that knows the arithmetic to compute with it.
	/// </summary>
	[ComVisible (false)]
	public interface IArithmeticValue<T>
	{
		IArithmetic<T> Arithmetic { get; }
	}
}
