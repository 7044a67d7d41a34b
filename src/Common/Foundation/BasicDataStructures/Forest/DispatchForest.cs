/*
 * Routes forest queries to different forests. Top nodes come from one top-node forest, while for
 * each node a dispatcher functor picks the forest that answers Children and IsLeaf for that node.
 * A null from the dispatcher means the node has no children and is a leaf. Each forest actually
 * queried is passed to RegisterWithForest first. ReleaseForests runs on Dispose and on change
 * notifications whose arguments are not ForestChangedEventArgs.
 */
using System;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public partial class DispatchForest<T> : BasicForest<T>
  {
    private Functor<T, IForest<T>> m_Dispatcher = null;
    private IForest<T> m_TopNodesForest;

    public override void RaiseEvent(ForestChangedEventArgs<T> eA) { base.RaiseEvent(eA); }
    /// <summary>
    /// Replaces the top-node source directly; unlike the TopNodes setter, it takes a whole forest
    /// and accepts null.
    /// </summary>
    public void SetTopNodesForest(IForest<T> topNodesForest) { m_TopNodesForest = topNodesForest; }

    public DispatchForest(Functor<T, IForest<T>> dispatcher) : this(null, dispatcher) { }
    private Set<IForest<T>> m_DispatchedForests = new Set<IForest<T>>();
    private readonly object lockObject = new object();
    public DispatchForest(IForest<T> topNodesForest, Functor<T, IForest<T>> dispatcher)
    {
      m_TopNodesForest = topNodesForest;
      m_Dispatcher = dispatcher;
    }

    public override IEnumerable<T> TopNodes
    {
      get
      {
        if (m_TopNodesForest == null) { return new EmptyEnumerable<T>(); }
        RegisterWithForest(m_TopNodesForest);
        return m_TopNodesForest.TopNodes;
      }
      set
      {
        if (value == null)
        {
          m_TopNodesForest = null;
          return;
        }
        // The anonymous method captures value, so the new forest returns that same sequence object
        // on every TopNodes query.
        FunctorBasedForest<T> f = new FunctorBasedForest<T>(delegate { return value; });
        m_TopNodesForest = f;
      }
    }

    public override IEnumerable<T> Children(T t)
    {
      // The dispatcher runs on every call, so one node can reach different forests if the
      // dispatcher's answer changes.
      IForest<T> f = m_Dispatcher.Invoke(t);
      if (f == null) { return new EmptyEnumerable<T>(); }
      RegisterWithForest(f);
      return f.Children(t);
    }
    public override bool IsLeaf(T t)
    {
      IForest<T> f = m_Dispatcher.Invoke(t);
      if (f == null) { return true; }
      RegisterWithForest(f);
      return f.IsLeaf(t);
    }

    public override void RaiseEvent(object sender, System.EventArgs e)
    {
      // A null e, or any other EventArgs type, fails the cast. That case releases the registered
      // forests and raises the event with null arguments.
      ForestChangedEventArgs<T> feA = e as ForestChangedEventArgs<T>;
      if (feA == null)
      {
        ReleaseForests();
        this.RaiseEvent((ForestChangedEventArgs<T>)null);
        return;
      }
      RaiseEvent(feA);
    }

    public override void Dispose()
    {
      ReleaseForests();
      base.Dispose();
    }

  }
}
