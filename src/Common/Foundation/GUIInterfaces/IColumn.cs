using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    /// <summary>
    /// The members of a column that do not depend on the row type.
    /// </summary>
    [ComVisible(false)]
    public interface IColumnBase
    {
        object AdditionalInformation(string name);
        void SetAdditionalInformation(string name, object v);
        bool AdditionaInformationTyped<R>(string name, ref R v);
        string Caption { get; set; }
        int Width { get; set; }
        bool ColumnIsEditable { get; }
    }

    /// <summary>
    /// The arguments of a column's Changed event.
    /// </summary>
    [ComVisible(false)]
    public class ColumnChangedEventArgs<T> : EventArgs
    {
    }

    /// <summary>
    /// A column of a tree or grid view over rows of type T. Every member comes for a single row
    /// and for a sequence (the path of a row in a hierarchy, or a selection).
    /// </summary>
    [ComVisible(false)]
    public interface IColumn<T> : IColumnBase, ITransaction
    {
        void AdjustAppearance(IAppearance appearance, T t);
        void AdjustAppearance(IAppearance appearance, IEnumerable<T> seq);
        IType ValueType(T t);
        IType ValueType(IEnumerable<T> seq);
        bool IsEditable(T t);
        bool IsEditable(IEnumerable<T> seq);
        object Value(T t);
        IEnumerable<object> Value(IEnumerable<T> eN);
        object HierarchyValue(IEnumerable<T> seq);
        IEnumerable<object> HierarchyValue(IEnumerable<IEnumerable<T>> eN);
        bool SetValue(T t, object v);
        bool SetValue(IEnumerable<T> seq, object v);
        IEnumerable<bool> SetValues(IEnumerable<Pair<T, object>> eN);
        IEnumerable<bool> SetValues(IEnumerable<Pair<IEnumerable<T>, object>> eN);
        double RateSetValue(T t, object v);
        double RateSetValue(IEnumerable<T> seq, object v);
        bool SetValueFromDataObject(T t, IDataObject dO);
        bool SetValueFromDataObject(IEnumerable<T> seq, IDataObject dO);
        IEnumerable<bool> SetValuesFromDataObjects(IEnumerable<Pair<T, IDataObject>> eN);
        IEnumerable<bool> SetValuesFromDataObjects(IEnumerable<Pair<IEnumerable<T>, IDataObject>> eN);
        bool CanSetValueFromDataObject(T t, IDataObject dO);
        bool CanSetValueFromDataObject(IEnumerable<T> seq, IDataObject dO);
        double RateSetValueFromDataObject(T t, IDataObject dO);
        double RateSetValueFromDataObject(IEnumerable<T> seq, IDataObject dO);
        event VoidFunctor<object, ColumnChangedEventArgs<T>> Changed;
    }
}
