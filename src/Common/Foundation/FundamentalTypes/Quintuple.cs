/*
 * A five-component tuple whose components can be changed after construction. == compares the
 * components in order with their own Equals, treats two nulls as equal, and stops at the first
 * mismatch; Equals and != defer to it. The hash folds all five components together, so a tuple
 * used as a dictionary key must not have its components set while stored.
 */
namespace torneTec.Common.Foundation.FundamentalTypes
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Basic implementation of a tuple of five elements.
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
	/// <typeparam name="T5">
	/// Type of the fifth component.
	/// </typeparam>
	[ComVisible (false)]
	public class Quintuple<T1, T2, T3, T4, T5>
	{
		private T1 m_First;
		private T2 m_Second;
		private T3 m_Third;
		private T4 m_Fourth;
		private T5 m_Fifth;

		public Quintuple (T1 first, T2 second, T3 third, T4 fourth, T5 fifth)
		{
			m_First = first;
			m_Second = second;
			m_Third = third;
			m_Fourth = fourth;
			m_Fifth = fifth;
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

		public T5 Fifth
		{
			get { return m_Fifth; }
			set { m_Fifth = value; }
		}

		public override bool Equals (Object obj)
		{
			var t = obj as Quintuple<T1, T2, T3, T4, T5>;
			if (t == null)
				return false;

			return this == t;
		}

		/// <summary>
		/// Components are compared pairwise from First to Fifth, with res carried from one block to
		/// the next.
		/// </summary>
		public static bool operator == (Quintuple<T1, T2, T3, T4, T5> t1, Quintuple<T1, T2, T3, T4, T5> t2)
		{
			// The same instance, including two nulls, is equal; if exactly one side is null the
			// result is false.
			if (ReferenceEquals (t1, t2))
				return true;

			if (ReferenceEquals (t1, null) || ReferenceEquals (t2, null))
				return false;

			var res = false;
			// For non-nullable value types the null test is always false, so comparison goes
			// through Equals.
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
					if (t1.Fourth.Equals (t2.Fourth))
						res = true;
				}
			}

			if (res)
			{
				res = false;
				// The fifth component is compared only when the first four all matched.
				if (t1.Fifth == null)
				{
					if (t2.Fifth == null)
						res = true;
				}
				else
				{
					if (t1.Fifth.Equals (t2.Fifth))
						res = true;
				}
			}

			return res;
		}

		public static bool operator != (Quintuple<T1, T2, T3, T4, T5> t1, Quintuple<T1, T2, T3, T4, T5> t2)
		{
			return !(t1 == t2);
		}

		public override int GetHashCode ()
		{
			// Starts from First's hash, or 17 for null, then multiplies by 37 and adds the next
			// hash (or 17) for each further component. For ints 1 to 5 this gives 53506*37+5 =
			// 1979727; larger hashes overflow and wrap unless the code is compiled as checked.
			var kezd = First == null ? 17 : First.GetHashCode ();
			kezd *= 37;
			kezd += Second == null ? 17 : Second.GetHashCode ();
			kezd *= 37;
			kezd += Third == null ? 17 : Third.GetHashCode ();
			kezd *= 37;
			kezd += Fourth == null ? 17 : Fourth.GetHashCode ();
			kezd *= 37;
			kezd += Fifth == null ? 17 : Fifth.GetHashCode ();
			return kezd;
		}
	}
}
