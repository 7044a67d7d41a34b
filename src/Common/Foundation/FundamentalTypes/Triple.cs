/*
 * A three-component tuple whose components can be changed after construction. == compares
 * components in order with their own Equals, treats two nulls as equal, and stops at the first
 * mismatch; Equals and != defer to it. The hash combines all three components, so it changes when
 * any component is set.
 */
namespace torneTec.Common.Foundation.FundamentalTypes
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Basic implementation of a tuple of three elements.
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
	[ComVisible (false)]
	public class Triple<T1, T2, T3>
	{
		private T1 m_First;
		private T2 m_Second;
		private T3 m_Third;

		public Triple (T1 first, T2 second, T3 third)
		{
			m_First = first;
			m_Second = second;
			m_Third = third;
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

		public override bool Equals (Object obj)
		{
			var t = obj as Triple<T1, T2, T3>;
			if (t == null)
				return false;

			return this == t;
		}

		/// <summary>
		/// Same instance or two nulls gives true; if exactly one side is null the result is false.
		/// </summary>
		public static bool operator == (Triple<T1, T2, T3> t1, Triple<T1, T2, T3> t2)
		{
			if (ReferenceEquals (t1, t2))
				return true;

			if (ReferenceEquals (t1, null) || ReferenceEquals (t2, null))
				return false;

			var res = false;
			// For non-nullable value types the null test is always false, so comparison goes
			// through Equals; Second and Third are checked only while res is still true.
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

			return res;
		}

		public static bool operator != (Triple<T1, T2, T3> t1, Triple<T1, T2, T3> t2)
		{
			return !(t1 == t2);
		}

		public override int GetHashCode ()
		{
			// First's hash or 17, times 37, plus Second's hash or 17, times 37, plus Third's hash
			// or 17. For ints 1, 2, 3 this gives (1*37+2)*37+3 = 1446.
			var kezd = First == null ? 17 : First.GetHashCode ();
			kezd *= 37;
			kezd += Second == null ? 17 : Second.GetHashCode ();
			kezd *= 37;
			kezd += Third == null ? 17 : Third.GetHashCode ();
			return kezd;
		}
	}
}
