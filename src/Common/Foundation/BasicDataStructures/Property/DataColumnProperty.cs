using System;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Data;
using System.Data.Common;

using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Transaction;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using System.Runtime.InteropServices;


namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    /// <summary>
    /// Property which uses the property of the column of the datatable as base to connect a property whant to access the dataset.
    /// </summary>
    /// <typeparam name="R"></typeparam>
    /// <typeparam name="T"></typeparam>
    [ComVisibleAttribute(false)]
    public class DataColumnProperty<T, R> : SimpleProperty<T, R>
    {
        private DataColumn m_DataColumn;

        /// <summary>
        /// Set TransactionImplementation in such a way that the data changes will be acepted immediatly and not left in a transaction mode.
        /// </summary>

        public void SetCommitTableImmediately()
        {
            // Every completed write transaction accepts the pending changes of the whole table,
            // not only of this column.
            SetTransaction( delegate(ITransaction a, ITransactionInstance b){ m_DataColumn.Table.AcceptChanges(); });
        }
        /// <summary>
        /// Set TransactionImplementation in such a way that the data changes will be acepted immediatly and the data stored in the database.
        /// </summary>
        public void SetCommitDataSetImmediately(DataAdapter dA)
        {
            // The adapter is captured here, so it must stay usable for as long as this transaction
            // setting is kept.
            SetTransaction(delegate(ITransaction a, ITransactionInstance b)
                {
                    DataSet ds = m_DataColumn.Table.DataSet;
                    // Changes are accepted after Update, so the adapter still sees the rows as
                    // modified.
                    dA.Update(ds);
                    ds.AcceptChanges();
                });
        }

        public DataColumnProperty(DataColumn dC)
        {
            m_DataColumn = dC;

            #region Enrich PropertyBase Functors: Additional Information
            // Extra information lives in a private dictionary per instance, so other properties on
            // the same column do not share it.
            ExtendedDictionary<String, Object> additionalInformationWrapper = new ExtendedDictionary<String, Object>();
            AdditionalInformationFunctor = additionalInformationWrapper.Apply;
            SetAdditionalInformationFunctor = additionalInformationWrapper.Set;
            #endregion

            // store information that cannot be obtained from other source into AdditionalInformation
            SetAdditionalInformation("Caption" , dC.Caption); 
            // The column itself is stored so that users of the property can reach the underlying
            // data.
            SetAdditionalInformation("RepresentedData",dC);

            // IProperty<T,R>
            SetGetterFunction(new Functor<T,R>(Apply));
            SetSetterFunction(new Functor<torneTec.Common.Foundation.FundamentalTypes.Pair<T,R>,bool>(Set));
            SetSettableFunction(new Functor<T, Bool3>(IsSettable));

            // A column not yet added to a table has no table, so no change notification is wired
            // up for it.
            DataTable table = m_DataColumn.Table;
            if (table != null)
                table.ColumnChanged += new DataColumnChangeEventHandler(ColumnChangedEventHandler);
        }

        #region Property
        /// <summary>
        /// Anything other than a DataRow, or a database null in the cell, reads as default(R).
        /// </summary>
        private R Apply(T t)
        {
            DataRow r = t as DataRow;
            if (r == null)
                return default(R);

            Object v = r[m_DataColumn];
            // returns DBNull in case of value null
            if (v == System.DBNull.Value)
                return default(R);
            
            // A direct cast, so the stored cell type must match R or an InvalidCastException is
            // thrown.
            return (R)v;
        }

        private bool Set(Pair<T,R> p)
        {
            // Read-only columns and non-row targets are refused by returning false, without
            // throwing.
            if (m_DataColumn.ReadOnly)
                return false;

            DataRow r = p.First as DataRow;
            if (r == null) 
                return false;

            // BeginEdit and EndEdit wrap the single assignment so that the row validates and
            // raises its events once.
            r.BeginEdit();
            r[m_DataColumn] = p.Second;
            r.EndEdit();
            return true;
        }

        private Bool3 IsSettable(T t)
        {
            // Mirrors the checks in Set, so IsSettable answers True exactly when Set would try to
            // write.
            if (!(t is DataRow))
                return Bool3.False;
            if (m_DataColumn.ReadOnly)
                return Bool3.False;
            return Bool3.True;
        }
        #endregion

        private ITransaction GetTransaction(
            VoidFunctor<ITransaction, ITransactionInstance> endWriteTransactionFunctor
            )
        {
            return new SimpleTransaction()
            {
                EndWriteTransactionFunctor = endWriteTransactionFunctor
            };
        }

        private void SetTransaction(
            VoidFunctor<ITransaction, ITransactionInstance> endWriteTransactionFunctor
            )
        {
            ITransaction tran = GetTransaction(endWriteTransactionFunctor);

            TransactionImplementation = tran; // works fine
        }

        private void ColumnChangedEventHandler(object sender, DataColumnChangeEventArgs e)
        {
            // The table event fires for every column, so only changes to this column are passed
            // on.
            if (e.Column != m_DataColumn)
                return;

            RaiseEvent(null);
        }

        public override void Dispose()
        {
            // Clearing the field first makes a second Dispose return early.
            DataColumn dC = m_DataColumn;
            if (dC == null)
                return;
            m_DataColumn = null;

            // The handler is detached from the column's current table, which may differ from the
            // one it was attached to if the column was moved.
            DataTable table = dC.Table;
            if (table != null)
                table.ColumnChanged -= new DataColumnChangeEventHandler(ColumnChangedEventHandler);

            base.Dispose();
        }

    }

}
