/*
 * Presents several forests as one. The top nodes, or the children of a node, are collected from
 * every added forest in the order the forests were added. Those per-forest sequences are then
 * merged by a combining functor, which defaults to JoinEnumerables. A node counts as a leaf only
 * if every member forest reports it as one. AddForest calls IncrementRefCounter on each forest it
 * takes, and Dispose passes the whole list to DecrementRefCounterList before clearing it.
 */
using System.Collections;
using System.Text;
using System.Collections.Generic;

using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public partial class CombineForestsForest<T> : BasicForest<T>
  {
    #region Very simple data member encapsulation
    public IEnumerable<IForest<T>> Forests { get { return m_Forests; } }
    #endregion

    /// <summary>
    /// Receives one sequence per member forest, in m_Forests order, and returns the merged
    /// sequence; with no forests added it receives an empty list.
    /// </summary>
    private Functor<IEnumerable<IEnumerable<T>>, IEnumerable<T>> m_CombineEnumerablesFunctor;
    private List<IForest<T>> m_Forests;
    public void AddForest(IForest<T> f)
    {
      DisposableBase.IncrementRefCounter(f);
      m_Forests.Add(f);
    }
    private static IEnumerable<T> CombineEnumerablesDefault(IEnumerable<IEnumerable<T>> eNs) { return new JoinEnumerables<T>(eNs); }
    public CombineForestsForest() : this(CombineEnumerablesDefault) { }
    public CombineForestsForest(Functor<IEnumerable<IEnumerable<T>>, IEnumerable<T>> combineEnumerablesFunctor)
    {
      m_CombineEnumerablesFunctor = combineEnumerablesFunctor;
      m_Forests = new List<IForest<T>>();
      ChangedWrapper.ConnectFunctor = new VoidFunctor<object>(ConnectToEvents);
      ChangedWrapper.UnConnectFunctor = new VoidFunctor<object>(UnConnectFromEvents);
    }

    public override IEnumerable<T> TopNodes
    {
      get
      {
        List<IEnumerable<T>> l = new List<IEnumerable<T>>();
        // A fresh list is built on every query, so a forest added later is included in the next
        // result.
        foreach (IForest<T> f in this.m_Forests)
        {
          l.Add(f.TopNodes);
        }
        return this.m_CombineEnumerablesFunctor.Invoke(l);
      }
    }
    public override IEnumerable<T> Children(T t)
    {
      List<IEnumerable<T>> l = new List<IEnumerable<T>>();
      foreach (IForest<T> f in this.m_Forests)
      {
        l.Add(f.Children(t));
      }
      return m_CombineEnumerablesFunctor.Invoke(l);
    }

    public override bool IsLeaf(T t)
    {
      foreach (IForest<T> f in this.m_Forests)
      {
        // Stops at the first forest that has children for t. With no forests the loop is skipped
        // and t is a leaf. Example: forest A says leaf and forest B says not leaf, so the result
        // is false.
        if (!f.IsLeaf(t)) return false;
      }
      return true;
    }

    public override void Dispose()
    {
      if (m_Forests != null)
      {
        // m_Forests is set to null at the end of Dispose, so a second Dispose skips the decrement.
        DisposableBase.DecrementRefCounterList(m_Forests);
      }
      base.Dispose();
      m_Forests = null;
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("CombineForestsForest(");
      DebugHelper.AppendDebugInfo(this, sb, true);
      sb.Append(")");
      return sb.ToString();
    }
  }
}
