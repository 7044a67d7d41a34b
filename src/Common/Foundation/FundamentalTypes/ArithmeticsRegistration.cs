/*
 * Provides the int and double implementations of the four operations for ArithmeticValue. Each has
 * a Register method that records it with Arithmetics under the raw type. Register must run before
 * any lookup for that type, and only once, because Arithmetics.Set uses Dictionary.Add, which
 * throws on a duplicate key.
 */
namespace torneTec.Common.Foundation.FundamentalTypes
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Implements the IArithmetic interface for integers.
	/// </summary>
	[ComVisible (false)]
	public struct IntegerArithmetic : IArithmetic<ArithmeticValue<int>>
	{
		public static void Register ()
		{
			// Keyed by Int32 rather than ArithmeticValue<int> because Arithmetics.Get<T> looks up
			// typeof(T) of the wrapped type; Activator creates a default instance of this struct.
			Arithmetics.Set (typeof (Int32), typeof (IntegerArithmetic));
		}

		public ArithmeticValue<int> Add (ArithmeticValue<int> left, ArithmeticValue<int> right)
		{
			// Both operands convert implicitly to int and the int result converts back; overflow
			// wraps unless the code is compiled as checked.
			return left + right;
		}

		public ArithmeticValue<int> Sub (ArithmeticValue<int> left, ArithmeticValue<int> right)
		{
			return left - right;
		}

		public ArithmeticValue<int> Zero
		{
			get { return 0; }
		}

		public ArithmeticValue<int> Mul (ArithmeticValue<int> left, ArithmeticValue<int> right)
		{
			return left * right;
		}

		public ArithmeticValue<int> Div (ArithmeticValue<int> left, ArithmeticValue<int> right)
		{
			// Integer division truncates toward zero, so 7 / 2 gives 3 and -7 / 2 gives -3; a zero
			// right operand throws DivideByZeroException.
			return left / right;
		}

		public ArithmeticValue<int> One
		{
			get { return 1; }
		}
	}

	/// <summary>
	/// Implements the IArithmetic interface for floating point values.
	/// </summary>
	[ComVisible (false)]
	public struct FloatingArithmetic : IArithmetic<ArithmeticValue<double>>
	{
		public static void Register ()
		{
			Arithmetics.Set (typeof (double), typeof (FloatingArithmetic));
		}

		public ArithmeticValue<double> Add (ArithmeticValue<double> left, ArithmeticValue<double> right)
		{
			return left + right;
		}

		public ArithmeticValue<double> Sub (ArithmeticValue<double> left, ArithmeticValue<double> right)
		{
			return left - right;
		}

		public ArithmeticValue<double> Zero
		{
			get { return 0.0; }
		}

		public ArithmeticValue<double> Mul (ArithmeticValue<double> left, ArithmeticValue<double> right)
		{
			return left * right;
		}

		public ArithmeticValue<double> Div (ArithmeticValue<double> left, ArithmeticValue<double> right)
		{
			// Unlike the int version, division by zero does not throw: 1.0 / 0.0 gives positive
			// infinity and 0.0 / 0.0 gives NaN.
			return left / right;
		}

		public ArithmeticValue<double> One
		{
			get { return 1.0; }
		}
	}
}
