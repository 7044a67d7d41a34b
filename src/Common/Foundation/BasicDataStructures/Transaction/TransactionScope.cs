/*
 * Brackets a non-undo transaction in a using block: the constructor calls BeginTransaction(false)
 * and Dispose calls EndTransaction; a null transaction makes both do nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Transaction
{
    [ComVisible(false)]
    public class TransactionScope : IDisposable
    {
        public TransactionScope(BasicDataStructureInterfaces.ITransaction trans)
        {
            m_Transaction = trans;
            if (m_Transaction != null)
                m_Transaction.BeginTransaction(false);
        }

        /// <summary>
        /// The IUndo returned by EndTransaction is discarded, and nulling the field makes a second
        /// Dispose do nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_Transaction != null) {
                m_Transaction.EndTransaction();
                m_Transaction = null;
            }
        }

        private BasicDataStructureInterfaces.ITransaction m_Transaction;
    }
}
