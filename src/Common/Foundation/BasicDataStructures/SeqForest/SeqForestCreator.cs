/*
 * Builds path-based forests from ordinary, levelled or chained forests, or by filtering another
 * path forest. Each result is a FunctorBasedSeqForest whose children functor receives the path to
 * a node, with the most recently reached node at index 0. It returns that node's children, or the
 * top nodes for an empty path. Connect and unconnect functors on its ChangedWrapper subscribe to
 * and unsubscribe from the sources' Changed events. Any source change is forwarded as
 * RaiseEvent(null), carrying no detail about what changed.
 */
#region Using directives

using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.ReadSet;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.SeqForest
{
  [ComVisible(false)]
  public static class SeqForestCreator
  {
    public static ISeqForest<T> CreateForIForest<T>(IForest<T> forest)
    {
      // A null source gives a null result rather than an empty forest.
      if (forest == null) { return null; }

      FunctorBasedSeqForest<T> seqForest = new FunctorBasedSeqForest<T>();
      seqForest.SetChildrenFunctor(
        new Functor<IEnumerable<T>, IEnumerable<T>>(
          delegate(IEnumerable<T> eN)
          {
            // HasAtMostCountValues(0) tests for an empty path; a non-empty path asks for the
            // children of its head, the node at index 0.
            if (!eN.HasAtMostCountValues(0))
            {
              return forest.Children(eN.AccessIndex(0));
            }
            return forest.TopNodes;
          }));
      seqForest.SetIsLeafFunctor(new Functor<IEnumerable<T>, bool>(
          delegate(IEnumerable<T> eN)
          {
            if (!eN.HasAtMostCountValues(0))
            {
              return forest.IsLeaf(eN.AccessIndex(0));
            }
            // The empty path is a leaf only when the source has no top nodes.
            return !forest.TopNodes.Any();
          }));
      // The handler ignores the source's change details and only notifies the path forest's own
      // listeners.
      VoidFunctor<IForest<T>, ForestChangedEventArgs<T>> eH = delegate(IForest<T> a, ForestChangedEventArgs<T> b)
        { seqForest.RaiseEvent(null); };
      seqForest.ChangedWrapper.ConnectFunctor = delegate(object a) { forest.Changed += eH; };
      seqForest.ChangedWrapper.UnConnectFunctor = delegate(object a) { forest.Changed -= eH; };
      return seqForest;
    }

    /// <summary>
    /// Each child already present on the path is dropped, so a cyclic source cannot yield endless
    /// paths. Top nodes are not filtered, and no leaf functor is set.
    /// </summary>
    public static ISeqForest<T> CreateForIForestNoRepetitions<T>(IForest<T> forest, IEqualityComparer<T> eC)
    {
      FunctorBasedSeqForest<T> seqForest = new FunctorBasedSeqForest<T>();
      seqForest.SetChildrenFunctor(
        new Functor<IEnumerable<T>, IEnumerable<T>>(
          delegate(IEnumerable<T> eN)
          {
            if (!eN.HasAtMostCountValues(0))
            {
              // Built per call over the current path, with eC deciding which nodes count as equal.
              LazyIEnumerableBasedReadSet<T> set = new LazyIEnumerableBasedReadSet<T>(eN, eC);
              return forest.Children(eN.AccessIndex(0)).Filter((T v) => !set.IsIn(v));
            }
            else
            {
              return forest.TopNodes;
            }
          }));
      VoidFunctor<IForest<T>, ForestChangedEventArgs<T>> eH = delegate(IForest<T> a, ForestChangedEventArgs<T> b)
        { seqForest.RaiseEvent(null); };
      seqForest.ChangedWrapper.ConnectFunctor = delegate(object a) { forest.Changed += eH; };
      seqForest.ChangedWrapper.UnConnectFunctor = delegate(object a) { forest.Changed -= eH; };
      return seqForest;
    }

    public static ISeqForest<T> CreateForIForest<T>(IForest<T> forest, bool noRepititions, IEqualityComparer<T> eC, IProperty<T, Bool3> filter)
    {
      // Without a filter or its getter this returns the no-repetitions forest, whatever
      // noRepititions says.
      if (filter == null || filter.GetterFunction == null)
      {
        return CreateForIForestNoRepetitions<T>(forest, eC);
      }
      Functor<T, Bool3> filterFunc = filter.GetterFunction.Apply;
      FunctorBasedSeqForest<T> seqForest = new FunctorBasedSeqForest<T>();
      seqForest.SetChildrenFunctor(
        new Functor<IEnumerable<T>, IEnumerable<T>>(
          delegate(IEnumerable<T> eN)
          {
            LazyIEnumerableBasedReadSet<T> set = null;
            Functor<T, bool> isNotFalse = delegate(T x) { return !filterFunc(x).IsFalse; };
            // Top nodes are kept unless the filter gives false for them.
            if (eN.HasAtMostCountValues(0))
            {
              return forest.TopNodes.Filter(isNotFalse);
            }
            if (noRepititions)
            {
              set = new LazyIEnumerableBasedReadSet<T>(eN, eC);
            }
            // With noRepititions set, a child already on the path is dropped. Otherwise the child
            // is kept if its filter value is not false, or, when it is false, if any node on the
            // path has a true filter value. Example: for path [b, a] with filter(a) true, child c
            // passes even when filter(c) is false. If neither a nor b is true, that c is dropped.
            return forest.Children(eN.AccessIndex(0)).Filter(delegate(T v) { return (noRepititions && set.IsIn(v)) ? false : (!filterFunc(v).IsFalse ? true : eN.HasValue(x => filterFunc(x).IsTrue)); });
          }));
      VoidFunctor<IForest<T>, ForestChangedEventArgs<T>> eH1 = delegate(IForest<T> a, ForestChangedEventArgs<T> b)
        { seqForest.RaiseEvent(null); };
      VoidFunctor<object, PropertyChangedEventArgs<T, Bool3>> eH2 = delegate(object a, PropertyChangedEventArgs<T, Bool3> b)
        { seqForest.RaiseEvent(null); };
      // Both the forest and the filter property are subscribed, so a change in either notifies
      // listeners.
      seqForest.ChangedWrapper.ConnectFunctor = delegate(object a) { forest.Changed += eH1; filter.Changed += eH2; };
      seqForest.ChangedWrapper.UnConnectFunctor = delegate(object a) { forest.Changed -= eH1; filter.Changed -= eH2; };
      return seqForest;
    }

    public static ISeqForest<T> CreateForILevelledForest<T>(ILevelledForest<T> forest)
    {
      FunctorBasedSeqForest<T> seqForest = new FunctorBasedSeqForest<T>();
      seqForest.SetChildrenFunctor(
        new Functor<IEnumerable<T>, IEnumerable<T>>(
          delegate(IEnumerable<T> eN)
          {
            // The path length is the level handed to the levelled forest; for example, a two-node
            // path asks Children(2, head).
            int level = (int)eN.Count1();
            if (level == 0)
            {
              return forest.TopNodes;
            }
            else
            {
              return forest.Children(level, eN.AccessIndex(0));
            }
          }));
      VoidFunctor<ILevelledForest<T>, LevelledForestChangedEventArgs<T>> eH = delegate(ILevelledForest<T> a, LevelledForestChangedEventArgs<T> b)
        { seqForest.RaiseEvent(null); };
      seqForest.ChangedWrapper.ConnectFunctor = delegate(object a) { forest.Changed += eH; };
      seqForest.ChangedWrapper.UnConnectFunctor = delegate(object a) { forest.Changed -= eH; };
      return seqForest;
    }

    public static ISeqForest<T> CreateForIForestSequence<T>(IEnumerable<IForest<T>> forests)
    {
      // The forests are copied once, so later changes to the passed sequence are not seen.
      List<IForest<T>> forestList = new List<IForest<T>>(forests);
      FunctorBasedSeqForest<T> seqForest = new FunctorBasedSeqForest<T>();
      seqForest.SetChildrenFunctor(
         new Functor<IEnumerable<T>, IEnumerable<T>>(
           delegate(IEnumerable<T> parents)
           {
             // A path of k nodes takes its children from forestList[k]. Example: with three
             // forests, a one-node path uses forestList[1], and paths of three or more nodes get
             // no children.
             int level = CompareEnumerables.Count(parents);
             if (level >= forestList.Count)
             {
               return ((IEnumerable<T>)EmptyEnumerable<T>.Create());
             }
             if (level == 0)
             {
               return forestList[0].TopNodes;
             }
             else
             {
               return forestList[level].Children(parents.AccessIndex(0));
             }
           }));
      VoidFunctor<IForest<T>, ForestChangedEventArgs<T>, FunctorBasedSeqForest<T>> eH1 =
        delegate(IForest<T> sender1, ForestChangedEventArgs<T> eA1, FunctorBasedSeqForest<T> sF1)
        { sF1.RaiseEvent(null); };
      // The handler receives the path forest as an extra argument bound by EventHandlerHelper
      // instead of capturing it in its closure.
      VoidFunctor<IForest<T>, ForestChangedEventArgs<T>> eH = EventHandlerHelper.Create(eH1, seqForest);
      // The same handler is added to and removed from every forest in the list.
      seqForest.ChangedWrapper.AddConnectFunctors(
        delegate(object a) { foreach (IForest<T> f in forestList) { f.Changed += eH; } },
        delegate(object a) { foreach (IForest<T> f in forestList) { f.Changed -= eH; } });
      return seqForest;
    }

    /// <summary>
    /// Keeps only children whose full path passes the filter, and forwards changes of both the
    /// wrapped forest and the filter.
    /// </summary>
    public static ISeqForest<T> CreateFiltered<T>(ISeqForest<T> seqForest, IProperty<IEnumerable<T>, bool> filter) 
    {
      FunctorBasedSeqForest<T> filteredSeqForest = new FunctorBasedSeqForest<T>();
      Functor<IEnumerable<T>, bool> filterFunctor = new Functor<IEnumerable<T>, bool>(filter.GetterFunction.Apply);
      filteredSeqForest.SetChildrenFunctor(
        new Functor<IEnumerable<T>, IEnumerable<T>>(
          delegate(IEnumerable<T> eN)
          {
            IEnumerable<T> children = seqForest.Children(eN);
            // The parent path is converted once per call and shared as the tail of every
            // candidate's path.
            BasicDataStructures.Containers.LinkedList<T> predecessors = BasicDataStructures.Containers.LinkedList<T>.Create(eN);
            Functor<T, bool> passesFilter = delegate(T t)
              {
                // The candidate is prepended, so the filter sees it at index 0 followed by its
                // ancestors.
                BasicDataStructures.Containers.LinkedList<T> path = new BasicDataStructures.Containers.LinkedList<T>(t, predecessors);
                return filterFunctor(BasicDataStructures.Containers.LinkedListHelper.GetEnumerable(path));
              };
            return new FilterEnumerable<T>(children, passesFilter);
          }));

      VoidFunctor<ISeqForest<T>, SeqForestChangedEventArgs<T>, FunctorBasedSeqForest<T>> eH2 =
        delegate(ISeqForest<T> sender, SeqForestChangedEventArgs<T> eA, FunctorBasedSeqForest<T> receiver)
        { receiver.RaiseEvent(null); };
      VoidFunctor<ISeqForest<T>, SeqForestChangedEventArgs<T>> seqForestRealEH = EventHandlerHelper.Create(eH2, filteredSeqForest);
      VoidFunctor<object, PropertyChangedEventArgs<IEnumerable<T>, bool>, FunctorBasedSeqForest<T>> eH3 =
        delegate(object sender, PropertyChangedEventArgs<IEnumerable<T>, bool> eA, FunctorBasedSeqForest<T> receiver)
        { receiver.RaiseEvent(null); };
      VoidFunctor<object, PropertyChangedEventArgs<IEnumerable<T>, bool>> propRealEH = EventHandlerHelper.Create(eH3, filteredSeqForest);
      filteredSeqForest.ChangedWrapper.AddConnectFunctors(
          delegate(object a) { seqForest.Changed += seqForestRealEH; filter.Changed += propRealEH; },
          delegate(object a) { seqForest.Changed -= seqForestRealEH; filter.Changed -= propRealEH; });
      return filteredSeqForest;
    }

    public static ISeqForest<T> CreateFiltered<T>(ISeqForest<T> seqForest, IProperty<IEnumerable<T>, Bool3> filter)
    {
      // Only a true result passes; false and any other Bool3 value hide the node.
      return CreateFiltered(seqForest, BasicDataStructures.Property.ConcatPropertyFunction<IEnumerable<T>, Bool3, bool>.Create(
        (Bool3 Bool3) =>  (Bool3.IsTrue) , filter));
    }
  }
}
