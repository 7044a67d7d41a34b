/*
 * Shows a base forest with only the nodes that pass a predicate, at the top level and under every
 * node. The predicate can be a property, a function or a functor; each form ends up in
 * m_FilterFunctor, and only the property form is also kept in m_Filter so its changes can be
 * heard. Every setter runs under lockObject and disconnects ChangedWrapper before swapping fields,
 * then reconnects, so the subscriptions always match the current m_Forest and m_Filter. A
 * whole-forest event is raised after the lock is released.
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
	/// <summary>
	/// Returns a filtered version of the given forest
	/// </summary>	
	[ComVisible(false)]
	public class FilteredForest<T> : BasicForest<T>
	{
		readonly object lockObject = new object();
		IProperty<T, bool> m_Filter;
		Functor<T, bool> m_FilterFunctor;
		IForest<T> m_Forest;

		public void SetFilter(IProperty<T, bool> filter)
		{
			lock (lockObject)
			{
				IFunction<T, bool> func = null;
				if (filter != null)
				{
					func = filter.GetterFunction;
				}

				// SetFilterInternal clears m_Filter, so the property must be stored afterwards; in
				// the opposite order m_Filter would end up null and property changes would go
				// unheard.
				SetFilterInternal(func);

				// A second disconnect is needed so that EnsureConnected subscribes to the newly
				// stored property.
				ChangedWrapper.Disconnect();

				DisposableBase.ReplaceAndReferenceCount(ref m_Filter, filter);

				ChangedWrapper.EnsureConnected();
			}

			// Raised outside the lock so that listeners which call back into this forest do not
			// run while it is held.
			RaiseEvent(null);
		}

		public void SetFilter(IFunction<T, bool> filter)
		{
			lock (lockObject)
			{
				SetFilterInternal(filter);
			}

			RaiseEvent(null);
		}

		void SetFilterInternal(IFunction<T, bool> filter)
		{
			Functor<T, bool> funcFilter = null;

			if (filter != null)
			{
				funcFilter = filter.Apply;
			}

			SetFilterInternal(funcFilter);
		}

		public void SetFilter(Functor<T, bool> filter)
		{
			lock (lockObject)
			{
				SetFilterInternal(filter);
			}

			RaiseEvent(null);
		}

		void SetFilterInternal(Functor<T, bool> filter)
		{
			ChangedWrapper.Disconnect();

			// A plain functor has no Changed event, so any stored property is released and is no
			// longer listened to.
			DisposableBase.ReplaceAndReferenceCount(ref m_Filter, null);
			DisposableBase.ReplaceAndReferenceCount(ref m_FilterFunctor, filter);

			ChangedWrapper.EnsureConnected();
		}

		public IForest<T> Forest
		{
			get
			{
				return m_Forest;
			}
			set
			{
				lock (lockObject)
				{
					// Disconnecting first removes the handler from the old forest, the same
					// instance it was added to.
					ChangedWrapper.Disconnect();

					DisposableBase.ReplaceAndReferenceCount(ref m_Forest, value);

					ChangedWrapper.EnsureConnected();
				}

				RaiseEvent(null);
			}
		}

		public FilteredForest(IForest<T> forest, IProperty<T, bool> filter)
			: this()
		{
			// The forest is set before the filter; each setter raises its own change event.
			Forest = forest;

			SetFilter(filter);
		}

		public FilteredForest(IForest<T> forest, IFunction<T, bool> filter)
			: this()
		{
			Forest = forest;

			SetFilter(filter);
		}

		public FilteredForest(IForest<T> forest, Functor<T, bool> filter)
			: this()
		{
			Forest = forest;

			SetFilter(filter);
		}

		public FilteredForest()
		{
			// Both handlers are created once and shared by the two lambdas, so -= removes the
			// exact delegates that += added.
			var forestHandler = new VoidFunctor<IForest<T>, ForestChangedEventArgs<T>>(ForestEventHandler);
			var filterHandler = new VoidFunctor<object, PropertyChangedEventArgs<T, bool>>(PropertyEventHandler);

			ChangedWrapper.SetConnectFunctors(
				arg =>
				{
					// Either field may still be null, because the parameterless constructor sets
					// neither.
					if (m_Forest != null)
					{
						m_Forest.Changed += forestHandler;
					}
					if (m_Filter != null)
					{
						m_Filter.Changed += filterHandler;
					}
				},
				arg =>
				{
					if (m_Forest != null)
					{
						m_Forest.Changed -= forestHandler;
					}
					if (m_Filter != null)
					{
						m_Filter.Changed -= filterHandler;
					}
				});
		}

		void ForestEventHandler(IForest<T> f, ForestChangedEventArgs<T> eA)
		{
			RaiseEvent(eA);
		}

		void PropertyEventHandler(object sender, PropertyChangedEventArgs<T, bool> eA)
		{
			RaiseEvent(null);
		}

		public override IEnumerable<T> TopNodes
		{
			get
			{
				// The predicate is applied to the base nodes of this level only; children are
				// filtered separately in Children.
				return new FilterEnumerable<T>(m_Forest.TopNodes, m_FilterFunctor);
			}
			set
			{
				throw new Exception("FilteredForest.TopNodes not implemented");
			}
		}

		public override IEnumerable<T> Children(T t)
		{
			return new FilterEnumerable<T>(m_Forest.Children(t), m_FilterFunctor);
		}

		public override void Dispose()
		{
			// Going through the setters unsubscribes from the forest and the property and releases
			// both before the base class disposes.
			Forest = null;
			SetFilter((IProperty<T, bool>)null);

			base.Dispose();
		}
	}
}
