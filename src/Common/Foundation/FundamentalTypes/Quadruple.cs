/*
 * A four-component tuple whose components can be changed after construction. == compares
 * components in order with their own Equals, treats two nulls as equal, and stops at the first
 * mismatch; Equals and != defer to it. The hash combines all four components, so it changes when
 * any component is set.
 */
namespace torneTec.Common.Foundation.FundamentalTypes
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Basic implementation of a tuple of four elements.
	/// </summary>
	/// <typeparam name="T1">
	/// Type of the first component.
	/// </typeparam>
	/// <typeparam name="T2">
	/// Type of the second component.
	/// </typeparam>
	/// <typeparam name="T3">
	/// Type of the third component.
	/// </typeparam>
	/// <typeparam name="T4">
	/// Type of the fourth component.
	/// </typeparam>
	[ComVisible (false)]
	public class Quadruple<T1, T2, T3, T4>
	{
		private T1 m_First;
		private T2 m_Second;
		private T3 m_Third;
		private T4 m_Fourth;

		public Quadruple (T1 first, T2 second, T3 third, T4 fourth)
		{
			m_First = first;
			m_Second = second;
			m_Third = third;
			m_Fourth = fourth;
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

		public T3 Third
		{
			get { return m_Third; }
			set { m_Third = value; }
		}

		public T4 Fourth
		{
			get { return m_Fourth; }
			set { m_Fourth = value; }
		}

		public override bool Equals (Object obj)
		{
			var t = obj as Quadruple<T1, T2, T3, T4>;
			if (t == null)
				return false;

			return this == t;
		}

		/// <summary>
		/// The same instance, including two nulls, is equal; if exactly one side is null the result
		/// is false.
		/// </summary>
		public static bool operator == (Quadruple<T1, T2, T3, T4> t1, Quadruple<T1, T2, T3, T4> t2)
		{
			if (ReferenceEquals (t1, t2))
				return true;

			if (ReferenceEquals (t1, null) || ReferenceEquals (t2, null))
				return false;

			var res = false;
			// For non-nullable value types the null test is always false, so the comparison goes
			// through Equals; each later block runs only while res is still true.
			if (t1.First == null)
			{
				if (t2.First == null)
					res = true;
			}
			else
			{
				if (t1.First.Equals (t2.First))
					res = true;
			}

			if (res)
			{
				res = false;
				if (t1.Second == null)
				{
					if (t2.Second == null)
						res = true;
				}
				else
				{
					if (t1.Second.Equals (t2.Second))
						res = true;
				}
			}

			if (res)
			{
				res = false;
				if (t1.Third == null)
				{
					if (t2.Third == null)
						res = true;
				}
				else
				{
					if (t1.Third.Equals (t2.Third))
						res = true;
				}
			}

			if (res)
			{
				res = false;
				if (t1.Fourth == null)
				{
					if (t2.Fourth == null)
						res = true;
				}
				else
				{
					// The fourth component decides only when the first three all matched.
					if (t1.Fourth.Equals (t2.Fourth))
						res = true;
				}
			}

			return res;
		}

		public static bool operator != (Quadruple<T1, T2, T3, T4> t1, Quadruple<T1, T2, T3, T4> t2)
		{
			return !(t1 == t2);
		}

		public override int GetHashCode ()
		{
			// Starts from First's hash, or 17 for null. For each further component it multiplies
			// by 37 and adds that component's hash, or 17. For ints 1, 2, 3, 4 this gives
			// ((1*37+2)*37+3)*37+4 = 53506.
			var kezd = First == null ? 17 : First.GetHashCode ();
			kezd *= 37;
			kezd += Second == null ? 17 : Second.GetHashCode ();
			kezd *= 37;
			kezd += Third == null ? 17 : Third.GetHashCode ();
			kezd *= 37;
			kezd += Fourth == null ? 17 : Fourth.GetHashCode ();
			return kezd;
		}
	}
}
