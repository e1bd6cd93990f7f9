/*
 * Runs one client-supplied query delegate on a pooled connection and returns its result or error
 * through a callback. Execute calls the delegate with this object as the context. Through
 * DbTransaction and UsingCommand, the delegate creates commands bound to an outer transaction or
 * to a lazily begun local one. Execute commits or rolls back that local transaction, lets
 * HandleException decide whether to retry, and otherwise reports completion. CancelQuery cancels
 * the in-flight command from another thread, and the finished and currentCommand fields, read
 * under the shared lock, keep it from cancelling a command that has already completed.
 */
using System;
using Cynotor.Ng.DbsV2.ConnectionPool.Private;

namespace Cynotor.Ng.DbsV2.ConnectionPool.Query.Private
{
    internal class SimpleQuery : QueryInstance, SimpleQueryContext
    {
        /// <summary>
        /// Client delegate that does the database work. It receives this object as its context, and
        /// its return value becomes the reported result.
        /// </summary>
        private readonly UnlockedSimpleQueryExecute simpleQueryExecute;
        private readonly SimpleQueryExecuteResult simpleQueryExecuteResult;
        /// <summary>
        /// When true and no outer transaction is given, DbTransaction begins a local transaction on
        /// first use.
        /// </summary>
        private readonly bool autoTransaction;

        internal SimpleQuery(IConnectionPoolInstance ConnectionPool, Transaction.Private.TransactionInstance Transaction,
            IDatabaseConnection DatabaseConnection, UnlockedSimpleQueryExecute simpleQueryExecute, SimpleQueryExecuteResult simpleQueryExecuteResult,
            object clientReferenceQuery, int CommandTimeout, bool DisableLockTimeout, bool autoTransaction = true)
            : base(ConnectionPool, Transaction, DatabaseConnection, clientReferenceQuery, CommandTimeout: CommandTimeout, DisableLockTimeout: DisableLockTimeout)
        {
            this.simpleQueryExecute = simpleQueryExecute;
            this.simpleQueryExecuteResult = simpleQueryExecuteResult;
            this.autoTransaction = autoTransaction;
        }

        /// <summary>
        /// Returns true when the caller should run the query again. That happens only when
        /// HandleException asks for a repeat and the query is not cancelled.
        /// </summary>
        internal override bool Execute(int TryCount)
        {
            object result = null;
            bool Repeat = false;
            Exception ex = null;
            try
            {
                startStopwatch();
                result = simpleQueryExecute(this);
                // A local transaction exists only if the delegate used DbTransaction without an
                // outer transaction. It is committed on success and cleared so that a retry starts
                // a new one.
                if (localTransaction != null)
                {
                    localTransaction.Commit();
                    localTransaction = null;
                }
            }
            catch (Exception e)
            {
                result = null;
                ex = e;
                if (localTransaction != null)
                {
                    // Rollback errors are ignored so that the delegate's exception is the one
                    // handled and reported.
                    try
                    {
                        localTransaction.Rollback();
                    }
                    catch
                    { }
                    localTransaction = null;
                }
            }
            finally
            {
                lock (cynotor.ng.synchronization)
                {
                    // Set under the same lock that CancelQuery uses to read finished, so a cancel
                    // request arriving after this point is ignored.
                    finished = true;
                    QueryResult();
                    Command = null;
                }
            }
            if (ex == null)
            {
                lock (cynotor.ng.synchronization)
                using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Cynotor.Ng.LogTrace.Activity.Database : DatabaseConnection.TraceActivity, this))
                {
                    if (DatabaseConnection != null) cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? string.Empty : string.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());
                    // On success the pool is marked as not down and the connection is told the
                    // query completed. The result callback is skipped for a cancelled query.
                    DatabaseConnection.ConnectionPool.SetDatabaseDown(false);
                    DatabaseConnection.QueryCompleted();
                    if (!Cancelled) simpleQueryExecuteResult(this, ClientReference, result, null);
                }
            }
            else
            {
                lock (cynotor.ng.synchronization)
                using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Cynotor.Ng.LogTrace.Activity.Database : DatabaseConnection.TraceActivity, this))
                {
                    if (DatabaseConnection != null) cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? string.Empty : string.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());
                    string SqlState;
                    // When HandleException requests a repeat, the connection is not completed, no
                    // callback is made and no failure report is sent, leaving these to a later
                    // attempt.
                    HandleException(ex, TryCount, out SqlState, out Repeat);
                    if (!Repeat)
                    {
                        DatabaseConnection.QueryCompleted();
                        if (!Cancelled) simpleQueryExecuteResult(this, ClientReference, null, ex);
                        SendFcr(ex, SqlState);
                    }
                }
            }
            return Repeat && !this.Cancelled;
        }

        /// <summary>
        /// Reports a failure to the client as an ApplicationException. For example, Message "x"
        /// with SqlState "42000" becomes "Message[x], SqlState[42000]".
        /// </summary>
        protected override void QueryFailedCallback(string Message, string SqlState)
        {
            lock (cynotor.ng.synchronization)
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Cynotor.Ng.LogTrace.Activity.Database : DatabaseConnection.TraceActivity, this))
            {
                if (DatabaseConnection != null) cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? string.Empty : string.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());
                if (!Cancelled) simpleQueryExecuteResult(this, ClientReference, null, new ApplicationException(string.Format("Message[{0}], SqlState[{1}]", Message, SqlState)));
                SendFcr(new Exception(Message), SqlState);
            }
        }

        /// <summary>
        /// Cancels on a separate thread so the caller does not block on IDbCommand.Cancel. The ids
        /// are captured first so the traces can name the query.
        /// </summary>
        protected override void CancelQuery()
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Cynotor.Ng.LogTrace.Activity.Database : DatabaseConnection.TraceActivity, this))
            {
                int connectionId = DatabaseConnection == null ? (-1) : DatabaseConnection.GetHashCode();
                int queryId = GetHashCode();
                cynotor.ng.threadpool.StartThread("CancelQuery", () =>
                {
                    System.Data.IDbCommand cmd = null;
                    try
                    {
                        lock (cynotor.ng.synchronization)
                        {
                            cmd = currentCommand;
                            cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "CancelQuery thread started: Connection[{0}] Query[{1}] currentCommand=[{2}]", connectionId, queryId, cmd == null ? @"null" : cmd.GetHashCode().ToString());

                            // A command that exists after the query has finished is left alone. A
                            // null command means nothing is running to cancel.
                            if (cmd != null && finished)
                            {
                                cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "CancelQuery ignored cancel request because it was already finished: : Connection[{0}] Query[{1}] currentCommand=[{2}]", connectionId, queryId, cmd.GetHashCode());
                                cmd = null;
                            }
                        }

                        if (cmd != null)
                            cmd.Cancel(); // May cause System.AccessViolationException in simpleQueryExecute
                    }
                    catch (Exception e)
                    {
                        string lastCurrentCommand = (cmd == null ? @"null" : cmd.GetHashCode().ToString());
                        string cmdText = string.Format("cmd.Text={0}, cmd.Connection={1}", cmd != null ? cmd.CommandText : null, cmd != null ? cmd.Connection : null);
                        // Access-violation and SEH exceptions are written with Log, while all
                        // other exceptions only go to the trace.
                        if (e is System.AccessViolationException || e is System.Runtime.InteropServices.SEHException)
                            lock (cynotor.ng.synchronization)
                                cynotor.ng.logtrace.Log("CancelQuery caught an exception which is associated with possible memory corruption: {0} for \"{1}\": Connection[{2}] Query[{3}], currentCommand=[{4}]", e, cmdText, connectionId, queryId, lastCurrentCommand);
                        else lock (cynotor.ng.synchronization)
                                cynotor.ng.logtrace.FwTrace(DatabaseConnection == null ? Cynotor.Ng.LogTrace.Activity.Database : DatabaseConnection.TraceActivity, "CancelQuery caught an exception: {0} for \"{1}\": Connection[{2}] Query[{3}], currentCommand=[{4}]", e, cmdText, connectionId, queryId, lastCurrentCommand);
                    }
                });
            }
        }

        // SimpleQueryContext implementation

        public System.Data.IDbConnection DbConnection { get { return DatabaseConnection.DbConnection; } }

        public System.Data.IDbTransaction DbTransaction
        {
            get
            {
                // An outer transaction must be started, not ended and valid, or this throws.
                // Otherwise its DbTransaction is used and no local transaction is begun.
                if (Transaction != null)
                {
                    if (Transaction.Invalid || !Transaction.Started || Transaction.Ended) throw new Exception("Transaction for this query is not valid");
                    return Transaction.DbTransaction;
                }
                // Begins the local transaction once and returns the same one afterwards. With
                // autoTransaction false and no outer transaction, the result is null.
                if (localTransaction == null && autoTransaction)
                    localTransaction = DbConnection.BeginTransaction();
                return localTransaction;
            }
        }

        public int QueryTimeout { get { return CommandTimeout; } }
        public bool IsCancelled { get { return this.Cancelled; } }

        /// <summary>
        /// Checks for cancellation before creating the command and again after the consumer
        /// returns. A cancel during the consumer therefore surfaces as OperationCanceledException
        /// even if the command completed.
        /// </summary>
        public void UsingCommand(SimpleQueryContextCommandConsumer commandConsumer)
        {
            if (IsCancelled) throw new OperationCanceledException();
            using (var cmd = DbConnection.CreateCommand())
                try
                {
                    cmd.CommandTimeout = CommandTimeout;
                    // Publishing the command lets CancelQuery reach it. The finally block clears
                    // the reference before the command is disposed.
                    currentCommand = cmd;
                    lock (cynotor.ng.synchronization)
                    {
                        cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "SimpleQuery::UsingCommand Connection[{0}] Query[{1}] currentCommand=[{2}]",
                            DatabaseConnection.GetHashCode(), this.GetHashCode(), currentCommand.GetHashCode());
                    }
                    // The first read of DbTransaction may begin the local transaction, and the
                    // second read returns that same one.
                    if (DbTransaction != null) cmd.Transaction = DbTransaction;
                    commandConsumer(cmd);
                }
                finally
                {
                    currentCommand = null;
                }
            if (IsCancelled) throw new OperationCanceledException();
        }

        /// <summary>
        /// Owned by Execute, which commits or rolls it back and then clears it.
        /// </summary>
        private System.Data.IDbTransaction localTransaction = null;
        /// <summary>
        /// Non-null only while a consumer inside UsingCommand is running. This is the command that
        /// CancelQuery cancels.
        /// </summary>
        private System.Data.IDbCommand currentCommand = null;
        private bool finished = false;
    }
}
