/*
 * Runs the queries of one database transaction one at a time. CurrentQuery is the running query,
 * and later ones wait in a first-in first-out queue. AddQuery starts a query at once when none is
 * running, or queues it. A finishing query calls QueryCompleted, which clears CurrentQuery and
 * notifies the client, and StartNextQuery dequeues and starts the next query that is not
 * cancelled. Cancel marks the transaction cancelled, cancels queued and running queries and asks
 * the connection pool to end it without commit. EndTransaction detaches the transaction from the
 * connection's auto-destroy queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;

using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Database.Dbs.Private
{
    internal sealed class DbsTransaction
    {
        internal DbsTransaction(object ClientTransactionReference, IDbsConnectionPoolObject ConnectionPool, IDbsConnection Connection, IDbTransaction Transaction, ITransaction ITransaction, ITransactionQuery ITransactionQuery)
        {
            this.ClientTransactionReference = ClientTransactionReference;
            this.ConnectionPool = ConnectionPool;
            this.Connection = Connection;
            this.Transaction = Transaction;
            this.ITransaction = ITransaction;
            this.ITransactionQuery = ITransactionQuery;
            Queries = new Queue<DbsQuery>();
            CurrentQuery = null;
            Cancelled = false;
        }

        internal object ClientTransactionReference { get; private set; }
        internal IDbsConnectionPoolObject ConnectionPool { get; private set; }
        internal IDbsConnection Connection { get; private set; }
        internal IDbTransaction Transaction { get; private set; }
        internal ITransaction ITransaction { get; private set; }
        private ITransactionQuery ITransactionQuery { get; set; }
        private Queue<DbsQuery> Queries { get; set; }
        /// <summary>
        /// Derived: a transaction counts as busy exactly while CurrentQuery is set.
        /// </summary>
        private Boolean TransactionExecuting { get { return CurrentQuery != null; } }
        private DbsQuery CurrentQuery { get; set; }
        /// <summary>
        /// Most recently queued query, cleared when StartNextQuery dequeues it. NewQueryAllowed
        /// uses it to reject new work behind a query that is not AutoDestroy.
        /// </summary>
        private DbsQuery LastQueryAdded { get; set; }
        /// <summary>
        /// Set only by Cancel and never reset.
        /// </summary>
        public Boolean Cancelled { get; private set; }

        private string LastError { get; set; }

        /// <summary>
        /// New work is refused while the running or last-queued query is not AutoDestroy, and a
        /// query cannot be queued twice. The reason is stored in LastError.
        /// </summary>
        internal Boolean NewQueryAllowed(DbsQuery Query = null)
        {
            if (CurrentQuery != null && !CurrentQuery.AutoDestroy)
            {
                LastError = "Current query is no AutoDestroy";
                return false;
            }
            if (LastQueryAdded != null && !LastQueryAdded.AutoDestroy)
            {
                LastError = "Last queued query is not AutoDestroy";
                return false;
            }
            if (Query != null && Queries.Contains(Query))
            {
                LastError = "This query is already queued";
                return false;
            }
            return true;
        }
        internal Boolean ContainsQuery(DbsQuery Query)
        {
            return Queries.Contains(Query);
        }
        /// <summary>
        /// After a cancel, only an EndTransactionQuery is accepted, so the transaction can still be
        /// ended. When no query is running, the query becomes CurrentQuery and is started on its
        /// connection, and CurrentQuery is reset if the start fails. Otherwise the query is queued
        /// and true is returned.
        /// </summary>
        internal Boolean AddQuery(DbsQuery Query)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database, this))
            {
                if (Cancelled && !(Query is EndTransactionQuery))
                {
                    LastError = "Transaction was cancelled";
                    return false;
                }
                if (!TransactionExecuting)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "No query currently executing. Start immediately.");
                    CurrentQuery = Query;
                    if (Query.Connection.StartQuery(Query))
                    {
                        return true;
                    }
                    else
                    {
                        LastError = Query.Connection.GetLastError();
                        CurrentQuery = null;
                        return false;
                    }
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "Query is busy, adding to queue. {0} items remaining.", Queries.Count);
                    Queries.Enqueue(Query);
                    LastQueryAdded = Query;
                    return true;
                }
            }
        }

        /// <summary>
        /// After a cancel, this hands the transaction to the pool to end without commit and leaves
        /// CurrentQuery as it is. Otherwise it clears CurrentQuery, so the next AddQuery starts at
        /// once, and notifies ITransactionQuery.
        /// </summary>
        internal void QueryCompleted(DbsQuery Query)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database, this))
            {
                if (Cancelled)
                {
                    cynotor.ng.dbs.connectionpool.EndTransaction(this, false);
                    return;
                }
                CurrentQuery = null;
                if (ITransactionQuery != null)
                {
                    ITransactionQuery.ITransactionQueryCompleted(Query.ClientReferenceQuery, Query);
                }
            }
        }
        /// <summary>
        /// Keeps dequeuing until one query starts or the queue is empty. For example, with a queue
        /// of A (cancelled), B (fails to start) and C, A is skipped, ITransactionQueryStartFailed
        /// is called for B, and C becomes CurrentQuery.
        /// </summary>
        internal void StartNextQuery()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database, this))
            {
                while (Queries.Count > 0)
                {
                    DbsQuery CQuery = Queries.Dequeue();
                    if (!CQuery.CancelQuery)
                    {
                        if (Object.ReferenceEquals(LastQueryAdded, CQuery))
                        {
                            LastQueryAdded = null;
                        }
                        cynotor.ng.logtrace.FwTrace(Activity.Database, "Trying to start FrameworkReferenceQuery{{{0}}}", CQuery.GetHashCode());
                        if (CQuery.Connection.StartQuery(CQuery))
                        {
                            cynotor.ng.logtrace.FwTrace(Activity.Database, "Query started", CQuery.GetHashCode());
                            CurrentQuery = CQuery;
                            if (ITransactionQuery != null)
                            {
                                ITransactionQuery.ITransactionQueryStarted(CQuery.ClientReferenceQuery, CQuery);
                            }
                            return;
                        }
                        else
                        {
                            cynotor.ng.logtrace.FwTrace(Activity.Database, "Failed to start query: {0} FrameworkReferenceQuery{{{1}}}", CQuery.Connection.GetLastError(), CQuery.GetHashCode());
                            if (ITransactionQuery != null)
                            {
                                ITransactionQuery.ITransactionQueryStartFailed(CQuery.ClientReferenceQuery, CQuery);
                            }
                        }
                    }
                    else
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Database, "FrameworkReferenceQuery{{{0}}} was cancelled. Skipping.", CQuery.GetHashCode());
                        if (Object.ReferenceEquals(LastQueryAdded, CQuery))
                        {
                            LastQueryAdded = null;
                        }
                    }
                }
            }
        }

        internal string GetLastError()
        {
            return LastError;
        }

        /// <summary>
        /// The client callbacks are dropped, and the Cancelled checks in QueryCompleted and
        /// EndTransactionQuery keep them from being called afterwards. Queued queries are dequeued
        /// before DestroyQuery, so its ContainsQuery check does not block them. The running query
        /// is cancelled too. Last, the pool is asked to end the transaction without commit.
        /// </summary>
        internal void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database, this))
            {
                Cancelled = true;
                ITransactionQuery = null;
                ITransaction = null;

                while (Queries.Count > 0)
                {
                    DbsQuery CQuery = Queries.Dequeue();
                    if (!CQuery.CancelQuery)
                    {
                        CQuery.Cancel();
                        if (!CQuery.AutoDestroy)
                        {
                            CQuery.DestroyQuery();
                        }
                    }
                }
                if (TransactionExecuting)
                {
                    CurrentQuery.Cancel();
                }
                cynotor.ng.dbs.connectionpool.EndTransaction(this, false);
            }
        }

        /// <summary>
        /// Calls SetTransaction(null) on each query in the connection's auto-destroy list, so none
        /// of them keeps pointing at this transaction's IDbTransaction.
        /// </summary>
        internal void EndTransaction()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database, this))
            {
                foreach (DbsQuery CQuery in Connection.AutoDestroyQueries)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "Removing Transaction from FrameworkReferenceQuery{{{0}}}", CQuery.GetHashCode());
                    CQuery.SetTransaction(null);
                }
            }
        }
    }
}
