/*
 * Holds a read transaction for the lifetime of a using block: the constructor begins it and
 * Dispose ends it, passing back the instance obtained at begin.
 */
using System;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Transaction
{
    [ComVisible(false)]
    public class ReadTransactionScope : IDisposable
    {
        private BasicDataStructureInterfaces.ITransaction m_Transaction;
        private BasicDataStructureInterfaces.ITransactionInstance m_TransactionInstance;
        private readonly object lockObject = new object();


        /// <summary>
        /// With a null transaction the scope does nothing, either here or in Dispose.
        /// </summary>
        public ReadTransactionScope(BasicDataStructureInterfaces.ITransaction trans)
        {
            m_Transaction = trans;
            if (m_Transaction != null)
                m_TransactionInstance = m_Transaction.BeginReadTransaction(); 
        }

        /// <summary>
        /// Throws if the read cannot begin within maxWait; because the constructor then fails, no
        /// Dispose runs and nothing has to be ended.
        /// </summary>
        public ReadTransactionScope(BasicDataStructureInterfaces.ITransaction trans, TimeSpan maxWait)
        {
            m_Transaction = trans;
            if (!trans.BeginReadTransaction(maxWait, out m_TransactionInstance))
                throw new Exception("Read transaction could not be begun");
        }

        /// <summary>
        /// The lock and the nulling of m_Transaction make Dispose end the transaction once, even if
        /// it is called repeatedly or from two threads.
        /// </summary>
        public void Dispose()
        {
            lock (lockObject) {
                if (m_Transaction != null) {
                    m_Transaction.EndReadTransaction(m_TransactionInstance);
                    m_Transaction = null;
                }
            }
        }

    }
}
