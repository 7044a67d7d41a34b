namespace torneTec.Common.Foundation.FundamentalTypes
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;

	/// <summary>
	/// <para>
	/// Subsystem for self-defined types that support the four
	/// arithmetic operations.
	/// </para>
	/// <para>
	/// Use the Arithmetics.Add, Arithmetics.Sub, Arithmetics.Mul, and
	/// Arithmetics.Div methods to call the operations.
	/// </para>
	/// </summary>
	[ComVisible (false)]
	public static class Arithmetics
	{
		/// <summary>
		/// Keyed by the raw element type, such as int, not by ArithmeticValue&lt;T&gt;. The map has
		/// no locking.
		/// </summary>
		private static Dictionary<Type, object> map = new Dictionary<Type, object> ();

		public static void Set (Type t, Type u)
		{
			// Dictionary.Add throws ArgumentException on a duplicate key, so each type can be
			// registered only once. Type u needs a public parameterless constructor and must
			// implement IArithmetic<ArithmeticValue<T>> for t, or the cast in Get fails.
			map.Add (t, Activator.CreateInstance (u));
		}

		public static IArithmetic<ArithmeticValue<T>> Get<T> ()
		{
			Type t = typeof (T);
			object arithmetic;
			if (map.TryGetValue (t, out arithmetic))
				return (IArithmetic<ArithmeticValue<T>>) arithmetic;

			throw new InvalidOperationException (String.Format ("Arithmetics subsystem not initialized for '{0}' operations.", t.Name));
		}

		/// <summary>
		/// Dispatch goes through the left operand's Arithmetic, which for ArithmeticValue&lt;T&gt;
		/// always resolves through the registry.
		/// </summary>
		public static T Add<T> (this T left, T right) where T : IArithmeticValue<T>
		{
			return left.Arithmetic.Add (left, right);
		}

		public static T Sub<T> (this T left, T right) where T : IArithmeticValue<T>
		{
			return left.Arithmetic.Sub (left, right);
		}

		public static T Mul<T> (this T left, T right) where T : IArithmeticValue<T>
		{
			return left.Arithmetic.Mul (left, right);
		}

		public static T Div<T> (this T left, T right) where T : IArithmeticValue<T>
		{
			return left.Arithmetic.Div (left, right);
		}
	}
}
