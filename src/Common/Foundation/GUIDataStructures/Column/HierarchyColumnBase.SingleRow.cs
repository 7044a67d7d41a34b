/*
 * Maps each single-row member of the column onto its path form. A row t becomes the one-element
 * path that Path builds, and the call goes on to the overload that takes a sequence, so single
 * rows and hierarchy paths share one implementation. Handlers of the Changed event are kept by
 * ChangedWrapper, and both transaction calls reach the object that GetExplicitTransaction returns.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIInterfaces;

namespace torneTec.Common.Foundation.GUIDataStructures.Column
{
  /// <summary>
  /// The single-row half of HierarchyColumnBase: a row t is the hierarchy path consisting of t
  /// alone, so every member forwards to its sequence form.
  /// </summary>
  public partial class HierarchyColumnBase<T>
  {
    /// <summary>
    /// Wraps t in a new one-element array, so row r gives the path { r }; every call allocates a
    /// fresh array.
    /// </summary>
    private static IEnumerable<T> Path(T t)
    {
      return new T[] { t };
    }

    /// <summary>
    /// Handlers are added to and removed from ChangedWrapper.Event, so subscribers are stored there
    /// and are reached when that event is raised.
    /// </summary>
    public event VoidFunctor<object, ColumnChangedEventArgs<T>> Changed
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

    #region Transaction handling
    /// <summary>
    /// Begin and End both go to whatever GetExplicitTransaction returns, so they only pair up if it
    /// hands back the same transaction object each time.
    /// </summary>
    public virtual void BeginTransaction(bool undoRequested)
    {
      GetExplicitTransaction().BeginTransaction(undoRequested);
    }

    public virtual IUndo EndTransaction()
    {
      return GetExplicitTransaction().EndTransaction();
    }
    #endregion

    public virtual void AdjustAppearance(IAppearance appearance, T t)
    {
      AdjustAppearance(appearance, Path(t));
    }

    public IType ValueType(T t)
    {
      return ValueType(Path(t));
    }

    public bool IsEditable(T t)
    {
      return IsEditable(Path(t));
    }

    /// <summary>
    /// The value of a hierarchy path, the same as HierarchyValue(seq).
    /// </summary>
    public object Value(IEnumerable<T> seq)
    {
      return HierarchyValue(seq);
    }

    public object Value(T t)
    {
      return HierarchyValue(Path(t));
    }

    /// <summary>
    /// One value per row of eN.
    /// </summary>
    IEnumerable<object> IColumn<T>.Value(IEnumerable<T> eN)
    {
      // This is an iterator, so nothing is computed until the result is enumerated, and each
      // enumeration calls Value(t) again for every row.
      foreach (T t in eN)
      {
        yield return Value(t);
      }
    }

    public bool SetValue(T t, object v)
    {
      return SetValue(Path(t), v);
    }

    public IEnumerable<bool> SetValues(IEnumerable<Pair<T, object>> eN)
    {
      // The pairs are copied into a list first, so eN is read once and in full before the sequence
      // overload runs; each value is passed on unchanged.
      List<Pair<IEnumerable<T>, object>> paths = new List<Pair<IEnumerable<T>, object>>();
      foreach (Pair<T, object> p in eN)
      {
        paths.Add(new Pair<IEnumerable<T>, object>(Path(p.First), p.Second));
      }
      return SetValues(paths);
    }

    public double RateSetValue(T t, object v)
    {
      return RateSetValue(Path(t), v);
    }

    public bool SetValueFromDataObject(T t, IDataObject dO)
    {
      return SetValueFromDataObject(Path(t), dO);
    }

    public IEnumerable<bool> SetValuesFromDataObjects(IEnumerable<Pair<T, IDataObject>> eN)
    {
      List<Pair<IEnumerable<T>, IDataObject>> paths = new List<Pair<IEnumerable<T>, IDataObject>>();
      foreach (Pair<T, IDataObject> p in eN)
      {
        paths.Add(new Pair<IEnumerable<T>, IDataObject>(Path(p.First), p.Second));
      }
      return SetValuesFromDataObjects(paths);
    }

    public bool CanSetValueFromDataObject(T t, IDataObject dO)
    {
      return CanSetValueFromDataObject(Path(t), dO);
    }

    public double RateSetValueFromDataObject(T t, IDataObject dO)
    {
      return RateSetValueFromDataObject(Path(t), dO);
    }
  }
}
