/*
 * Wraps a T so it can be used with the Arithmetics extension methods, with implicit conversions in
 * both directions. Equality and text defer to the wrapped value.
 */
namespace torneTec.Common.Foundation.FundamentalTypes
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Wrapper type for the ArithmeticValue subsystem.
	/// </summary>
	[ComVisible (false)]
	public struct ArithmeticValue<T> : IArithmeticValue<ArithmeticValue<T>>
	{
		private T value;

		public ArithmeticValue (T value)
		{
			this.value = value;
		}

		public T Value
		{
			get { return value; }
		}

		public static implicit operator ArithmeticValue<T> (T value)
		{
			return new ArithmeticValue<T> (value);
		}

		public static implicit operator T (ArithmeticValue<T> value)
		{
			return value.Value;
		}

		public IArithmetic<ArithmeticValue<T>> Arithmetic
		{
			// Looked up again on each access, keyed by T. It throws InvalidOperationException
			// until an implementation for T is registered, for example by
			// IntegerArithmetic.Register when T is int.
			get { return Arithmetics.Get<T> (); }
		}

		public override int GetHashCode ()
		{
			return value.GetHashCode ();
		}

		public override String ToString ()
		{
			return value.ToString ();
		}
	}
}
