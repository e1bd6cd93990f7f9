/*
 * The last query of a transaction: it commits or rolls back the IDbTransaction through the same
 * queue as other queries. After a successful commit or rollback, or when the IDbTransaction has no
 * connection, it detaches the transaction, calls ReleaseTransaction on the connection and, unless
 * the transaction was cancelled, reports success or failure through ITransaction.
 */
using System;
using System.Data.Common;
using System.Diagnostics;

using Cynotor.Ng.LogTrace;
using Activity = Cynotor.Ng.LogTrace.Activity;

namespace Cynotor.Ng.Database.Dbs.Private
{
    internal sealed class EndTransactionQuery : DbsQuery
    {
        private Boolean Commit { get; set; }

        internal EndTransactionQuery(DbsTransaction Transaction, Boolean Commit) : base(null, Transaction.Connection, Transaction, null)
        {
            this.Commit = Commit;
        }

        /// <summary>
        /// An IDbTransaction without a connection is treated as a lost connection and reported as
        /// an end failure instead of attempting commit or rollback.
        /// </summary>
        override internal void Execute()
        {
            Boolean bCompleted = false;
            try
            {
                if (Transaction.Transaction.Connection == null)
                {
                    lock (cynotor.ng.synchronization)
                    {
                        DbsTransaction CTransaction = Transaction;
                        // The transaction is kept in a local variable and the query's reference is
                        // cleared before release, so the query no longer refers to the ended
                        // transaction.
                        Transaction = null;
                        CTransaction.Connection.ReleaseTransaction();
                        if (!CTransaction.Cancelled)
                            CTransaction.ITransaction.ITransactionEndFailed(CTransaction.ClientTransactionReference, CTransaction, "Connection was lost during the transaction", String.Empty);
                    }
                    return;
                }

                if (Commit)
                {
                    Transaction.Transaction.Commit();
                }
                else
                {
                    Transaction.Transaction.Rollback();
                }
                bCompleted = true;
            }
            catch (System.InvalidOperationException CException2)
            {
                if (CException2.InnerException != null && CException2.InnerException is DbException)
                {
                    throw CException2.InnerException;
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // Set only when Commit or Rollback returned, so the success report never follows a
                // thrown exception.
                if (bCompleted)
                {
                    lock (cynotor.ng.synchronization)
                    {
                        DbsTransaction CTransaction = Transaction;
                        Transaction = null;
                        CTransaction.Connection.ReleaseTransaction();
                        if (!CTransaction.Cancelled)
                            CTransaction.ITransaction.ITransactionEndSuccess(CTransaction.ClientTransactionReference, CTransaction, Commit);
                    }
                }
            }
        }
        override protected void cancel()
        {
        }

        /// <summary>
        /// Reports an end failure only if the transaction was not cancelled, since Cancel has
        /// already dropped ITransaction.
        /// </summary>
        override internal void QueryError(String Error, String SqlState)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Database, this))
                {
                    if (!Transaction.Cancelled)
                    {
                        Transaction.ITransaction.ITransactionEndFailed(Transaction.ClientTransactionReference, Transaction, Error, SqlState);
                    }
                }
            }
        }
    }
}
