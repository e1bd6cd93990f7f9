/*
 * Runs a query that yields a single value and delivers it, converted to TOut, to an
 * IQueryScalar<TOut>. Execute runs the command, then always disposes it and calls QueryResult.
 * Under the shared cynotor.ng.synchronization lock it then either reports the value or passes the
 * failure to HandleException, which decides whether the caller should retry. CancelQuery cancels
 * the running command on a separate thread, and QueryFailedCallback reports failures raised
 * outside Execute.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Cynotor.Ng.DbsV2.ConnectionPool.Private;
using Cynotor.Ng.DbsV2.ConnectionPool.Transaction.Private;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.ThreadPool;

namespace Cynotor.Ng.DbsV2.ConnectionPool.Query.Private
{
    /// <summary>
    /// TOut is the type the single result is converted to; when no value comes back, the client
    /// receives default(TOut), which is null for reference and nullable types and 0 for int.
    /// </summary>
    internal class ScalarQuery<TOut> : QueryInstance
    {
        private IQueryScalar<TOut> IQueryScalar;

        internal ScalarQuery(IConnectionPoolInstance ConnectionPool, TransactionInstance Transaction, IDatabaseConnection DatabaseConnection, object ClientReference, string CommandText, IEnumerable<ParameterBinding> Parameters, int CommandTimeout, IQueryScalar<TOut> IQueryScalar, Boolean DisableLockTimeout = false, int? ArrayBindCount = null) :
            base(ConnectionPool, Transaction, DatabaseConnection, ClientReference, CommandText, Parameters, CommandTimeout, DisableLockTimeout, ArrayBindCount)
        {
            this.IQueryScalar = IQueryScalar;
        }

        internal override Boolean Execute(int TryCount)
        {
            Boolean Retry = false;
            Exception Exception = null;
            TOut Result = default(TOut);

            try
            {
                Command = PrepareCommand();
                object ExecuteScalar = Command.ExecuteScalar();
                // A database null or a null result leaves Result at default(TOut).
                if (ExecuteScalar != DBNull.Value)
                {
                    Type TypeIn = typeof(TOut);
                    // Nullable types are unwrapped so Convert.ChangeType targets the underlying
                    // type; for example, with TOut int? and a long 42 from the provider, the value
                    // converts to int 42 and then unboxes into int?.
                    Type Type = Nullable.GetUnderlyingType(TypeIn) ?? TypeIn;
                    if (ExecuteScalar != null)
                        Result = (TOut)Convert.ChangeType(ExecuteScalar, Type);
                }
            }
            catch (Exception E)
            {
                Exception = E;
            }
            finally
            {
                try
                {
                    // Disposal runs on every path, and its exception replaces any earlier one.
                    DisposeCommand();
                }
                catch (Exception E)
                {
                    Exception = E;
                }
                lock (cynotor.ng.synchronization)
                {
                    // QueryResult runs on success and failure alike, before the outcome is
                    // reported.
                    QueryResult();
                }
            }
            if (Exception == null)
            {
                lock (cynotor.ng.synchronization)
                {
                    using (CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Cynotor.Ng.LogTrace.Activity.Database : DatabaseConnection.TraceActivity, this))
                    {
                        if (DatabaseConnection != null) cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? string.Empty : string.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());
                        // On success the pool's database-down state is cleared, then the
                        // connection is completed and the client gets the value unless cancelled.
                        DatabaseConnection.ConnectionPool.SetDatabaseDown(false);
                        DatabaseConnection.QueryCompleted();
                        if (!Cancelled)
                            IQueryScalar.IQueryScalarData(this, ClientReference, Result);
                    }
                }
            }
            else
            {
                lock (cynotor.ng.synchronization)
                {
                    using (CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Cynotor.Ng.LogTrace.Activity.Database : DatabaseConnection.TraceActivity, this))
                    {
                        if (DatabaseConnection != null) cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? string.Empty : string.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());
                        String SqlState;
                        // When HandleException asks for a retry, nothing is reported and the
                        // connection is not completed here; Execute then returns true unless the
                        // query was cancelled.
                        HandleException(Exception, TryCount, out SqlState, out Retry);
                        if (!Retry)
                        {
                            DatabaseConnection.QueryCompleted();
                            // The client gets the base exception's message with trailing CR and LF
                            // removed.
                            if (!Cancelled)
                                IQueryScalar.IQueryScalarError(this, ClientReference, Exception.GetBaseException().Message.TrimEnd(new char[2] { '\r', '\n' }), SqlState);
                            SendFcr(Exception, SqlState);
                        }
                    }
                }
            }

            return Retry && !Cancelled;
        }

        /// <summary>
        /// Cancels the running command on a dedicated thread; a failure of Cancel is logged and
        /// never rethrown, with memory-corruption types sent to the general log.
        /// </summary>
        protected override void CancelQuery()
        {
            if (Command != null)
            {
                System.Data.IDbCommand Cmd = Command;
                // @note Cancel must be done on a dedicated thread, since Cancel stops all in-progress sends and receives on the connection
                // and the 'send' was done on an IO thread, without cancel the IO thread would be blocked.
                cynotor.ng.threadpool.StartThread("CancelQuery", delegate ()
                {

                    try
                    {
                        Cmd.Cancel();
                    }
                    catch (Exception E)
                    {
                        if ((E is AccessViolationException) || (E is System.Runtime.InteropServices.SEHException))
                        {
                            lock (cynotor.ng.synchronization)
                            {
                                cynotor.ng.logtrace.Log("CancelQuery caught an exception which is associated with possible memory corruption: {0}", E);
                            }
                        }
                        else
                        {
                            lock (cynotor.ng.synchronization)
                            {
                                cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "CancelQuery caught an exception: {0}", E);
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Reports a failure raised outside Execute. Under the shared lock the client is told
        /// unless cancelled, a null SqlState is passed on as empty, and SendFcr receives the
        /// message wrapped in a new exception.
        /// </summary>
        protected override void QueryFailedCallback(String Message, String SqlState)
        {
            // @note Can be called from the sequencer.
            // @note This callback must be blocked until Execute has continued the failed callback handling initiated by this callback.
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Cynotor.Ng.LogTrace.Activity.Database : DatabaseConnection.TraceActivity, this))
                {
                    if (DatabaseConnection != null) cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? string.Empty : string.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());

                    if (!Cancelled)
                        IQueryScalar.IQueryScalarError(this, ClientReference, Message, SqlState ?? string.Empty);
                    SendFcr(new Exception(Message), SqlState);
                }
            }
        }
    }
}
