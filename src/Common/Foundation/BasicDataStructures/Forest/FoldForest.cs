/*
 * Shows a base forest with the nodes of each level grouped: base nodes that are equal under
 * m_Comparer become one node of type R, built by the fold functor. The unfold functor turns a
 * folded node back into its base nodes. The children of a folded node are the base children of all
 * those nodes, joined and folded again. Any base forest change is raised as a change of the whole
 * forest.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
	[ComVisible(false)]
	public class FoldForest<T, R> : BasicForest<R>
	{
		IForest<T> m_BaseForest;
		IEqualityComparer<T> m_Comparer;
		Comparison<T> m_OrderComparer;
		Functor<IEnumerable<T>, R> m_FoldFunctor;
		Functor<R, IEnumerable<T>> m_UnfoldFunctor;

		/// <summary>
		/// Used when no fold functor is given; this works only when R is a type the group's
		/// enumerable can be cast to.
		/// </summary>
		R DefaultFold(IEnumerable<T> eN)
		{
			return (R)(object)eN;
		}

		IEnumerable<T> DefaultUnfold(R r)
		{
			return r as IEnumerable<T>;
		}

		public void SetOrderComparer(Comparison<T> orderComparer)
		{
			m_OrderComparer = orderComparer;
		}

		public FoldForest(IForest<T> baseForest, IEqualityComparer<T> comparer, Functor<IEnumerable<T>, R> foldFunctor, Functor<R, IEnumerable<T>> unfoldFunctor)
		{
			DisposableBase.ReplaceAndReferenceCount(ref m_BaseForest, baseForest);

			DisposableBase.ReplaceAndReferenceCount(ref m_Comparer, comparer);
			if (foldFunctor == null)
			{
				foldFunctor = DefaultFold;
			}
			m_FoldFunctor = foldFunctor;
			if (unfoldFunctor == null)
			{
				unfoldFunctor = DefaultUnfold;
			}
			m_UnfoldFunctor = unfoldFunctor;

			// One handler is added and removed again. The folded nodes are not the base nodes, so a
			// base change is reported as a change of the whole forest.
			VoidFunctor<IForest<T>, ForestChangedEventArgs<T>> handler = (f, eA) => { RaiseEvent(null); };
			ChangedWrapper.ConnectFunctor = obj => baseForest.Changed += handler;
			ChangedWrapper.UnConnectFunctor = obj => baseForest.Changed -= handler;
		}

		IEnumerable<R> Fold(IEnumerable<T> eN)
		{
			// Groups equal nodes. The loop relies on m[t] giving the same stored list on later
			// lookups, which is why CacheCaculatedValue is set. For a1, b, a2 with a1 equal to a2,
			// m[a1] holds [a1, a2], m[b] holds [b], and lT holds [a1, b].
			var m = new ExtendedDictionary<T, List<T>>(m_Comparer, null, false, false);
			m.SetDefaultFunction((a) => { return new List<T>(); });
			m.CacheCaculatedValue = true;

			var lT = new List<T>();

			foreach (var t in eN)
			{
				var l = m[t];

				// An empty list means t is the first member of its group, so lT keeps one node per
				// group in first-seen order.
				if (l.Count == 0)
				{
					lT.Add(t);
				}

				l.Add(t);
			}

			var order = m_OrderComparer;
			if (order != null)
			{
				lT.Sort(order);
			}

			// The lambda keeps m alive, and each representative is mapped to the fold of its whole
			// group.
			return new FunctorApplyEnumerable<T, R>(t1 => m_FoldFunctor(m[t1]), lT);
		}

		public override IEnumerable<R> TopNodes
		{
			get
			{
				return Fold(m_BaseForest.TopNodes);
			}
			set
			{
				throw new Exception("Set not supported");
			}
		}

		public override IEnumerable<R> Children(R r)
		{
			var l = m_UnfoldFunctor(r);
			// The base children of every member of the group form one sequence, so equal children
			// under different members merge.
			var joinEnumerable = new JoinEnumerables<T>(m_BaseForest.Children(l));

			return Fold(joinEnumerable);
		}

		public override bool IsLeaf(R r)
		{
			// A folded node is a leaf only if every base node in its group is a leaf; an empty
			// group counts as a leaf.
			var l = m_UnfoldFunctor(r);

			foreach (var t in l)
			{
				if (!m_BaseForest.IsLeaf(t))
				{
					return false;
				}
			}

			return true;
		}

		public override void Dispose()
		{
			DisposableBase.ReplaceAndReferenceCount(ref m_BaseForest, null);
			DisposableBase.ReplaceAndReferenceCount(ref m_Comparer, null);
			m_Comparer = null;
			m_FoldFunctor = null;
			m_UnfoldFunctor = null;
			base.Dispose();
		}

		public override String ToString()
		{
			var sb = new System.Text.StringBuilder();
			sb.Append("FoldForest(");
			DebugHelper.AppendDebugInfo(this, sb, true);
			sb.Append(")");

			return sb.ToString();
		}
	}
}
