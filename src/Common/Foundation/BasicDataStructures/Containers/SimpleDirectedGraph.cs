/*
 * Stores a directed graph as a node set plus, for each node, a set of predecessors and a set of
 * successors. It also keeps two further sets, of nodes with no incoming and no outgoing arcs, up
 * to date as arcs change. AddArc creates missing end nodes, and RemoveNode first removes every arc
 * touching the node through RemoveArc. Between BeginTransaction(true) and EndTransaction each real
 * change is logged, including moves into or out of the two side sets, and the returned IUndo
 * reverses them newest first. The read and write transaction methods throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
  [ComVisible(false)]
  public class SimpleDirectedGraph<T> : ITransaction, ISimpleDirectedGraph<T>
  {
    protected class RecordChangesImpl : DisposableBase, IUndo
    {
      SimpleDirectedGraph<T> m_Graph;
      List<IGraphUndo> m_Operations;

      public RecordChangesImpl(SimpleDirectedGraph<T> graph)
      {
        m_Graph = graph;
        m_Operations = new List<IGraphUndo>();
      }

      public void Add(IGraphUndo sU)
      {
        m_Operations.Add(sU);
      }

      public class ChangeAddNode : IGraphUndo
      {
        T m_Value;

        public ChangeAddNode(T t)
        {
          m_Value = t;
        }

        public bool Undo(SimpleDirectedGraph<T> graph)
        {
          graph.RemoveNode(m_Value);
          return true;
        }

        public bool Redo(SimpleDirectedGraph<T> graph)
        {
          graph.AddNode(m_Value);
          return true;
        }
      }

      public class ChangeRemoveNode : IGraphUndo
      {
        T m_Value;

        public ChangeRemoveNode(T t)
        {
          m_Value = t;
        }

        public bool Undo(SimpleDirectedGraph<T> graph)
        {
          graph.AddNode(m_Value);
          return true;
        }

        public bool Redo(SimpleDirectedGraph<T> graph)
        {
          graph.RemoveNode(m_Value);
          return true;
        }
      }

      /// <summary>
      /// The first constructor argument is stored in m_Successor and passed first again to
      /// RemoveArc and AddArc. An arc logged from AddArc(pred, succ) is therefore undone by
      /// RemoveArc(pred, succ), in the same order.
      /// </summary>
      public class ChangeAddArc : IGraphUndo
      {
        T m_Successor;
        T m_Predecessor;

        public ChangeAddArc(T succ, T pred)
        {
          m_Successor = succ;
          m_Predecessor = pred;
        }

        public bool Undo(SimpleDirectedGraph<T> graph)
        {
          graph.RemoveArc(m_Successor, m_Predecessor);
          return true;
        }

        public bool Redo(SimpleDirectedGraph<T> graph)
        {
          graph.AddArc(m_Successor, m_Predecessor);
          return true;
        }
      }

      public class ChangeRemoveArc : IGraphUndo
      {
        T m_Successor;
        T m_Predecessor;

        public ChangeRemoveArc(T pred, T succ)
        {
          m_Successor = succ;
          m_Predecessor = pred;
        }

        public bool Undo(SimpleDirectedGraph<T> graph)
        {
          graph.AddArc(m_Predecessor, m_Successor);
          return true;
        }

        public bool Redo(SimpleDirectedGraph<T> graph)
        {
          graph.RemoveArc(m_Predecessor, m_Successor);
          return true;
        }
      }

      /// <summary>
      /// Logs a membership change in one of the graph's side sets. Undo applies the opposite change
      /// to that set directly: when add is true, the node entered the set and Undo takes it out
      /// again.
      /// </summary>
      public class ChangeSetMembers : IGraphUndo
      {
        IChangeSet<T> m_Set;
        T m_Node;
        bool m_Add;

        public ChangeSetMembers(IChangeSet<T> set, T node, bool add)
        {
          m_Set = set;
          m_Node = node;
          m_Add = add;
        }

        public bool Undo(SimpleDirectedGraph<T> graph)
        {
          if (m_Add)
            m_Set.Remove(m_Node);
          else
            m_Set.Add(m_Node);
          return true;
        }

        public bool Redo(SimpleDirectedGraph<T> graph)
        {
          if (m_Add)
            m_Set.Add(m_Node);
          else
            m_Set.Remove(m_Node);
          return true;
        }
      }

      public bool Undo()
      {
        // Replays newest first. For example, AddArc(a, b) on an empty graph logs: AddNode b,
        // AddNode a, b leaving the no-predecessor set, a leaving the no-successor set, and then
        // the arc. Undo therefore removes the arc first and the two nodes last.
        for (int aI = m_Operations.Count; aI-- > 0; )
        {
          m_Operations[aI].Undo(m_Graph);
        }
        return true;
      }

      public bool Redo()
      {
        foreach (IGraphUndo sU in m_Operations)
        {
          sU.Redo(m_Graph);
        }
        return true;
      }

      public interface IGraphUndo
      {
        bool Undo(SimpleDirectedGraph<T> graph);

        bool Redo(SimpleDirectedGraph<T> graph);
      }
    }

    /// <summary>
    /// For each node, this holds the nodes with an arc into it, and m_Successors mirrors it. An arc
    /// from a to b is in both m_Predecessors[b] and m_Successors[a].
    /// </summary>
    ExtendedDictionary<T, Set<T>> m_Predecessors;
    ExtendedDictionary<T, Set<T>> m_Successors;

    Set<T> m_NodeSet;
    /// <summary>
    /// These side sets are kept current by the node and arc helpers rather than being computed when
    /// read.
    /// </summary>
    Set<T> m_NoPredecessorSet;
    Set<T> m_NoSuccessorSet;

    RecordChangesImpl m_RecordChanges;
    protected RecordChangesImpl RecordChanges
    {
      get
      {
        return m_RecordChanges;
      }

      set
      {
        m_RecordChanges = value;
      }
    }

    /// <summary>
    /// A change is logged only when the node was new, so undo never removes a node that existed
    /// before the transaction.
    /// </summary>
    public void AddNode(T node)
    {
      if (AddNodeHelper(node))
      {
        if (m_RecordChanges != null)
        {
          m_RecordChanges.Add(new RecordChangesImpl.ChangeAddNode(node));
        }
      }
    }

    public void RemoveNode(T node)
    {
      if (RemoveNodeHelper(node))
      {
        if (m_RecordChanges != null)
        {
          m_RecordChanges.Add(new RecordChangesImpl.ChangeRemoveNode(node));
        }
      }
    }

    public void AddArc(T pred, T succ)
    {
      if (AddArcHelper(pred, succ))
      {
        if (m_RecordChanges != null)
        {
          m_RecordChanges.Add(new RecordChangesImpl.ChangeAddArc(pred, succ));
        }
      }
    }

    public void RemoveArc(T pred, T succ)
    {
      if (RemoveArcHelper(pred, succ))
      {
        if (m_RecordChanges != null)
        {
          m_RecordChanges.Add(new RecordChangesImpl.ChangeRemoveArc(pred, succ));
        }
      }
    }

    public SimpleDirectedGraph()
    {
      m_NodeSet = new Set<T>();

      m_NoPredecessorSet = new Set<T>();
      m_NoSuccessorSet = new Set<T>();

      m_Predecessors = new ExtendedDictionary<T, Set<T>>();
      // The functor builds a fresh empty Set for any key it is asked to supply.
      m_Predecessors.SetDefaultFunction(new Functor<T, Set<T>>(a => new Set<T>()));
      m_Successors = new ExtendedDictionary<T, Set<T>>();
      m_Successors.SetDefaultFunction(new Functor<T, Set<T>>(a => new Set<T>()));
    }

    private bool AddNodeHelper(T node)
    {
      if (m_NodeSet.IsIn(node))
      {
        // Node is already in the graph
        return false;
      }
      m_NodeSet.Add(node);

      // You have to create the sets explicitly in order to support
      // the default behaviour;
      // Object.ReferenceEquals(m_Predecessors[node], m_Predecessors[node]) returns true
      m_Predecessors[node] = new Set<T>();
      
      // You have to create the sets explicitly in order to support
      // the default behaviour;
      // Object.ReferenceEquals(m_Successors[node], m_Successors[node]) returns true
      m_Successors[node] = new Set<T>();

      // A new node has no arcs yet, so it starts in both side sets.
      m_NoPredecessorSet.Add(node);
      m_NoSuccessorSet.Add(node);

      return true;
    }

    private bool RemoveNodeHelper(T node)
    {
      if (!m_NodeSet.IsIn(node))
      {
        return false;
      }
      // The successors are copied to a list because RemoveArc changes the set being walked. Going
      // through the public RemoveArc logs each arc, so undo can restore it.
      foreach (T succ in new List<T>(m_Successors[node]))
      {
        RemoveArc(node, succ);
      }
      foreach (T pred in new List<T>(m_Predecessors[node]))
      {
        RemoveArc(pred, node);
      }

      // These side-set removals are not logged by the graph. Undo of RemoveNode goes through
      // AddNode, which puts the node back into both side sets before its arcs are restored.
      m_Predecessors.Remove(node);
      m_Successors.Remove(node);
      m_NoPredecessorSet.Remove(node);
      m_NoSuccessorSet.Remove(node);
      m_NodeSet.Remove(node);
      return true;
    }

    private bool AddArcHelper(T pred, T succ)
    {
      // Missing end nodes are added through the public AddNode, succ before pred, so they are
      // logged and undo removes them again.
      if (!m_NodeSet.IsIn(succ))
      {
        AddNode(succ);
      }

      if (!m_NodeSet.IsIn(pred))
      {
        AddNode(pred);
      }

      // An existing arc returns false, so it is neither changed nor logged twice.
      if (m_Predecessors[succ].IsIn(pred))
      {
        return false;
      }

      m_Predecessors[succ].Add(pred);
      // RemoveHelper bypasses the set's own logging and reports whether succ was still in the set,
      // which happens only for its first predecessor. The graph then logs that move itself.
      if (m_NoPredecessorSet.RemoveHelper(succ))
      {
        if (m_RecordChanges != null)
        {
          m_RecordChanges.Add(new RecordChangesImpl.ChangeSetMembers(m_NoPredecessorSet, succ, false));
        }
      }

      m_Successors[pred].Add(succ);
      if (m_NoSuccessorSet.RemoveHelper(pred))
      {
        if (m_RecordChanges != null)
        {
          m_RecordChanges.Add(new RecordChangesImpl.ChangeSetMembers(m_NoSuccessorSet, pred, false));
        }
      }
      return true;
    }

    private bool RemoveArcHelper(T pred, T succ)
    {
      // Unknown end nodes make this return false rather than being created, unlike in
      // AddArcHelper.
      if (!m_NodeSet.IsIn(succ))
      {
        return false;
      }
      if (!m_NodeSet.IsIn(pred))
      {
        return false;
      }

      if (!m_Predecessors[succ].IsIn(pred))
        return false;

      // Once the last predecessor is removed, succ has none left and joins the no-predecessor
      // set; undo of that step removes it again.
      Set<T> set = m_Predecessors[succ];
      set.Remove(pred);
      if (set.Count == 0 && m_NoPredecessorSet.AddHelper(succ))
      {
        if (m_RecordChanges != null)
        {
          m_RecordChanges.Add(new RecordChangesImpl.ChangeSetMembers(m_NoPredecessorSet, succ, true));
        }
      }

      set = m_Successors[pred];
      set.Remove(succ);
      // This mirrors the predecessor case: when pred loses its last successor, it joins the
      // no-successor set and the move is logged.
      if (set.Count == 0 && m_NoSuccessorSet.AddHelper(pred))
      {
        if (m_RecordChanges != null)
        {
          m_RecordChanges.Add(new RecordChangesImpl.ChangeSetMembers(m_NoSuccessorSet, pred, true));
        }
      }
      return true;
    }

    public EventWrapper<ISimpleDirectedGraph<T>, SimpleDirectedGraphChangedEventArgs<T>> ChangedWrapper;

    public void RaiseEvent(SimpleDirectedGraphChangedEventArgs<T> eA)
    {
    }

    #region ITransaction Members

    public void BeginTransaction(bool undoRequested)
    {
      if (undoRequested)
      {
        // With undoRequested false, no recording is opened and changes are applied without being
        // logged.
        m_RecordChanges = new RecordChangesImpl(this);
      }
    }

    public IUndo EndTransaction()
    {
      RaiseEvent(null);
      IUndo undo = m_RecordChanges;
      m_RecordChanges = null;
      return undo;
    }

    /// <summary>
    /// Only BeginTransaction and EndTransaction are usable on the graph. Each read and write
    /// transaction method throws NotSupportedException.
    /// </summary>
    public ITransactionInstance BeginReadTransaction()
    {
      throw new NotSupportedException();
    }

    public bool BeginReadTransaction(TimeSpan tS, out ITransactionInstance tI)
    {
      throw new NotSupportedException();
    }

    public void EndReadTransaction(ITransactionInstance tI)
    {
      throw new NotSupportedException();
    }

    public ITransactionInstance BeginWriteTransaction()
    {
      throw new NotSupportedException();
    }

    public bool BeginWriteTransaction(TimeSpan tS, out ITransactionInstance tI)
    {
      throw new NotSupportedException();
    }

    public void EndWriteTransaction(ITransactionInstance tI)
    {
      throw new NotSupportedException();
    }

    #endregion

    #region IDirectedGraph<T> Members

    /// <summary>
    /// Returns the live set, so it reflects later arc changes. For a node not in the graph, the
    /// result comes from the default functor set in the constructor.
    /// </summary>
    public IReadSet<T> GetPredecessors(T node)
    {
      return m_Predecessors[node];
    }

    public IReadSet<T> GetSuccessors(T node)
    {
      return m_Successors[node];
    }

    /// <summary>
    /// The Set of Nodes in the graph
    /// </summary>
    public IReadSet<T> NodeSet
    {
      get
      {
        return m_NodeSet;
      }
    }

    /// <summary>
    /// The Set of Nodes in the graph without any predecessors
    /// </summary>
    public IReadSet<T> NoPredecessorSet
    {
      get
      {
        return m_NoPredecessorSet;
      }
    }

    /// <summary>
    /// The Set of Nodes in the graph without any successors
    /// </summary>
    public IReadSet<T> NoSuccessorSet
    {
      get
      {
        return m_NoSuccessorSet;
      }
    }

    #endregion

    #region IDirectedGraph<T> Members


    public event VoidFunctor<ISimpleDirectedGraph<T>, SimpleDirectedGraphChangedEventArgs<T>> Changed
    {
      add
      {
        ChangedWrapper.Event += value;
      }
      remove
      {
        ChangedWrapper.Event -= value;
      }
    }

    #endregion
  }
}
