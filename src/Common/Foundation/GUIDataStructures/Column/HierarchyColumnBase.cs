using System;
using System.Collections;
using System.Collections.Generic;

using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Transaction;

using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace torneTec.Common.Foundation.GUIDataStructures.Column
{
  /// <summary>
  /// An implementation of <c>IColumnBase</c> for hierarchical lists. 
  /// This class encapsulates all the functionality that is shared by all (T,S) pairs of column types.
  /// </summary>
  [ComVisible(false)]
  public partial class HierarchyColumnBase<T> : IColumn<T>
  {
    #region Timeout infinity/fallback width
    /// <summary>
    /// An infinite time span. Might be useful for <c>BeginReadTransaction(tS, tI)</c> or <c>BeginWriteTransaction(tS, tI)</c>
    /// </summary>
    public static TimeSpan Infinity = new TimeSpan(1, 0, 0, 0);

    /// <summary>
    /// The default width of a column.
    /// </summary>
    public static int DefaultWidth = 200;

    /// <summary>
    /// The foreground color used for read-only entries.
    /// </summary>
    public static Color ReadOnlyForeColor = Color.Black;
    #endregion

    #region Events
    /// <summary>
    /// A wrapper for handling changed events.
    /// </summary>
    public EventWrapper<object, ColumnChangedEventArgs<T>> ChangedWrapper;

    #endregion

    /// <summary>
    /// A helper function to cope with the fact that some of the side information entries are actually stored 
    /// as strings.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    protected int FromAdditionalInformation(string name, int defaultValue)
    {
      object o = AdditionalInformation(name);
      if (o == null)
        return defaultValue;
      // Some entries are stored as strings, e.g. "250" gives 250. A string that does not parse
      // falls through to the cast below, which fails and yields the default.
      string s = o as string;
      int i;
      if (s != null && Int32.TryParse(s, out i))
        return i;

      try
      {
        // Unboxing succeeds only for a boxed int. A boxed long or short throws here and also
        // yields the default.
        return (int)o;
      }
      catch
      {
        return defaultValue;
      }
    }

    #region Transaction handling
    /// <summary>
    /// A convenience function to access the explicit transaction.
    /// </summary>
    /// <returns></returns>
    public virtual ITransactionInstance BeginReadTransaction()
    {
      return GetExplicitTransaction().BeginReadTransaction();
    }

    /// <summary>
    /// A convenience function to access the explicit transaction.
    /// </summary>
    /// <param name="tS"></param>
    /// <param name="tI"></param>
    /// <returns></returns>
    public virtual bool BeginReadTransaction(TimeSpan tS, out ITransactionInstance tI)
    {
      return GetExplicitTransaction().BeginReadTransaction(tS, out tI);
    }

    /// <summary>
    /// A convenience function to access the explicit transaction.
    /// </summary>
    /// <param name="tI"></param>
    public virtual void EndReadTransaction(ITransactionInstance tI)
    {
      GetExplicitTransaction().EndReadTransaction(tI);
    }

    /// <summary>
    /// A convenience function to access the explicit transaction.
    /// </summary>
    /// <returns></returns>
    public virtual ITransactionInstance BeginWriteTransaction()
    {
      return GetExplicitTransaction().BeginWriteTransaction();
    }

    /// <summary>
    /// A convenience function to access the explicit transaction.
    /// </summary>
    /// <param name="tS"></param>
    /// <param name="tI"></param>
    /// <returns></returns>
    public virtual bool BeginWriteTransaction(TimeSpan tS, out ITransactionInstance tI)
    {
      return GetExplicitTransaction().BeginWriteTransaction(tS, out tI);
    }

    /// <summary>
    /// A convenience function to access the explicit transaction.
    /// </summary>
    /// <param name="tI"></param>
    public virtual void EndWriteTransaction(ITransactionInstance tI)
    {
      GetExplicitTransaction().EndWriteTransaction(tI);
    }

    /// <summary>
    /// If there is an intrinsic explicit transaction this function might be overloaded. But this is rarely
    /// the case.
    /// </summary>
    /// <returns></returns>
    public virtual ITransaction GetExplicitTransaction()
    {
      // The no-op transaction makes every Begin/End call here do nothing unless a subclass
      // supplies a real one.
      return SimpleTransaction.NoOPTransaction;
    }

    /// <summary>
    /// By default this function returns a noop-tranaction. This is because in many cases it does not
    /// make sense to have a local transaction (in particular, when the container of the element 
    /// itself will provide a propper transaction).
    /// </summary>
    /// <returns></returns>
    public virtual ITransaction GetLocalTransaction()
    {
      // Every read and write scope in this class uses this transaction, so by default none of them
      // provides locking.
      return SimpleTransaction.NoOPTransaction;    
    }

    #endregion

    #region Appearance

    /// <summary>
    /// Prepares appearance. By default nothing happens in terms of a specificied value or type - 
    /// unless the appearance is not editable in which case the foreground color is set at least.
    /// </summary>
    /// <param name="appearance"></param>
    /// <param name="seq"></param>
    public virtual void AdjustAppearance(IAppearance appearance, IEnumerable<T> seq)
    {
      if (!IsEditable(seq))
      {
        // Only the default black foreground is replaced, so a colour set deliberately for the
        // entry is kept on read-only rows. Comparing ARGB values matches black whether or not it
        // was created as a named colour.
        if (appearance.ForeColor.ToArgb() == Color.Black.ToArgb())
        {
          appearance.ForeColor = GetReadOnlyForeColor();
        }
      }
    }

    #endregion  

    #region ValueType
    /// <summary>
    /// This function might be overloaded. It is a hook to wrap around the actual base type.
    /// By default, the type is returned unchanged.
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public virtual IType WrapValueType(IType type)
    {
      return type;
    }

    /// <summary>
    /// Returns the value type of the base class.
    /// </summary>
    public virtual IType ValueTypeBase(IEnumerable<T> seq)
    {
      return null;
    }

    /// <summary>
    /// Normally, you'd overload this function, but you might also overload <c>ValueTypeBase(...)</c> if you wish and normally leave this function alone.
    /// Overall, in most cases no thread awareness (and in particular, no need for transaction) will be needed.
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    public IType ValueType(IEnumerable<T> seq)
    {
      using (new ReadTransactionScope(GetLocalTransaction()))
      {
        IType type = ValueTypeBase(seq);
        // Null is passed through so that WrapValueType is only ever called with a real type.
        if (type == null)
        {
          return null;
        }
        else
        {
          return WrapValueType(type);
        }
      }
    } 
    #endregion

    #region Editable and hierarchy value

    /// <summary>
    /// Returns whether the column is editable in general. By the default it is set to false
    /// which seems to be the right thing if you do not have a single implementation.
    /// </summary>
    /// <param name="seq"></param>
    /// <returns></returns>
    public virtual bool IsEditableBase(IEnumerable<T> seq)
    {
      return false;
    }

    /// <summary>
    /// Normally, you normally leave this function alone.
    /// Overall, in most cases no thread awareness (and in particular, no need for transaction) will be needed.
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    public bool IsEditable(IEnumerable<T> seq)
    {
      using (new ReadTransactionScope(GetLocalTransaction()))
      {
        return IsEditableBase(seq);
      }
    }

    /// <summary>
    /// Normally, you'd overload this function, but you might also overload <c>ValueTypeBase(...)</c> if you wish and normally leave this function alone.
    /// Overall, in most cases no thread awareness (and in particular, no need for transaction) will be needed.
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    public virtual object HierarchyValueBase(IEnumerable<T> seq)
    {
      // For a reference T this is null, and for a value T it is the boxed zero value.
      return default(T);
    }

    /// <summary>
    /// Returns the more or less internal value of a collection of elements.
    /// This overload does the necessary read transactions once at the begining and once at the end
    /// instead of doing it for each element.
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    public object HierarchyValue(IEnumerable<T> seq)
    {
      using (new ReadTransactionScope(GetLocalTransaction()))
      {
        return HierarchyValueBase(seq);
      }
    }

    /// <summary>
    /// More convenient overloads.
    /// </summary>
    /// <param name="eN"></param>
    /// <returns></returns>
    public IEnumerable<object> HierarchyValue(IEnumerable<IEnumerable<T>> eN)
    {
      // This is an iterator, so the read scope opens only when enumeration starts and stays open
      // until enumeration ends or the enumerator is disposed. Abandoning it without disposing
      // leaves the scope open.
      using (new ReadTransactionScope(GetLocalTransaction()))
      {
        foreach (IEnumerable<T> tl in eN)
        {
          // Each element goes through HierarchyValueBase, as in the single-item overload.
          yield return HierarchyValueBase(tl);
        }
      }
    }

    #endregion

    #region SetValue
    /// <summary>
    /// This function should be overloaded. By default it refuses every assignment.
    /// Overall, in most cases no thread awareness (and in particular, no need for transaction) will be needed.
    /// </summary>
    public virtual bool SetValueBase(IEnumerable<T> seq, object v)
    {
      return false;
    }

    /// <summary>
    /// This is the high-performance function that should be used by all the container functions that use 
    /// this column to set a value.
    /// Normally, leave this alone and implemented <c>SetValueBase</c>.
    /// Overall, in most cases no thread awareness (and in particular, no need for transaction) will be needed.
    /// </summary>
    public bool SetValue(IEnumerable<T> seq, object v)
    {
      // The editability check, type conversion and equality test run before the write transaction
      // opens, each under its own read scope. A refused, unconvertible or unchanged value
      // therefore never takes the write transaction and never reaches SetValueBase.
      if (!IsEditable(seq))
      {
        return false;
      }

      {
        // v is replaced by its converted form, so SetValueBase and the equality check below both
        // see the value in the column's type, not the raw input.
        if (!ConvertToType(seq, ref v))
          return false;

        // An equal value counts as success without writing. This returns true even if SetValueBase
        // would have refused it.
        object oldV = Value(seq);
        if (AreValuesEqual(seq, oldV, v).IsTrue)
          return true;
      }

      using (new WriteTransactionScope(GetLocalTransaction()))
      {
        return SetValueBase(seq, v);
      }
    }

    /// <summary>
    /// A more convenient multi version. Normally, leave this alone and implemented <c>SetValueBase</c>.
    /// Overall, in most cases no thread awareness (and in particular, no need for transaction) will be needed.
    /// </summary>
    public IEnumerable<bool> SetValues(IEnumerable<Pair<IEnumerable<T>, object>> eN)
    {
      // The results are collected eagerly into a list, so every assignment happens during this
      // call, in input order, even if the caller never enumerates the result.
      List<bool> outputA = new List<bool>();

      // The batch version holds one write transaction around every pair. It checks only IsEditable
      // and passes values to SetValueBase unconverted and without the equality shortcut, unlike
      // SetValue.
      using (new WriteTransactionScope(GetLocalTransaction()))
      {
        foreach (Pair<IEnumerable<T>, object> p in eN)
        {
          if (!IsEditable(p.First))
          {
            outputA.Add(false);
          }
          else
          {
            outputA.Add(SetValueBase(p.First, p.Second));
          }
        }
      }
      return outputA;
    }

    /// <summary>
    /// This function might be overloaded.
    /// </summary>
    /// <param name="t"></param>
    /// <param name="v"></param>
    /// <returns></returns>
    public virtual double RateSetValue(IEnumerable<T> seq, object v)
    {
      // default
      return 0.0;
    }
    #endregion

    #region SetValueFromDataObject

    /// <summary>
    /// This function must be overloaded for each different case. By default it refuses every assignment.
    /// Overall, in most cases no thread awareness (and in particular, no need for transaction) will be needed.
    /// </summary>
    public virtual bool SetValueFromDataObjectBase(IEnumerable<T> seq, IDataObject dO)
    {
      return false;
    }

    /// <summary>
    /// Normally, leave this function alone and overload <c>SetValueFromDataObjectBase</c>.
    /// Overall, in most cases no thread awareness (and in particular, no need for transaction) will be needed.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public bool SetValueFromDataObject(IEnumerable<T> seq, IDataObject dO)
    {
      // Unlike SetValue, this runs with no editability check and no local write transaction.
      return SetValueFromDataObjectBase(seq, dO);
    }

    /// <summary>
    /// A more convenient multi version. Normally, leave this alone and implemented <c>SetValueFromDataObjectBase</c>.
    /// Overall, in most cases no thread awareness (and in particular, no need for transaction) will be needed.
    /// </summary>
    public IEnumerable<bool> SetValuesFromDataObjects(IEnumerable<Pair<IEnumerable<T>, IDataObject>> eN)
    {
      List<bool> outputA = new List<bool>();

      // All data objects are applied under one write transaction. No editability check is made
      // here or in SetValueFromDataObject, so the Base override must refuse read-only entries
      // itself.
      using (new WriteTransactionScope(GetLocalTransaction()))
      {
        foreach (Pair<IEnumerable<T>, IDataObject> p in eN)
        {
          outputA.Add(SetValueFromDataObjectBase(p.First, p.Second));
        }
      }
      return outputA;
    }

    #endregion


    #region RateSetValueFromDataObject

    /// <summary>
    /// Normally, leave this function alone and overload RateSetValueFromDataObject.
    /// Overall, in most cases no thread awareness (and in particular, no need for transaction) will be needed.
    /// </summary>
    /// <param name="seq"></param>
    /// <param name="dO"></param>
    /// <returns></returns>
    public bool CanSetValueFromDataObject(IEnumerable<T> seq, IDataObject dO)
    {
      // Any strictly positive rating means the data can be applied. The default rating of 0.0
      // makes this false.
      return RateSetValueFromDataObject(seq, dO) > 0.0;
    }

    /// <summary>
    /// This function might be overloaded. By default it returns <c>0.0</c>.
    /// Overall, in most cases no thread awareness (and in particular, no need for transaction) will be needed.
    /// </summary>
    /// <param name="seq"></param>
    /// <param name="dO"></param>
    /// <returns></returns>
    public virtual double RateSetValueFromDataObject(IEnumerable<T> seq, IDataObject dO)
    {
      // default
      return 0.0;
    }

    #endregion

    /// <summary>
    /// Calls the changed events. Normally, you'd call this function internally.
    /// </summary>
    public void RaiseEvent(ColumnChangedEventArgs<T> eA)
    {
      // This throws if no ChangedWrapper has been assigned, since the field starts as null.
      ChangedWrapper.RaiseEvent(this, eA);
    }

    #region Additional information
    /// <summary>
    /// Returns additional column information of unspecified type. May return null.
    /// </summary>
    public virtual object AdditionalInformation(string name)
    {
      return null;
    }

    /// <summary>
    /// Specifies additional column settings.
    /// </summary>
    public virtual void SetAdditionalInformation(string name, object v)
    { }

    /// <summary>
    /// A typed version that might return null.
    /// </summary>
    public bool AdditionaInformationTyped<R>(string name, ref R v)
    {
      // Get it...
      object o = AdditionalInformation(name);
      if (o == null)
        return false;

      // An exact type match is returned directly. A subclass of R does not match and goes through
      // the type conversion below.
      if (typeof(R) == o.GetType())
      {
        v = (R)o;
        return true;
      }
      else
      {
        // Convert it
        IType t = ITypeServicePoint.TypeForType(typeof(R));
        // Conversion failure throws instead of returning false, so false means only that the entry
        // is absent.
        if (t == null)
        {
          throw new Exception("Cannot convert to to type");
        }

        if (!t.FromArbitraryValue(ref o))
        {
          throw new Exception("Cannot convert to to type");
        }

        v = (R)o;
        return true;
      }
    }
    #endregion

    #region IColumnBase

    /// <summary>
    /// Returns the caption text. In the base class this is implemented making use of additional information.
    /// </summary>
    public virtual string Caption
    {
      get
      {
        return AdditionalInformation("Caption") as string;
      }
      set
      {
        SetAdditionalInformation("Caption", value);
      }
    }

    /// <summary>
    /// Returns the width of the column. By default this is read from adiditional information
    /// or <c>DefaultWidth</c> is returned.
    /// </summary>
    public virtual int Width
    {
      get
      {
        // A missing or unusable Width entry gives DefaultWidth, e.g. 200.
        return FromAdditionalInformation("Width", DefaultWidth);
      }
      set
      {
        SetAdditionalInformation("Width", value);
      }
    }

    /// <summary>
    /// By default, any column is not editable which is the right thing for the lowest level
    /// base class. See <c>IsEditable(...)</c> for more details.
    /// </summary>
    public virtual bool ColumnIsEditable
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Returns <c>ReadOnlyForeColor</c>.
    /// </summary>
    public virtual Color GetReadOnlyForeColor()
    {
      return ReadOnlyForeColor;
    }


    /// <summary>
    /// Checks whether two values are the same by using <c>.Equals(...)</c>. 
    /// This function might need to be overloaded for some more complex types.
    /// </summary>
    public virtual Bool3 AreValuesEqual(IEnumerable<T> seq, object v1, object v2)
    {
      using (new ReadTransactionScope(GetLocalTransaction()))
      {
        // ValueType opens its own read scope, nested inside this one.
        IType type = ValueType(seq);
        IEqualityComparer<object> ieq = null;
        // A type's own equality comparer takes precedence. Without one, the test falls back to
        // object.Equals, and two nulls count as equal.
        if (type != null)
          ieq = type.EqualityComparer;
        if (ieq == null)
        {
          if (v1 == null)
            return new Bool3(v2 == null);
          else
            return new Bool3(v1.Equals(v2));
        }
        else
        {
          return new Bool3(ieq.Equals(v1, v2));
        }
      }
    }

    /// <summary>
    /// Converts the value to the native type - if it has a native type.
    /// </summary>
    /// <param name="seq"></param>
    /// <param name="v"></param>
    /// <returns></returns>
    public virtual bool ConvertToType(IEnumerable<T> seq, ref object v)
    {
      IType ty = ValueType(seq);
      // A column with no value type accepts any value unchanged.
      if (ty == null)
      {
        return true;
      }
      else
      {
        // FromArbitraryValue may replace v, and the caller sees the replaced value through the ref
        // parameter.
        return ty.FromArbitraryValue(ref v);
      }
    }

    #endregion


    /// <summary>
    /// The default caption string.
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      StringBuilder builder = new StringBuilder();
      builder.Append ("HColumn(");
      // A missing caption appends nothing, giving "HColumn()".
      builder.Append (Caption);
      builder.Append (")");
      return builder.ToString();
    }
  }
}
