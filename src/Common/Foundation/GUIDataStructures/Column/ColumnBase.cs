/*
 * Gives grid-style columns over row objects of type T a default behaviour that subclasses refine
 * by overriding the *Base hooks. Public entry points such as Value, ValueType, IsEditable and
 * SetValue wrap those hooks in read or write transaction scopes taken from GetLocalTransaction.
 * The ITransaction members forward to GetExplicitTransaction, and by default both return the no-op
 * transaction. Every overload taking an IEnumerable<T> uses only the element at index 0. Caption
 * and Width come from named additional information, with conversion helpers to turn stored objects
 * into typed values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Transaction;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIInterfaces;
using System.Windows.Forms;

namespace torneTec.Common.Foundation.GUIDataStructures.Column
{
    [ComVisibleAttribute(false)]
    public abstract class ColumnBase<T> : DisposableBase, IColumn<T>
    {
        /// <summary>
        /// Holds one day (days = 1). Like the other two statics below, it is a mutable field of a
        /// generic class, so each closed type such as ColumnBase&lt;int&gt; or
        /// ColumnBase&lt;string&gt; has its own copy.
        /// </summary>
        public static TimeSpan Infinity = new TimeSpan(1, 0, 0, 0);
        public static int DefaultWidth = 200;
        public static Color ReadOnlyForeColor = Color.Black;

        /// <summary>
        /// Turns a stored setting into an int. Null gives defaultValue, and a string is parsed, so
        /// "250" gives 250 and "abc" gives defaultValue. Any other object is unboxed as int, and a
        /// boxed long 5L or a double gives defaultValue because the failing cast is caught.
        /// </summary>
        protected int FromAdditionalInformation(String name, int defaultValue)
        {
            Object o = AdditionalInformation(name);

            if (o == null)
            {
                return defaultValue;
            }
            else
            {
                if (o is String)
                {
                    int r;

                    if (Int32.TryParse((String)o, out r))
                    {
                        return r;
                    }
                    else
                    {
                        return defaultValue;
                    }
                }
                else
                {
                    try
                    {
                        return (int)o;
                    }
                    catch
                    {
                        return defaultValue;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for every name, so unless a subclass overrides this, Caption is null and
        /// Width falls back to DefaultWidth.
        /// </summary>
        public virtual Object AdditionalInformation(String name)
        {
            return null;
        }

        public virtual void SetAdditionalInformation(String name, Object v)
        {
            
        }

        /// <summary>
        /// Returns false only when no value is stored. The value is cast directly only when its
        /// runtime type is exactly R, so a subclass instance still takes the conversion path.
        /// Otherwise the IType registered for R converts it in place, and a missing type or a
        /// failed conversion throws instead of returning false.
        /// </summary>
        public virtual bool AdditionaInformationTyped<R>(String name, ref R v)
        {
            Object ao = AdditionalInformation(name);

            if (ao == null)
            {
                return false;
            }
            else
            {
                if (typeof(R) == ao.GetType())
                {
                    v = (R)ao;
                    
                    return true;
                }
                else
                {
                    IType t = ITypeServicePoint.TypeForType(typeof(R));

                    if (t == null)
                    {
                        throw new Exception("Cannot convert to to type");
                    }
                    else
                    {
                        if (!t.FromArbitraryValue(ref ao))
                        {
                            throw new Exception("Cannot convert to to type");
                        }
                        else
                        {
                            v = (R)ao;

                            return true;
                        }
                    }
                }
            }
        }

        #region Overridden members of IColumn
        
        /// <summary>
        /// Any non-string stored under "Caption" reads as null because of the as cast. Assigning
        /// throws NotImplementedException.
        /// </summary>
        public virtual String Caption
        {
            get
            {
                return AdditionalInformation("Caption") as String;
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public virtual int Width
        {
            get { return FromAdditionalInformation("Width", DefaultWidth); }

            set { throw new NotImplementedException(); }
        }

        public virtual bool ColumnIsEditable
        {
            get { return false; }
        }

        /// <summary>
        /// Only a fore colour that equals black by ARGB value is replaced for read-only cells.
        /// Comparing ToArgb means Color.Black and Color.FromArgb(255, 0, 0, 0) both count, and any
        /// custom colour is left alone.
        /// </summary>
        public virtual void AdjustAppearance(IAppearance appearance, T t)
        {
            if (!IsEditable(t))
            {
                if (appearance.ForeColor.ToArgb() == Color.Black.ToArgb())
                {
                    appearance.ForeColor = GetReadOnlyForeColor();
                }
            }
        }

        /// <summary>
        /// Hierarchy overloads like this one act on the first element of the sequence only.
        /// </summary>
        public virtual void AdjustAppearance(IAppearance appearance, IEnumerable<T> seq)
        {
            AdjustAppearance(appearance, seq.AccessIndex(0));
        }

        public virtual IType WrapValueType(IType type)
        {
            return type;
        }

        public virtual IType ValueTypeBase(T t)
        {
            return null;
        }

        /// <summary>
        /// A null result from ValueTypeBase is returned as is, so WrapValueType is only ever given
        /// a non-null type.
        /// </summary>
        public virtual IType ValueType(T t)
        {
            using (new ReadTransactionScope(GetLocalTransaction()))
            {
                IType ct = ValueTypeBase(t);

                if (ct == null)
                {
                    return null;
                }
                else
                {
                    return WrapValueType(ct);
                }
            }
        }

        public virtual IType ValueType(IEnumerable<T> seq)
        {
            return ValueType(seq.AccessIndex(0));
        }

        public virtual bool IsEditableBase(T t)
        {
            return false;
        }

        public virtual bool IsEditable(T t)
        {
            using (new ReadTransactionScope(GetLocalTransaction()))
            {
                return IsEditableBase(t);
            }
        }

        public virtual bool IsEditable(IEnumerable<T> seq)
        {
            return IsEditable(seq.AccessIndex(0));
        }

        /// <summary>
        /// Returns default of the row type T, not of the cell value: null for a reference T, or a
        /// boxed 0 when T is int.
        /// </summary>
        public virtual Object ValueBase(T t)
        {
            return default(T);
        }

        public virtual Object Value(T t)
        {
            using (new ReadTransactionScope(GetLocalTransaction()))
            {
                return ValueBase(t);
            }
        }

        public virtual Object HierarchyValue(IEnumerable<T> seq)
        {
            return Value(seq.AccessIndex(0));
        }

        /// <summary>
        /// Being an iterator, this enters the read scope only when enumeration starts. The scope is
        /// held until the loop ends or the enumerator is disposed, and each Value(t) call nests its
        /// own scope inside it.
        /// </summary>
        public virtual IEnumerable<Object> Value(IEnumerable<T> eN)
        {
            using (new ReadTransactionScope(GetLocalTransaction()))
            {
                foreach (T t in eN)
                {
                    yield return Value(t);
                }
            }
        }

        public virtual IEnumerable<Object> HierarchyValue(IEnumerable<IEnumerable<T>> eN)
        {
            using (new ReadTransactionScope(GetLocalTransaction()))
            {
                foreach (IEnumerable<T> e in eN)
                {
                    yield return HierarchyValue(e);
                }
            }
        }

        public virtual bool SetValueBase(T t, Object v)
        {
            return false;
        }

        /// <summary>
        /// Steps run in order: editability, conversion of v in place, comparison with the current
        /// value, then the write. An equal value returns true without calling SetValueBase, and
        /// only that final call runs inside the write scope.
        /// </summary>
        public virtual bool SetValue(T t, Object v)
        {
            if (!IsEditable(t))
            {
                return false;
            }
            else
            {
                if (!ConvertToType(t, ref v))
                {
                    return false;
                }
                else
                {
                    Object oldv = Value(t);

                    if (AreValuesEqual(t, oldv, v).IsTrue)
                    {
                        return true;
                    }
                    else
                    {
                        using (new WriteTransactionScope(GetLocalTransaction()))
                        {
                            return SetValueBase(t, v);
                        }
                    }
                }
            }
        }

        public virtual bool SetValue(IEnumerable<T> seq, Object v)
        {
            return SetValue(seq.AccessIndex(0), v);
        }

        /// <summary>
        /// Unlike SetValue, each value goes to SetValueBase unconverted and without an equality
        /// check, and all pairs share one write scope. The list is filled eagerly, so all writes
        /// are done on return. For three pairs where the second row is not editable, the result is
        /// [r1, false, r3].
        /// </summary>
        public virtual IEnumerable<bool> SetValues(IEnumerable<Pair<T, Object>> eN)
        {
            List<bool> res = new List<bool>();

            using (new WriteTransactionScope(GetLocalTransaction()))
            {
                foreach (Pair<T, Object> t in eN)
                {
                    if (!IsEditable(t.First))
                    {
                        res.Add(false);
                    }
                    else
                    {
                        res.Add(SetValueBase(t.First, t.Second));
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Each pair's sequence is reduced to its first element, then passed to the pairwise
        /// overload above.
        /// </summary>
        public virtual IEnumerable<bool> SetValues(IEnumerable<Pair<IEnumerable<T>, Object>> eN)
        {
            return SetValues(eN.Map(p => FTuple.Get(p.First.AccessIndex(0), p.Second)));
        }

        public virtual double RateSetValue(T t, Object v)
        {
            return 0.0;
        }

        public virtual double RateSetValue(IEnumerable<T> seq, Object v)
        {
            return RateSetValue(seq.AccessIndex(0), v);
        }

        public virtual bool SetValueFromDataObjectBase(T t, IDataObject dO)
        {
            return false;
        }

        public virtual bool SetValueFromDataObject(T t, IDataObject dO)
        {
            return SetValueFromDataObjectBase(t, dO);
        }

        public virtual bool SetValueFromDataObject(IEnumerable<T> seq, IDataObject dO)
        {
            return SetValueFromDataObject(seq.AccessIndex(0), dO);
        }

        /// <summary>
        /// Each pair goes straight to SetValueFromDataObjectBase inside one write scope, and the
        /// results keep the input order.
        /// </summary>
        public virtual IEnumerable<bool> SetValuesFromDataObjects(IEnumerable<Pair<T, IDataObject>> eN)
        {
            List<bool> res = new List<bool>();

            using (new WriteTransactionScope(GetLocalTransaction()))
            {
                foreach (Pair<T, IDataObject> t in eN)
                {
                    res.Add(SetValueFromDataObjectBase(t.First, t.Second));
                }
            }

            return res;
        }

        public virtual IEnumerable<bool> SetValuesFromDataObjects(IEnumerable<Pair<IEnumerable<T>, IDataObject>> eN)
        {
            return SetValuesFromDataObjects(eN.Map(p => FTuple.Get(p.First.AccessIndex(0), p.Second)));
        }


        public virtual bool CanSetValueFromDataObject(T t, IDataObject dO)
        {
            return false;
        }

        public virtual bool CanSetValueFromDataObject(IEnumerable<T> seq, IDataObject dO)
        {
            return CanSetValueFromDataObject(seq.AccessIndex(0), dO);
        }


        public virtual double RateSetValueFromDataObject(T t, IDataObject dO)
        {
            return 0.0;
        }
        
        public virtual double RateSetValueFromDataObject(IEnumerable<T> seq, IDataObject dO)
        {
            return RateSetValueFromDataObject(seq.AccessIndex(0), dO);
        }
        
        #endregion

        /// <summary>
        /// Public field that backs the Changed event. Both add and remove go through it, and
        /// RaiseEvent passes this column as the sender.
        /// </summary>
        public EventWrapper<Object, ColumnChangedEventArgs<T>> ChangedWrapper;

        public event VoidFunctor<Object, ColumnChangedEventArgs<T>> Changed
        {
            add { ChangedWrapper.Event += value; }
            remove { ChangedWrapper.Event -= value; }
        }

        public void RaiseEvent(ColumnChangedEventArgs<T> eA)
        {
            ChangedWrapper.RaiseEvent(this, eA);
        }

        #region Overridden members of ITransaction
        #region Overridden members of ITransaction

        /// <summary>
        /// BeginTransaction and EndTransaction are not supported by default and throw.
        /// </summary>
        public virtual void BeginTransaction(bool undoRequested)
        {
            throw new System.NotImplementedException();
        }

        public virtual IUndo EndTransaction()
        {
            throw new System.NotImplementedException();
        }
        //Overwrite, if you want the transaction mechanism to be implemented explicitly instead of locally.
        public virtual ITransactionInstance BeginReadTransaction()
        {
            return GetExplicitTransaction().BeginReadTransaction();
        }

        /// <summary>
        /// The timed variants return whatever the explicit transaction reports for the timeout and
        /// hand back its instance through tI.
        /// </summary>
        public virtual bool BeginReadTransaction(TimeSpan tS, out ITransactionInstance tI)
        {
            return GetExplicitTransaction().BeginReadTransaction(tS, out tI);
        }

        public virtual void EndReadTransaction(ITransactionInstance tI)
        {
            GetExplicitTransaction().EndReadTransaction(tI);
        }

        public virtual ITransactionInstance BeginWriteTransaction()
        {
            return GetExplicitTransaction().BeginWriteTransaction();
        }

        public virtual bool BeginWriteTransaction(TimeSpan tS, out ITransactionInstance tI)
        {
            return GetExplicitTransaction().BeginWriteTransaction(tS, out tI);
        }

        public virtual void EndWriteTransaction(ITransactionInstance tI)
        {
            GetExplicitTransaction().EndWriteTransaction(tI);
        }
        #endregion

        /// <summary>
        /// Target of the ITransaction members on this class.
        /// </summary>
        public virtual ITransaction GetExplicitTransaction()
        {
            return SimpleTransaction.NoOPTransaction;
        }

        /// <summary>
        /// Source of the scopes placed around the *Base hooks. Overriding it makes reads and writes
        /// of values go through a real transaction.
        /// </summary>
        public virtual ITransaction GetLocalTransaction()
        {
            return SimpleTransaction.NoOPTransaction;
        }
        #endregion

        public virtual Color GetReadOnlyForeColor()
        {
            return ReadOnlyForeColor;
        }

        /// <summary>
        /// Uses the value type's EqualityComparer when there is one. Otherwise it falls back to a
        /// null-safe Equals: both values null gives true, and null against "x" gives false.
        /// SetValue treats only IsTrue as equal.
        /// </summary>
        public virtual Bool3 AreValuesEqual(T t, Object v1, Object v2)
        {
            using (new ReadTransactionScope(GetLocalTransaction()))
            {
                IType ct = ValueType(t);

                IEqualityComparer<Object> c = null;

                if (ct != null)
                {
                    c = ct.EqualityComparer;
                }

                if (c == null)
                {
                    if (v1 == null)
                    {
                        return new Bool3(v2 == null);
                    }
                    else
                    {
                        return new Bool3(v1.Equals(v2));
                    }
                }
                else
                {
                    return new Bool3(c.Equals(v1, v2));
                }
            }
        }

        /// <summary>
        /// With no value type, v is accepted unchanged. Otherwise FromArbitraryValue may replace v,
        /// and a false result makes SetValue refuse the write.
        /// </summary>
        public virtual bool ConvertToType(T t, ref Object v)
        {
            IType ct = ValueType(t);

            if (ct == null)
            {
                return true;
            }
            else
            {
                return ct.FromArbitraryValue(ref v);
            }
        }

        /// <summary>
        /// A null Caption appends nothing, giving "Column()".
        /// </summary>
        public override String ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append("Column(");
            sb.Append(Caption);
            sb.Append(")");

            return sb.ToString();
        }
    }
}
