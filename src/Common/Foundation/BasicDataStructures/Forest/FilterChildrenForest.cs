/*
 * Shows a base forest through two filters: one applied to the top nodes and one that receives each
 * node with its base children and returns the children to show. Each constructor turns its
 * argument into that two-argument filter and passes it to Init, which stores the forest and
 * filters and sets how ChangedWrapper subscribes. Base forest events are forwarded with their
 * arguments. When the filter comes from a property, its changes are raised with null arguments, so
 * listeners treat the whole forest as changed.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
	[ComVisible(false)]
	public class FilterChildrenForest<T> : BasicForest<T>
	{
		/// <summary>
		/// Maps the base top nodes to the shown top nodes; when null is set it is replaced by the
		/// identity, so TopNodes can always call it.
		/// </summary>
		Functor<IEnumerable<T>, IEnumerable<T>> m_TopNodeFilterFunctor;
		/// <summary>
		/// Called with a node and its base children, and returns the children to show.
		/// </summary>
		Functor<T, IEnumerable<T>, IEnumerable<T>> m_FilterFunctor;
		IForest<T> m_Forest;

		void Init(IForest<T> forest, Functor<T, IEnumerable<T>, IEnumerable<T>> filterFunctor, VoidFunctor connect, VoidFunctor disconnect)
		{
			DisposableBase.ReplaceAndReferenceCount(ref m_Forest, forest);

			// Installs the identity top-node filter, because no constructor takes one.
			SetTopNodeFilterFunctor(null);
			SetFilterFunctor(filterFunctor);

			// The lambdas use the forest argument rather than m_Forest, so they subscribe and
			// unsubscribe on the same instance; the optional extra functor adds the property
			// subscription.
			ChangedWrapper.ConnectFunctor = obj =>
			{
				forest.Changed += ForestEventHandler;
				if (connect != null)
				{
					connect();
				}
			};
			ChangedWrapper.UnConnectFunctor = obj =>
			{
				forest.Changed -= ForestEventHandler;
				if (disconnect != null)
				{
					disconnect();
				}
			};
		}

		/// <summary>
		/// A property change carries no forest arguments, so null is raised and any node may be
		/// affected.
		/// </summary>
		void RaiseEventFromProperty<X, Y>(object sender, PropertyChangedEventArgs<X, Y> eA)
		{
			RaiseEvent(null);
		}

		void ForestEventHandler(IForest<T> f, ForestChangedEventArgs<T> eA)
		{
			RaiseEvent(eA);
		}

		/// <summary>
		/// The connect and unconnect lambdas use the same method group, so -= removes exactly the
		/// handler that += added.
		/// </summary>
		VoidFunctor GetConnectToPropertyFunctor<X, Y>(IProperty<X, Y> prop)
		{
			return () =>
			{
				prop.Changed += RaiseEventFromProperty;
			};
		}

		VoidFunctor GetUnconnectToPropertyFunctor<X, Y>(IProperty<X, Y> prop)
		{
			return () =>
			{
				prop.Changed -= RaiseEventFromProperty;
			};
		}

		public void SetTopNodeFilterFunctor(Functor<IEnumerable<T>, IEnumerable<T>> topNodeFilterFunctor)
		{
			if (topNodeFilterFunctor == null)
			{
				topNodeFilterFunctor = eN => eN;
			}

			DisposableBase.ReplaceAndReferenceCount(ref m_TopNodeFilterFunctor, topNodeFilterFunctor);
		}

		public void SetFilterFunctor(Functor<T, IEnumerable<T>, IEnumerable<T>> filterFunctor)
		{
			if (filterFunctor == null)
			{
				filterFunctor = (t, eN) => eN;
			}

			DisposableBase.ReplaceAndReferenceCount(ref m_FilterFunctor, filterFunctor);
		}

		/// <summary>
		/// Creates a filtered version of the given forest.
		/// Each children of t is filtered by the function
		/// f found in filter.
		/// </summary>		
		public FilterChildrenForest(IForest<T> forest, IProperty<Pair<T, IEnumerable<T>>, IEnumerable<T>> filter)
		{
			// The getter is read once; each call packs the node and its base children into a Pair
			// for the property's function.
			var func = filter.GetterFunction;
			var filterFunctor = new Functor<T, IEnumerable<T>, IEnumerable<T>>(
				(t, children) => func.Apply(new Pair<T, IEnumerable<T>>(t, children)));

			Init(forest, filterFunctor,
				this.GetConnectToPropertyFunctor(filter),
				this.GetUnconnectToPropertyFunctor(filter)
				);
		}

		public FilterChildrenForest(IForest<T> forest, Functor<T, IEnumerable<T>, IEnumerable<T>> filterFunctor)
		{
			Init(forest, filterFunctor, null, null);
		}

		/// <summary>
		/// A node for which hasChildrenFunctor returns false shows an empty child list; other nodes
		/// keep all their base children.
		/// </summary>
		public FilterChildrenForest(IForest<T> forest, Functor<T, bool> hasChildrenFunctor)
		{
			var filterFunctor = new Functor<T, IEnumerable<T>, IEnumerable<T>>(
				(t, children) =>
				{
					if (hasChildrenFunctor(t))
					{
						return children;
					}
					else
					{
						return new EmptyEnumerable<T>();
					}
				}
				);

			Init(forest, filterFunctor, null, null);
		}

		public override IEnumerable<T> TopNodes
		{
			get
			{
				return m_TopNodeFilterFunctor(m_Forest.TopNodes);
			}
		}

		public override IEnumerable<T> Children(T t)
		{
			var children = m_Forest.Children(t);
			// Base children are fetched first, so the filter only ever narrows or replaces what
			// the base forest reports.
			return m_FilterFunctor(t, children);
		}

		public override void Dispose()
		{
			// Releases the base forest and the child filter before the base class disposes.
			DisposableBase.ReplaceAndReferenceCount(ref m_Forest, null);
			DisposableBase.ReplaceAndReferenceCount(ref m_FilterFunctor, null);
			base.Dispose();
		}
	}
}
