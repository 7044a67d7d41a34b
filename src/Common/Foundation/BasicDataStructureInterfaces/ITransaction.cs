/*
 * Offers a transaction bracket that may request undo and ends with an IUndo, plus read and write
 * transactions that hand out an instance to pass back when ending, with TimeSpan-bounded attempts
 * that report success.
 */
using System;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	[ComVisible(false)]
	public interface ITransaction
	{
		void BeginTransaction(bool undoRequested);
		IUndo EndTransaction();

		ITransactionInstance BeginReadTransaction();
		bool BeginReadTransaction(TimeSpan tS, out ITransactionInstance tI);
		void EndReadTransaction(ITransactionInstance tI);

		ITransactionInstance BeginWriteTransaction();
		bool BeginWriteTransaction(TimeSpan tS, out ITransactionInstance tI);
		void EndWriteTransaction(ITransactionInstance tI);
	}
}
