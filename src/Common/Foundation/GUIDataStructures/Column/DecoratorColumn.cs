/*
 * Wraps another IColumn<T> and forwards every column and transaction call to it. When no decorated
 * column is set, each call returns a fixed default instead (null, false, 0 or -1) or does nothing.
 * Members are virtual, so a subclass can override one behavior and let the rest pass through.
 * Change notifications from the inner column are re-raised through ChangedWrapper with this
 * decorator as sender. Assigning Decorated swaps the subscribe and unsubscribe actions that the
 * wrapper uses to hook the inner column's Changed event.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.GUIDataStructures.Column {
  [System.Runtime.InteropServices.ComVisible(false)]
  public class DecoratorColumn<T> : IColumn<T>, IColumnBase,
    ITransaction {
    /// <summary>
    /// Backing field for Decorated; while it is null every forwarding member falls back to its
    /// default result.
    /// </summary>
    IColumn<T> decorated;
    /// <summary>
    /// Handlers added through Changed are stored here rather than on the inner column, so
    /// subscribers keep their registration when Decorated is reassigned.
    /// </summary>
    public EventWrapper<object, ColumnChangedEventArgs<T>> ChangedWrapper = new EventWrapper<object, ColumnChangedEventArgs<T>>();
    public event VoidFunctor<object, ColumnChangedEventArgs<T>> Changed {
      add {
        ChangedWrapper.Event += value;
      }
      remove {
        ChangedWrapper.Event -= value;
      }
    }
    /// <summary>
    /// Matches the inner column's Changed handler signature and drops the inner sender. It routes
    /// through the virtual RaiseEvent(eA), so listeners always see this decorator as sender, and a
    /// subclass can filter or rewrite events there.
    /// </summary>
    void RaiseEvent(object sender, ColumnChangedEventArgs<T> eA) {
      RaiseEvent(eA);
    }
    public IColumn<T> Decorated {
      get {
        return decorated;
      }
      // The old connection functors are cleared before the field is overwritten, while they can
      // still reach the old column. The new lambdas read the field when they run, not the value
      // captured here, so they act on whichever column is stored at that time.
      set {
        if (decorated != null) {
          ChangedWrapper.ClearConnectionFunctors();
        }
        decorated = value;
        if (decorated != null) {
          ChangedWrapper.SetConnectFunctors(
            (object a) => { decorated.Changed += RaiseEvent; },
            (object a) => { decorated.Changed -= RaiseEvent; }
          );
        }
      }
    }
    /// <summary>
    /// Leaves Decorated null; until it is assigned, reads return defaults and writes are ignored.
    /// </summary>
    public DecoratorColumn() {
    }
    public DecoratorColumn(IColumn<T> decorated) {
      Decorated = decorated;
    }
    #region ColumnBase Members
    public virtual void AdjustAppearance(IAppearance appearance, T t) {
      // Reading the property once into a local keeps the null check and the forwarded call on the
      // same reference, even if Decorated is reassigned in between.
      var dec = Decorated;
      if (dec == null) {
        return;
      }
      dec.AdjustAppearance(appearance, t);
    }
    public virtual void AdjustAppearance(IAppearance appearance, IEnumerable<T> seq) {
      var dec = Decorated;
      if (dec == null) {
        return;
      }
      dec.AdjustAppearance(appearance, seq);
    }
    public virtual IType ValueType(T t) {
      var dec = Decorated;
      if (dec == null) {
        return null;
      }
      return dec.ValueType(t);
    }
    public virtual IType ValueType(IEnumerable<T> seq) {
      var dec = Decorated;
      if (dec == null) {
        return null;
      }
      return dec.ValueType(seq);
    }
    public virtual bool IsEditable(T t) {
      var dec = Decorated;
      if (dec == null) {
        return false;
      }
      return dec.IsEditable(t);
    }
    public virtual bool IsEditable(IEnumerable<T> seq) {
      var dec = Decorated;
      if (dec == null) {
        return false;
      }
      return dec.IsEditable(seq);
    }
    public virtual object Value(T t) {
      var dec = Decorated;
      if (dec == null) {
        return null;
      }
      return dec.Value(t);
    }
    public virtual object HierarchyValue(IEnumerable<T> seq) {
      var dec = Decorated;
      if (dec == null) {
        return null;
      }
      return dec.HierarchyValue(seq);
    }
    /// <summary>
    /// With no decorated column the result is null rather than an empty sequence, so callers must
    /// check for null.
    /// </summary>
    public virtual IEnumerable<object> Value(IEnumerable<T> eN) {
      var dec = Decorated;
      if (dec == null) {
        return null;
      }
      return dec.Value(eN);
    }
    public virtual IEnumerable<object> HierarchyValue(IEnumerable<IEnumerable<T>> eN) {
      var dec = Decorated;
      if (dec == null) {
        return null;
      }
      return dec.HierarchyValue(eN);
    }
    public virtual bool SetValue(T t, object v) {
      var dec = Decorated;
      if (dec == null) {
        return false;
      }
      return dec.SetValue(t, v);
    }
    public virtual bool SetValue(IEnumerable<T> seq, object v) {
      var dec = Decorated;
      if (dec == null) {
        return false;
      }
      return dec.SetValue(seq, v);
    }
    public virtual IEnumerable<bool> SetValues(IEnumerable<Pair<T, object>> eN) {
      var dec = Decorated;
      if (dec == null) {
        return null;
      }
      return dec.SetValues(eN);
    }
    public virtual IEnumerable<bool> SetValues(IEnumerable<Pair<IEnumerable<T>, object>> eN) {
      var dec = Decorated;
      if (dec == null) {
        return null;
      }
      return dec.SetValues(eN);
    }
    /// <summary>
    /// A rating of 0 is returned when there is nothing to forward to.
    /// </summary>
    public virtual double RateSetValue(T t, object v) {
      var dec = Decorated;
      if (dec == null) {
        return 0;
      }
      return dec.RateSetValue(t, v);
    }
    public virtual double RateSetValue(IEnumerable<T> seq, object v) {
      var dec = Decorated;
      if (dec == null) {
        return 0;
      }
      return dec.RateSetValue(seq, v);
    }
    public virtual bool SetValueFromDataObject(T t, IDataObject dO) {
      var dec = Decorated;
      if (dec == null) {
        return false;
      }
      return dec.SetValueFromDataObject(t, dO);
    }
    public virtual bool SetValueFromDataObject(IEnumerable<T> seq, IDataObject dO) {
      var dec = Decorated;
      if (dec == null) {
        return false;
      }
      return dec.SetValueFromDataObject(seq, dO);
    }
    public virtual IEnumerable<bool> SetValuesFromDataObjects(IEnumerable<Pair<T, IDataObject>> eN) {
      var dec = Decorated;
      if (dec == null) {
        // Produces one false for each input pair, so three pairs give false, false, false. Count
        // enumerates eN right away, unlike the null returned by SetValues in the same situation.
        return System.Linq.Enumerable.Repeat(false, System.Linq.Enumerable.Count(eN));
      }
      return dec.SetValuesFromDataObjects(eN);
    }
    public virtual IEnumerable<bool> SetValuesFromDataObjects(IEnumerable<Pair<IEnumerable<T>, IDataObject>> eN) {
      var dec = Decorated;
      if (dec == null) {
        // Same per-item false result for the hierarchical overload; a null eN would make Count
        // throw.
        return System.Linq.Enumerable.Repeat(false, System.Linq.Enumerable.Count(eN));
      }
      return dec.SetValuesFromDataObjects(eN);
    }
    public virtual bool CanSetValueFromDataObject(T t, IDataObject dO) {
      var dec = Decorated;
      if (dec == null) {
        return false;
      }
      return dec.CanSetValueFromDataObject(t, dO);
    }
    public virtual bool CanSetValueFromDataObject(IEnumerable<T> seq, IDataObject dO) {
      var dec = Decorated;
      if (dec == null) {
        return false;
      }
      return dec.CanSetValueFromDataObject(seq, dO);
    }
    public virtual double RateSetValueFromDataObject(T t, IDataObject dO) {
      var dec = Decorated;
      if (dec == null) {
        return 0;
      }
      return dec.RateSetValueFromDataObject(t, dO);
    }
    public virtual double RateSetValueFromDataObject(IEnumerable<T> seq, IDataObject dO) {
      var dec = Decorated;
      if (dec == null) {
        return 0;
      }
      return dec.RateSetValueFromDataObject(seq, dO);
    }
    /// <summary>
    /// Public entry point for re-raised and locally raised changes; sender is always this
    /// decorator, never the inner column.
    /// </summary>
    public virtual void RaiseEvent(ColumnChangedEventArgs<T> eA) {
      ChangedWrapper.RaiseEvent(this, eA);
    }
    public virtual object AdditionalInformation(string name) {
      var dec = Decorated;
      if (dec == null) {
        return null;
      }
      return dec.AdditionalInformation(name);
    }
    public virtual void SetAdditionalInformation(string name, object v) {
      var dec = Decorated;
      if (dec == null) {
        return;
      }
      dec.SetAdditionalInformation(name, v);
    }
    /// <summary>
    /// When no column is decorated, v keeps the value the caller passed in and false is returned.
    /// </summary>
    public virtual bool AdditionaInformationTyped<R>(string name, ref R v) {
      var dec = Decorated;
      if (dec == null) {
        return false;
      }
      return dec.AdditionaInformationTyped(name, ref v);
    }
    public virtual string Caption {
      // A null caption means no decorated column; the setter below silently drops the value in
      // that case.
      get { 
        var dec = Decorated;
        if (dec == null) {
          return null;
      }
        return dec.Caption;
      }
      set {
        var dec = Decorated;
        if (dec == null) {
          return;
        }
        dec.Caption = value;
      }
    }
    public virtual int Width {
      get {
        var dec = Decorated;
        if (dec == null) {
          // -1 marks the absent width when nothing is decorated.
          return -1;
        }
        return dec.Width;
      }
      set {
        var dec = Decorated;
        if (dec == null) {
          return;
        }
        dec.Width = value;
      }
    }
    public virtual bool ColumnIsEditable {
      get {
        var dec = Decorated;
        if (dec == null) {
          return false;
        }
        return dec.ColumnIsEditable;
      }
    }
    #endregion ColumnBase Members
    #region Transaction
    /// <summary>
    /// Begin and end calls go to whichever column Decorated holds at call time. Reassigning it
    /// between a begin and its end sends the end to a different column.
    /// </summary>
    public virtual void BeginTransaction(bool undoRequested) {
      var dec = Decorated;
      if (dec == null) {
        return;
      }
      dec.BeginTransaction(undoRequested);
    }
    /// <summary>
    /// With no decorated column no undo object exists, so callers must accept null.
    /// </summary>
    public virtual IUndo EndTransaction() {
      var dec = Decorated;
      if (dec == null) {
        return null;
      }
      return dec.EndTransaction();
    }
    public virtual ITransactionInstance BeginReadTransaction() {
      var dec = Decorated;
      if (dec == null) {
        return null;
      }
      return dec.BeginReadTransaction();
    }
    public virtual bool BeginReadTransaction(System.TimeSpan tS, out ITransactionInstance tI) {
      var dec = Decorated;
      if (dec == null) {
        // The out parameter must be assigned before returning, so it is set to null alongside the
        // false result.
        tI = null;
        return false;
      }
      return dec.BeginReadTransaction(tS, out tI);
    }
    public virtual void EndReadTransaction(ITransactionInstance tI) {
      var dec = Decorated;
      if (dec == null) {
        return;
      }
      dec.EndReadTransaction(tI);
    }
    public virtual ITransactionInstance BeginWriteTransaction() {
      var dec = Decorated;
      if (dec == null) {
        return null;
      }
      return dec.BeginWriteTransaction();
    }
    public virtual bool BeginWriteTransaction(System.TimeSpan tS, out ITransactionInstance tI) {
      var dec = Decorated;
      if (dec == null) {
        tI = null;
        return false;
      }
      return dec.BeginWriteTransaction(tS, out tI);
    }
    /// <summary>
    /// The transaction instance should be the one returned by BeginWriteTransaction on the same
    /// decorated column; with no column the call does nothing.
    /// </summary>
    public virtual void EndWriteTransaction(ITransactionInstance tI) {
      var dec = Decorated;
      if (dec == null) {
        return;
      }
      dec.EndWriteTransaction(tI);
    }
    #endregion Transaction
  }
}
