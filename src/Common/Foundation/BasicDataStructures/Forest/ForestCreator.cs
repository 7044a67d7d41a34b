/*
 * Factory methods that build derived forests on top of an existing forest, set or property. Each
 * result is a FunctorBasedForest whose top-node and child-node functors query the source every
 * time they are called, so they follow the source's current contents rather than a copy. Change
 * notification runs through ChangedWrapper: ConnectFunctor subscribes a handler to the source's
 * Changed events, and UnConnectFunctor removes that same handler. The handlers call RaiseEvent,
 * which gets either null or the source's own event args, depending on the method. Grouping relies
 * on a private iterator that buckets a node's children by a property value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
	[ComVisible(false)]
	public static class ForestCreator
	{   
		/// <summary>
		/// Both the top-level functor and the child functor build a new empty enumerable on each
		/// call.
		/// </summary>
		public static IForest<T> CreateEmpty<T>()
		{
			return new FunctorBasedForest<T>(new Functor<IEnumerable<T>>(() => new EmptyEnumerable<T>())) {ChildNodesFunctor = new Functor<T, IEnumerable<T>>(t => new EmptyEnumerable<T>())};
		}

		/// <summary>
		/// Only the top-level functor is given, and it returns the set itself, so any later change
		/// to the set shows up on the next read.
		/// </summary>
		public static IForest<T> CreateFromSet<T>(IReadSet<T> rS)
		{
			var forest = new FunctorBasedForest<T>(new Functor<IEnumerable<T>>(() => rS));
			// The handler is kept in a local so that the connect and unconnect lambdas add and
			// remove the same delegate instance; a lambda written inline in each would not match
			// on removal.
			VoidFunctor<IReadSet<T>, ReadSetChangedEventArgs<T>> eF = (sender, e) => forest.RaiseEvent(null);
			forest.ChangedWrapper.ConnectFunctor = a => rS.Changed += eF;
			forest.ChangedWrapper.UnConnectFunctor = a => rS.Changed -= eF;
            return forest;
		}

		/// <summary>
		/// Top nodes pass through unchanged. A node's children are exposed only when the property
		/// value, flipped if invert is true, is true, and are empty otherwise. For example, with
		/// invert true and the property false for t, Children(t) returns the base children.
		/// </summary>
		public static IForest<T> CreateRestrictedForest<T>(IForest<T> baseForest, IProperty<T, bool> restrictProp, bool invert)
		{
			var fBF = new FunctorBasedForest<T>(new Functor<IEnumerable<T>>(() => baseForest.TopNodes));
			// The getter is fetched once here, and every child query reuses it.
			var restrictFunction = restrictProp.GetterFunction;
			fBF.ChildNodesFunctor = new Functor<T, IEnumerable<T>>(t =>
				{
					var isRestricted = restrictFunction.Apply(t);
					if(invert) isRestricted = !isRestricted;
					return isRestricted ? baseForest.Children(t) : EmptyEnumerable<T>.Create();
				});

		    // Property changes raise with null args. Base-forest changes are wired to RaiseEvent
		    // as a method group, so their args pass through.
		    VoidFunctor<object, PropertyChangedEventArgs<T, bool>> propChangedEventHandler = (sender, pEA) => fBF.RaiseEvent(null);
		    fBF.ChangedWrapper.ConnectFunctor = a =>
			    {
				    baseForest.Changed += fBF.RaiseEvent;
				    restrictProp.Changed += propChangedEventHandler;
			    };
		    fBF.ChangedWrapper.UnConnectFunctor = a => 
                {
                    baseForest.Changed -= fBF.RaiseEvent;
                    restrictProp.Changed -= propChangedEventHandler;
                };

		    return fBF;
		}

		/// <summary>
		/// A mapped node's children are found by mapping it back with fromFunctor, asking the base
		/// forest, then mapping forward again. fromFunctor must therefore return the original node
		/// for every mapped node.
		/// </summary>
		public static IForest<R> MapForest<T, R>(IForest<T> forest, Functor<T, R> toFunctor, Functor<R, T> fromFunctor)
		{
            // Adapter so the Functor can be passed to LINQ Select.
            Func<T, R> mapFunctor = t => toFunctor.Invoke(t);
		    var fBF = new FunctorBasedForest<R>(new Functor<IEnumerable<R>>(() => forest.TopNodes.Select(mapFunctor)))
                      {
                          ChildNodesFunctor =
                              new Functor<R, IEnumerable<R>>(r => forest.Children(fromFunctor.Invoke(r)).Select(mapFunctor))
                      };
		    VoidFunctor<IForest<T>, ForestChangedEventArgs<T>> eH = (sender, eA) => fBF.RaiseEvent(null);
		    fBF.ChangedWrapper.ConnectFunctor = a => forest.Changed += eH;
		    fBF.ChangedWrapper.UnConnectFunctor = a => forest.Changed -= eH;
		    
            return fBF;
		}

		/// <summary>
		/// Lazy iterator, so the bucketing runs only when the result is enumerated. Groups come
		/// first, in order of first appearance, then ungrouped elements in their original order.
		/// Example: a(x), b(default), c(y), d(x) yields group x [a,d], group y [c], then b.
		/// </summary>
		private static IEnumerable<T> CreateGroupedChildren<T, R>(T parent, IEnumerable<T> elems, 
            Functor<T, R> groupFunctor, IEqualityComparer<R> groupEquality, 
            Functor<T, IEnumerable<T>, R, T> createGroupInstanceFunctor)
		{
		    IList<T> noProp = new List<T>();
		    IList<R> propOrder = new List<R>();
			// The default function gives every unseen key a new empty list, so indexing never
			// fails for a new group value.
			var propDict = new ExtendedDictionary<R, IList<T>>(groupEquality, null, false, false);
			propDict.SetDefaultFunction(new Functor<R, IList<T>>(r => new List<T>()));
			propDict.CacheCaculatedValue = true;
			foreach (var elem in elems)
			{
				var prop = groupFunctor.Invoke(elem);
				// Elements whose group value equals default(R) under the comparer are not grouped.
				if(groupEquality.Equals(prop, default(R)))
                {
					noProp.Add(elem);
				}else
				{
					var propList = propDict[prop];
					// The first-occurrence test depends on propDict[prop] returning the same list
					// on each lookup, so that the count keeps earlier additions.
					if(propList.Count == 0) propOrder.Add(prop);
					propList.Add(elem);
				}
			}

			foreach (var prop in propOrder)
				yield return createGroupInstanceFunctor.Invoke(parent, propDict[prop], prop);
			foreach (var t in noProp)
				yield return t;
		}

		public static IForest<T> CreateGroupChildrenForest<T, R>(IForest<T> baseForest, IProperty<T, R> groupProperty,
		                                                         IEqualityComparer<R> groupEquality,
		                                                         Functor<T, IEnumerable<T>, R, T> createGroupInstanceFunctor,
		                                                         Functor<IForest<T>, T, IEnumerable<T>> groupInstanceChildrenFunctor,
		                                                         Functor<T, bool> isGroupInstanceFunctor)
		{
			// A null comparer falls back to the default equality for R.
			if(groupEquality == null) groupEquality = EqualityComparer<R>.Default;
		    Functor<T, R> groupFunctor = groupProperty.GetterFunction.Apply;

			Functor<IEnumerable<T>> topFunctor =
				new Functor<IEnumerable<T>>(() => CreateGroupedChildren(default(T), baseForest.TopNodes, groupFunctor, groupEquality, createGroupInstanceFunctor));

			// Synthetic group nodes, recognised by isGroupInstanceFunctor, get their children from
			// groupInstanceChildrenFunctor. Every other node has its base children grouped again,
			// so grouping applies at each level.
			Functor<T, IEnumerable<T>> childFunctor = parent => isGroupInstanceFunctor.Invoke(parent)
				? groupInstanceChildrenFunctor.Invoke(baseForest, parent)
				: CreateGroupedChildren(parent, baseForest.Children(parent), groupFunctor, groupEquality,
				                        createGroupInstanceFunctor);

			var forest = new FunctorBasedForest<T>(topFunctor) {ChildNodesFunctor = childFunctor};
			VoidFunctor<IForest<T>, ForestChangedEventArgs<T>> eHF = (sender, eA) => forest.RaiseEvent(null);
			VoidFunctor<object, PropertyChangedEventArgs<T, R>> eHP = (sender, eA) => forest.RaiseEvent(null);
			forest.ChangedWrapper.ConnectFunctor = a =>
				{
					baseForest.Changed += eHF;
					groupProperty.Changed += eHP;
				};
			forest.ChangedWrapper.UnConnectFunctor = a =>
				{
					baseForest.Changed -= eHF;
					groupProperty.Changed -= eHP;
				};
            return forest;
		}

        /// <summary>
        /// Each access to the base forest runs inside a read transaction, which is disposed when
        /// the call returns. A lazily evaluated result is therefore enumerated after the
        /// transaction has closed; the overload below can materialise it first.
        /// </summary>
        public static IForest<T> CreateTransactionedForest<T>(IForest<T> baseForest, Functor<IDisposable> readTransactionFunctor)
        {
            var nF = new FunctorBasedForest<T>(new Functor<IEnumerable<T>>(() =>
            {
                using (readTransactionFunctor.Invoke())
                    return baseForest.TopNodes;
            }))
                  {
                      ChildNodesFunctor = new Functor<T, IEnumerable<T>>(node =>
                                                                           {
                                                                               using (readTransactionFunctor.Invoke())
                                                                                   return baseForest.Children(node);
                                                                           }),
                      IsLeafFunctor = new Functor<T, bool>(node =>
                                                           {
                                                               using (readTransactionFunctor.Invoke())
                                                                   return baseForest.IsLeaf(node);
                                                           })
                  };
            // Unlike most methods here, the base event args are forwarded unchanged.
            VoidFunctor<IForest<T>, ForestChangedEventArgs<T>> eH = (sender, eA) => nF.RaiseEvent(eA);
            nF.ChangedWrapper.ConnectFunctor = a => baseForest.Changed += eH;
            nF.ChangedWrapper.UnConnectFunctor = a => baseForest.Changed -= eH;
            return nF;
        }

        public static IForest<T> CreateTransactionedForest<T>(IForest<T> baseForest, Functor<IDisposable> readTransactionFunctor, 
            Functor<IEnumerable<T>, IEnumerable<T>> removeLazynessFunctor)
        {
            // With no materialising functor, the method behaves exactly like the two-argument
            // overload.
            if(removeLazynessFunctor == null) 
                return CreateTransactionedForest(baseForest, readTransactionFunctor);

            var nF = new FunctorBasedForest<T>(new Functor<IEnumerable<T>>(() =>
                                                                               {
                                                                                   // removeLazynessFunctor runs inside the using block,
                                                                                   // so whatever it evaluates is read while the
                                                                                   // transaction is still open.
                                                                                   using (readTransactionFunctor.Invoke())
                                                                                       return
                                                                                           removeLazynessFunctor.Invoke(
                                                                                               baseForest.TopNodes);
                                                                               }))
                             {
                                 ChildNodesFunctor = new Functor<T, IEnumerable<T>>(node =>
                                                                                        {
                                                                                            using (readTransactionFunctor
                                                                                                .Invoke())
                                                                                                return
                                                                                                    removeLazynessFunctor
                                                                                                        .Invoke(
                                                                                                            baseForest
                                                                                                                .Children
                                                                                                                (node));
                                                                                        }),
                                 IsLeafFunctor = new Functor<T, bool>(node =>
                                                                          {
                                                                              // IsLeaf returns a bool, so no materialising is
                                                                              // needed here.
                                                                              using (readTransactionFunctor.Invoke())
                                                                                  return baseForest.IsLeaf(node);
                                                                          })
                             };
            VoidFunctor<IForest<T>, ForestChangedEventArgs<T>> eH = (sender, eA) => nF.RaiseEvent(eA);
            nF.ChangedWrapper.ConnectFunctor = a => baseForest.Changed += eH;
            nF.ChangedWrapper.UnConnectFunctor = a => baseForest.Changed -= eH;
            return nF;
        }

		/// <summary>
		/// For each base child of node, the child's children in skipForest are yielded, leaving out
		/// any that areEqualF says equal node itself. Example: base n→c and skip c→{n,m} yields
		/// only m for n.
		/// </summary>
		private static IEnumerable<T> SkipElementForestChildren<T>(IForest<T> baseForest, 
                                  IForest<T> skipForest, T node, Functor<T, T, bool> areEqualF)
		{
			foreach (var child in baseForest.Children(node))
				foreach (var skipResult in skipForest.Children(child))
					if (!areEqualF.Invoke(skipResult, node))
						yield return skipResult;
		}

		public static IForest<T> GetSkipElementForest<T>(IForest<T> baseForest, IForest<T> skipForest, 
			Functor<T, T, bool> areEqualF)
		{
		    // The constructor gets null, and the top-level functor is set in the initializer
		    // instead.
		    var f = new FunctorBasedForest<T>(null)
                    {
                        TopNodesFunctor = new Functor<IEnumerable<T>>(() => baseForest.TopNodes),
                        ChildNodesFunctor = new Functor<T, IEnumerable<T>>(node => SkipElementForestChildren(baseForest, skipForest, node, areEqualF))
                    };
		    // One handler serves both source forests, so a change in either raises with null args.
		    VoidFunctor<IForest<T>, ForestChangedEventArgs<T>> eH =
		        (sender, eA) => f.RaiseEvent(null);
		    f.ChangedWrapper.ConnectFunctor = a =>
		        {
		            baseForest.Changed += eH;
		            skipForest.Changed += eH;
		        };
		    f.ChangedWrapper.UnConnectFunctor = a => 
                {
                    baseForest.Changed -= eH;
                    skipForest.Changed -= eH;
                };
		    return f;
		}

		public static IForest<T> CreateDistinctChildrenForest<T>(IForest<T> forest, IEqualityComparer<T> eC)
		{
			// The filter gets the parent and its child sequence; the parent is ignored and
			// duplicates are removed by eC, keeping first occurrences.
			Functor<T, IEnumerable<T>, IEnumerable<T>> distinctNodes =
				(t, eN) => eN.Distinct(eC);
			var cF = new FilterChildrenForest<T>(forest, distinctNodes);
			// Top nodes are de-duplicated with the same comparer.
			cF.SetTopNodeFilterFunctor(eN => eN.Distinct(eC));
			return cF;
		}

		public static IForest<T> CreateSelfChildIfNoChildren<T>(IForest<T> forest)
		{
			// A null source forest gives null rather than an empty forest.
			if(forest == null) return null;
			var fBF = new FunctorBasedForest<T>(new Functor<IEnumerable<T>>(() => forest.TopNodes))
                      {
                          ChildNodesFunctor = new Functor<T, IEnumerable<T>>(t =>
                                                                               {
                                                                                   var children = forest.Children(t);
                                                                                   // Only one element needs to be checked to find out
                                                                                   // whether any children exist.
                                                                                   if (children.HasAtLeastCountValues(1))
                                                                                       return children;
                                                                                   // A node with no children gets itself as its single
                                                                                   // child. Because IsLeaf is always false, every node
                                                                                   // looks expandable.
                                                                                   return new OneValueEnumerable<T>(t);
                                                                               }),
                          IsLeafFunctor = new Functor<T, bool>(t => false)
                      };
		    VoidFunctor<IForest<T>, ForestChangedEventArgs<T>> eH =
		        (sender, eA) => fBF.RaiseEvent(eA);
		    // Sets both functors in one call, adding and removing the same handler instance.
		    fBF.ChangedWrapper.SetConnectFunctors(a => forest.Changed += eH, a => forest.Changed -= eH);
			return fBF;
		}
	}
}
