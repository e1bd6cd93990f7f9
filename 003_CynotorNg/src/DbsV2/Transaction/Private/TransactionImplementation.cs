namespace Cynotor.Ng.DbsV2.Transaction.Private
{
	using System.Data;
	using Cynotor.Ng.DbsV2.ConnectionPool.Transaction;

	/// <summary>
	/// Implementation for transactions
	/// </summary>
	internal class TransactionImplementation : Cynotor.Ng.DbsV2.Transaction.Transaction
	{
		/// <summary>
		/// Single shared instance; the class holds no state, so every call is forwarded with the
		/// caller's references.
		/// </summary>
		public static readonly TransactionImplementation Instance = new TransactionImplementation();

		/// <summary>
		/// Start transaction
		/// </summary>
		public void Start(object systemReferenceConnectionPoolOrMirror, object clientReferenceTransaction, out object systemReferenceTransaction, IsolationLevel IsolationLevel = IsolationLevel.ReadCommitted)
		{
			// Use IO-component datatransaction module
			cynotor.ng.dbsV2.connectionpool.transaction.Start(systemReferenceConnectionPoolOrMirror, clientReferenceTransaction, out systemReferenceTransaction, IsolationLevel);
		}

		/// <summary>
		/// Complete transaction with commit
		/// </summary>
		public void StopAndCommit(object systemReferenceTransaction, Cynotor.Ng.DbsV2.ConnectionPool.Transaction.ITransactionStop interfaceTransactionStop)
		{
			// Use IO-component datatransaction module
			cynotor.ng.dbsV2.connectionpool.transaction.StopAndCommit(systemReferenceTransaction, interfaceTransactionStop);
		}

		/// <summary>
		/// Abandons the transaction started by Start; the same system reference returned there must
		/// be passed in.
		/// </summary>
		public void CancelAndRollback(object systemReferenceTransaction)
		{
			// Use IO-component datatransaction module
			cynotor.ng.dbsV2.connectionpool.transaction.CancelAndRollback(systemReferenceTransaction);
		}

		/// <summary>
		/// Turns the error report for this transaction on or off; the crash-protection insert uses
		/// the query-level variant to silence an expected duplicate key.
		/// </summary>
		public void SendFcrOnError(object systemReferenceTransaction, bool enable)
		{
			// Use IO-component datatransaction module
			cynotor.ng.dbsV2.connectionpool.transaction.SendFcrOnError(systemReferenceTransaction, enable);
		}
	}
} // Cynotor.Ng.DbsV2.Transaction.Private
