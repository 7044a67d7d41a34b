/*
 * A two-component pair whose components can be changed after construction. == compares components
 * with their own Equals, treats two nulls as equal, and stops at the first mismatch; Equals and !=
 * defer to it. The nested comparer lets callers supply a separate comparer for each component,
 * e.g. for dictionary keys. Since setters exist, the hash changes whenever a component is set.
 */
namespace torneTec.Common.Foundation.FundamentalTypes
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
	using System.Text;

	/// <summary>
	/// Basic implementation of a pair.
	/// </summary>
	/// <typeparam name="T1">
	/// Type of the first component.
	/// </typeparam>
	/// <typeparam name="T2">
	/// Type of the second component.
	/// </typeparam>
	[ComVisible (false)]
	public class Pair<T1, T2>
	{
		private T1 m_First;
		private T2 m_Second;

		/// <summary>
		/// Static accessors, usable as method groups where a function from pair to component is
		/// needed; a null p throws.
		/// </summary>
		public static T1 FirstComponent (Pair<T1, T2> p)
		{
			return p.First;
		}

		public static T2 SecondComponent (Pair<T1, T2> p)
		{
			return p.Second;
		}

		public Pair (T1 first, T2 second)
		{
			m_First = first;
			m_Second = second;
		}

		public T1 First
		{
			get { return m_First; }
			set { m_First = value; }
		}

		public T2 Second
		{
			get { return m_Second; }
			set { m_Second = value; }
		}

		public static bool operator == (Pair<T1, T2> p1, Pair<T1, T2> p2)
		{
			if (ReferenceEquals (p1, p2))
				return true;

			if (ReferenceEquals (p1, null) || ReferenceEquals (p2, null))
				return false;

			var res = false;
			// For non-nullable value types the null test is always false, so comparison goes
			// through Equals; the second component is checked only when the first matched.
			if (p1.First == null)
			{
				if (p2.First == null)
					res = true;
			}
			else
			{
				if (p1.First.Equals (p2.First))
					res = true;
			}

			if (res)
			{
				res = false;
				if (p1.Second == null)
				{
					if (p2.Second == null)
						res = true;
				}
				else
				{
					if (p1.Second.Equals (p2.Second))
						res = true;
				}
			}

			return res;
		}

		public static bool operator != (Pair<T1, T2> p1, Pair<T1, T2> p2)
		{
			return !(p1 == p2);
		}

		public override bool Equals (object obj)
		{
			var pair = obj as Pair<T1, T2>;
			if (pair == null)
				return false;

			return this == pair;
		}

		public override int GetHashCode ()
		{
			// First's hash, or 17 for null, times 31, plus Second's hash or 17. For ints 2 and 5
			// this gives 2*31+5 = 67.
			var kezd = First == null ? 17 : First.GetHashCode ();
			kezd *= 31;
			kezd += Second == null ? 17 : Second.GetHashCode ();
			return kezd;
		}

		public override string ToString ()
		{
			var sb = new StringBuilder ();
			sb.Append ("Pair<");
			sb.Append (typeof (T1).Name);
			sb.Append (", ");
			sb.Append (typeof (T2).Name);
			sb.Append (">(");
			// A null component appends nothing; a Pair<string, int> of "a" and 4 prints
			// "Pair<String, Int32>(a, 4)".
			sb.Append (m_First);
			sb.Append (", ");
			sb.Append (m_Second);
			sb.Append (")");
			return sb.ToString ();
		}

		public class ExtendedEqualityComparer : IEqualityComparer<Pair<T1, T2>>
		{
			private IEqualityComparer<T1> eC1;
			private IEqualityComparer<T2> eC2;

			public ExtendedEqualityComparer (IEqualityComparer<T1> eC1, IEqualityComparer<T2> eC2)
			{
				this.eC1 = eC1;
				this.eC2 = eC2;
			}

			public Boolean Equals (Pair<T1, T2> x, Pair<T1, T2> y)
			{
				// x and y are used without a null check; the supplied comparers decide component
				// equality, including how nulls compare.
				return (eC1.Equals (x.First, y.First) && eC2.Equals (x.Second, y.Second));
			}

			public Int32 GetHashCode (Pair<T1, T2> obj)
			{
				// First hash plus three times the second, e.g. hashes 4 and 5 give 4 + 15 = 19;
				// overflow wraps unless checked.
				return eC1.GetHashCode (obj.First) + 3 * eC2.GetHashCode (obj.Second);
			}
		}

		public static IEqualityComparer<Pair<T1, T2>> GetExtendedEqualityComparer (IEqualityComparer<T1> eC1, IEqualityComparer<T2> eC2)
		{
			return new ExtendedEqualityComparer (eC1, eC2);
		}
	}
}
