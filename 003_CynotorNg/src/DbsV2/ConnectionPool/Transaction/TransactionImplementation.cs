/*
 * Provides the public entry point for transactions through the single Instance. Callers hold
 * opaque object references. Start takes a pool reference that must be an IConnectionPoolInstance,
 * obtains a connection from it, creates a TransactionInstance, starts it and returns it as
 * systemReferenceTransaction. The other methods cast that reference back and forward to Commit,
 * Cancel or SendFcrOnError. Any other type, including null, makes them throw ArgumentException,
 * because the is test fails for null.
 */
using System;
using System.Data;
using Cynotor.Ng.DbsV2.ConnectionPool.Private;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.DbsV2.ConnectionPool.Transaction
{
    public class TransactionImplementation : Transaction
    {
        /// <summary>
        /// Single shared instance; the private constructor prevents any other instance from being
        /// created.
        /// </summary>
        internal readonly static TransactionImplementation Instance = new TransactionImplementation();

        private TransactionImplementation() { }

        /// <summary>
        /// Init always reports success, and Exit does nothing.
        /// </summary>
        internal bool Init() { return true; }
        internal void Exit() { }

        #region Public methods

        /// <summary>
        /// Create and start a Transaction object.
        /// Throws ArgumentException if systemReferenceConnectionPool is not a valid ConnectionPool reference.
        /// </summary>
        /// <param name="systemReferenceConnectionPool"></param>
        /// <param name="systemReferenceTransaction"></param>
        /// <param name="clientReferenceTransaction"></param>
        public void Start(object systemReferenceConnectionPool, object clientReferenceTransaction, out object systemReferenceTransaction, IsolationLevel IsolationLevel)
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Database))
            {
                if (systemReferenceConnectionPool is IConnectionPoolInstance)
                {
                    IConnectionPoolInstance ConnectionPool = (IConnectionPoolInstance)systemReferenceConnectionPool;
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Database, "PoolName: {0}", ConnectionPool.Name);
                    IDatabaseConnection DatabaseConnection = null;
                    // The connection may come back null. The transaction is still created and
                    // returned, with its failure already recorded by Start.
                    ConnectionPool.GetConnection(out DatabaseConnection);
                    Private.TransactionInstance Transaction = new Private.TransactionInstance(DatabaseConnection, clientReferenceTransaction, IsolationLevel);
                    // Start runs before the reference is handed out, so an immediate failure is
                    // already recorded in ErrorDescription when the caller receives the reference.
                    Transaction.Start();
                    systemReferenceTransaction = Transaction;
                }
                else
                {
                    throw new ArgumentException("systemReferenceConnectionPool is not a valid ConnectionPool reference.", "systemReferenceConnectionPool");
                }
            }
        }

        /// <summary>
        /// Stop and commit a Transaction object.
        /// If the Transaction could not be committed a TransactionError will be returned.
        /// Throws ArgumentException if systemReferenceTransaction is not a valid Transaction reference.
        /// </summary>
        /// <param name="systemReferenceTransaction"></param>
        /// <param name="interfaceTransactionStop"></param>
        public void StopAndCommit(object systemReferenceTransaction, ITransactionStop interfaceTransactionStop)
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Database))
            {
                // The outcome arrives only through interfaceTransactionStop, possibly from a pool
                // thread when the connection is hanging; nothing is returned here.
                if (systemReferenceTransaction is Private.TransactionInstance)
                {
                    ((Private.TransactionInstance)systemReferenceTransaction).Commit(interfaceTransactionStop);
                }
                else
                {
                    throw new ArgumentException("systemReferenceTransaction is not a valid Transaction reference.", "systemReferenceTransaction");
                }
            }
        }

        /// <summary>
        /// Cancel and rollback a Transaction object.
        /// Throws ArgumentException if systemReferenceTransaction is not a valid Transaction reference.
        /// </summary>
        /// <param name="systemReferenceTransaction"></param>
        public void CancelAndRollback(object systemReferenceTransaction)
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Database))
            {
                // Cancels without a callback, which sets Cancelled, so no success or failure of
                // the rollback is reported to anyone.
                if (systemReferenceTransaction is Private.TransactionInstance)
                {
                    ((Private.TransactionInstance)systemReferenceTransaction).Cancel(null);
                }
                else
                {
                    throw new ArgumentException("systemReferenceTransaction is not a valid Transaction reference.", "systemReferenceTransaction");
                }
            }
        }

        /// <summary>
        /// Cancel and rollback a Transaction object and clear the reference.
        /// </summary>
        /// <param name="systemReferenceTransaction"></param>
        public void CancelAndRollback(ref object systemReferenceTransaction)
        {
            // The caller's variable is cleared only after the cancel returns; if the reference is
            // invalid, the exception leaves the variable unchanged.
            CancelAndRollback(systemReferenceTransaction);
            systemReferenceTransaction = null;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Cancel and rollback a Transaction object.
        /// </summary>
        /// <param name="interfaceTransactionCancel"></param>
        internal void CancelAndRollback(object systemReferenceTransaction, Private.ITransactionCancel interfaceTransactionCancel)
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Database))
            {
                // Passing a callback keeps Cancelled false, so DoRollback reports success or
                // failure to interfaceTransactionCancel.
                if (systemReferenceTransaction is Private.TransactionInstance)
                {
                    ((Private.TransactionInstance)systemReferenceTransaction).Cancel(interfaceTransactionCancel);
                }
                else
                {
                    throw new ArgumentException("systemReferenceTransaction is not a valid Transaction reference.", "systemReferenceTransaction");
                }
            }
        }

        /// <summary>
        /// Turns status messages for a failed start, commit or rollback on or off for one
        /// transaction; they are on by default.
        /// </summary>
        public void SendFcrOnError(object systemReferenceTransaction, bool enable)
        {
            using (CLogTrace.FwFunctionEntry(LogTrace.Activity.Database))
            {
                if (systemReferenceTransaction is Private.TransactionInstance)
                {
                    ((Private.TransactionInstance)systemReferenceTransaction).SendFcrOnError(enable);
                }
                else
                {
                    throw new ArgumentException("systemReferenceTransaction is not a valid Transaction reference.", "systemReferenceTransaction");
                }
            }
        }

        #endregion
    }
}
