/*
 * Models a boolean with three states, stored as an ordered enum. And takes the lower of the two
 * states, Or takes the higher, and Not swaps true and false but leaves unknown as it is. ToString
 * writes text such as "Bool3(true)" that TryParse reads back. The attached converter uses the same
 * parsing to turn strings and booleans into Bool3, and turns Bool3 into strings or nullable
 * booleans.
 */
namespace torneTec.Common.Foundation.FundamentalTypes
{
	using System;
	using System.ComponentModel;
	using System.Runtime.InteropServices;
	using System.Globalization;

	/// <summary>
	/// A converter for the Bool3 structure.
	/// See documentation of Bool3 for further information.
	/// </summary>
	[ComVisible (false)]
	public class Bool3Converter : TypeConverter
	{
		/// <summary>
		/// Strings and Boolean are accepted here; every other source type is left to the base
		/// converter.
		/// </summary>
		public override Boolean CanConvertFrom (ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof (string))
				return true;

			if (sourceType == typeof (Boolean))
				return true;

			return base.CanConvertFrom (context, sourceType);
		}

		public override Object ConvertFrom (ITypeDescriptorContext context, CultureInfo culture, Object value)
		{
			var s = value as string;
			var b = Bool3.Unknown;
			// A string that fails to parse is not a Boolean either, so it falls through to the
			// base converter.
			if (s != null && Bool3.TryParse (s, out b))
				return b;

			if (value is Boolean)
				return (bool) value ? Bool3.True : Bool3.False;

			return base.ConvertFrom (context, culture, value);
		}

		public override Object ConvertTo (ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType)
		{
			// Both casts assume value is a Bool3; any other object throws InvalidCastException.
			if (destinationType == typeof (string))
				return ((Bool3) value).ToString ();

			if (destinationType == typeof (bool?))
			{
				var b = (Bool3) value;
				// Unknown maps to null; otherwise the nullable holds IsTrue.
				return b.IsUnknown ? null : (bool?) b.IsTrue;
			}

			return base.ConvertTo (context, culture, value, destinationType);
		}
	}

	/// <summary>
	/// A three-valued boolean.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This type is very similar to the Nullable&lt;bool&gt; structure.
	/// Bool3 models the idea of a boolean value that has three
	/// different states: true, false, and unknown. Additionally,
	/// it supports the Not, And, and Or logical operators.
	/// </para>
	/// <para>
	/// Thereby, the three boolean states follow the following
	/// ordering:<br/>
	/// <c>Bool3.False &lt; Bool3.Unknown &lt; Bool3.True</c>
	/// </para>
	/// <para>
	/// It can be converted to and from Nullable&lt;bool&gt;.
	/// </para>
	/// </remarks>
	[ComVisible (false)]
	[TypeConverter (typeof (Bool3Converter))]
	public struct Bool3
	{
		/// <summary>
		/// The member order sets the numbers used by &amp; and |: IsFalse 0, IsUnknown 1, IsTrue 2.
		/// Reordering the members would change both operators.
		/// </summary>
		public enum BoolValues
		{
			IsFalse,
			IsUnknown,
			IsTrue
		}

		/// <summary>
		/// default(Bool3) holds 0, which is IsFalse, so an uninitialised Bool3 reads as false, not
		/// unknown.
		/// </summary>
		private readonly BoolValues m_Bool;

		public Bool3 (bool b)
		{
			if (b)
				m_Bool = BoolValues.IsTrue;
			else
				m_Bool = BoolValues.IsFalse;
		}

		public Bool3 (BoolValues b)
		{
			m_Bool = b;
		}

		public Bool3 (bool? b)
		{
			if (b.HasValue)
			{
				if (b.Value)
					m_Bool = BoolValues.IsTrue;
				else
					m_Bool = BoolValues.IsFalse;
			}
			else
				m_Bool = BoolValues.IsUnknown;
		}

		public bool IsFalse
		{
			get { return m_Bool == BoolValues.IsFalse; }
		}

		public bool IsUnknown
		{
			get { return m_Bool == BoolValues.IsUnknown; }
		}

		public bool IsTrue
		{
			get { return m_Bool == BoolValues.IsTrue; }
		}

		public override Boolean Equals (Object obj)
		{
			//ReSharper disable once UseMethodIsInstanceOfType
			if (obj == null || obj.GetType () != typeof (Bool3))
				return false;

			var b = (Bool3) obj;
			// The exact type check above rejects any other boxed type, including a boxed bool;
			// after that only the state is compared.
			return this == b;
		}

		public override int GetHashCode ()
		{
			return m_Bool.GetHashCode ();
		}

		public override String ToString ()
		{
			if (IsTrue)
				return "Bool3(true)";
			else if (IsFalse)
				return "Bool3(false)";
			else
				return "Bool3(unknown)";
		}

		public static bool operator == (Bool3 b1, Bool3 b2)
		{
			return b1.m_Bool == b2.m_Bool;
		}

		public static bool operator != (Bool3 b1, Bool3 b2)
		{
			return !(b1 == b2);
		}

		public static Bool3 operator ! (Bool3 b)
		{
			switch (b.m_Bool)
			{
				case BoolValues.IsFalse:
					return new Bool3 (BoolValues.IsTrue);
				case BoolValues.IsTrue:
					return new Bool3 (BoolValues.IsFalse);
				default:
					return b;
			}
		}

		public static Bool3 operator & (Bool3 b1, Bool3 b2)
		{
			// Minimum of the numeric states: True & Unknown gives Unknown (min of 2 and 1), and
			// False & anything gives False.
			return new Bool3 ((BoolValues) Math.Min ((int) b1.m_Bool, (int) b2.m_Bool));
		}

		public static Bool3 operator | (Bool3 b1, Bool3 b2)
		{
			// Maximum: False | Unknown gives Unknown, and True | anything gives True.
			return new Bool3 ((BoolValues) Math.Max ((int) b1.m_Bool, (int) b2.m_Bool));
		}

		public static readonly Bool3 True = new Bool3 (true);
		public static readonly Bool3 Unknown = new Bool3 (BoolValues.IsUnknown);
		public static readonly Bool3 False = new Bool3 (false);

		public static bool TryParse (string s, out Bool3 value)
		{
			string name = "Bool3(";
			// Strips the "Bool3(" prefix and trailing ")" so that ToString output parses, e.g.
			// "Bool3(false)" becomes "false"; a bare "true" or "unknown" skips this step.
			if (s.StartsWith (name) && s[s.Length - 1] == ')')
			{
				s = s.Substring (name.Length);
				s = s.Substring (0, Math.Max (s.Length - 1, 0));
			}

			var b = false;
			// Boolean.TryParse ignores case and surrounding whitespace, so "TRUE" is accepted;
			// "unknown" is matched after lowering, so its case is ignored too, but not its
			// whitespace.
			if (Boolean.TryParse (s, out b))
			{
				value = new Bool3 (b);
				return true;
			}

			s = s.ToLower ();
			if (s == "unknown")
			{
				value = Unknown;
				return true;
			}

			// On failure value is also Unknown, so callers must check the return value to tell it
			// apart from a parsed "unknown".
			value = Unknown;
			return false;
		}

		public static Bool3 Parse (string s)
		{
			var value = Bool3.Unknown;
			if (TryParse (s, out value))
				return value;

			// Throws a plain Exception that includes the input text.
			throw new Exception ("Cannot convert string to Bool3 (" + s + ")");
		}

		#region Methods for compatibility with Nullable

		/// <summary>
		/// Same mapping as the nullable constructor, but returns the shared static instances.
		/// </summary>
		public static Bool3 Get (Boolean? input)
		{
			if (input == null)
				return Unknown;
			else if (!input.Value)
				return False;
			else
				return True;
		}

		#endregion
	}
}
