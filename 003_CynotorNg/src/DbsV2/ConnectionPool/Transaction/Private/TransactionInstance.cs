/*
 * Tracks one database transaction on one pooled connection from start to commit or rollback.
 * Start, Commit and Cancel check the connection and the state flags, then hand the work to the
 * connection. The Do methods run BeginTransaction, Commit or Rollback on the IDbTransaction and
 * then, under the shared cynotor.ng.synchronization lock, cancel the matching timer, clear the
 * connection's hanging mark, set the flags, raise TransactionEnded and report to the stored
 * ITransactionStop or ITransactionCancel callback. Expired handles the three timers by marking the
 * connection hanging and reporting USERTIMEOUT. While Cancelled is set, all callbacks are
 * withheld, which prevents a timed-out operation from being reported twice.
 */
using System;
using System.Data;
using Cynotor.Ng.DbsV2.ConnectionPool.Private;
using Cynotor.Ng.Fcr;
using Cynotor.Ng.TimersV2;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.DbsV2.ConnectionPool.Transaction.Private
{
    /// <summary>
    /// Implements ITimers so that start, commit and rollback timeouts come back through Expired on
    /// this same object.
    /// </summary>
    internal class TransactionInstance : IDisposable, ITimers
    {
        /// <summary>
        /// Text of the last failure. It is set by Start when the transaction cannot begin, or from
        /// the exception's base message with trailing CR/LF removed.
        /// </summary>
        internal string ErrorDescription;
        /// <summary>
        /// SQL state produced by CheckException or the fixed CONNBUSY code; it stays null when
        /// Start fails for lack of a connection.
        /// </summary>
        internal string SqlState;

        /// <summary>
        /// May be null. Start and Commit check for that before use, and Cancel checks it before
        /// tracing; the Do methods and Expired use it without a check.
        /// </summary>
        internal readonly IDatabaseConnection DatabaseConnection;
        private readonly System.Data.IsolationLevel IsolationLevel;

        internal IDbTransaction DbTransaction { get; private set; }

        internal ITransactionStop ITransactionStop { get; private set; }
        internal ITransactionCancel ITransactionCancel { get; private set; }

        /// <summary>
        /// Set by Cancel when it is given no callback, and by any timer expiry. While it is true,
        /// DoCommit and DoRollback report to no callback and DoStartTransaction does not ask for a
        /// retry.
        /// </summary>
        internal bool Cancelled { get; private set; }
        /// <summary>
        /// Once true, Commit no longer sends the transaction to the connection and a failed start
        /// is not retried. It becomes true on an early failure in Start, on a cancel before start
        /// or after invalidation, on a start timeout, and after every commit or rollback completes.
        /// </summary>
        internal bool Ended { get; private set; }
        /// <summary>
        /// Set by DoStartTransaction when a failed begin is classified as needing a reconnect.
        /// </summary>
        internal bool RetryStart { get; set; }
        /// <summary>
        /// When set, DoCommit skips the database commit and reports "The transaction is no longer
        /// valid". Cancel then ends the transaction without any rollback.
        /// </summary>
        internal bool Invalid { get; set; }
        /// <summary>
        /// Becomes true only after BeginTransaction succeeds; Cancel uses it to decide whether
        /// there is anything to roll back.
        /// </summary>
        internal bool Started { get; private set; }

        /// <summary>
        /// Timer handles that Expired compares by reference to tell which operation timed out. The
        /// matching Do method cancels its timer once the database call has returned.
        /// </summary>
        object SystemReferenceStartTransactionTimer;
        object SystemReferenceCommitTransactionTimer;
        object SystemReferenceRollbackTransactionTimer;

        /// <summary>
        /// Raised when a failed start ends the transaction, and after every commit or rollback.
        /// Dispose drops all subscribers.
        /// </summary>
        internal event EventHandler TransactionEnded;

        internal object ClientReference { get; private set; }

        /// <summary>
        /// Defaults to true; SendFcrOnError can switch off the status messages sent for failures of
        /// this transaction.
        /// </summary>
        private bool ShouldSendFcr = true;

        /// <summary>
        /// databaseConnection may be null. In that case Start records an error and ends the
        /// transaction without touching the database.
        /// </summary>
        internal TransactionInstance(IDatabaseConnection databaseConnection, object clientReferenceTransaction, System.Data.IsolationLevel IsolationLevel)
        {
            using (CLogTrace.FwFunctionEntry((DatabaseConnection == null) ? LogTrace.Activity.Database : DatabaseConnection.TraceActivity, this))
            {
                this.DatabaseConnection = databaseConnection;
                this.ClientReference = clientReferenceTransaction;
                this.IsolationLevel = IsolationLevel;
                this.Ended = false;
            }
        }

        /// <summary>
        /// Marks the transaction invalid; repeated calls have no further effect.
        /// </summary>
        internal void SetInvalid()
        {
            if (!Invalid)
            {
                Invalid = true;
                return;
            }
        }

        /// <summary>
        /// Start a new Transaction object.
        /// </summary>
        internal void Start()
        {
            using (CLogTrace.FwFunctionEntry((DatabaseConnection == null) ? LogTrace.Activity.Database : DatabaseConnection.TraceActivity, this))
            {
                // Without a connection, the transaction ends at once. Only ErrorDescription is
                // set; SqlState stays null.
                if (DatabaseConnection == null)
                {
                    ErrorDescription = "Cannot start transaction because all database connections are unavailable.";
                    Ended = true;
                    return;
                }

                // A connection still hanging from an earlier timed-out query is refused with
                // SqlState CONNBUSY, so no further work is sent to it.
                if (DatabaseConnection.IsHanging)
                {
                    ErrorDescription = "Transaction could not be started because of a USERTIMEOUT in a previous query.";
                    SqlState = "CONNBUSY";
                    Ended = true;
                    return;
                }

                cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] Transaction[{2}]",
                    DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), GetHashCode());

                // Starting is delegated to the connection; the actual BeginTransaction call is
                // made in DoStartTransaction.
                DatabaseConnection.StartTransaction(this);
            }
        }

        /// <summary>
        /// Commit the Transaction object.
        /// </summary>
        internal void Commit(ITransactionStop interfaceTransactionStop)
        {
            using (CLogTrace.FwFunctionEntry((DatabaseConnection == null) ? LogTrace.Activity.Database : DatabaseConnection.TraceActivity, this))
            {
                if (DatabaseConnection != null)
                {
                    cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] Transaction[{2}]",
                                            DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(),
                                            GetHashCode());

                    // On a hanging connection, the failure is reported on a separate pool thread.
                    // Cancel(null) then marks the transaction cancelled and ended, or rolls it
                    // back if it had started, so no commit is attempted.
                    if (DatabaseConnection.IsHanging)
                    {
                        cynotor.ng.threadpool.StartThread("TransactionCommit", new ThreadPool.ThreadPool.ThreadFunction(
                                                                               delegate
                                                                                   {
                                                                                       interfaceTransactionStop.
                                                                                           ITransactionStopFailed(this,
                                                                                                                  this.
                                                                                                                      ClientReference,
                                                                                                                  "Transaction could not be commited because of a USERTIMEOUT in a previous query.",
                                                                                                                  "CONNBUSY"
                                                                                                                  );
                                                                                   }));
                        Cancel(null);
                        return;
                    }
                }

                // The stop callback is stored and the cancel callback cleared, so DoCommit reports
                // only to this caller. An already ended transaction, such as one whose start
                // failed, is not sent to the connection again, and no callback fires.
                if (!Ended)
                {
                    this.ITransactionStop = interfaceTransactionStop;
                    this.ITransactionCancel = null;

                    DatabaseConnection.EndTransaction(this, true);
                }
            }
        }

        /// <summary>
        /// Cancel the Transaction object.
        /// </summary>
        internal void Cancel(ITransactionCancel interfaceTransactionCancel)
        {
            // The activity is computed once because this method can run with a null connection.
            LogTrace.Activity Activity = DatabaseConnection == null ? LogTrace.Activity.Database : DatabaseConnection
                .TraceActivity;

            using (CLogTrace.FwFunctionEntry(Activity, this))
            {
                if (DatabaseConnection != null)
                {
                    cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity,
                                            "ConnectionPool[{0}] Connection[{1}] Transaction[{2}]",
                                            DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(),
                                            GetHashCode());
                }
                this.ITransactionStop = null;
                this.ITransactionCancel = interfaceTransactionCancel;
                // Passing no callback, as the public CancelAndRollback does, sets Cancelled, which
                // suppresses every later callback. Passing one sets Cancelled to false, so
                // DoRollback reports to that callback.
                this.Cancelled = (interfaceTransactionCancel == null);

                // An invalid or never-started transaction has nothing to roll back, so it is only
                // marked ended.
                if (Invalid)
                {
                    cynotor.ng.logtrace.FwTrace(Activity, "Transaction was already invalid");
                    Ended = true;
                    return;
                }

                if (!Started)
                {
                    cynotor.ng.logtrace.FwTrace(Activity, "Transaction was not started");
                    Ended = true;
                    return;
                }

                // A transaction that started but has not ended is rolled back through the
                // connection. A transaction that has already ended is only logged.
                if (!Ended)
                {
                    cynotor.ng.logtrace.FwTrace(Activity, "Transaction started but not ended");
                    DatabaseConnection.EndTransaction(this, false);
                    return;
                }

                cynotor.ng.logtrace.Log("Transaction started and ended for txn:{0}",
                                    GetHashCode());
            }
        }

        /// <summary>
        /// Only sets the flag that SendFcr reads; the connection is used for tracing alone, so a
        /// null connection is accepted.
        /// </summary>
        internal void SendFcrOnError(bool Enable)
        {
            using (CLogTrace.FwFunctionEntry((DatabaseConnection == null) ? LogTrace.Activity.Database : DatabaseConnection.TraceActivity, this))
            {
                if (DatabaseConnection != null)
                {
                    cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] Transaction[{2}]",
                                            DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(),
                                            GetHashCode());
                }
                this.ShouldSendFcr = Enable;
            }
        }

        public void Dispose()
        {
            // DbTransaction is copied first because the property is cleared below, possibly before
            // the pool thread runs. Disposal happens on that thread with every exception
            // swallowed, so Dispose does not wait for it.
            if (DbTransaction != null)
            {
                IDbTransaction dbTrans = DbTransaction;
                cynotor.ng.threadpool.StartThread("DisposeTransaction", new ThreadPool.ThreadPool.ThreadFunction(delegate
                {
                    try
                    {
                        dbTrans.Dispose();
                    }
                    catch { }
                }
                    ));
                DbTransaction = null;
            }
            // Dropping subscribers ensures that no handler is called after disposal.
            TransactionEnded = null;
        }

        /// <summary>
        /// Runs BeginTransaction outside the lock, then applies the outcome under the shared lock.
        /// It returns true only when the error calls for a reconnect and the transaction is not
        /// cancelled. For example, Reconnect true with Cancelled false gives true, which signals
        /// that the start should be tried again. TryCount is passed on to CheckException.
        /// </summary>
        internal bool DoStartTransaction(int TryCount)
        {
            bool Reconnect = false;
            Exception Exception = null;
            try
            {
                DbTransaction = DatabaseConnection.DbConnection.BeginTransaction(IsolationLevel);
            }
            catch (Exception e)
            {
                Exception = e;
            }

            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(DatabaseConnection.TraceActivity, this))
                {
                    cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity,
                                            "ConnectionPool[{0}] Connection[{1}] Transaction[{2}]",
                                            DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(),
                                            GetHashCode());

                    if (SystemReferenceStartTransactionTimer != null)
                    {
                        cynotor.ng.timersv2.Cancel(ref SystemReferenceStartTransactionTimer);
                    }

                    // The begin call has returned, so the connection is no longer marked as
                    // hanging.
                    DatabaseConnection.SetHangingQuery(false, false);

                    if (Exception == null)
                    {
                        Started = true;
                        // A transaction that was ended while the begin was running, for example by
                        // the start timer, is ended on the connection at once with commit set to
                        // false.
                        if (Ended)
                        {
                            DatabaseConnection.EndTransaction(this, false);
                        }
                    }
                    else
                    {
                        ErrorDescription = Exception.GetBaseException().Message.TrimEnd(new char[] { '\r', '\n' });
                        
                        bool shouldCheckExceptionType;
                        ConnectionPoolImplementation.CheckException(DatabaseConnection.TraceActivity, Exception, TryCount, 
                                                                    out SqlState, out shouldCheckExceptionType, out Reconnect, true);

                        // A reconnect-class error on a transaction that has not ended keeps it
                        // open with RetryStart set. shouldCheckExceptionType chooses between
                        // reconnecting this connection and checking the other connections.
                        if (Reconnect && !Ended)
                        {
                            RetryStart = true;

                            if (shouldCheckExceptionType)
                            {
                                cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity,
                                                        "Reconnecting because transaction start encountered an exception that requires it.");
                                DatabaseConnection.Reconnect(true);
                            }
                            else
                            {
                                cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity,
                                                        "Checking other connections because transaction start encountered an exception that requires it.");
                                DatabaseConnection.CheckOtherConnections();
                            }
                        }
                        else
                        {
                            // The error is not retryable, or the transaction had already ended.
                            // The transaction ends, subscribers are notified, and a status message
                            // is sent if that is enabled.
                            Ended = true;
                            if (TransactionEnded != null)
                            {
                                TransactionEnded(this, EventArgs.Empty);
                            }

                            SendFcr(Exception, SqlState);
                        }
                    }
                }
            }

            return (Reconnect && !Cancelled);
        }

        internal void DoCommit()
        {
            Exception Exception = null;
            // An invalid transaction is not committed. Only InvalidOperationException and
            // DbException are captured; any other exception leaves the method before the lock is
            // taken.
            if (!Invalid)
            {
                try
                {
                    DbTransaction.Commit();
                }
                catch (InvalidOperationException e)
                {
                    Exception = e;
                }
                catch (System.Data.Common.DbException e)
                {
                    Exception = e;
                }
            }

            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(DatabaseConnection.TraceActivity, this))
                {
                    cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity,
                                            "ConnectionPool[{0}] Connection[{1}] Transaction[{2}]",
                                            DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(),
                                            GetHashCode());

                    if (SystemReferenceCommitTransactionTimer != null)
                    {
                        cynotor.ng.timersv2.Cancel(ref SystemReferenceCommitTransactionTimer);
                    }

                    DatabaseConnection.SetHangingQuery(false, false);
                    // Ended is set and TransactionEnded raised for success and failure alike,
                    // before any callback runs.
                    Ended = true;
                    if (TransactionEnded != null)
                    {
                        TransactionEnded(this, EventArgs.Empty);
                    }

                    // An invalid transaction without an exception is reported as failed with a
                    // fixed text, and no status message is sent.
                    if (Exception == null && !Invalid)
                    {
                        if (ITransactionStop != null && !Cancelled)
                        {
                            ITransactionStop.ITransactionStopSuccess(this, ClientReference);
                        }
                    }
                    else
                    {
                        string ErrorDescription;
                        if (Exception != null)
                        {
                            bool shouldCheckExceptionType;
                            bool Reconnect;
                            // A TryCount of 0 is passed. Here Reconnect only chooses between
                            // reconnecting and checking other connections; the commit is never
                            // retried.
                            ConnectionPoolImplementation.CheckException(DatabaseConnection.TraceActivity, Exception, 0,
                                                                        out SqlState, out shouldCheckExceptionType, out Reconnect,
                                                                        true);
                            ErrorDescription = Exception.GetBaseException().Message.TrimEnd(new char[] { '\r', '\n' });
                            if (shouldCheckExceptionType)
                            {
                                cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity,
                                                        "Reconnecting because transaction commit encountered an exception that requires it.");
                                DatabaseConnection.Reconnect(true);
                            }
                            else if (Reconnect)
                            {
                                cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity,
                                                        "Checking other connections because transaction start encountered an exception that requires it.");
                                DatabaseConnection.CheckOtherConnections();
                            }
                        }
                        else
                        {
                            ErrorDescription = "The transaction is no longer valid";
                        }
                        // Suppressed when Cancelled is set, for example after the commit timer has
                        // already reported USERTIMEOUT.
                        if (ITransactionStop != null && !Cancelled)
                        {
                            ITransactionStop.ITransactionStopFailed(this, ClientReference, ErrorDescription, SqlState);
                        }
                        if (Exception != null)
                        {
                            SendFcr(Exception, SqlState);
                        }
                    }
                }
            }
        }

        internal void DoRollback()
        {
            Exception Exception = null;
            // Unlike DoCommit, the rollback is attempted even on an invalid transaction, and every
            // exception type is captured. Invalid still makes the outcome a failure.
            try
            {
                DbTransaction.Rollback();
            }
            catch (InvalidOperationException e)
            {
                Exception = e;
            }
            catch (System.Data.Common.DbException e)
            {
                Exception = e;
            }
            catch (Exception e)
            {
                Exception = e;
            }

            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(DatabaseConnection.TraceActivity, this))
                {
                    cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity,
                                            "ConnectionPool[{0}] Connection[{1}] Transaction[{2}]",
                                            DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(),
                                            GetHashCode());

                    if (SystemReferenceRollbackTransactionTimer != null)
                    {
                        cynotor.ng.timersv2.Cancel(ref SystemReferenceRollbackTransactionTimer);
                    }

                    DatabaseConnection.SetHangingQuery(false, false);
                    Ended = true;
                    if (TransactionEnded != null)
                    {
                        TransactionEnded(this, EventArgs.Empty);
                    }

                    if (Exception == null && !Invalid)
                    {
                        if (ITransactionCancel != null && !Cancelled)
                        {
                            ITransactionCancel.ITransactionCancelSuccess(this, ClientReference);
                        }
                    }
                    else
                    {
                        string ErrorDescription;
                        if (Exception != null)
                        {
                            bool shouldCheckExceptionType;
                            bool Reconnect;
                            ConnectionPoolImplementation.CheckException(DatabaseConnection.TraceActivity, Exception, 0,
                                                                        out SqlState, out shouldCheckExceptionType, out Reconnect,
                                                                        true);
                            ErrorDescription = Exception.GetBaseException().Message.TrimEnd(new char[] { '\r', '\n' });
                            if (shouldCheckExceptionType)
                            {
                                cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity,
                                                        "Reconnecting because transaction rollback encountered an exception that requires it.");
                                DatabaseConnection.Reconnect(true);
                            }
                            else if (Reconnect)
                            {
                                cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity,
                                                        "Checking other connections because transaction start encountered an exception that requires it.");
                                DatabaseConnection.CheckOtherConnections();
                            }
                        }
                        else
                        {
                            ErrorDescription = "The transaction is no longer valid";
                        }

                        // Only a caller that passed a cancel callback learns the result.
                        // Cancel(null) sets Cancelled, so the public cancel path gets no callback.
                        if (ITransactionCancel != null && !Cancelled)
                        {
                            ITransactionCancel.ITransactionCancelFailed(this, ClientReference, ErrorDescription,
                                                                        SqlState);
                        }

                        if (Exception != null)
                        {
                            SendFcr(Exception, SqlState);
                        }
                    }
                }
            }
        }

        private void SendFcr(Exception e, string SqlState)
        {
            // Builds a repeating DBS error status keyed by the connection's data source. The SQL
            // state is added only when it is known, followed by the base exception message without
            // trailing line breaks.
            if (ShouldSendFcr)
            {
                StatusMessage msg = new StatusMessage(StatusInterfaceData.EErrorType.eRepeating,
                                                      StatusInterfaceData.EError.eErrorDbsError);
                msg.AddKeyField(StatusInterfaceData.EField.eFieldDbsAlias, DatabaseConnection.DataSource);
                if (SqlState != null)
                {
                    msg.AddField(StatusInterfaceData.EField.eFieldDbsError, SqlState);
                }
                msg.AddField(StatusInterfaceData.EField.eFieldDbsProblemDescription,
                             e.GetBaseException().Message.TrimEnd(new char[] { '\r', '\n' }));
                cynotor.ng.fcr.Send(msg);
            }
        }

        #region ITimers Members

        void Cynotor.Ng.TimersV2.ITimers.Expired(object systemReference, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(DatabaseConnection.TraceActivity, this))
            {
                cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity,
                                        "ConnectionPool[{0}] Connection[{1}] Transaction[{2}]",
                                        DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(),
                                        GetHashCode());

                // A start timeout marks the transaction cancelled and ended and flags the
                // connection as hanging, with a second argument of true that the other timers do
                // not pass. If the begin later succeeds, DoStartTransaction sees Ended and ends
                // the transaction with commit false.
                if (systemReference == SystemReferenceStartTransactionTimer)
                {
                    cynotor.ng.logtrace.Log("***************");
                    cynotor.ng.logtrace.Log("*** JORDAN *** StartTransaction timer fired for Transaction[{0}]", GetHashCode());
                    cynotor.ng.logtrace.Log("***************");
                    SystemReferenceStartTransactionTimer = null;
                    cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity,
                                            "Start Transaction timer fired");
                    Cancelled = true;
                    Ended = true;
                    DatabaseConnection.SetHangingQuery(true, true);
                }
                else if (systemReference == SystemReferenceCommitTransactionTimer)
                {
                    // USERTIMEOUT is reported to the stop callback unless the transaction is
                    // already cancelled. Cancelled is then set, so the eventual DoCommit stays
                    // silent.
                    SystemReferenceCommitTransactionTimer = null;
                    cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity,
                                            "Commit Transaction timer fired");
                    DatabaseConnection.SetHangingQuery(true, false);
                    if (!Cancelled && ITransactionStop != null)
                    {
                        ITransactionStop.ITransactionStopFailed(this, ClientReference,
                                                                "Commit Transaction fired",
                                                                "USERTIMEOUT"
                            );
                    }
                    Cancelled = true;
                }
                else if (systemReference == SystemReferenceRollbackTransactionTimer)
                {
                    // Same pattern as the commit timer, reported to the cancel callback, so the
                    // eventual DoRollback stays silent.
                    SystemReferenceRollbackTransactionTimer = null;
                    cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity,
                                            "Rollback Transaction timer fired");
                    DatabaseConnection.SetHangingQuery(true, false);
                    if (!Cancelled && ITransactionCancel != null)
                    {
                        ITransactionCancel.ITransactionCancelFailed(this, ClientReference,
                                                                    "Rollback Transaction timer fired",
                                                                    "USERTIMEOUT"
                            );
                    }
                    Cancelled = true;
                }
            }
        }

        #endregion
    }
}
