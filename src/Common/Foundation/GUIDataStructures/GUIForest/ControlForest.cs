using System.Collections.Generic;

using System.Windows.Forms;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
namespace torneTec.Common.Foundation.GUIDataStructures.GUIForest {
  [System.Runtime.InteropServices.ComVisible(false)]
  public class ControlForest<T> : IForest<T> {
    /// <summary>
    /// Never null once constructed: the TopNodes setter replaces a null value with an empty list.
    /// </summary>
    private IEnumerable<T> m_TopNodes;
    public EventWrapper<IForest<T>,ForestChangedEventArgs<T>> ChangedWrapper;
    /// <summary>
    /// Passing null through the setter gives a forest with no top nodes.
    /// </summary>
    public ControlForest() : this((IEnumerable<T>) null) {
    }
    public ControlForest(IEnumerable<T> topNodes) {
      this.ChangedWrapper/*automatically initialized*/ = new EventWrapper<IForest<T>,ForestChangedEventArgs<T>>();
      // Assigning through the property raises Changed with null arguments, before any handler can
      // be attached.
      this.TopNodes = topNodes;
    }
    public ControlForest(T ctrl) {
      this.ChangedWrapper = new EventWrapper<IForest<T>,ForestChangedEventArgs<T>>();
      List<T> topNodes = new List<T> ();
      topNodes.Add(ctrl);
      this.TopNodes = topNodes;
    }
    public IEnumerable<T> TopNodes {
      get { return this.m_TopNodes; }
      set {
        if (value == null) {
          value = new List<T> (); 
        }
        this.m_TopNodes = value;
        // Every replacement of the top nodes raises Changed with null event arguments, so handlers
        // must accept null.
        this.RaiseEvent(null);
      }
    }
    /// <summary>
    /// A node's children are the items of its Controls collection; a value that is not a Control
    /// has none.
    /// </summary>
    public IEnumerable<T> Children(T t) {
      Control c = t as Control;
      if (c == null) {
        return new EmptyEnumerable<T> ();
      }

      return new WrapTypelessEnumerable<T> (c.Controls);
    }
    /// <summary>
    /// Evaluated lazily, so each inner sequence is built only when the outer enumeration reaches
    /// that node.
    /// </summary>
    public virtual IEnumerable<IEnumerable<T>> Children(IEnumerable<T> eN) {

      foreach (T n in eN) {
        yield return this.Children(n);
      }

    }
    /// <summary>
    /// A value that is not a Control counts as a leaf, as does a Control with zero child controls.
    /// </summary>
    public bool IsLeaf(T t) {
      Control c = t as Control;
      if (c == null) {
        return true;
      }
      return c.Controls.Count == 0;
    }
    public virtual IEnumerable<bool> IsLeaf(IEnumerable<T> eN) {

      foreach (T n in eN) {
        yield return this.IsLeaf(n);
      }

    }
    public event VoidFunctor<IForest<T>,ForestChangedEventArgs<T>> Changed {
      add { this.ChangedWrapper.Event += value; }
      remove { this.ChangedWrapper.Event -= value; }
    }
    public void RaiseEvent(ForestChangedEventArgs<T> eA) {
      this.ChangedWrapper.RaiseEvent(this, eA);
    }
  }
  [System.Runtime.InteropServices.ComVisible(false)]
  public class ControlParentForest<T> : torneTec.Common.Foundation.BasicDataStructures.Forest.StoreTopNodesEnumerableForestBase<T> where T:class/*for cast*/ {

    public T Parent(T t) {
      Control ctl = t as Control;
      if (ctl == null) {
        return default(T);
      }
      // Yields null when there is no parent or the parent is not a T, and Children then returns an
      // empty sequence, which ends the climb.
      return ctl.Parent as T;
    }
    public override IEnumerable<T> Children(T t) {
      T parent = this.Parent(t);
      if (parent == null) {
        return new EmptyEnumerable<T> ();
      }
      return new OneValueEnumerable<T> (parent);
    }
  }
}
